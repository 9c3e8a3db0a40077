#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces.FrequencyConvertorTrait;
using Agilent.CalTest.Common.GraphControl;
using Agilent.Etms.Drivers.Interfaces.PowerProTrait;

#endregion

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	/// <summary>
	/// Runs every detector row from DetectorTests.xml against its lower and upper limits and passes
	/// only if no measured row falls outside them.
	/// </summary>
	[DesignerCategory("Code")]
	[CalTestAlgorithm(2400,
		"Source Detector Tests",
		OperationTypeEnum.StandardOperation,
		OperationRecoverTypeEnum.MultipleTestErrorRequireCallToDo)]
	public class Cannon20SrDetectorTests : Cannon20M9430xSelfTestBase
	{
		#region Construction
		/// <summary>
		/// Required designer constructor for .netCF designer support.
		/// </summary>
		public Cannon20SrDetectorTests(IContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// Default constructor used by class factory to create instance of this class.
		/// </summary>
		public Cannon20SrDetectorTests()
		{
		}
		#endregion


		// Called by the connection configuration activity after all connections have been made to allow
		// the algorithm set up its configuration properties.
		protected override void UserAssemble()
		{
			base.UserAssemble();
		}

		/// <summary>
		/// Called before the algorithm runs. Use this to do any additional configuraion based on algorithm parameters
		/// passed in by the test station operator via the SequenceEditor or SequenceRunner
		/// </summary>
		protected override void UserSetup()
		{
			base.UserSetup();

            // The transceiver reset latch is written before Reset so the source starts from a
            // known state before it is tuned.
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            // Frequency and amplitude are set before the RF output is enabled so the output never
            // comes up at an earlier setting.
            Dut.Source.Frequency_MHz = 947;
            Dut.Source.Amplitude_dBm = -100;
            Dut.WriteLatch("Source RfControl-OutputChannel", 8);
            Dut.Source.RFState = true;
            Dut.WriteLatch("Source IQDriveLevel_nmdB", 15000);

		}

		/// <summary>
		/// Called after the algorithm has finished running. Use this to do any additional cleanup based on algorithm parameters
		/// passed in by the test station operator via the SequenceEditor or SequenceRunner.
		/// </summary>
		protected override void UserCleanup()
		{
            base.UserCleanup();

            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();

		}

		/// <summary>
		/// Required by the Algorithm interface.  This method is called by the sequencer when the algorithm needs to run.
		/// This method only hosts the standard main subroutine loop that all Algorithm should have.
		/// </summary>
		/// <param name="vars">See runtime documentation for description.</param>
		/// <returns>See <see cref="PrimaryOutcome"/> runtime documentation for description.</returns>
		public override PrimaryOutcome UserRun(object[] vars)
		{
            // PassedWithNoPass stays in place only if UserRun returns early, since every path that
            // reaches the end overwrites it.
            Status = PrimaryOutcome.PassedWithNoPass;
            bool status_local = true;
            // read data file path
            string filePath = ConfigurationService.WorkingDirectory + "\\csv\\" + "\\SelfTestCannon20\\DetectorTests.xml";
            List<Dictionary<string, string>> dataFileConfig = M9430xUtils.ReadGenericXMLDatapoints(filePath); ;
            // Write header
            LogVerbosityEnum	verbosityConfiguration = LogVerbosityEnum.NoVerbosity;
            string formatString = "{0,9},{1,29},  {2,14}, {3,11}, {4,11}, {5,9},{6,15}";
            LoggingUtils.WriteTextBasedOnVerbosity(verbosityConfiguration,
                string.Format(formatString,
                "Location",
                "Abus Name",
                "Limit",
                "Result",
                "Lower Limit",
                "Upper Limit", 
                "Status"));
            // run tests
            foreach (Dictionary<string, string> measurementInfo in dataFileConfig)
            {
                // extract info
                string Abus = measurementInfo["Detection Node"];
                string units = measurementInfo["Units"];
                string limit = measurementInfo["Limit"];
                string area = measurementInfo["Area"];
                // Only the exact upper-case text TRUE skips a row; any other value, including
                // lower-case true, runs the test.
                bool skip = (measurementInfo["Skip Status"] == "TRUE");;
                string testResultStatus = "PASS";
                double lowerLimit = System.Convert.ToDouble(measurementInfo["Lower Limits"]);
                double upperLimit = System.Convert.ToDouble(measurementInfo["Upper Limits"]);
                double mesaurement; 
                if(skip == false)
                {
                    // select attenuation and run tests
                    if (limit != "Low")
                    {
                        //ATT1 : 8dB  ATT2 : 8dB
                        Dut.WriteLatch("Source RfAtten-ATT1", 8);
                        Dut.WriteLatch("Source RfAtten-ATT2", 8);
                        // The reading is rounded to three decimals before the limit check, so a
                        // raw 1.0004 compares as 1.000.
                        mesaurement = Math.Round(Dut.ReadAbus(Abus,1),3);
                    }
                    else
                    {
                        // ATT1 : 32dB  ATT2 : 32dB
                        Dut.WriteLatch("Source RfAtten-ATT1", 32);
                        Dut.WriteLatch("Source RfAtten-ATT2", 32);
                        mesaurement = Math.Round(Dut.ReadAbus(Abus,1),3);
                    }
                    // check limits 
                    if (mesaurement < lowerLimit || mesaurement > upperLimit)
                    {
                        // log if fail
                        testResultStatus = "FAIL";
                        status_local = false;
                    }
                    // Report Test status 
                    string conditionName = string.Format("Location(string);ABUS(string);Limit(string)");
                    conditionName = string.Format("{0};{1};{2}", area, Abus, limit);
                    // The reported pass or fail comes from CheckLimits, while the overall status
                    // comes from the comparison above, so the two can disagree exactly at a limit.
                    bool localStatus = MiscUtils.CheckLimits(mesaurement, lowerLimit, upperLimit);
                    StatusService.UpdateConditionStatus(this, conditionName,
                        mesaurement,
                        upperLimit,
                        lowerLimit,
                        localStatus ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                }
            }
            // Set Result Status
            if (AbortRequested)
                Status = PrimaryOutcome.UnknownOrNotSet;
            else if (!status_local)
                Status = PrimaryOutcome.Failed;
            else
                Status = PrimaryOutcome.Passed;

            return Status;

		}
	}
}
