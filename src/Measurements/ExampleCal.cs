namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	using Agilent.CalTest.ModuleCommon;
	using Agilent.TMFramework.ComponentModel;
	using Agilent.Etms.MeasurementDrivers.Interfaces;
	using Agilent.TMDeveloper.ComponentModel;
	using Agilent.Gondor.Base;
	using System.ComponentModel;
	using System.Collections.Generic;
	using Agilent.Apa.MfgTools.MfgUtils;
	using System.Drawing;

	/// <summary>
	/// Annotation for international M9430xSelfTest test tool
	/// </summary>
	[CalTestAlgorithmAttribute(402, "Example SelfTest", OperationTypeEnum.Test, OperationRecoverTypeEnum.None)]
	[DesignerCategory("Code")]
	// ExampleCal derives from M9430xSelfTestBase
	public partial class ExampleCal : M9430xSelfTestBase
	{
		#region Property Members
		[Resource(ResourceKind.PowerSensor, "LF")]
		private IPowerSensor mPowerSensor;

		List<double> mFrequencyIndices = new List<double>();
		List<double> mPowerCorrection = new List<double>();

		private bool mFullSelfTest = true;
		private double mStartFreq_Mhz = 10;
		private double mStopFreq_Mhz = 3000;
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

		#region Constructors
		public ExampleCal(System.ComponentModel.IContainer container)
			: base(container)
		{
		}

		public ExampleCal() :
			base()
		{
		}
		#endregion

		protected override void UserAssemble()
		{
			base.UserAssemble();
			// The "LF" name must match the Resource attribute on mPowerSensor.
			mPowerSensor = (IPowerSensor)SubmoduleService.GetSubmodule(this, "LF", typeof(IPowerSensor));
		}

		protected override void UserSetup()
		{
			base.UserSetup();

			Dut.Reset();
			mPowerSensor.Reset();

			// The arrays read from cal data are replaced straight away below, so only the
			// synthetic grid is used.
			mFrequencyIndices = GetCalArrayForRead("SOURCE FREQ INDEX");
			mPowerCorrection = GetCalArrayForReadWrite("SOURCE OUTPUT POWER CORRECTION");

			mFrequencyIndices = new List<double>();
			mPowerCorrection = new List<double>();

			// Builds 300 points, from 10 MHz to 3000 MHz in 10 MHz steps, each with a correction
			// of 0.
			for (double f = 10e6; f <= 3e9; f += 10e6)
			{
				mFrequencyIndices.Add(f);
				mPowerCorrection.Add(0);
			}
		}

		protected override void UserCleanup()
		{
			base.UserCleanup();
			Dut.Reset();
		}

		public override PrimaryOutcome UserRun(object[] vars)
		{
			this.Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.NoResult;
			bool passFail = true;

			//begin SelfTest code
			int start, stop;
			double lowerlimit = -1.0;
			double upperlimit = 1.0;

			if (mFullSelfTest)
			{
				start = 0;
				// A full run covers every index and ignores the start and stop properties.
				stop = mFrequencyIndices.Count - 1;
			}
			else
			{
				start = mFrequencyIndices.FindIndex(
					delegate(double freq) { return freq > (this.mStartFreq_Mhz*1e6); });
				// Steps back one index so the range starts at the last point at or below the start
				// frequency. Example: a start of 15 MHz first matches index 1 (20 MHz) and steps
				// back to index 0 (10 MHz). With no point above the start, it is the last point.
				if (start < 0) start = mFrequencyIndices.Count - 1;
				else if (start > 0) start--;  // need SA table max < freq
	
				stop = mFrequencyIndices.FindLastIndex(
					delegate(double freq) { return freq < (this.mStopFreq_Mhz*1e6); });
				// Steps forward one index so the range ends at the first point at or above the
				// stop frequency. If no point matches, FindLastIndex returns -1, which becomes 0.
				if (stop < (mFrequencyIndices.Count - 1)) stop++; // need SA table min >= freq
			}

			// Example: start 0 and stop 299 give 300 progress steps.
			this.SetProgressBarTotalSteps((stop - start ) + 1);

			IXYGraphProperties graph;
			IXYCurveProperties curve;
			CreateGraph(out graph, out curve);

			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DutErrorOnly,
				string.Format("\n{0,16} {1,15} {2,15} {3,7}", "Freq (MHz)", "Meas Power", "Correction", "Status"));

			for (int i = start; i <= stop; i++)
			{
				Dut.Source.Frequency_MHz = mFrequencyIndices[i] / 1e6;
				Dut.Source.Amplitude_dBm = 0;
				mPowerSensor.Frequency_MHz = mFrequencyIndices[i] / 1e6;

				// Short settle time after retuning the source and sensor, before the power is
				// read.
				MiscUtils.sleep(10);

				double measPower = mPowerSensor.ReadPower();
				// The correction is the negative of the measured power, because the source was set
				// to 0 dBm.
				mPowerCorrection[i] = -measPower;

				GraphingService.AddPointToCurve(graph, curve, mFrequencyIndices[i] / 1e6, mPowerCorrection[i]);
				string display = string.Format("{0,16} {1,15:f6} {2,15:f6}",
						mFrequencyIndices[i] / 1e6, measPower, -measPower);
				if ((mPowerCorrection[i] < lowerlimit) || (mPowerCorrection[i] > upperlimit))
				{
					display += "    FAIL";
					passFail = false;
				}
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DutErrorOnly, display);
				UpdateFrequencyIndexedResult("SOURCE OUTPUT POWER CORRECTION", mFrequencyIndices[i] / 1e6,
					mPowerCorrection[i], "dB", upperlimit, lowerlimit);

				IncrementProgress();
				// Abort is checked only after a point has been recorded, so the current point
				// always finishes first.
				if (AbortRequested)
				{
					break;
				}
			}
			// End SelfTest code

			if (AbortRequested) Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Aborted;
			else if (!passFail) Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Fail;
			else Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Pass;

			return Status;
		}

		//================= PRIVATE METHODS ============================
		private void CreateGraph(out IXYGraphProperties graph, out IXYCurveProperties curve)
		{ 
			graph = GraphingService.GetGraphProperties();
			curve = GraphingService.GetCurveProperties();

			// determine color of curve
			curve.Color = Color.Green;

			// determine symbol type of curve
			curve.SymbolType = SymbolType.Hexagon;

			// determine the curve label
			curve.Label = "Power Correction";

			// determine the graph properties
			graph.Name = OperationName;
			graph.Title = "Power Correction (dB) vs. Frequency (MHz)";
			graph.YAxisLabel = "Power Correction (dB)";
			graph.XAxisLabel = "Frequency (MHz)";

			// The X axis spans the whole grid, even when only part of the range is measured.
			graph.XAxisMin = mFrequencyIndices[0]/1e6;				
			graph.XAxisMax = mFrequencyIndices[mFrequencyIndices.Count - 1]/1e6;
				
			graph.YAxisMaxAutoScale = true;
			graph.YAxisMinAutoScale = true;
			graph.CurveColorAutoMode = false;
			graph.SymbolTypeAutoMode = false;

			GraphingService.PlotCurveOnGraph(graph, curve);
		}
	}
}
