namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	using Agilent.CalTest.ModuleCommon;
	using Agilent.Etms.MeasurementDrivers.Interfaces;
	using Agilent.TMDeveloper.ComponentModel;
	using Agilent.TMFramework.ComponentModel;
	using System.ComponentModel;
	using Agilent.Apa.MfgTools.MfgUtils;

	/// <summary>
	/// Annotation for international Cannon2.0 test tool
	/// </summary>
	[CalTestAlgorithmAttribute(401, "Dummy SelfTest", OperationTypeEnum.Test, OperationRecoverTypeEnum.None)]
	[DesignerCategory("Code")]
	// DummyCal derives from M9430xSelfTestBase
    public class DummyCal : M9430xSelfTestBase
	{
		#region Property Members
		private bool mFullSelfTest = true;
		private double mStartFreq_Mhz = 10;
		private double mStopFreq_Mhz = 3000;
		#endregion
		#region Constructors
		public DummyCal(System.ComponentModel.IContainer container)
			: base(container)
		{
		}

		public DummyCal() :	base()
		{
		}
		#endregion
		#region Properties
		/// <summary>
		/// GUI boolean flag for whether a full SelfTest should be performed.
		/// </summary>
		[Category("User Defined"), Description("Perform full SelfTest"), Browsable(true)]
		public bool FullSelfTest
		{
			get { return this.mFullSelfTest; }
			set { this.mFullSelfTest = value; }
		}

		/// <summary>
		/// GUI start frequency in Mhertz. Overridden if performing a full SelfTest.
		/// </summary>
		[Category("User Defined"), Description("Start frequency in MHz if not performing full SelfTest"), Browsable(true)]
		public double StartFreq_MHz
		{
			get { return this.mStartFreq_Mhz; }
			set { this.mStartFreq_Mhz = value; }
		}

		/// <summary>
		/// GUI stop frequency in Mhertz. Overridden if performing a full SelfTest.
		/// </summary>
		[Category("User Defined"), Description("Stop frequency in MHz if not performing full SelfTest"), Browsable(true)]
		public double StopFreq_MHz
		{
			get { return this.mStopFreq_Mhz; }
			set { this.mStopFreq_Mhz = value; }
		}
		#endregion
		#region Methods

		protected override void UserAssemble()
		{
			base.UserAssemble();
		}

		protected override void UserSetup()
		{
			base.UserSetup();
		}

		protected override void UserCleanup()
		{
		}

		public override PrimaryOutcome UserRun(object[] vars)
		{
			// Status starts as NoResult and is overwritten before the method returns.
			Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.NoResult;

            try
            {
                // The *idn? reply is only logged; it is not checked against any value.
                this.mDut.WriteDevice("*idn?");
                string str = this.mDut.ReadDevice();
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DutErrorOnly, "IDN string returned " + str);
                Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Pass;
            }
            catch
            {
                // A query that throws fails the self-test.
                Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Fail;
            }

            return Status;
		}
		#endregion
	}
}
