/*
 * Measures modulator envelope ripple for each row of the ModulatorEnvelopeTest.xml datapoint file.
 * UserSetup resets the transceiver and leaves the source on at a fixed starting state. For every
 * row not marked skipped, UserRun tunes the source, plays the row's ARB waveform with digital
 * modulation on and samples an ABUS detection node ten times. It turns the spread of those samples
 * into a percentage of their mean, checks it against the row's limits and reports each measured
 * row to StatusService. The overall outcome is Aborted, Fail or Pass in that order of precedence,
 * and UserCleanup unlocks latches, resets, and points ARB loading back at D:\NVARB.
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
using System.Linq;
using MfgUtils = Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Summary description for Cannon20ModulatorEnvelopeTest.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(2700, "Source Modulator Envelope Tests", OperationTypeEnum.ConstructorDriver, OperationRecoverTypeEnum.ReExecutable)]
    public class Cannon20ModulatorEnvelopeTests : Cannon20M9430xSelfTestBase
    {
        public Cannon20ModulatorEnvelopeTests(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon20ModulatorEnvelopeTests()
        {
        }

        /// <summary>
        /// Blocks the calling thread; used to give the hardware time to settle between steps.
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
            Dut.Source.Frequency_MHz = 380;
            Dut.Source.Amplitude_dBm = -100;
            Dut.WriteLatch("Source RfControl-OutputChannel", 0x8);
            Dut.Source.RFState = true;
            // UserRun never writes this latch again, so the IQ drive level set here applies to
            // every row.
            Dut.WriteLatch("Source IQDriveLevel_nmdB", 15000);
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();

            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            // Undoes the switch to .\Waveform that each measured row makes in UserRun.
            Dut.Source.ChangeArbLoadDirectory("D:\\NVARB");
        }


        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Ok;
            bool passFail = true;

            string CSVName = ConfigurationService.WorkingDirectory + @"\csv\" + @"\SelfTestCannon20\ModulatorEnvelopeTest.xml";
            // Each dictionary is one row keyed by column name; the indexer reads below throw
            // KeyNotFoundException if a column is absent.
            List<Dictionary<string, string>> TestItems = M9430xUtils.ReadGenericXMLDatapoints(CSVName);

            #region Report Header
            MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(MfgUtils.LogVerbosityEnum.LogVerbosityLow,
                                                    String.Format("{0,20},{1,8},  {2,10}, {3,12}, {4,8}, {5,8},{6,10},{7,10}", 
                                                                   "Location", "ARB", "Frequency", "Result", "Lower Limit", "Upper Limit", "Unit", "Status"));
            #endregion

            #region Run through the DUT Test Item Dictionary
            foreach (Dictionary<string, string> TestItem in TestItems)
            {
                string DetectionNode = TestItem["Detection Node"];
                string Units = TestItem["Units"];
                string Area = TestItem["Area"];
                string ARB = TestItem["ARB"];
                // The comparison is exact and case-sensitive: only the text TRUE skips a row, so
                // "true" or "True" runs it.
                bool SkipStatus = (TestItem["Skip Status"] == "TRUE");

                string TestResult = "PASS";
                double SetFrequency = Convert.ToDouble(TestItem["Frequency"]);
                double LowerLimits = Convert.ToDouble(TestItem["Lower Limits"]);
                double UpperLimits = Convert.ToDouble(TestItem["Upper Limits"]);
                double[] DiffRimResult = new double[10];

                #region Read all value from ECAL
                // A skipped row is neither measured nor reported and leaves passFail untouched.
                if (SkipStatus == false)
                {
                    Dut.Source.Frequency_MHz = SetFrequency;
                    Dut.WriteLatch("Source RfAtten-ATT1", 0x8);
                    Dut.WriteLatch("Source RfAtten-ATT2", 0x8);

                    Dut.Source.ChangeArbLoadDirectory(".\\Waveform");
                    Dut.Source.LoadArbWaveform(ARB);
                    // The pauses after loading (500 ms) and after enabling modulation and ARB
                    // (1000 ms) both come before the first sample, so readings are taken with the
                    // waveform running.
                    Wait(500);
                    Dut.Source.DigModState = true;
                    Dut.Source.ARBState = true;
                    Wait(1000);
                    for (int i = 0; i < 10; i++)
                    {
                        DiffRimResult[i] = Math.Round(Dut.ReadAbus(DetectionNode, 1, 0, 0), 6);
                    }
                    // Peak-to-peak spread as a percentage of the mean, rounded to three places.
                    // Example: samples between 0.98 and 1.02 with mean 1.00 give 100 * 0.04 / 1.00
                    // = 4.000.
                    double Result = Math.Round(100 * (DiffRimResult.Max() - DiffRimResult.Min()) / DiffRimResult.Average(), 3);
                    // Deleted right after sampling so each row loads its own waveform fresh.
                    Dut.Source.DeleteArb(ARB);
                    // Limits are inclusive: a result equal to either limit passes.
                    if (Result < LowerLimits || Result > UpperLimits)
                    {
                        TestResult = "FAIL";
                        passFail = false;
                    }

                    #region report a measurement
                    string strCondition;          // variable to hold condition string

                    //create a string to hold the condition
                    strCondition = string.Format("Location(string);ARB(string);Freq(double)");
                    strCondition = string.Format("{0};{1};{2}", Area, ARB, SetFrequency);

                    // passFail drives the overall outcome, while this check sets the per-condition
                    // status sent to StatusService.
                    bool status = MfgUtils.MiscUtils.CheckLimits(Result, LowerLimits, UpperLimits);

                    StatusService.UpdateConditionStatus(this, strCondition,
                       Result,
                        UpperLimits,
                        LowerLimits,
                       status ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                    #endregion report a measurement
                }
                #endregion Read all value from ECAL
            }
            #endregion

            #region Set status

            // AbortRequested is only read here, after every row has run.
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
