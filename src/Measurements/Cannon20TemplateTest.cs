#region Using Directives

using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces.FrequencyConvertorTrait;
using Agilent.CalTest.Common.GraphControl;

#endregion

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	/// <summary>
	/// A starting skeleton for a new algorithm; it reports one fixed measurement named Condition
	/// Name.
	/// </summary>
	[DesignerCategory("Code")]
    [CalTestAlgorithm(2999,
        "Template Test",
        OperationTypeEnum.StandardOperation,
        OperationRecoverTypeEnum.MultipleTestErrorRequireCallToDo)]
	internal class Cannon20TemplateTest : Cannon20M9430xSelfTestBase
	{
		/// <summary>
		/// Static fields are set up in the order they appear, so this list has to come before
		/// latchValues, which takes its length from it.
		/// </summary>
		private static string[] latchList = { };	// initialize list of latches to configure for the test - field must be initialized before Cannon20TemplateTest constructor.
		static uint[] latchValues = new uint[latchList.Length];			// initializes the latch values field, must be init. after latchList above

		#region Construction
		/// <summary>
		/// Required designer constructor for .netCF designer support.
		/// </summary>
		public Cannon20TemplateTest(IContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// Default constructor used by class factory to create instance of this class.
		/// </summary>
		public Cannon20TemplateTest()
		{
		}
		#endregion

		/// <summary>
		/// Required by the Algorithm interface.  This method is called by the sequencer when the algorithm needs to run.
		/// This method only hosts the standard main subroutine loop that all Algorithm should have.
		/// </summary>
		/// <param name="passParameters">See runtime documentation for description.</param>
		/// <returns>See <see cref="PrimaryOutcome"/> runtime documentation for description.</returns>
		public override PrimaryOutcome UserRun(object[] passParameters)
		{
			// restart is cleared at the start of every pass, and only CheckFlagsAndPause can set
			// it to true so that the measurement pass runs again.
			bool restart = false;
			bool pause = false;
			bool skip = false;
			int count = OperationNumber;
			string conditionName;
			double measurement;
			int loop;

			PrimaryOutcome resultsStatus;

			// measurement loop
			do
			{
				resultsStatus = PrimaryOutcome.Passed;
				restart = false;

				// measurement settings
				loop = 0;

				// check a restart was requested caused by un-skipping a test or from a pop-up window during sweep
				if (!restart && !AbortRequested)
				{
					// select, start, check, and pick settings
					do
					{
						conditionName = "Condition Name";
						measurement = 1;

						// A limit failure marks the result Failed, but the measurement is still
						// added as a result below.
						if (!CompareDatumToLimits(loop, measurement, conditionName)) resultsStatus = PrimaryOutcome.Failed;

						// The inner loop measures again for as long as CheckFlagsAndPause reports
						// skip.
						CheckFlagsAndPause(loop, measurement, conditionName, out skip, out restart, out pause);
					} while (skip);
					AddTestResult(loop, measurement, conditionName);
				}

				// An abort overrides the result even after the measurement has passed.
				if (AbortRequested) resultsStatus = PrimaryOutcome.UnknownOrNotSet;
			} while (restart);

			return resultsStatus;
		}
	}
}
