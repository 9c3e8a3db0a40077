/*
 * Runs a transmit spur check on the DUT for each datapoint read from an XML file. The file also
 * declares the numeric IDs of the self-test groups and two variants of the limiting-amp test that
 * force a "Read" or "Store" argument. UserSetup presets the instrument and forces a shift IF,
 * UserRun measures every datapoint, and UserCleanup resets and presets again. For each datapoint
 * the run re-presets and re-routes ports only when the Tx/Rx pair differs from the previous one,
 * and measures the carrier peak. It then finds a spur either in two narrow windows beside the
 * carrier or in a wide span outside a window around the carrier, and reports the spur level in dBc
 * against the datapoint's limits.
 */
using System;
using System.ComponentModel;
using Agilent.CalTest.Modules.M9430xSelfTest;
using Agilent.CalTest.Modules.M9430xSelfTest.Utilities;
using System.Threading;
using System.Collections.Generic;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xSelfTest
{
    namespace Measurements
    {
        /// <summary>
        /// Cannon 2.0 Tx Spur Check Test.
        /// </summary>
        [CalTestAlgorithmAttribute(3600, "Tx Spur Check Test", OperationTypeEnum.N9030A, OperationRecoverTypeEnum.None)]
        [DesignerCategory("Code")]
        public class Cannon20TxSpurCheckTests : M9430xSelfTestBase
        {
            #region Fields

            /// <summary>
            /// IsSpursContains treats each entry as the centre of a ±5e6 window. Nothing shown adds
            /// entries, so an empty list makes that check return false.
            /// </summary>
            private List<double> mHarmonic = new List<double>();

            #endregion Fields

            #region Constructors

            public Cannon20TxSpurCheckTests(System.ComponentModel.IContainer container)
                : base(container)
            {
            }

            public Cannon20TxSpurCheckTests()
            {
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Blocks the calling thread for the given number of milliseconds.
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
                // Leave Sa in manual-range mode so we don't get confused by autorange switching between harmonics
                base.Dut.Analyzer.AutoRange = false;                
                // Restore Model 814 defaults to guarantee all paths are enabled
                Dut.UnlockLatch("ALL");
                // A preset clears earlier analyzer settings, so the user preset and continuous-off
                // are reapplied right after it, before waiting for completion.
                Dut.WriteDevice(":SYSTem:PRESet");
                PresetUser();
                Dut.WriteDevice(":INIT:CONT OFF");
                Dut.OperationComplete();

                // Force reinit of IF control when spurs are turned on - cannot program 7-Series Duplexer at IFInit
                Dut.WriteLatch("Receiver_UseShiftIF", 1);

                //Read Tx Switch Table
                readTxStatusTableDataToArray();                

            }

            /// <summary>
            /// Unlocks all latches, resets the driver, sets the transceiver reset latch, then
            /// presets and applies the user preset, waiting for completion at the end.
            /// </summary>
            protected override void UserCleanup()
            {
                base.UserCleanup();
                Dut.UnlockLatch("ALL");
                Dut.Reset();                
                Dut.WriteLatch("Source ResetTransceiver", 1);
                Dut.WriteDevice(":SYSTem:PRESet");
                PresetUser();
                Dut.OperationComplete();
            }
            /// <summary>
            /// Status is reset to Pass at the start of each outer pass. Any datapoint can set it to
            /// Failed, and an abort sets it to Aborted. bStop is set false at the top of the pass
            /// and bRetest is never set true, so each loop body runs once as written.
            /// </summary>
            public override PrimaryOutcome UserRun(object[] vars)
            {
                bool bStop = false;
                bool bRetest=false;

                string sCSVString;

                // Values passed as "MHz": 0.0005 MHz is a 500 Hz span for the carrier measurement,
                // 0.0002 MHz is a 200 Hz span for each nearby-spur view, and 0.000125 MHz is a 125
                // Hz shift of the centre for those views.
                double dSpurThreshold = 0.0005;
                double dAnalyzerSpan = 0.0002;
                double dOffset = 0.000125;
                double dOffsetRange = 20.0;
                // Starting at -1 ensures the first datapoint always triggers the full port setup,
                // since real port numbers never match it.
                int iPrevTxPort = -1;
                int iPrevRxPort = -1;    
                int iIsNearBySpur = 1;

                double dAvWbSpurSpan_MHz = 160;                
                double dAvNbSpurRBW_Hz = 1438.5;

                // dFreqRefLevel is used as the half-width, in MHz, of the carrier window in the
                // wide search. dAmplRefLevel serves both as the reference level in dBm and as the
                // centre shift passed to bIncludeOffset, so that window is centred on the carrier
                // frequency itself.
                double dFreqRefLevel = 2.0;
                double dAmplRefLevel = 0.0;

                Dictionary<Double, Double> d_ExclusionFreqs_Hz = new Dictionary<double, double>();
                string fileName = ConfigurationService.WorkingDirectory + @"\csv\\SelfTestCannon20\TxSpurCheckTest.xml";
                // Each datapoint is a dictionary from column name to string value. The keys read
                // in the loop must all be present, or the indexer throws.
                List<Dictionary<string, string>> dataPoints = M9430xUtils.ReadGenericXMLDatapoints(fileName);                
                do
                {
                    Status = PrimaryOutcome.Pass;
                    bStop = false;
                    // Each measured datapoint calls IncrementProgress once, matching this total.
                    SetProgressBarTotalSteps(dataPoints.Count);
                    // Three header lines are logged with fixed 10-character columns before any
                    // measurement.
                    sCSVString = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}| {7}", "Transmit", "Receive", "Frequency", "Amplitude", "SpursFreq", "SpursAmpl", "IsNearBySpur", "TestResult  LL        UL           Result");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Quiet, sCSVString);
                    sCSVString = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}| {7}", "Port", "Port", "(MHz)", "(dBm)", "(OffsetMHz)", "(dBm)", "", "(dBc)       (dBc)       (dBc)   ");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Quiet, sCSVString);
                    sCSVString = string.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}{6,-10}| {7}", "----", "----", "----", "----", "----", "----", "----", "-----------------------");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Quiet, sCSVString);

                    // Puts the analyzer into averaged spectrum mode with 5 averages. The marker is
                    // placed on the averaged trace, and the threshold and excursion limits are off
                    // so peak search finds the highest point. The RF output is then enabled.
                    Dut.WriteDevice(":TRACe:SPECtrum:STRace OFF");
                    Dut.WriteDevice(":SENSe:SPECtrum:AVERage:STATe ON");
                    setIQAnalyzerAverageNum(5);
                    Dut.OperationComplete();
                    setIQAnalyzerMarkerTraceToSpectrumAverage();
                    setIQAnalyzerMarkerON();
                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");        // Ensure marker is not limited by threshold
                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe OFF");        // Ensure marker is not limited by excursion

                    Dut.OperationComplete();
                    Dut.WriteDevice("OUTP ON");

                    Dut.OperationComplete();
                    // Raises the driver timeout to 10000 ms for the rest of the run.
                    Dut.TimeOut_ms = 10000;

                    foreach (Dictionary<string, string> dictionary in dataPoints)
                    {
                        // These parses use the current culture. A missing key throws
                        // KeyNotFoundException and a malformed number throws FormatException,
                        // which aborts the whole run.
                        int iTxPort = int.Parse(dictionary["TransmitPort"]);
                        int iRxPort = int.Parse(dictionary["ReceivePort"]);
                        double dfreq = double.Parse(dictionary["Frequency(MHz)"]);
                        double dRefPwrdBm = double.Parse(dictionary["Amplitude(dBm)"]);
                        double dMinLimit_dBc = double.Parse(dictionary["Lower Limits"]);
                        double dMaxLimit_dBc = double.Parse(dictionary["Upper Limits"]);
                        iIsNearBySpur = int.Parse(dictionary["IsNearbySpur"]);
                        // Once an abort is requested or bStop is set, the remaining datapoints are
                        // still parsed but not measured.
                        if (!bStop && !AbortRequested)
                        {
                            do
                            {
                                // Datapoints that share the previous Tx/Rx pair skip this block.
                                // The preset inside it wipes the analyzer setup, which is why that
                                // setup is repeated below after the ports are set.
                                if ((iPrevTxPort != iTxPort) || (iPrevRxPort != iRxPort))
                                {
                                    Dut.UnlockLatch("ALL");
                                    Dut.WriteDevice(":SYSTem:PRESet");
                                    PresetUser();
                                    Dut.WriteDevice(":INIT:CONT OFF");
                                    Dut.OperationComplete();
                                    setRxPortCannon2_0(iRxPort);
                                    setTxPortCannon2_0(iTxPort);

                                    Dut.OperationComplete();

                                    iPrevTxPort = iTxPort;
                                    iPrevRxPort = iRxPort;

                                    Dut.WriteDevice(":TRACe:SPECtrum:STRace OFF");
                                    Dut.WriteDevice(":SENSe:SPECtrum:AVERage:STATe ON");
                                    setIQAnalyzerAverageNum(5);
                                    Dut.OperationComplete();
                                    setIQAnalyzerMarkerTraceToSpectrumAverage();
                                    setIQAnalyzerMarkerON();
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:THReshold:STATe OFF");        // Ensure marker is not limited by threshold
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe OFF");        // Ensure marker is not limited by excursion

                                    Dut.OperationComplete();
                                    Dut.WriteDevice("OUTP ON");

                                    Dut.OperationComplete();

                                }

                                
                                // Uses a 0 dBm reference level for the carrier measurement.
                                setIQAnalyzerReferenceLevel(dAmplRefLevel, "dBm");

                                // Source and analyzer are tuned to the same frequency so the
                                // carrier sits at the centre of the span.
                                Dut.Source.Frequency_MHz = dfreq;
                                Dut.Analyzer.Frequency_MHz = dfreq;

                                // Sets the power range 20 dB above the requested amplitude, e.g.
                                // -10 dBm gives "POW:RANG 10 dBm". The number is formatted with
                                // the current culture.
                                Dut.WriteDevice("POW:RANG " + (dRefPwrdBm + 20).ToString() + " dBm");
                                Dut.Source.Amplitude_dBm = dRefPwrdBm;


                                // Carrier measurement: 500 Hz span, 10 Hz bandwidth and a single
                                // average.
                                setIQAnalyzerSpan(dSpurThreshold, "MHz");

                                Dut.OperationComplete();

                                setIQAnalyzerAverageNum(1);
                                Dut.WriteDevice(":SENSe:SPECtrum:BANDwidth 10 Hz");

                                Dut.Analyzer.RestartMeasurement();

                                Dut.OperationComplete();

                                setIQAnalyzerMarkerToPeak();

                                // The carrier peak in dBm is the reference that every spur level
                                // is subtracted from to give dBc.
                                double dFreqMaxAmpl_dBm = readIQAnalyzerMarkerAmplitude("dBm");


                                // A value of 1 selects the two narrow views beside the carrier.
                                // Any other value selects the wide-span search.
                                if (iIsNearBySpur == 1)
                                {
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe OFF");

                                    setIQAnalyzerSpan(dAnalyzerSpan, "MHz");
                                    Dut.WriteDevice(":SENSe:SPECtrum:BANDwidth 10 Hz");

                                    // With a 200 Hz span centred 125 Hz below the carrier, this
                                    // view covers carrier−225 Hz to carrier−25 Hz, leaving the
                                    // carrier itself out. The view at the later step mirrors it,
                                    // covering +25 Hz to +225 Hz.
                                    Dut.Analyzer.Frequency_MHz = dfreq - dOffset;
                                    setIQAnalyzerAverageNum(5);
                                    Dut.Analyzer.RestartMeasurement();

                                    Dut.OperationComplete();
                                    setIQAnalyzerMarkerToPeak();
                                    double dReceiveAmpl_dBm = readIQAnalyzerMarkerAmplitude("dBm");
                                    // The offset is signed and measured from the carrier. For a
                                    // carrier at 1000 MHz, a marker at 999.999900 MHz gives −100
                                    // Hz.
                                    double dSpursFreqOffset_Hz = readIQAnalyzerMarkerFrequency("Hz") - (dfreq * 1e6);
                                    setIQAnalyzerSpan(dAnalyzerSpan, "MHz");
                                    Dut.WriteDevice(":SENSe:SPECtrum:BANDwidth 10 Hz");

                                    Dut.Analyzer.Frequency_MHz = dfreq + dOffset;
                                    setIQAnalyzerAverageNum(5);
                                    Dut.Analyzer.RestartMeasurement();

                                    Dut.OperationComplete();
                                    setIQAnalyzerMarkerToPeak();



                                    double dPeakAmplitude = readIQAnalyzerMarkerAmplitude("dBm");

                                    // The spur and its offset are replaced when the upper view
                                    // peaks above the lower view, so the larger peak is the spur.
                                    if (dPeakAmplitude > dReceiveAmpl_dBm)
                                    {
                                        dReceiveAmpl_dBm = dPeakAmplitude;
                                        dSpursFreqOffset_Hz = readIQAnalyzerMarkerFrequency("Hz") - (dfreq * 1e6);                                            
                                    }
                                    // Only the upper limit can set Failed here. Status is never
                                    // set back to Pass later in the pass, so one failing datapoint
                                    // fails the whole run.
                                    if ((dReceiveAmpl_dBm - dFreqMaxAmpl_dBm) > dMaxLimit_dBc)
                                        Status = PrimaryOutcome.Failed;

                                    // Detemine result of TestResult                                       
                                    string sTestResult = string.Format("Transmit Port(string);Receive Port(string);Frequency(double);Amplitude(double);SpurFreq(double);SpurAmpl(double);IsNearBySpur(int)");
                                    // Results are semicolon-separated. The spur offset is
                                    // converted from Hz to MHz with six decimals, e.g. −100 Hz is
                                    // written as −0.000100.
                                    sTestResult = string.Format("{0};{1};{2:F2};{3:F2};{4:F6};{5:F2};{6:F0}",
                                    iTxPort,
                                    iRxPort,
                                    dfreq,
                                    dFreqMaxAmpl_dBm,
                                    dSpursFreqOffset_Hz / 1e6,
                                    dReceiveAmpl_dBm,
                                    iIsNearBySpur);                                        
                                    // The dBc value is spur minus carrier, e.g. −75 dBm − (−10
                                    // dBm) = −65 dBc, and it is checked against both limits. The
                                    // status service receives the maximum limit before the
                                    // minimum.
                                    bool bInLimits = MiscUtils.CheckLimits(dReceiveAmpl_dBm - dFreqMaxAmpl_dBm, dMinLimit_dBc, dMaxLimit_dBc);
                                    StatusService.UpdateConditionStatus(this, sTestResult, dReceiveAmpl_dBm - dFreqMaxAmpl_dBm, dMaxLimit_dBc, dMinLimit_dBc, bInLimits ? CalTestStatusEnum.Passed : CalTestStatusEnum.Error);
                                    base.IncrementProgress();
                                    // Status is set to Aborted here. The outer loop then skips the
                                    // rest of the datapoints.
                                    if (AbortRequested) Status = PrimaryOutcome.Aborted;

                                }
                                else
                                {

                                    // Affect of phase noise on NBS measurement
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion:STATe ON");
                                    // Turns excursion back on at 6, so the next-peak steps below
                                    // skip peaks that do not meet that excursion.
                                    Dut.WriteDevice(":CALCulate:SPEC:MARKer:PEAK:ExCursion 6");

                                    // A lower reference level of −10 dBm is used for the wide
                                    // search.
                                    setIQAnalyzerReferenceLevel(-10, "dBm");

                                    // Average wideband       
                                    if (dfreq >= 600 && dfreq <= 800)
                                    {
                                        // The span depends on the frequency band, and the bounds
                                        // are inclusive. 600–800 MHz uses 40 MHz, 3400–3800 MHz
                                        // uses 66 MHz, and anything else, e.g. 800.5 MHz, uses 160
                                        // MHz.
                                        setIQAnalyzerSpan(40, "MHz");
                                    }
                                    else if (dfreq >= 3400 && dfreq <= 3800)
                                    {
                                        setIQAnalyzerSpan(66, "MHz");
                                    }
                                    else setIQAnalyzerSpan(dAvWbSpurSpan_MHz, "MHz");

                                    // A fixed 1438.5 Hz resolution bandwidth with 20 averages is
                                    // used for the wide view.
                                    setIQAnalyzerResBandwidth(dAvNbSpurRBW_Hz, "Hz");

                                    Dut.OperationComplete();

                                    setIQAnalyzerAverageNum(20);

                                    Dut.Analyzer.RestartMeasurement();

                                    Dut.OperationComplete();


                                    setIQAnalyzerMarkerToPeak();


                                    // This first peak is read as an absolute frequency in Hz, and
                                    // it becomes dLastFreq_Hz on the first pass of the loop below.
                                    double dSpursFreqOffset_Hz = readIQAnalyzerMarkerFrequency("Hz");
                                    double dReceiveAmpl_dBm;
                                    double dLastFreq_Hz;

                                    // The marker steps through successive peaks until one falls
                                    // outside the carrier window. If none lies outside, the search
                                    // stops where the marker no longer moves.
                                    do
                                    {
                                        // The loop always steps to at least one next peak. It
                                        // continues while the marker moved and the new peak lies
                                        // within dfreq ± 2 MHz. For a 1000 MHz carrier, a peak at
                                        // 1001.5 MHz continues the search and a peak at 1003 MHz
                                        // stops it and is reported. If the marker stops moving,
                                        // the peak reported may lie inside the window.
                                        dLastFreq_Hz = dSpursFreqOffset_Hz;
                                        setIQAnalyzerMarkerToNextPeak();

                                        Dut.OperationComplete();

                                        dSpursFreqOffset_Hz = readIQAnalyzerMarkerFrequency("Hz");
                                        dReceiveAmpl_dBm = readIQAnalyzerMarkerAmplitude("dBm");
                                    }
                                    while (dSpursFreqOffset_Hz != dLastFreq_Hz && bIncludeOffset(dfreq, dSpursFreqOffset_Hz, dAmplRefLevel, dFreqRefLevel));


                                    // Converts the absolute frequency found by the loop into a
                                    // signed offset from the carrier in Hz.
                                    dSpursFreqOffset_Hz -= (dfreq * 1e6);

                                    // Same upper-limit check as the nearby branch, applied to the
                                    // last peak the loop read.
                                    if ((dReceiveAmpl_dBm - dFreqMaxAmpl_dBm) > dMaxLimit_dBc)
                                        Status = PrimaryOutcome.Failed;

                                    // Detemine result of TestResult                                       
                                    string sTestResult = string.Format("Transmit Port(string);Receive Port(string);Frequency(double);Amplitude(double);SpurFreq(double);SpurAmpl(double);IsNearBySpur(int)");
                                    // Same result layout as the nearby branch, so both kinds of
                                    // datapoint produce rows in one format.
                                    sTestResult = string.Format("{0};{1};{2:F2};{3:F2};{4:F6};{5:F2};{6:F0}",
                                    iTxPort,
                                    iRxPort,
                                    dfreq,
                                    dFreqMaxAmpl_dBm,
                                    dSpursFreqOffset_Hz / 1e6, 
                                    dReceiveAmpl_dBm, iIsNearBySpur);
                                    // Same dBc value and limit order as the nearby branch. A
                                    // result outside the limits is reported as Error.
                                    bool bInLimits = MiscUtils.CheckLimits(dReceiveAmpl_dBm - dFreqMaxAmpl_dBm, dMinLimit_dBc, dMaxLimit_dBc);
                                    StatusService.UpdateConditionStatus(this, sTestResult, dReceiveAmpl_dBm - dFreqMaxAmpl_dBm, dMaxLimit_dBc, dMinLimit_dBc, bInLimits ? CalTestStatusEnum.Passed : CalTestStatusEnum.Error);
                                    base.IncrementProgress();
                                    if (AbortRequested) Status = PrimaryOutcome.Aborted;
                                }
                            } while (bRetest);
                        }
                    }
                } while (bStop);

                return Status;

            }

            /// <summary>
            /// Returns true when the value lies within ±5e6, inclusive, of any entry in mHarmonic.
            /// The scan does not stop at the first match, and an empty list gives false.
            /// </summary>
            private bool IsSpursContains(double dCheck_SpursFreq)
            {
                bool bIsSuch = false;
                double dNewHarmonic;
                foreach (double dHarmonic in mHarmonic)
                {
                    dNewHarmonic = dHarmonic;
                    if (dCheck_SpursFreq >= (dNewHarmonic-5e6) && 
                        dCheck_SpursFreq <= (dNewHarmonic+5e6))
                    {
                        bIsSuch = true;

                    }
                }
                return bIsSuch;
            }
            /// <summary>
            /// Determines whether the specified dFreq freq 
            /// is included in  dSpursFreq check, adding dIQOffsetFreq
            /// </summary>
            /// <param name="dFreq">The freq.</param>
            /// <param name="dSpursFreq">The spurs freq.</param>
            /// <param name="dIQOffsetFreq">The IQ offset freq.</param>
            /// <param name="dExcludeOffset">The exclude offset.</param>
            /// <returns>
            ///   <c>true</c> if [is spurs within range] [the specified d freq]; otherwise, <c>false</c>.
            /// </returns>
            private bool bIncludeOffset(double dFreq, double dSpursFreq, double dIQOffsetFreq, double dExcludeOffset)
            {
                bool bRet = false;
                // The spur frequency arrives in Hz and is divided by 1e6 to compare against MHz
                // bounds, both inclusive. With dFreq 1000, offset 0 and half-width 2, spurs from
                // 998 to 1002 MHz return true.
                if ((dFreq + dIQOffsetFreq - dExcludeOffset) <= (dSpursFreq / 1e6) &&
                    (dFreq + dIQOffsetFreq + dExcludeOffset) >= (dSpursFreq / 1e6))
                {
                    bRet = true;
                }
                return bRet;
            }
            #endregion Methods
        }

    }
}
namespace Agilent.CalTest.Modules.M9430xSelfTest {
    
    
    /// <summary>
    /// Each Cannon20 self-test ID equals the matching plain ID plus 2000, e.g. AbusChecks 100 and
    /// Cannon20AbusChecks 2100. Store and Read variants sit at the group base plus 6 and plus 7.
    /// </summary>
    internal abstract class Cannon20M9430xSelfTestEnums {
        
        public enum Cannon20MiscAlignmentsEnum {
            
            Cannon20ExampleCal = 2401,
            
            Cannon20DummyCal = 2402,
        }
        
        public enum Cannon20SelfTestGroupsEnum {
            
            Cannon20AbusChecks = 2100,
            
            Cannon20AbusCheckStore = 2106,
            
            Cannon20AbusCheckWrite = 2107,
            
            Cannon20PllLockChecks = 2200,
            
            Cannon20SrDetectorTests = 2400,
            
            Cannon20SrPathTests = 2500,
            
            Cannon20SrPathTestsStore = 2506,
            
            Cannon20SrPathTestsRead = 2507,
            
            Cannon20ModulatorEnvelopeTests = 2700,
            
            Cannon20LimitingAmpTests = 2900,
            
            Cannon20LimitingAmpTestsStore = 2906,
            
            Cannon20LimitingAmpTestsRead = 2907,
            
            Cannon20RxTriggerTests = 3000,
            
            Cannon20LoopbackSrLatchTests = 3150,
            
            Cannon20LoopbackSrLatchTestsStore = 3156,
            
            Cannon20LoopbackSrLatchTestsRead = 3157,
            
            Cannon20LoopbackRcvrTests = 3200,
            
            Cannon20LoopbackRcvrTestsStore = 3206,
            
            Cannon20LoopbackRcvrTestsRead = 3207,
            
            Cannon20LoopbackDuplexPort = 3300,
            
            Cannon20LoopbackDuplexPortStore = 3306,
            
            Cannon20LoopbackDuplexPortRead = 3307,
            
            Cannon20LoopbackExternalTests = 3400,
            
            Cannon20LoopbackExternalTestsStore = 3406,
            
            Cannon20LoopbackExternalTestsRead = 3407,
            
            Cannon20RxSpurCheckTests = 3500,
            
            /// <summary>
            /// Matches the ID in the CalTestAlgorithm attribute on Cannon20TxSpurCheckTests.
            /// </summary>
            Cannon20TxSpurCheckTests = 3600,
        }
        
        public enum Cannon20TemplateEnum {
            
            Cannon20TemplateTest = 2999,
        }
        
        /// <summary>
        /// Cannon20's value of 2000 equals the offset between the plain and Cannon20 self-test IDs.
        /// </summary>
        public enum GroupsEnum {
            
            Cannon2 = 10,
            
            Cannon20 = 2000,
            
            Cannon25 = 4000,
        }
        
        public enum MiscAlignmentsEnum {
            
            Cannon20DummyCal = 2401,
            
            Cannon20ExampleCal = 2402,
        }
        
        public enum SelfTestGroupsEnum {
            
            AbusChecks = 100,
            
            AbusCheckStore = 106,
            
            AbusCheckWrite = 107,
            
            PllLockChecks = 200,
            
            SrDetectorTests = 400,
            
            SrPathTests = 500,
            
            SrPathTestsStore = 506,
            
            SrPathTestsRead = 507,
            
            ModulatorEnvelopeTests = 700,
            
            LimitingAmpTests = 900,
            
            LimitingAmpTestsStore = 906,
            
            LimitingAmpTestsRead = 907,
            
            RxTriggerTests = 1000,
            
            LoopbackSrLatchTests = 1150,
            
            LoopbackSrLatchTestsStore = 1156,
            
            LoopbackSrLatchTestsRead = 1157,
            
            LoopbackRcvrTests = 1200,
            
            LoopbackRcvrTestsStore = 1206,
            
            LoopbackRcvrTestsRead = 1207,
            
            LoopbackDuplexPort = 1300,
            
            LoopbackDuplexPortStore = 1306,
            
            LoopbackDuplexPortRead = 1307,
            
            LoopbackExternalTests = 1400,
            
            LoopbackExternalTestsStore = 1406,
            
            LoopbackExternalTestsRead = 1407,
            
            RxSpurCheckTests = 1500,
            
            TxSpurCheckTests = 1600,
        }
        
        public enum SelfTestUtilitiesEnum {
            
            XmlFileBuild = 10,
        }
        
        public enum TemplateEnum {
            
            TemplateTest = 999,
        }
        
        public enum UtilitiesEnum {
            
            RXBuildXML = 800,
            
            GenericBuildXML = 801,
        }
    }
}
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements {
    
    
    /// <summary>
    /// Runs the base limiting-amp test with its argument forced to "Read". The ID 907 matches
    /// LimitingAmpTestsRead in SelfTestGroupsEnum.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(907, "Limiting Amp Check Read", OperationTypeEnum.N9030A, OperationRecoverTypeEnum.None)]
    public class LimitingAmpTestsRead : LimitingAmpTests {
        
        public LimitingAmpTestsRead(System.ComponentModel.IContainer container) : 
                base(container) {
        }
        
        public LimitingAmpTestsRead() {
        }
        
        protected override void UserAssemble() {
            // Call base
            base.UserAssemble();
        }
        
        protected override void UserSetup() {
            // Call base
            base.UserSetup();
        }
        
        protected override void UserCleanup() {
            // Call base
            base.UserCleanup();
        }
        
        /// <summary>
        /// Any caller arguments are discarded. The base call's return value is ignored and the
        /// Status property it leaves behind is returned instead.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars) {
            // remove incoming parameters
            vars = new object[] {
                    "Read"};
            base.UserRun(vars);
            return this.Status;
        }
    }
    
    /// <summary>
    /// Same pattern as the Read variant, with the argument forced to "Store" and ID 906.
    /// </summary>
    [CalTestAlgorithmAttribute(906, "Limiting Amp Check Store", OperationTypeEnum.N9030A, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    public class LimitingAmpTestsStore : LimitingAmpTests {
        
        public LimitingAmpTestsStore(System.ComponentModel.IContainer container) : 
                base(container) {
        }
        
        public LimitingAmpTestsStore() {
        }
        
        protected override void UserAssemble() {
            // Call base
            base.UserAssemble();
        }
        
        protected override void UserSetup() {
            // Call base
            base.UserSetup();
        }
        
        protected override void UserCleanup() {
            // Call base
            base.UserCleanup();
        }
        
        /// <summary>
        /// Callers cannot pass their own arguments; the base always receives just "Store", and
        /// Status is returned after the base call.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars) {
            // remove incoming parameters
            vars = new object[] {
                    "Store"};
            base.UserRun(vars);
            return this.Status;
        }
    }
}
