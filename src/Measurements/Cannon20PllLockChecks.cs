/*
 * Checks PLL lock across frequency ranges listed in REG_VAL_CHK.xml. For each row not marked
 * skipped, UserRun steps through five evenly spaced frequencies from the start to the stop value,
 * tuning the analyzer when the row's Area starts with "DC" and the source otherwise. At each point
 * it waits for the matching shadow register read to finish and then reads the row's detection
 * latch. A nonzero latch value or a poll timeout ends the sweep and records that frequency as the
 * error frequency. That value is reported against fixed limits of -0.5 to 0.5, so zero, meaning no
 * failure, passes; UserSetup resets the transceiver and presets analyzer mode before any row runs.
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
    /// Summary description for Cannon20PLLLockchecks.
    /// </summary>
    [CalTestAlgorithmAttribute(2200, "PLL Lock Check Self Test", OperationTypeEnum.ConstructorDriver, OperationRecoverTypeEnum.ReExecutable)]
    [DesignerCategory("Code")]
    public class Cannon20PllLockChecks : Cannon20M9430xSelfTestBase
    {
        public Cannon20PllLockChecks(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon20PllLockChecks()
        {
        }

        /// <summary>
        /// Blocks the calling thread; the polling loops below use it as a 10 ms tick.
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
            Dut.Source.Frequency_MHz = 1000;
            Dut.Source.Amplitude_dBm = -100;
            Dut.Source.RFState = true;
            Dut.Analyzer.ModePreset();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();


            Dut.UnlockLatch("ALL");
            // Cleanup writes the transceiver reset latch but, unlike UserSetup, does not call
            // Dut.Reset.
            Dut.WriteLatch("Source ResetTransceiver", 1);

        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Ok;
            bool passFail = true;
            double freqSet;
            double ErrFreq;
            // Limits for ErrFreq: the 0.0 written for a row with no failure passes, and any
            // failing frequency above 0.5 MHz in magnitude falls outside them and fails.
            double llERRFreq = -0.5;
            double ulERRFreq = 0.5;
            string CSVName = ConfigurationService.WorkingDirectory + @"\csv\" + @"\SelfTestCannon20\REG_VAL_CHK.xml";
            List<Dictionary<string, string>> TestItems = M9430xUtils.ReadGenericXMLDatapoints(CSVName);

            #region Report Header
            MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(MfgUtils.LogVerbosityEnum.LogVerbosityLow,
                                                    String.Format("{0,29}, {1,9}, {2,10}, {3,40},{4,14},{5,14}", "Location", "Start Freq", "Stop Freq", "Node", "Err Frequency", "Status"));
            #endregion

            #region Run through the DUT Test Item Dictionary
            foreach (Dictionary<string, string> TestItem in TestItems)
            {
                string DetectionNode = TestItem["Detection Node"];
                string Units = TestItem["Units"];
                string Area = TestItem["Area"];
                bool SkipStatus = (TestItem["Skip Status"] == "TRUE");
                string TestResult = "PASS";
                double StartFreq = Convert.ToDouble(TestItem["Start Freq"]);
                double StopFreq = Convert.ToDouble(TestItem["Stop Freq"]);
                bool PLLTest = true;
                // Reset per row so a failure frequency from an earlier row is not reported again.
                ErrFreq = 0.0;
                if (SkipStatus == false)
                {
                    // Five points at quarter steps, ends included. Example: start 1000, stop 2000
                    // gives 1000, 1250, 1500, 1750 and 2000; if start equals stop, all five points
                    // are the same frequency.
                    for (int i = 0; i <= 4; i++)
                    {
                        freqSet = StartFreq + i * (StopFreq - StartFreq) * 0.25;
                        // Reset for every point so each shadow read gets its own full poll budget.
                        int iPolls = 0;

                        //Setup source here
                        if (Area.StartsWith("DC"))
                        {
                            Dut.Analyzer.Frequency_MHz = freqSet;

                            #region wait for language command complete
                            // Kick a register read and poll every 10 ms until the shadow copy is
                            // no longer busy, so the lock latch read below reflects the new
                            // frequency. After one second a copy still busy counts as unlocked.
                            Dut.WriteLatch("Receiver Command2-SlugRegRead", 0x1);
                            // Because && short-circuits, iPolls only counts up while the busy
                            // latch still reads 1; it reaches 100 only when the hundredth check
                            // was still busy, which is the timeout the lock test below looks for.
                            do
                            {
                                Wait(10);
                            }
                            while (Dut.ReadLatch("Receiver Status-SlugShadowBusy") == 1 && ++iPolls < 100);
                            #endregion wait for language command complete
                        }
                        else
                        {
                            Dut.Source.Frequency_MHz = freqSet;

                            #region wait for language command complete
                            // Same kick-and-poll sequence as the receiver branch, using the source
                            // register latches.
                            Dut.WriteLatch("Source Command-SlugRegRead", 0x1);
                            do
                            {
                                Wait(10);
                            }
                            while (Dut.ReadLatch("Source Status-SlugShadowBusy") == 1 && ++iPolls < 100);
                            #endregion wait for language command complete
                        }
                        Dut.OperationComplete();
                        // The detection node is read only after OperationComplete, once the tuning
                        // and poll for this point are done.
                        double ReadData = Dut.ReadLatch(DetectionNode);
                        PLLTest = true;
                        // Any nonzero latch value counts as unlocked, as does a shadow read that
                        // never finished.
                        if (ReadData != 0 || iPolls == 100)
                        {
                            PLLTest = false;
                        }
                        if (PLLTest != true)
                        {
                            ErrFreq = freqSet;
                            // The first unlocked point ends the sweep; later points of the row are
                            // not tested, and ErrFreq keeps this point's frequency.
                            break;
                        }
                    }
                    if (PLLTest == false)
                    {
                        TestResult = "FAIL";
                        passFail = false;
                    }

                    #region report a measurement
                    string strCondition;          // variable to hold condition string

                    //create a string to hold the condition
                    strCondition = string.Format("Location(string);Sta_Freq(double);Stp_Freq(double);Node(string)");
                    // The format string ends with a space, so the node field in the condition
                    // carries a trailing blank.
                    strCondition = string.Format("{0};{1};{2};{3} ", Area, StartFreq, StopFreq, DetectionNode);

                    // Per-condition status comes from ErrFreq against the fixed limits; passFail,
                    // set above, decides the overall outcome.
                    bool status = MfgUtils.MiscUtils.CheckLimits(ErrFreq, llERRFreq, ulERRFreq);

                    StatusService.UpdateConditionStatus(this, strCondition,
                       ErrFreq,
                        ulERRFreq,
                        llERRFreq,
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
            else if (passFail == false)
                Status = PrimaryOutcome.Fail;
            else
                Status = PrimaryOutcome.Pass;

            #endregion Set status

            return Status;
        }
    }
}
