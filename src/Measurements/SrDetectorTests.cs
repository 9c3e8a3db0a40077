/*
 * Checks source detector voltages read over the ABUS against limits for each enabled row in
 * DetectorTests.xml. UserSetup resets the transceiver and sets the source to 947 MHz at -100 dBm,
 * with RF on, an output channel latch and a fixed IQ drive level latch. For each row, UserRun sets
 * both RF attenuator latches according to the row's Limit column, reads the row's detection node
 * once and rounds the reading to three decimals. It then checks that reading against the row's
 * lower and upper limits. UserCleanup unlocks all latches and resets the transceiver and DUT.
 */
using System.ComponentModel;
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    using System;
    using System.Collections.Generic;

    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.Common.Drivers;
    using Agilent.CalTest.Common.Utilities;
    using Agilent.CalTest.Common.Deployment;
    

    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.Apa.MfgTools.MfgUtils;

    using Agilent.TMFramework.ComponentModel;
    using Agilent.TMDeveloper.ComponentModel.Common;

    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.Drivers.Standalone;
    using Agilent.Etms.DutDrivers.MBO.Interfaces;
    using Agilent.Etms.DutDrivers.MBO.Standalone;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Standalone;


    [CalTestAlgorithm(400, "Source Detector Tests", OperationTypeEnum.SingleUser, OperationRecoverTypeEnum.SingleUser)]
    [DesignerCategory("Code")]
    public class SrDetectorTests : M9430xSelfTestBase
    {
        #region Constructors
        public SrDetectorTests(IContainer container)
            : base(container)
        { }

        public SrDetectorTests()
            : base()
        { }
        #endregion


        #region Test Assemble Methods

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        #endregion

        #region UserSetup Method Implementation
		/// <summary>
		/// The transceiver reset latch and Dut.Reset run before the source settings, so the reset
		/// cannot clear them. The output channel and IQ drive level latches stay in effect for
		/// every row of the run.
		/// </summary>
		protected override void UserSetup()
        {
            #region Base setup
            base.UserSetup();
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            #endregion

            Dut.Source.Frequency_MHz = 947;
            Dut.Source.Amplitude_dBm = -100.0;
            Dut.WriteLatch("Source RfControl-OutputChannel", 0x8);
            Dut.Source.RFState = true;		  
		    Dut.WriteLatch("Source IQDriveLevel_nmdB", 15000);

        }

        /// <summary>
        /// Base cleanup runs before the latches are unlocked and the transceiver is reset.
        /// </summary>
        protected override  void UserCleanup()
        {
            base.UserCleanup();
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
        }

        #endregion


        #region User Run

        /// <summary>
        /// Status ends up as Inconclusive on abort, otherwise Fail if any measured row was out of
        /// limits, otherwise Pass. Skipped rows are neither measured nor reported.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = default(PrimaryOutcome);
            bool TestPass = true;

            string commStr = ConfigurationService.WorkingDirectory + "\\csv\\" + "DetectorTests.xml";
            List<Dictionary<string, string>> detectorTestList = M9430xUtils.ReadGenericXMLDatapoints(commStr);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("{0,9},{1,29},  {2,14}, {3,11}, {4,11}, {5,9},{6,15}", "Location", "Abus Name", "Limit", "Result","Lower Limit", "Upper Limit", "Status"));

            foreach (Dictionary<string, string> setting in detectorTestList)
            {

                string DetectorNode = setting["Detection Node"];
                string dutUnits = setting["Units"];
                string dutLimit = setting["Limit"];
                string location = setting["Area"];
                // Only the exact text "TRUE" skips a row.
                bool skipStatus = setting["Skip Status"] == "TRUE";
                string subTestStatus = "PASS";
                double measurementLowerLimit = Convert.ToDouble(setting["Lower Limits"]);
                double measurementUpperLimit = Convert.ToDouble(setting["Upper Limits"]);


                double adval;

                if(!skipStatus)
                {
                // Any Limit text other than exactly "Low", including "low" or an empty cell, takes
                // this branch and sets both attenuators to 8 (0x8). "Low" sets them to 32 instead.
                if (dutLimit != "Low") //evaluate high detector limits
                {
                    Dut.WriteLatch("Source RfAtten-ATT1", 0x8);
                    Dut.WriteLatch("Source RfAtten-ATT2", 0x8);
                    // The reading is rounded to three decimals before it is compared, so 0.12345
                    // is scored and reported as 0.123.
                    adval = Math.Round(Dut.ReadAbus(DetectorNode, 1, 0, 0), 3);
                }
                else
                {
                    Dut.WriteLatch("Source RfAtten-ATT1", 32);
                    Dut.WriteLatch("Source RfAtten-ATT2", 32);
                    adval = Math.Round(Dut.ReadAbus(DetectorNode, 1, 0, 0), 3);

                }

                // Both limits are inclusive. A reading equal to a limit passes.
                if ((adval < measurementLowerLimit) || (adval > measurementUpperLimit))
                {
                    subTestStatus = "FAIL";
                    TestPass = false;

                }


                //create location string for datalogger



                // The location tells the Results subsystem where to put this measurement in the UI.
                string value = string.Format("Location(string);ABUS(string);Limit(string)");

                // the value that go along with this limit location
                value = string.Format("{0};{1};{2}", location, DetectorNode, dutLimit);

                // this boolean is produced by the test case itself.
                bool passStatus = MiscUtils.CheckLimits(adval, measurementLowerLimit, measurementUpperLimit);

                StatusService.UpdateConditionStatus(this,
                                                    value,
                                                    adval,
                                                    measurementUpperLimit,
                                                    measurementLowerLimit,
                                                    (passStatus == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                }
            }

            // An abort takes priority over a limit failure when the final status is chosen.
            if (AbortRequested)
                Status = PrimaryOutcome.Inconclusive;
            else if (!TestPass)
                Status = PrimaryOutcome.Fail;
            else
                Status = PrimaryOutcome.Pass;
            return Status;

        }

        #endregion

    }
}
