/*
 * Measures the largest spur near each frequency listed in RxSpurCheckTest.xml using the analyzer's
 * IQ spectrum marker. UserSetup turns auto-ranging off, presets the instrument and puts the
 * analyzer in single-sweep mode. UserRun then configures markers and 20-point averaging once. Row
 * by row, it selects the receive port and sets a 10 MHz span, 200 Hz resolution bandwidth, a -40
 * dBm reference level and the AIF attenuation for that port and frequency; it then tunes, restarts
 * the measurement, peaks the marker and reads the marker's amplitude and frequency. Each amplitude
 * is checked against the row's limits, logged and reported to StatusService, and Status starts at
 * Pass and is lowered to Fail or Aborted by individual rows.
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
    /// Summary description for Cannon2200Rx_Spur_A_Test.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(3500, "Rx Spur Check Test", OperationTypeEnum.ConstructorDriver, OperationRecoverTypeEnum.ReExecutable)]
    public class Cannon20RxSpurCheckTests : Cannon20M9430xSelfTestBase
    {
        public Cannon20RxSpurCheckTests(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public Cannon20RxSpurCheckTests()
        {
        }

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

            // The system preset and PresetUser run first and the remaining settings after them, so
            // those settings are what the test starts from.
            Dut.Analyzer.AutoRange = false;
            Dut.UnlockLatch("ALL");
            Dut.WriteDevice(":SYSTem:PRESet");
            PresetUser();

            Dut.WriteDevice(":INIT:CONT OFF");
            Dut.OperationComplete();
            ReadAIFATT();
            Dut.WriteLatch("Receiver_UseShiftIF", 1);
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();


            Dut.UnlockLatch("ALL");
            Dut.Reset();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {

            #region setup Variable
            // bstopflag and bvaliditemflag govern the outer and inner do-while loops; both stay
            // false in this method, so each loop body runs once.
            bool bstopflag = false;
            bool bvaliditemflag = false;
            bool bfail = false;
            int iport = 0;
            int iprevport = -1;
            int iAIFATT = 0;
            double dfcenter;
            double dSpecinaAmp;
            double dLowerLimit;
            double dUpperLimit;
            double dspurfreq;
            // Analyzer span for every measurement, passed with the unit "MHz".
            double dspecterm = 10;
            string strReportline;
            string strResultline;
            #endregion

            #region Fileseting
            string CSVName = ConfigurationService.WorkingDirectory + @"\csv\" + @"\SelfTestCannon20\RxSpurCheckTest.xml";
            // Rows are read without a skip column; every row is measured unless an abort has been
            // requested.
            List<Dictionary<string, string>> TestItems = M9430xUtils.ReadGenericXMLDatapoints(CSVName);
            #endregion Fileseting

            #region Test Call out
            do
            {
                // Pass is the starting point: a failing row sets Fail and an abort sets Aborted,
                // and nothing later in the pass sets Pass again, so a later Aborted replaces an
                // earlier Fail.
                Status = PrimaryOutcome.Pass;      //reset to pass
                bvaliditemflag = false;
                iport = 0;

                #region Header

                #region report
                // Three header lines (column names, units, then dashes) in fixed widths that match
                // the result lines built below.
                strReportline = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Receive", "Frequency", "AIFATT", "SpurFreq", "TestResult  LL        UL           Result");
                MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(MfgUtils.LogVerbosityEnum.LogVerbosityLow, strReportline);
                strReportline = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "Port", "(MHz)", "(dB)", "(MHz)", "(dBm)       (dBm)       (dBm)   ");
                MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(MfgUtils.LogVerbosityEnum.LogVerbosityLow, strReportline);
                strReportline = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}| {4}", "----", "----", "----", "----", "-----------------------");
                MfgUtils.LoggingUtils.WriteTextBasedOnVerbosity(MfgUtils.LogVerbosityEnum.LogVerbosityLow, strReportline);
                #endregion report

                #region Analyzer Setting before test
                Dut.WriteDevice(":TRACe:SPECtrum:STRace OFF");
                Dut.OperationComplete();
                // Peak threshold is turned off both before and after enabling the marker.
                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");
                Dut.OperationComplete();

                setIQAnalyzerMarkerON();
                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");
                Dut.OperationComplete();

                // Continuous sweep is off, so each measurement below is started explicitly by
                // RestartMeasurement and averaged over 20 sweeps.
                Dut.WriteDevice(":INIT:CONT OFF");
                Dut.OperationComplete();
                setIQAnalyzerAverageNum(20);
                setIQAnalyzerAverageOn(true);

                // gets analyzer ready to take test
                Dut.WriteDevice("CALC:SPEC:MARK:TRAC ASP");
                Dut.OperationComplete();
                #endregion Analyzer Setting before test
                #endregion Header

                foreach (Dictionary<string, string> TestItem in TestItems)
                {
                    // int.Parse and double.Parse use the current culture and throw FormatException
                    // on malformed values.
                    iport = int.Parse(TestItem["ReceivePort"]);
                    dfcenter = double.Parse(TestItem["Frequency(MHz)"]);
                    dLowerLimit = double.Parse(TestItem["Lower Limits"]);
                    dUpperLimit = double.Parse(TestItem["Upper Limits"]);

                    // Checked per row, so an abort raised during a row lets that row finish and
                    // skips the rest.
                    if (!bfail && !AbortRequested) // stop the run if fail or abort
                    {
                        do
                        {
                            if (iprevport != iport) // reconfig reference level only if the port change
                            {

                                // TransferTxPort maps the file's port number before both the port
                                // selection and the receiver reference setup.
                                setReceivePort(TransferTxPort(iport));
                                Dut.OperationComplete();
                                setReceiverToReferenceState(TransferTxPort(iport));  // to set the right receiver based on Port setting
                            }

                            #region analyzer Setting before measure
                            // These settings are reapplied for every row, so one row's values
                            // never depend on the row before.
                            setIQAnalyzerSpan(dspecterm, "MHz");
                            Dut.OperationComplete();
                            setIQAnalyzerResBandwidth(200.0, "Hz");
                            Dut.OperationComplete();
                            setIQAnalyzerReferenceLevel(-40, "dBm");
                            Dut.OperationComplete();
                            // Attenuation is looked up from the mapped port and the row's centre
                            // frequency; boardversion is passed through to the setter.
                            setDCAtten_Allversion(iGetAIFATT(TransferTxPort(iport), dfcenter), boardversion);
                            #endregion analyzer Setting before measure

                            #region Measure
                            Dut.Analyzer.Frequency_MHz = dfcenter;
                            Dut.OperationComplete();
                            // The measurement is restarted only after tuning completes, and the
                            // marker is moved to the peak before amplitude (dBm) and frequency
                            // (MHz) are read.
                            Dut.Analyzer.RestartMeasurement();
                            Dut.OperationComplete();
                            setIQAnalyzerMarkerToPeak();
                            dSpecinaAmp = readIQAnalyzerMarkerAmplitude("dBm");
                            dspurfreq = readIQAnalyzerMarkerFrequency("MHz");
                            // Reads back the attenuation in effect for the report line, rather
                            // than the value requested above.
                            iAIFATT = readDCAifAtt_P15();        // realtime AIF are
                            #endregion Measure

                            #region Measure Report
                            // Example: port 1, centre 1000, AIFATT 10 and spur 1000.5 format as
                            // "1", "1000.00", "10.00" and "1000.50", each padded to 10 characters;
                            // the integer AIFATT still gets two decimals from F2.
                            strResultline = String.Format("{0,-10}{1,-10:F2}{2,-10:F2}{3,-10:F2}| ", iport, dfcenter, iAIFATT, dspurfreq);
                            // Limits are inclusive; a value outside them adds FAIL to the line and
                            // lowers Status to Fail.
                            if (dSpecinaAmp >= dLowerLimit && dSpecinaAmp <= dUpperLimit)
                            {
                                strReportline = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", strResultline, dSpecinaAmp, dLowerLimit, dUpperLimit);
                            }
                            else
                            {
                                strReportline = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", strResultline, dSpecinaAmp, dLowerLimit, dUpperLimit);
                                Status = PrimaryOutcome.Fail;
                            }
                            #endregion Measure Report

                        #region report a measurement
                                string strCondition;          // variable to hold condition string
     
                                //create a string to hold the condition
                                strCondition = string.Format("Receive Port(string);Frequency(double);AIFATT(double);SpurFreq(double)");
                                // Same fields and formatting as the report line, separated by
                                // semicolons.
                                strCondition = string.Format("{0};{1:F2};{2:F2};{3:F2}", iport, dfcenter, iAIFATT, dspurfreq );

                                // This decides only the per-condition status sent to
                                // StatusService; the overall Status is set separately above.
                                bool status = MfgUtils.MiscUtils.CheckLimits(dSpecinaAmp, dLowerLimit, dUpperLimit);

                                StatusService.UpdateConditionStatus(this, strCondition, 
                                   dSpecinaAmp,
                                    dUpperLimit,
                                    dLowerLimit,
                                   status ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                         #endregion report a measurement

                            // Set after the row has been reported, so an aborted row still appears
                            // in the results.
                            if (AbortRequested) //abort
                                Status = PrimaryOutcome.Aborted;
                        } while (bvaliditemflag);
                    }
                }
            } while (bstopflag);
            #endregion Test Call out

            // Pass unless a row failed or an abort was seen.
            return Status;
        }
    }
}
