/*
 * Defines two self-test measurements for the M9430x. LoopbackSrLatchTestsStore runs its inherited
 * loopback latch test with the single argument "Store". TxSpurCheckTests reads its test rows from
 * an XML table. For each row it tunes source and analyzer to the row's frequency and amplitude and
 * measures the carrier peak. It then finds the strongest spur and reports spur minus carrier in
 * dBc against the row's limits. UserSetup presets the device before any row runs, UserRun
 * reconfigures ports only when the transmit/receive pair differs from the previous row, and
 * UserCleanup unlocks, resets and presets again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;


using Agilent.CalTest.Common;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.TMFramework.Common;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.MeasurementTree;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TestMethods.ComponentModel;

using Agilent.CalTest.ModuleCommon;

using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    #region LoopbackLatch
    /// <summary>
    /// Only UserRun changes behaviour here; the other lifecycle overrides just forward to the
    /// inherited test.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(1156, "Loopback Source Test(Latch) Store")]
    public class LoopbackSrLatchTestsStore : LoopbackSrLatchTests
    {
        public LoopbackSrLatchTestsStore(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public LoopbackSrLatchTestsStore()
            : base()
        {
        }
        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            // The caller's arguments are discarded and replaced with a one-element array holding
            // "Store", so the base test always runs in that mode.
            vars = new object[1] { "Store"};
            base.UserRun(vars);
            // The base call's return value is ignored; the outcome returned is Status as the base
            // run left it.
            return Status;

        }
    }

    #endregion LoopbackLatch


    /// <summary>
    /// Checks transmitter spurs row by row from TxSpurCheckTest.xml, comparing the strongest
    /// non-carrier peak with the carrier peak and recording each row's dBc value as a condition
    /// status.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(1600, "Tx Spur Check Test")]
    public class TxSpurCheckTests : M9430xSelfTestBase
    {
        /// <summary>
        /// Frequencies in Hz; IsSpursContains matches a spur against each of them within ±5 MHz.
        /// </summary>
        List<double> mHarmonic = new List<double>();

        public TxSpurCheckTests(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public TxSpurCheckTests()
            : base()
        {
        }

        /// <summary>
        /// Blocks the calling thread for mSecond milliseconds.
        /// </summary>
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        /// <summary>
        /// Autorange is turned off and all latches unlocked before the preset. Continuous
        /// measurement is then switched off, so later readings come only from explicit
        /// RestartMeasurement calls. The receiver latch is written last.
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
            Dut.WriteLatch("Receiver_UseShiftIF", 1);           //Receiver_UseShiftIF = on

            readTxStatusTableDataToArray();
        }

        /// <summary>
        /// Leaves the instrument unlocked, reset, with the transceiver reset latch written, and
        /// preset to the user state.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
            Dut.UnlockLatch("ALL");
            Dut.Reset();
            Dut.WriteLatch("Source ResetTransceiver", 1);       //Reset
            Dut.WriteDevice(":SYSTem:PRESet");
            PresetUser();
            Dut.OperationComplete();

        }

        /// <summary>
        /// Returns Pass unless a row's spur-to-carrier difference exceeds its upper limit (Fail) or
        /// an abort was requested after the last finished row (Abort).
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Neither flag is set true in this method, so the outer loop runs one pass and the
            // inner loop runs once per row.
            bool abortCheck = false, abortRun = false;
            string strLogMessage;
            int iTxPort, iRxPort;
            double dFreq, dLowerLimit, dUpperLimit, dSpursFreq, dAmplMinusOffsetFreq, dMeasAmpl, dAmpl;
            double dAmplPlusOffsetFreq, dLastSpursFreq;
            int iNearbySpur = -1;
            // Starting at -1 makes the first row always take the port-configuration branch, unless
            // a row names port -1.
            int iOldTxPort = -1, iOldRxPort = -1;
            // Spans below are passed to setIQAnalyzerSpan in MHz, so 0.0005 is 500 Hz and
            // dOffsetBw is 200 Hz.
            double dBw = 0.0005;          //default standard.
            double dOffsetBw = 0.0002;      //used when >frequency and <frequency
            // Offset in MHz, 125 Hz, at which the two narrow side windows are centred for
            // near-carrier spurs.
            double dSpurFreqOffset = 0.000125;
            double dOffsetMZ = 20;
            int iProtectDistance = 1;
            // Default wide span in MHz for rows outside the 600–800 MHz and 3400–3800 MHz bands.
            double dAnalyzerOffsetSpan = 160;
            double dSpursRBW = 1438.5;
            // Half-width in MHz of the band around the carrier that the far-spur peak search
            // skips.
            double dSPAN_TimeDomainGateWidth = 2;
            // Zero centres the excluded band exactly on the carrier frequency.
            double dlineup_IQOffsetFreq = 0;
            Dictionary<double, double> mHarmonicCheckList = new Dictionary<double, double>();

            // Despite the csv folder, the file is read as the XML datapoint layout; each row
            // becomes a dictionary keyed by the column names parsed below.
            string csvPath = ConfigurationService.WorkingDirectory + "\\csv\\TxSpurCheckTest.xml";
            List<Dictionary<string, string>> tTxSpurCheckTest = M9430xUtils.ReadGenericXMLDatapoints(csvPath);

            do
            {
                Status = PrimaryOutcome.Pass;
                abortCheck = false;

                // Each processed row calls IncrementProgress once, so the bar completes when every
                // row has run.
                SetProgressBarTotalSteps(tTxSpurCheckTest.Count);

                strLogMessage = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}| {7}", "Transmit", "Receive", "Frequency", "Amplitude", "SpursFreq", "SpursAmpl", "IsNearBySpur", "TestResult  LL        UL           Result");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLogMessage);
                strLogMessage = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}| {7}", "Port", "Port", "(MHz)", "(dBm)", "(OffsetMHz)", "(dBm)", "", "(dBc)       (dBc)       (dBc)   ");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLogMessage);
                strLogMessage = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}| {7}", "----", "----", "----", "----", "----", "----", "----", "-----------------------");
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Debug, strLogMessage);

                // Averaging and marker settings are applied here and again after every preset in
                // the port-change branch, because the preset clears them.
                Dut.WriteDevice(":TRACe:SPECtrum:STRace OFF");
                Dut.WriteDevice(":SENSe:SPECtrum:AVERage:STATe ON");
                setIQAnalyzerAverageNum(5);
                Dut.OperationComplete();

                setIQAnalyzerMarkerTraceToSpectrumAverage();
                setIQAnalyzerMarkerON();
                // With threshold and excursion off, peak search considers every peak on the
                // averaged trace.
                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");
                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe OFF");
                Dut.OperationComplete();

                Dut.WriteDevice("OUTP ON");
                Dut.OperationComplete();

                // Analyzer settings with 20 averages need a longer wait than default for
                // operation-complete queries.
                Dut.TimeOut_ms = 10000;  //10s

                //
                //  Check the all tests inside TxSpurCheckTest.xml
                //
                foreach (Dictionary<string, string> tSepcificTest in tTxSpurCheckTest)
                {
                    // A missing column throws KeyNotFoundException and a malformed number throws
                    // FormatException, ending the whole run; numbers parse with the current
                    // culture.
                    iTxPort = Int32.Parse(tSepcificTest["TransmitPort"]);
                    iRxPort = Int32.Parse(tSepcificTest["ReceivePort"]);
                    dFreq = Double.Parse(tSepcificTest["Frequency(MHz)"]);
                    dAmpl = Double.Parse(tSepcificTest["Amplitude(dBm)"]);
                    dLowerLimit = Double.Parse(tSepcificTest["Lower Limits"]);
                    dUpperLimit = Double.Parse(tSepcificTest["Upper Limits"]);
                    iNearbySpur = Int32.Parse(tSepcificTest["IsNearbySpur"]);

                    // Rows after an abort request are still parsed but not measured.
                    if (!abortCheck && !AbortRequested)
                    {
                        do
                        {
                            #region TransmitCheckTest Pseudo Code

                            //
                            //  Startup Condition.
                            //
                            {
                                // Consecutive rows with the same port pair skip the preset and
                                // routing, so sorting the table by port pair saves time.
                                if ((iOldTxPort != iTxPort) || (iOldRxPort != iRxPort))
                                {
                                    Dut.UnlockLatch("ALL");
                                    Dut.WriteDevice(":SYSTem:PRESet");
                                    PresetUser();
                                    Dut.WriteDevice(":INIT:CONT OFF");
                                    Dut.OperationComplete();

                                    // Routing first to the fixed ports 1 and 4, then to the row's
                                    // ports, keeps that order on every port change.
                                    setRxPortCannon2_0(1);      //for Query Cannon from M9410A Active Port
                                    setTxPortCannon2_0(4);      //for Query Zigzag from M9410A Active Port

                                    setRxPortCannon2_0(iRxPort);
                                    setTxPortCannon2_0(iTxPort);
                                    Dut.OperationComplete();

                                    // Recorded only after routing completes, so the next row's
                                    // comparison reflects the hardware state.
                                    iOldTxPort = iTxPort;
                                    iOldRxPort = iRxPort;

                                    Dut.WriteDevice(":TRACe:SPECtrum:STRace OFF");
                                    Dut.WriteDevice(":SENSe:SPECtrum:AVERage:STATe ON");
                                    setIQAnalyzerAverageNum(5);
                                    Dut.OperationComplete();

                                    setIQAnalyzerMarkerTraceToSpectrumAverage();
                                    setIQAnalyzerMarkerON();
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe OFF");
                                    Dut.OperationComplete();

                                    Dut.WriteDevice("OUTP ON");
                                    Dut.OperationComplete();
                                }
                            }
                            //
                            //  Transmit Spur Check Test
                            //
                            setIQAnalyzerReferenceLevel(0.0, "dBm");

                            Dut.Source.Frequency_MHz = dFreq;
                            Dut.Analyzer.Frequency_MHz = dFreq;
                            // Power range is set 14 dB above the requested level before the level
                            // itself; for -10 dBm the command is "POW:RANG 4 dBm".
                            Dut.WriteDevice("POW:RANG " + (dAmpl + 14.0).ToString() + " dBm");
                            Dut.Source.Amplitude_dBm = dAmpl;

                            setIQAnalyzerSpan(dBw, "MHz");          //0.5MHz

                            Dut.OperationComplete();

                            // Carrier reference: a single average at 10 Hz bandwidth, then peak
                            // marker, gives dMeasAmpl, the level every spur is compared against.
                            setIQAnalyzerAverageNum(1);
                            Dut.WriteDevice(":SENSe:SPECtrum:BANDwidth 10 Hz");
                            Dut.Analyzer.RestartMeasurement();

                            Dut.OperationComplete();

                            setIQAnalyzerMarkerToPeak();
                            dMeasAmpl = readIQAnalyzerMarkerAmplitude("dBm");

                            // Near-spur rows search two 200 Hz windows centred 125 Hz each side of
                            // the carrier. For a 1000 MHz carrier these cover carrier-225 to -25
                            // Hz and carrier+25 to +225 Hz.
                            if (iNearbySpur == 1)            //Doesn't need the offset spans
                            {
                                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe OFF");
                                setIQAnalyzerSpan(dOffsetBw, "MHz");

                                Dut.WriteDevice(":SENSe:SPECtrum:BANDwidth 10 Hz");
                                Dut.Analyzer.Frequency_MHz = dFreq - dSpurFreqOffset;
                                setIQAnalyzerAverageNum(5);
                                Dut.Analyzer.RestartMeasurement();
                                Dut.OperationComplete();

                                setIQAnalyzerMarkerToPeak();
                                dAmplMinusOffsetFreq = readIQAnalyzerMarkerAmplitude("dBm");
                                // Offset of the lower window's peak from the carrier in Hz; a
                                // marker at 999.99985e6 Hz with a 1000 MHz carrier gives -150 Hz.
                                dSpursFreq = readIQAnalyzerMarkerFrequency("Hz") - (dFreq * 1000000.0);        //Peak Frequency Under + Offset Center Frequency

                                setIQAnalyzerSpan(dOffsetBw, "MHz");
                                Dut.WriteDevice(":SENSe:SPECtrum:BANDwidth 10 Hz");
                                Dut.Analyzer.Frequency_MHz = dFreq + dSpurFreqOffset;
                                setIQAnalyzerAverageNum(5);
                                Dut.Analyzer.RestartMeasurement();
                                Dut.OperationComplete();

                                setIQAnalyzerMarkerToPeak();
                                dAmplPlusOffsetFreq = readIQAnalyzerMarkerAmplitude("dBm");

                                // Keeps the higher of the two side peaks and its offset; on a tie
                                // the lower-side peak is kept.
                                if (dAmplPlusOffsetFreq > dAmplMinusOffsetFreq)
                                {
                                    dAmplMinusOffsetFreq = dAmplPlusOffsetFreq;
                                    dSpursFreq = readIQAnalyzerMarkerFrequency("Hz") - (dFreq * 1000000.0);    //PeaK Frequency Upper + Offset Center Frequency
                                }

                                // Only the upper limit affects Status. For example, carrier -10
                                // dBm, spur -75 dBm gives -65 dBc, which passes an upper limit of
                                // -60.
                                if (dAmplMinusOffsetFreq - dMeasAmpl > dUpperLimit)
                                {
                                    Status = PrimaryOutcome.Fail;
                                }

                                string strCondition = String.Format("Transmit Port(string);Receive Port(string);Frequency(double);Amplitude(double);SpurFreq(double);SpurAmpl(double);IsNearBySpur(int)");
                                // Values follow the order of the header fields, with the spur
                                // offset converted to MHz to six decimals.
                                strCondition = String.Format("{0};{1};{2:F2};{3:F2};{4:F6};{5:F2};{6:F0}", iTxPort, iRxPort, dFreq, dMeasAmpl, dSpursFreq / 1000000.0, dAmplMinusOffsetFreq, iNearbySpur);
                                // The condition status uses both limits, so a row below its lower
                                // limit is logged as Fail even though Status stays Pass.
                                bool isPass = MiscUtils.CheckLimits((dAmplMinusOffsetFreq - dMeasAmpl), dLowerLimit, dUpperLimit);
                                StatusService.UpdateConditionStatus(
                                    this,
                                    strCondition,
                                    dAmplMinusOffsetFreq - dMeasAmpl,
                                    dUpperLimit,
                                    dLowerLimit,
                                    isPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail
                                    );

                                IncrementProgress();
                                // An abort marks Status but does not stop the current row; the
                                // check before the next row prevents further measurements.
                                if (AbortRequested)
                                    Status = PrimaryOutcome.Abort;
                            }
                            else        // isNearbySpur == 0   Needs the Offset Spans
                            {
                                // An excursion of 6 makes the marker count only peaks that rise at
                                // least 6 dB above their surroundings, so noise ripples are
                                // skipped while stepping through peaks.
                                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe ON");
                                Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion 6");
                                setIQAnalyzerReferenceLevel(-10.0, "dBm");

                                // IQOffset Spacing 
                                if ((dFreq >= 600.0) && (dFreq <= 800.0))               // define in the specification
                                {
                                    // Band-specific spans narrow the search around 600–800 MHz and
                                    // 3400–3800 MHz; all other frequencies use the 160 MHz
                                    // default.
                                    setIQAnalyzerSpan(40.0, "MHz");
                                }
                                else if ((dFreq >= 3400.0) && (dFreq <= 3800.0))
                                {
                                    setIQAnalyzerSpan(66.0, "MHz");
                                }
                                else
                                    setIQAnalyzerSpan(dAnalyzerOffsetSpan, "MHz");

                                setIQAnalyzerResBandwidth(dSpursRBW, "Hz");
                                Dut.OperationComplete();

                                // Twenty averages steady the noise floor so small spurs remain
                                // distinguishable for the peak search.
                                setIQAnalyzerAverageNum(20);
                                Dut.Analyzer.RestartMeasurement();
                                Dut.OperationComplete();

                                //
                                //  Search the peak and exclude the IQOffset
                                //
                                setIQAnalyzerMarkerToPeak();
                                // The first peak is the trace maximum, normally the carrier
                                // itself, which the following loop moves past.
                                dSpursFreq = readIQAnalyzerMarkerFrequency("Hz");
                                // Steps through peaks in order, starting from the first one after
                                // the maximum, and keeps the first peak outside ±2 MHz of the
                                // carrier; if every peak is inside that band the search stops
                                // where the marker no longer moves.
                                do
                                {
                                    dLastSpursFreq = dSpursFreq;
                                    setIQAnalyzerMarkerToNextPeak();
                                    Dut.OperationComplete();

                                    dSpursFreq = readIQAnalyzerMarkerFrequency("Hz");
                                    dAmplMinusOffsetFreq = readIQAnalyzerMarkerAmplitude("dBm");
                                }
                                while (dSpursFreq != dLastSpursFreq && bIncludeOffset(dFreq, dSpursFreq, dlineup_IQOffsetFreq, dSPAN_TimeDomainGateWidth));    //if in the offset exclude range, find next peak

                                // Converts to an offset from the carrier in Hz; a 2000 MHz carrier
                                // with a spur at 2030e6 Hz gives 30e6, logged as 30.000000.
                                dSpursFreq -= (dFreq * 1000000.0);

                                // If the search stopped because the marker stopped moving, the
                                // amplitude compared here is that last peak, which may lie inside
                                // the excluded band.
                                if (dAmplMinusOffsetFreq - dMeasAmpl > dUpperLimit)
                                {
                                    Status = PrimaryOutcome.Fail;
                                }
                                //
                                // update the status 
                                //
                                string strCondition = String.Format("Transmit Port(string);Receive Port(string);Frequency(double);Amplitude(double);SpurFreq(double);SpurAmpl(double);IsNearBySpur(int)");
                                strCondition = String.Format("{0};{1};{2:F2};{3:F2};{4:F6};{5:F2};{6:F0}", iTxPort, iRxPort, dFreq, dMeasAmpl, dSpursFreq / 1000000.0, dAmplMinusOffsetFreq, iNearbySpur);
                                bool isPass = MiscUtils.CheckLimits((dAmplMinusOffsetFreq - dMeasAmpl), dLowerLimit, dUpperLimit);
                                StatusService.UpdateConditionStatus(
                                    this,
                                    strCondition,
                                    dAmplMinusOffsetFreq - dMeasAmpl,
                                    dUpperLimit,
                                    dLowerLimit,
                                    isPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail
                                    );

                                IncrementProgress();
                                if (AbortRequested)
                                    Status = PrimaryOutcome.Abort;
                            }
                            #endregion
                        } while (abortRun);
                    }
                }
            } while (abortCheck);

            // Status reflects the last row that changed it, since rows never reset it after the
            // pass starts.
            return Status;
        }

        //
        // check whether dCheck_SpursFreq in mHarmonic
        //
        private bool IsSpursContains(double dCheck_SpursFreq)
        {
            // Every entry is checked without an early exit; an empty list returns false.
            bool ret = false;
            double f_value, f_min, f_max;

            foreach (double value in mHarmonic)
            {
                f_value = value;

                // Window bounds are ±5 MHz expressed in Hz, so dCheck_SpursFreq must also be in
                // Hz.
                f_min = f_value - 5.0 * 1000000.0;
                f_max = f_value + 5.0 * 1000000.0;
                if ((dCheck_SpursFreq >= f_min) && (dCheck_SpursFreq <= f_max))
                {
                    ret = true;
                }
            }
            return ret;
        }


        //
        // dSpursFreq is given in Hz, the other values in MHz
        //
        private bool bIncludeOffset(double dFreq, double dSpursFreq, double dIQOffsetFreq, double dExcludeOffset)
        {
            // Inclusive range test: carrier 1000 MHz, offset 0, exclusion 2 gives 998–1002 MHz, so
            // 1001.5e6 Hz returns true and the search continues, while 1002.5e6 Hz returns false
            // and stops it.
            return ((dFreq + dIQOffsetFreq - dExcludeOffset) <= dSpursFreq / 1000000.0) && ((dFreq + dIQOffsetFreq + dExcludeOffset) >= dSpursFreq / 1000000.0);
        }
    }
}
