/*
 * Checks that the analyzer's RF burst trigger fires on a burst from the module's own source, for
 * each row of RxTriggerTests.xml not marked skipped. UserSetup resets the transceiver, presets the
 * analyzer, turns the source on and sets the Tx path, immediate trigger and IF bandwidth. For each
 * row, UserRun tunes source and analyzer to the same frequency and sets the burst trigger level 10
 * below the source level. It then plays BURST.bin, switches to RF burst trigger, restarts the
 * measurement and reads the operation condition status. A capture scores 0 and no capture 999,
 * which is checked against the row's limits and reported, after which the trigger, modulation and
 * waveform are restored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Agilent.CalTest.ModuleCommon.Algorithms;
using Agilent.CalTest.ModuleCommon.Algorithms.TestLimitService;
using Agilent.CalTest.ModuleCommon.Services;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.Gondor.Base;
using Agilent.Etms.DutDrivers.MBO.Interfaces;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.Drivers.Standalone;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Interfaces;
using Agilent.CalTest.ModuleCommon.Services.MBO;
using System.Windows.Forms;

using Agilent.TMFramework.SequenceEditor;
using MfgUtils = Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Summary description for Cannon20RxTriggerTest.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(3000, "Rx Trigger Tests", OperationTypeEnum.ConstructorDriver, OperationRecoverTypeEnum.ReExecutable)]
    public class Cannon20RxTriggerTests : Cannon20M9430xSelfTestBase
    {
        public Cannon20RxTriggerTests(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon20RxTriggerTests()
        {
        }

        /// <summary>
        /// Blocks the calling thread; UserRun uses it for settling pauses of 100 and 1000 ms.
        /// </summary>
        public void Wait(int mSecond)
        {
            Thread.Sleep(mSecond);
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();

        }
        protected override void UserSetup()
        {
            base.UserSetup();
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            Dut.Analyzer.ModePreset();
            Dut.OperationComplete();
            Dut.Source.Frequency_MHz = 1000;
            Dut.Source.Amplitude_dBm = -80;
            Dut.Source.RFState = true;
            // Set once here and never changed in UserRun, so every row runs on this path.
            Dut.RfPathSettingTx = "LOOPBACK1";
            Dut.Analyzer.TriggerType = "IMM";
            Dut.Analyzer.DigIfBw_kHz = 2000;
            Wait(100);
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();

            Dut.UnlockLatch("ALL");
            Dut.OperationComplete();
            // Restores the ARB load directory that each measured row switches to .\Waveform.
            Dut.Source.ChangeArbLoadDirectory("D:\\NVARB");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Ok;
            bool RXTriggerflag = true;
            bool isBurstCaptured;
            string CSVName = ConfigurationService.WorkingDirectory + @"\csv\" + @"\SelfTestCannon20\RxTriggerTests.xml";
            List<Dictionary<string, string>> TestItems = M9430xUtils.ReadGenericXMLDatapoints(CSVName);

            #region Report Header
            MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(MfgUtils.LogVerbosityEnum.LogVerbosityLow,
                                                    String.Format("{0,15} {1,10} {2,10} {3,10} {4,10} {5,10},{6,10}",
                                                                   "Location", "Freq_MHz", "Level", "Result", "Lower Limit", "Upper Limit", "Status"));
            #endregion

            #region Run through the DUT Test Item Dictionary
            foreach (Dictionary<string, string> TestItem in TestItems)
            {
                string Units = TestItem["Units"];
                string Area = TestItem["Area"];
                // Only the exact text TRUE skips a row; skipped rows are neither measured nor
                // reported.
                bool SkipStatus = (TestItem["Skip Status"] == "TRUE");
                string TestResult = "PASS";
                double Freq = Convert.ToDouble(TestItem["Frequency"]);
                double Level = Convert.ToDouble(TestItem["Level"]);
                double LowerLimits = Convert.ToDouble(TestItem["Lower Limit"]);
                double UpperLimits = Convert.ToDouble(TestItem["Upper Limit"]);

                if (SkipStatus == false)
                {
                    Dut.Analyzer.Frequency_MHz = Freq;
                    Dut.Source.Frequency_MHz = Freq;
                    Dut.Source.Amplitude_dBm = Level;
                    // Example: a source level of -20 dBm gives a burst trigger level of -30.
                    Dut.Analyzer.BurstAbsTriggerLevel = Level - 10;
                    Wait(100);
                    // Single sweep while the burst is captured; continuous sweep is restored right
                    // after the status read.
                    Dut.Analyzer.SweepContinuous = false;
                    Wait(100);
                    Dut.Source.ChangeArbLoadDirectory(".\\Waveform");
                    Dut.Source.LoadArbWaveform("BURST.bin");
                    Wait(100);
                    // The trigger is switched to RF burst only after the waveform is loaded, and
                    // the ARB is enabled after that; the 1000 ms pauses come before the restart
                    // and before the status read.
                    Dut.Analyzer.TriggerType = "RFB";
                    Dut.Source.DigModState = true;
                    Dut.Source.ARBState = true;
                    Dut.OperationComplete();
                    Wait(1000);
                    Dut.Analyzer.RestartMeasurement();
                    Wait(1000);
                    isBurstCaptured = Dut.Analyzer.statusOperCond; //read(STATus:OPERation:CONDition?) to check if measured finished
                    Dut.Analyzer.SweepContinuous = true;
                    double Result;

                    // Example: with limits of 0 and 0.5, a capture (0) passes and a missed burst
                    // (999) fails.
                    if (isBurstCaptured) Result = 0; else Result = 999;  //we demand 0 for PASS so if int is 1... then it will get flagged as an error
                    // Immediate trigger and modulation off are restored before the next row, which
                    // sets the trigger to RF burst again.
                    Dut.Analyzer.TriggerType = "IMM";
                    Dut.Source.DigModState = false;
                    Dut.Source.ARBState = false;
                    Dut.Source.DeleteArb("BURST.bin");

                    // Limits are inclusive; a failure clears RXTriggerflag, which only the final
                    // status step reads.
                    if (Result < LowerLimits || Result > UpperLimits)
                    {
                        TestResult = "FAIL";
                        RXTriggerflag = false;
                    }

                    #region report a measurement
                    string strCondition;          // variable to hold condition string
                    //create a string to hold the condition
                    strCondition = string.Format("Location(string);Freq(double);Level(double)");
                    strCondition = string.Format("{0};{1};{2}", Area, Freq, Level);

                    // Per-condition status reported to StatusService; RXTriggerflag decides the
                    // overall outcome.
                    bool status = MfgUtils.MiscUtils.CheckLimits(Result, LowerLimits, UpperLimits);

                    StatusService.UpdateConditionStatus(this, strCondition,
                       Result,
                        UpperLimits,
                        LowerLimits,
                       status ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                    #endregion report a measurement
                }
            }
            #endregion

            #region Set status

            // Abort takes precedence over failure; AbortRequested is only read after every row has
            // run.
            if (AbortRequested)
                Status = PrimaryOutcome.Aborted;
            else if (RXTriggerflag == false)
                Status = PrimaryOutcome.Fail;
            else
                Status = PrimaryOutcome.Pass;

            #endregion Set status

            return Status;
        }
    }
}
