/*
 * Runs a receiver spur check driven by rows read from RxSpurCheckTest.xml. UserSetup presets the
 * analyzer, switches it to single-shot triggering, calls ReadAIFATT and sets the shift-IF latch.
 * UserRun then handles one row at a time: it selects the receive port, sets span, resolution
 * bandwidth, reference level, attenuation and center frequency, and restarts the measurement. It
 * then reads the peak marker's amplitude and frequency, logs them and reports them against the
 * row's limits. UserCleanup unlocks all latches and resets the DUT.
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
    using Agilent.CalTest.ModuleCommon.Cells;
    using Agilent.Etms.Drivers;


    //Class to provide RX Spur Check Test for M9430x selftest module
    [CalTestAlgorithm(1500, "Rx Spur Check Test", OperationTypeEnum.SingleUser, OperationRecoverTypeEnum.SingleUser)]
    [DesignerCategory("Code")]
    public class RxSpurCheckTests : M9430xSelfTestBase
    {
        #region Constructors
        public RxSpurCheckTests(IContainer container)
            : base(container)
        { }

        public RxSpurCheckTests()
            : base()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Blocks the calling thread for mSecond milliseconds through Thread.Sleep.
        /// </summary>
        public void Wait(int mSecond)
        {
            Thread.Sleep(mSecond);
        }
        #endregion


        #region Test Assemble Metho
        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        #endregion

        #region UserSetup Method Implementation

        /// <summary>
        /// Base setup runs first. Auto-ranging is turned off before the preset and PresetUser, and
        /// the analyzer is put into single-shot mode (:INIT:CONT OFF) before ReadAIFATT and the
        /// shift-IF latch write. This is why UserRun has to restart each measurement explicitly.
        /// </summary>
        protected override void UserSetup()
        {

            base.UserSetup();
            Dut.Analyzer.AutoRange = false;
            Dut.UnlockLatch("ALL");
            Dut.WriteDevice(":SYSTem:PRESet");
            PresetUser();

            Dut.WriteDevice(":INIT:CONT OFF");
            Dut.OperationComplete();
            ReadAIFATT();
            Dut.WriteLatch("Receiver_UseShiftIF", 1);

        }

        #endregion

        #region UserCleanup Method Implementation
        /// <summary>
        /// Base cleanup runs first, then every latch is unlocked before Dut.Reset.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
            Dut.UnlockLatch("ALL");

            Dut.Reset();
        }
        #endregion


        #region RF Power Calibration, User Run

        /// <summary>
        /// Status is reset to Pass at the start of the pass and only moves to Fail or Inconclusive
        /// inside the row loop. If AbortRequested is already set before the first row, no row is
        /// measured and the method returns Pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {

            bool bTestDone = false;
            bool bLoopCheckFreq = false;
            bool bLoopCheckAif = false;
            bool bCurrentTest = false;
            int portNO = 0;
            int allPortNo = -1;
            double freq;
            double LL;
            double UL;
            // The span is given in MHz because setIQAnalyzerSpan is called with the "MHz" unit.
            double span = 10; // 10 Mhz
            double spurFreq;
            int aifatt;
            double measurement;
            double plusFreq;
            double minusFreq;

            // The XML lives under the working directory's csv folder. Each row must supply
            // ReceivePort, Frequency(MHz), Lower Limits and Upper Limits.
            string commStr = ConfigurationService.WorkingDirectory + "\\csv\\" + "RxSpurCheckTest.xml";
            List<Dictionary<string, string>> checkInfo = M9430xUtils.ReadGenericXMLDatapoints(commStr);

            // bLoopCheckFreq stays false, so this outer loop makes exactly one pass over the rows.
            do
            {
                Status = PrimaryOutcome.Pass;
                bTestDone = false;

                // The header uses four left-aligned 10-character columns, then a bar, to match the
                // per-row text built later.
                string tempstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Receive", "Frequency", "AIFATT", "SpurFreq", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, tempstr);
                tempstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Port", "(MHz)", "(dB)", "(MHz)", "(dBm)       (dBm)       (dBm)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, tempstr);
                tempstr = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, tempstr);
                Dut.WriteDevice(":TRACe:SPECtrum:STRace OFF");
                Dut.OperationComplete();
                //set analyzer marker
                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");
                Dut.OperationComplete();
                setIQAnalyzerMarkerON();

                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");
                Dut.OperationComplete();


                //set average number
                Dut.WriteDevice(":INIT:CONT OFF");
                Dut.OperationComplete();
                // Sets the trace average count to 20 and turns averaging on once, before any row
                // is measured.
                setIQAnalyzerAverageNum(20);
                setIQAnalyzerAverageOn(true);


                Dut.WriteDevice("CALC:SPEC:MARK:TRAC ASP");
                Dut.OperationComplete();


                // Int32.Parse and double.Parse use the current culture. A missing key throws
                // KeyNotFoundException, and a malformed number throws FormatException.
                foreach (Dictionary<string, string> setting in checkInfo)
                {
                    //read variables
                    portNO = Int32.Parse(setting["ReceivePort"]);
                    freq = double.Parse(setting["Frequency(MHz)"]);
                    LL = double.Parse(setting["Lower Limits"]);
                    UL = double.Parse(setting["Upper Limits"]);
                    // Once an abort has been seen, the remaining rows are still parsed but not
                    // measured. bTestDone never becomes true here.
                    if ((!bTestDone) && (!AbortRequested))
                    {


                        // bLoopCheckAif stays false, so each row is measured once.
                        do
                        {

                            // allPortNo holds -1 throughout, so the port is reconfigured for every
                            // row unless a row's port number is -1.
                            if (allPortNo != portNO)
                            {

                                // set receive port 
                                setReceivePort(TransferTxPort(portNO));
                                Dut.OperationComplete();

                                // Both port calls go through TransferTxPort, so the XML port
                                // number is mapped before it reaches the DUT.
                                setReceiverToReferenceState(TransferTxPort(portNO));
                            }

                            setIQAnalyzerSpan(span, "MHz");


                            Dut.OperationComplete();


                            // The resolution bandwidth is 200 Hz and the reference level is -40
                            // dBm. Each setting is followed by OperationComplete before the next
                            // step.
                            setIQAnalyzerResBandwidth(200.0, "Hz");
                            Dut.OperationComplete();


                            setIQAnalyzerReferenceLevel(-40, "dBm");
                            Dut.OperationComplete();


                            // The attenuation comes from iGetAIFATT for the mapped port and this
                            // row's frequency, and is applied together with boardversion. It is
                            // set before the center frequency and the restart.
                            setDCAtten_Allversion(iGetAIFATT(TransferTxPort(portNO), freq), boardversion);
                            Dut.Analyzer.Frequency_MHz = freq;
                            Dut.OperationComplete();
                            Dut.Analyzer.RestartMeasurement();
                            Dut.OperationComplete();
                            setIQAnalyzerMarkerToPeak();
                            // The marker is moved to the peak first, so both the amplitude in dBm
                            // and the frequency in MHz describe the largest signal in the 10 MHz
                            // span.
                            measurement = readIQAnalyzerMarkerAmplitude("dBm");



                            spurFreq = readIQAnalyzerMarkerFrequency("MHz");

                            // The attenuation reported is read back from the DUT, not the value
                            // that was requested. An int formatted with F2 prints as, for example,
                            // 12.00.
                            aifatt = readDCAifAtt_P15();

                            #region datalogging 
                            tempstr = string.Format("{0,-10}{1,-10:F2}{2,-10:F2}{3,-10:F2}| ",
                                portNO, freq, aifatt, spurFreq);


                            // Both limits are inclusive. With LL -90 and UL -60, a reading of -60
                            // passes, while -59.9 gets FAIL appended and sets Status to Fail.
                            if (((measurement >= LL) && (measurement <= UL)))
                            {
                                tempstr = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", tempstr, measurement, LL, UL);
                            }
                            else
                            {
                                tempstr = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", tempstr, measurement, LL, UL);
                                Status = PrimaryOutcome.Fail;
                            }

                            // The location tells the Results subsystem where to put this measurement in the UI.
                            string location = string.Format("Receive Port(string);Frequency(double);AIFATT(double);SpurFreq(double)");

                            // The fields line up with the four location columns, for example
                            // "1;2400.00;12.00;2401.37".
                            string value = string.Format("{0};{1:F2};{2:F2};{3:F2}", portNO, freq, aifatt, spurFreq);



                            // CheckLimits decides the per-row status sent to StatusService. The
                            // comparison above decides the overall Status.
                            bool passStatus = MiscUtils.CheckLimits(measurement, LL, UL);
                            StatusService.UpdateConditionStatus(this,
                                                                value,
                                                                measurement,
                                                                UL,
                                                                LL,
                                                                (passStatus == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                            #endregion datalogging

                            // An abort marks the run Inconclusive. The row-loop condition then
                            // skips all remaining rows, so that status is what gets returned.
                            if (AbortRequested)
                                Status = PrimaryOutcome.Inconclusive;

                        } while (bLoopCheckAif);
                    }
                }
            } while (bLoopCheckFreq);

            return Status;
        }

        #endregion



    }
}
