/*
 * Checks whether the analyzer's RF burst trigger fires on a burst waveform looped back from the
 * source, for each enabled row in RxTriggerTests.xml. UserSetup resets the transceiver and
 * analyzer and routes a 1 GHz, -80 dBm source through the loopback path with an immediate trigger.
 * For each row, UserRun loads and plays BURST.bin and arms an RF burst trigger set 10 dB below the
 * source level. It takes one sweep and turns the operation status condition into 0 (triggered) or
 * 999 (not triggered) before checking that against the row's limits. After each row, the trigger,
 * modulation and ARB are restored and the waveform file is deleted. UserCleanup then moves the ARB
 * load directory away from the waveform folder.
 */
using System.ComponentModel;
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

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


    [DesignerCategory("Code")]
    [CalTestAlgorithm(1000, "Rx Trigger Tests", OperationTypeEnum.SingleUser, OperationRecoverTypeEnum.SingleUser)]
    public class RxTriggerTests : M9430xSelfTestBase
    {
        #region Constructors
        public RxTriggerTests(IContainer container)
            : base(container)
        { }

        public RxTriggerTests()
            : base()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Blocks the calling thread for mSecond milliseconds. UserSetup and UserRun use it to let
        /// settings settle.
        /// </summary>
        public void Wait(int mSecond)
        {
            Thread.Sleep(mSecond);
        }
        #endregion

        #region Test Assemble Methods

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        #endregion

        #region UserSetup Method Implementation
		
		/// <summary>
		/// Order matters here. The transceiver reset latch and Dut.Reset come before the analyzer
		/// mode preset, and the source and trigger settings are applied only after that reset, so
		/// the reset cannot undo them.
		/// </summary>
		protected override void UserSetup()
        {
            #region Base setup
            base.UserSetup();
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            Dut.Analyzer.ModePreset();
            Dut.OperationComplete();
            #endregion


            // These are the starting source settings. Each row in UserRun then overrides the
            // frequency and amplitude.
            Dut.Source.Frequency_MHz = 1000.0;//Test Freq 1 GHz
            Dut.Source.Amplitude_dBm = -80.0;
            Dut.Source.RFState = true;
            Dut.RfPathSettingTx = "LOOPBACK1";

            // The digital IF bandwidth is given in kHz, so 2000 is 2 MHz. The 100 ms wait lets the
            // setup take effect before the run starts.
            Dut.Analyzer.TriggerType = "IMM";


            Dut.Analyzer.DigIfBw_kHz = 2000;
            Wait(100);
        }

        #endregion

        #region UserCleanup Method Implementation
        /// <summary>
        /// Base cleanup runs, all latches are unlocked, and the ARB load directory is changed away
        /// from the .\Waveform folder that UserRun selects. Then the transceiver reset latch is
        /// written and the DUT is reset.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
            Dut.UnlockLatch("ALL");
			Dut.OperationComplete();		
            Dut.Source.ChangeArbLoadDirectory("D:\\NVARB");
			Dut.WriteLatch("Source ResetTransceiver", 1);		
            Dut.Reset();
        }
        #endregion


        #region RF Power Calibration, User Run

        /// <summary>
        /// Status ends up as Inconclusive on abort, otherwise Fail if any measured row was out of
        /// limits, otherwise Pass. Rows marked to skip are not measured or reported.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = default(PrimaryOutcome);
            bool TestPass = true;
            bool trigFlag;

            string commStr = ConfigurationService.WorkingDirectory + "\\csv\\" + "RxTriggerTests.xml";
            List<Dictionary<string, string>> switchPathSPList = M9430xUtils.ReadGenericXMLDatapoints(commStr);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("{0,15} {1,10} {2,10} {3,10} {4,10} {5,10},{6,10}", "Location", "Freq_MHz", "Level", "Result", "Lower Limit", "Upper Limit", "Status"));

            foreach (Dictionary<string, string> setting in switchPathSPList)
            {

                string dutUnits = setting["Units"];
                string location = setting["Area"];
                // Only the exact text "TRUE" skips a row. "true" or "True" do not.
                bool skipStatus = setting["Skip Status"] == "TRUE";
                string subTestStatus = "PASS";
                double vval;
                // lowerLimit is read from the Frequency column and upperLimit from the Level
                // column. They are used as the frequency in MHz and the amplitude in dBm, while
                // the pass limits come from retLowerLimit and retUpperLimit.
                double lowerLimit = Convert.ToDouble(setting["Frequency"]);
                double upperLimit = Convert.ToDouble(setting["Level"]);
                double retLowerLimit = Convert.ToDouble(setting["Lower Limit"]);
                double retUpperLimit = Convert.ToDouble(setting["Upper Limit"]);

                if(!skipStatus)
                {
                Dut.Analyzer.Frequency_MHz = lowerLimit;
                Dut.Source.Frequency_MHz = lowerLimit;
                Dut.Source.Amplitude_dBm = upperLimit;
                // The burst trigger level sits 10 dB below the source amplitude. A -20 dBm source,
                // for example, arms the trigger at -30.
                Dut.Analyzer.BurstAbsTriggerLevel = upperLimit - 10;

                Wait(100); //Give time for default settings to take place.
                // Single sweep mode makes RestartMeasurement take one acquisition, whose trigger
                // state is then read.
                Dut.Analyzer.SweepContinuous = false;
                Wait(100);

                // The ARB directory is switched before BURST.bin is loaded. The trigger type
                // becomes RFB only after the waveform is loaded, and the ARB is turned on last.
                Dut.Source.ChangeArbLoadDirectory(".\\Waveform");
                Dut.Source.LoadArbWaveform("BURST.bin");
                Wait(100);

                Dut.Analyzer.TriggerType = "RFB";

                Dut.Source.DigModState = true;
                Dut.Source.ARBState = true;
                Dut.OperationComplete();
                Wait(1000);

                // The 1 s waits before and after the restart give the burst time to trigger the
                // sweep before statusOperCond is sampled.
                Dut.Analyzer.RestartMeasurement();


                Wait(1000);
                trigFlag = Dut.Analyzer.statusOperCond;
                // Continuous sweep is restored right after the status is read, before the result
                // is scored.
                Dut.Analyzer.SweepContinuous = true;
                // The trigger flag is mapped to a number so it can be scored like a measurement.
                // With limits of 0 to 1, a triggered sweep (0) passes and a missed one (999)
                // fails.
                if (trigFlag)
                {
                    vval = 0;
                }
                else
                {
                    vval = 999.0;
                }
                // Each row restores the immediate trigger, stops modulation and the ARB, and
                // deletes BURST.bin. The next row then starts from the same state and reloads the
                // file.
                Dut.Analyzer.TriggerType = "IMM";
                Dut.Source.DigModState = false;
                Dut.Source.ARBState = false;
                Dut.Source.DeleteArb("BURST.bin");

                if ((vval < retLowerLimit) || (vval > retUpperLimit))
                {
                    subTestStatus = "FAIL";
                    TestPass = false;
                }

                //create location string for datalogger

                string value = string.Format("Location(string);Freq(double);Level(double)");


                // the value that go along with this limit location
                value = string.Format("{0};{1};{2}", location, lowerLimit, upperLimit);

                // this boolean is produced by the test case itself.
                bool passStatus = MiscUtils.CheckLimits(vval, retLowerLimit, retUpperLimit);

                StatusService.UpdateConditionStatus(this,
                                                    value,
                                                    vval,
                                                    retUpperLimit,
                                                    retLowerLimit,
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
