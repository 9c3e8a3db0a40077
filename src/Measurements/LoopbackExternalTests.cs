/*
 * Runs an external loopback self-test. For each datapoint read from an XML list, it routes the
 * source out of one RF port and back into another, sets the source level and the NF path, measures
 * the peak with the IQ analyzer and checks the result. With no mode or with "Store", each value is
 * checked against absolute limits, and "Store" also writes every measured value, with the module
 * temperature, to a CSV baseline. "Read" loads that baseline and checks each value's change from
 * its stored value against delta limits, so it relies on an earlier Store run over the same
 * datapoint list. Across datapoints the run shares the previous port pair, a running baseline
 * index and the Status outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common.Test;
using Agilent.CalTest.Common.Utility;
using Agilent.Apa.MfgTools.MfgUtils;

using Agilent.Etms.ComponentModel;
using Agilent.TMFramework.ComponentModel;

using Agilent.TMDeveloper.ComponentModel.Common;

using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO;
using Agilent.Gondor.Base;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements 
{
    /// <summary>
    /// Base test class, registered as algorithm 1400. Its UserRun does the whole measurement, and
    /// the Read and Store classes below reuse it by passing a fixed mode.
    /// </summary>
    [DesignerCategoryAttribute("Code")]
    [CalTestAlgorithmAttribute(1400, "Loopback External Test", OperationTypeEnum.Verification, OperationRecoverTypeEnum.TestOnly)]
    public class LoopbackExternalTests : M9430xSelfTestBase
    {
        public LoopbackExternalTests(IContainer container)
            : base(container)
        {
            //
            // Required for designer support
            //
        }
        
        
        #region LoopbackExternalTests Constructors
        /// <summary>
        /// Default constructor.  Required for non-visual designer support.
        /// </summary>
        public LoopbackExternalTests()
        {
            //
            // Required for designer support.
            //
        }
        #endregion //LoopbackExternalTests Constructors
        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);
        }

        #region Setup and Cleanup Methods ---------------------------------

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        /// <summary>
        /// Brings the instrument to a known state before any datapoint runs. After the base setup
        /// it turns auto-range off, releases all latches, resets the instrument, resets the source
        /// transceiver through its latch, presets the system, applies PresetUser and turns
        /// continuous acquisition off.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            readTxStatusTableDataToArray();
            Dut.Analyzer.AutoRange = false;
            Dut.UnlockLatch("ALL");
            Dut.Reset();
            Dut.OperationComplete();
            Dut.WriteLatch("Source ResetTransceiver", 1); //using Latch to reset M9420A source
            Dut.WriteDevice(":SYSTem:PRESet");
            Dut.OperationComplete();
            PresetUser();
            // With continuous acquisition off, the analyzer acquires only when UserRun restarts a
            // measurement.
            Dut.WriteDevice(String.Format(":INIT:CONT OFF"));
            Dut.OperationComplete();  
        }

        /// <summary>
        /// Runs after the base cleanup: it resets the source transceiver through its latch,
        /// releases all latches and resets the instrument.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
            Dut.WriteLatch("Source ResetTransceiver", 1); //using Latch to reset M9420A source
            Dut.UnlockLatch("ALL");
            Dut.Reset();
        }
        #endregion
        

        /// <summary>
        /// Locks the receiver to a band by writing the LockBand latch twice, first with all bits
        /// set (ulong.MaxValue) and then with the band number, which UserRun takes from
        /// ChangeFreqToBand.
        /// </summary>
        public void setBand(int iBand)
        {
            Dut.WriteLatch("Receiver LockBand", ulong.MaxValue);
            Dut.WriteLatch("Receiver LockBand", iBand);
        }

        /// <summary>
        /// Maps a frequency in MHz to a receiver band number. Each range excludes its lower edge
        /// and includes its upper edge, so 230 gives 12, 230.1 gives 13 and 1500 gives 17. The
        /// ranges do not overlap, so at most one assignment applies, and anything at or below 60
        /// MHz or above 6000 MHz returns 0. The split between bands 26 and 27 sits at
        /// MWLOWHIGHBANDCROSSMHZ, a value defined outside this method.
        /// </summary>
        public int ChangeFreqToBand(double dFreq)
        {
            int iBand = 0;
            if (dFreq > 60 && dFreq <= 230) iBand = 12;
            if (dFreq > 230 && dFreq <= 510) iBand = 13;
            if (dFreq > 510 && dFreq <= 820) iBand = 14;
            if (dFreq > 820 && dFreq <= 1000) iBand = 15;
            if (dFreq > 1000 && dFreq <= 1425) iBand = 16;
            if (dFreq > 1425 && dFreq <= 1560) iBand = 17;
            if (dFreq > 1560 && dFreq <= 1620) iBand = 18;
            if (dFreq > 1620 && dFreq <= 1820) iBand = 19;
            if (dFreq > 1820 && dFreq <= 2030) iBand = 20;
            if (dFreq > 2030 && dFreq <= 2100) iBand = 21;
            if (dFreq > 2100 && dFreq <= 2200) iBand = 22;
            if (dFreq > 2200 && dFreq <= 2300) iBand = 23;
            if (dFreq > 2300 && dFreq <= 2500) iBand = 24;
            if (dFreq > 2500 && dFreq <= 2700) iBand = 25;
            if (dFreq > 2700 && dFreq <= MWLOWHIGHBANDCROSSMHZ) iBand = 26;
            if (dFreq > MWLOWHIGHBANDCROSSMHZ && dFreq <= 3310) iBand = 27;
            if (dFreq > 3310 && dFreq <= 3400) iBand = 28;
            if (dFreq > 3400 && dFreq <= 3620) iBand = 29;
            if (dFreq > 3620 && dFreq <= 3800) iBand = 30;
            if (dFreq > 3800 && dFreq <= 3900) iBand = 31;
            if (dFreq > 3900 && dFreq <= 4500) iBand = 32;
            if (dFreq > 4500 && dFreq <= 4900) iBand = 33;
            if (dFreq > 4900 && dFreq <= 5150) iBand = 34;
            if (dFreq > 5150 && dFreq <= 5400) iBand = 35;
            if (dFreq > 5400 && dFreq <= 5650) iBand = 36;
            if (dFreq > 5650 && dFreq <= 6000) iBand = 37;
            
            return iBand;
        }

#region M9420UserRun Block
        
        ///////////////////////////////////////////////////////////////////////////////
        //////                         UserRun                              ///////////
        ///////////////////////////////////////////////////////////////////////////////
        public override PrimaryOutcome UserRun(params object[] vars)
        {
            #region Variable Definition
            bool step = false;
            bool conditionFailed = false;
            int sRow = 0; // starting row of tx status table
            string sMode;
            string sMsg;
            string sMsg2, sMsg3; //using for alternating GUI text
            int iTxPort, iRxPort, iX, iZ, prX, prZ;
            // prX and prZ hold the port mapping of the previous datapoint; -1 makes the first
            // datapoint always go through preset and routing.
            prX = -1;
            prZ = -1;
            double dFreq, dMeasured, dMeasured2, dAif;
            // Analyzer span of 0.01 MHz (10 kHz) and resolution bandwidth of 1 kHz, used for every
            // datapoint.
            double dSpan = 0.01;
            double RBW = 1;
            double dCalValue, dLowerDelta;
            double dMeasuredDeltaTemp = 0;


            int iMix, iNF;
            string sRfioSrcAmp;


        #region Upper and Lower Limit Defintions
            
            double Meas_LL, Meas_UL;
        #endregion


        #endregion

        #region Parameter Validation
            
            // The mode comes from the first argument, so a non-null vars must hold at least one
            // element. Any value other than "Read" or "Store" becomes null, which measures against
            // absolute limits without writing a baseline.
            if (vars != null)
            {
                sMode = vars[0].ToString();
            }
            else
            {
                sMode = null;
            }
            if (sMode != "Read" && sMode != "Store") sMode = null;
        #endregion

        #region read/create calibration datafile
            // Builds the folder of the executing assembly, with a trailing backslash, by dropping
            // the last path segment: "C:\Tests\bin\M.dll" becomes "C:\Tests\bin\".
            string appFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string[] appPath = appFolder.Split('\\');
            string curAppPath = "";
            for (int i = 0; i < appPath.Length - 1; i++)
            {
                curAppPath = curAppPath + appPath[i] + @"\";
            }
           

            // The baseline CSV name uses the third comma-separated field of the header (index 2),
            // so the header must have at least three fields, and a Read run finds only a file
            // stored under the same field value.
            string header = this.Dut.GetHeaderInfo(142); //get the header info from the DUT
            string[] headerinfo = header.Split(',');

            string csvFileName1 = String.Format(@"{0}csv\SelfTestCalibrationValues_LoopbackExternal1606_{1}.csv", curAppPath, (headerinfo[2]));
            System.IO.StreamReader sr = null;
            System.IO.StreamWriter sw = null;
            int calDataCounter = 0;
            
            // In Read mode this list first holds the stored calibration values, which are indexed
            // by calDataCounter. In both modes each new measurement is then appended; in Store
            // mode it holds only those measurements, and they are what gets written.
            List<double> measurementResults = new List<double>();
            List<Dictionary<string, string>> csvMeasuredResults;

            double tempReading, internalTemp;
            internalTemp = 0;
            tempReading = 0;
        #endregion read/create calibration datafile

            string filePath;
            // M9431A units use their own datapoint list. Each XML entry supplies ports, frequency,
            // absolute limits, Mix and NF flags and, for Read, delta limits.
            if (this.Dut.ModelNumber == "M9431A")
                filePath = ConfigurationService.WorkingDirectory + @"\csv\LoopbackExternalTest4FD.xml";
            else
                filePath = ConfigurationService.WorkingDirectory + @"\csv\LoopbackExternalTest.xml";
            List<Dictionary<string, string>> readDatapoints = M9430xUtils.ReadGenericXMLDatapoints(filePath);
                        
        #region Test Limit Check Loop
            do
            {
                #region Preset
                    // Status is reset to Pass at the start of each pass. A failing datapoint sets
                    // it to Fail, and no later step sets it back to Pass.
                    Status = PrimaryOutcome.Pass;
                    step = false;

                iX = 0;

        #endregion Preset

        #region Initial Printout
                sRow = 0; // Starting row of status table.
                
                // Store and no-mode runs print the absolute-limit table header. Store also reads
                // the temperature once, before any datapoint, so that the value can be written
                // into every baseline row.
                if ((sMode == null)|| (sMode == "Store"))
                {
                    sMsg = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Transmit", "Receive", "Frequency", "AIFATT", "Mix", "NF", "TestResult  LL        UL           Result");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg);
                    sMsg = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Port", "Port", "(MHz)", "(dB)", "", "", "(dBm)       (dBm)       (dBm)   ");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg);
                    sMsg = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "----", "----", "----", "----", "----", "----", "-----------------------");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg);
                    if (sMode == "Store")
                    {
                        // get the temperature
                        internalTemp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);
                        calDataCounter++;
                    }
                }
                else
                {
                    #region read the datafile 
                        // Read mode loads the baseline and takes the stored temperature from row
                        // index 1, so the file needs at least two rows; every row written by Store
                        // carries the same temperature. It then copies each row's calibration
                        // value in file order.
                        using (sr = new System.IO.StreamReader(csvFileName1))
                            csvMeasuredResults = M9430xUtils.ReadGenericCsvDatapoints(sr);
                        internalTemp = Convert.ToDouble(csvMeasuredResults[1]["Temperature"]);
                        foreach (Dictionary<string, string> curResult in csvMeasuredResults)
                        {
                            measurementResults.Add(Convert.ToDouble(curResult["Calibration Value"]));
                        }
                        tempReading = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, String.Format("Temperature offset from calibration = {0} deg C", (tempReading - internalTemp)));
                        // A drift of more than 3 deg C only logs a warning and does not fail the
                        // test: stored 45.0 and now 49.2 gives 4.2 and a warning.
                        if (Math.Abs(tempReading - internalTemp) > 3)
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, String.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                        sMsg = String.Format("{0,-10}{1,-10}{2,-10}{3,-10}{4,-10}{5,-10}| {6}", "Transmit", "Receive", "Frequency", "AIFATT", "Mix", "NF", "Delta      LL      UL         Result");
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg);
                        sMsg = String.Format("{0,-10}{1,-10}{2,-10}{3,-10},{4,-10}{5,-10}| {6}", "Port", "Port", "(MHz)", "(dB)", "", "", "(dBm)       (dBm)       (dBm)   ");
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg);
                        sMsg = String.Format("{0,-10}{1,-10}{2,-10}{3,-10},{4,-10}{5,-10}| {6}", "----", "----", "----", "----", "----", "----", "-----------------------");

                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg);
                    #endregion read the datafile 
                }
            #endregion Initial Printout
                #region Source Preset
                // We need to Preset after we print out the "measured results" in the GUI"
                Dut.WriteDevice(String.Format(":CONFigure:BASIC"));
                Dut.OperationComplete();
                Dut.WriteDevice(String.Format(":INIT:CONT OFF"));
                Dut.OperationComplete();
                #endregion Source Preset
                #region Test Case Loop
                // One pass per datapoint, in XML order. In Read mode that order must match the
                // order used when the baseline was stored, because stored values are matched by
                // position, not by port or frequency.
                foreach (Dictionary<string, string> curResult in readDatapoints)
                {
                    // Get the Test Port Number.
                    iTxPort = Int32.Parse(curResult["TransmitPort"]);
                    iRxPort = Int32.Parse(curResult["ReceivePort"]);
                    dFreq = Double.Parse(curResult["Frequency(MHz)"]);
                    Meas_LL = Double.Parse(curResult["Lower Limits"]);
                    Meas_UL = Double.Parse(curResult["Upper Limits"]);
                    iMix = Int32.Parse(curResult["Mix"]);
                    iNF = Int32.Parse(curResult["NF"]);
                    // Defaults for the delta check; in Read mode they are replaced by the stored
                    // value and the datapoint's delta limits.
                    dCalValue = 0;
                    dMeasured2 = 1;
                    dLowerDelta = -1;
                    if (sMode == "Read")
                        {
                            // The baseline index advances once per datapoint, including skipped
                            // ones, which keeps it aligned with the stored rows.
                            dCalValue = Convert.ToDouble(measurementResults[calDataCounter]);
                            dMeasured2 = Convert.ToDouble(curResult["Upper Delta Limit"]);
                            dLowerDelta  = Convert.ToDouble(curResult["Lower Delta Limit"]);
                        }
                    // Both port numbers are mapped through TransferTxPort. The results drive
                    // change detection, the receiver reference state and the RFIO amplitude
                    // setting name.
                    iX = TransferTxPort(iTxPort);
                    iZ = TransferTxPort(iRxPort);
                #endregion Test Case Loop
                    #region DUT Setup

                    // A datapoint is measured only when no abort has been requested; a skipped
                    // datapoint still advances the baseline index.
                    if ((!step) && (!AbortRequested))
                    {
                        do
                        {
                            // Preset and routing run only when the port mapping differs from the
                            // previous datapoint. Consecutive datapoints on the same port pair
                            // keep their routing and skip the preset, so grouping datapoints by
                            // port pair in the XML saves presets.
                            if ((prX != iX) || (prZ != iZ))
                            {
                                #region Preset Setup.
                                Dut.UnlockLatch("ALL");
                                Dut.OperationComplete();
                                Dut.WriteDevice(String.Format(":SYSTem:PRESet"));
                                Dut.OperationComplete();
                                PresetUser();
                                Dut.WriteDevice(String.Format(":INIT:CONT OFF"));
                                Dut.OperationComplete();

                                #endregion Preset Setup.

                                #region Choose Port.
                                Dut.WriteLatch("Receiver_UseShiftIF", 0);
                                #endregion Choose Port.

                                    #region ROUTE FUNCTIONS                              
                                        // Setup the system for loopback along the appropriate path
                                        setRxPortCannon2_0(1);
                                        // Routing goes first to receive port 1 and transmit port
                                        // 4, then to the datapoint's ports. A transmit on port 4
                                        // also sets the front-end gain state to -20.
                                        setTxPortCannon2_0(4);
                                        setRxPortCannon2_0(iRxPort);                 // 1 to 12
                                        setTxPortCannon2_0(iTxPort);
                                        setReceiverToReferenceState(iZ);             // 1 to 12
                                        if (iTxPort == 4)
                                            setReceiverFEGainState(-20);
                                    // end ROUTE FUNCTIONS
                                #endregion ROUTE FUNCTIONS

                                prX = iX;
                                prZ = iZ;
                            }
                            #region Choose Source and Analyzer Parameters.

                            // setup the external NF switch if being used
                            if (iMix == 1)
                            {
                                // Mix datapoints start the source at -30 dBm and the others at -55
                                // dBm, before SetAmplitudeCannon2_0 is applied below.
                                Dut.Source.Amplitude_dBm = -30;
                                setOutputON();
                            }
                            else
                            {
                                Dut.Source.Amplitude_dBm = -55;
                                setOutputON();
                            }

                            if(iNF == 1)
                            {
                                // NF datapoints select NF path 2 and lock the receiver band for
                                // the frequency; for example, 1500 MHz locks band 17. Other
                                // datapoints select path 1 and leave the band unchanged.
                                Dut.WriteLatch("Receiver RfioControl-NFPath", 2);
                                int band = ChangeFreqToBand(dFreq);
                                setBand(band);
                            }else
                                Dut.WriteLatch("Receiver RfioControl-NFPath", 1);
                            Dut.Source.Frequency_MHz = dFreq;
                            
                            setOutputON();

                            // The amplitude setting name follows the mapped transmit port; for
                            // example, iX 2 gives "RFIO2_SourceAmp_RFIOAmp".
                            sRfioSrcAmp = String.Format("RFIO{0}_SourceAmp_RFIOAmp", iX);
                            
                            SetAmplitudeCannon2_0(sRfioSrcAmp, dFreq);

                            // For transmit port 3 with Mix, after SetAmplitudeCannon2_0, the
                            // source's high-power enable latch is cleared and its low-power enable
                            // latch is set.
                            if (iTxPort == 3 && iMix == 1)
                            {
                                Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 0);
                                Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 1);
                            }

                            #endregion Choose Source and Analyzer Parameters.

                            #region Analyzer Setup

                            #region Amplitude and Frequency Settings.

                            // Measures narrowly around the source tone: reference level 0 dBm,
                            // centre at the datapoint frequency, 10 kHz span and 1 kHz RBW, then a
                            // restarted acquisition. The marker-peak amplitude in dBm is the
                            // result.
                            setIQAnalyzerReferenceLevel(0, "dBm");
                            Dut.OperationComplete();
                            Dut.Analyzer.Frequency_MHz = dFreq;
                            Dut.OperationComplete();
                            setIQAnalyzerSpan(dSpan, "MHz");
                            Dut.OperationComplete();
                            setIQAnalyzerResBandwidth(RBW, "kHz");
                            Dut.OperationComplete();
                            Dut.Analyzer.RestartMeasurement();
                            Dut.OperationComplete();
                            setIQAnalyzerMarkerToPeak();
                            dMeasured = readIQAnalyzerMarkerAmplitude("dBm");
                            measurementResults.Add(dMeasured);
                            #endregion
                            #endregion Analyzer Setup

                            #region Results printing and datafile creation
                            // The AIF attenuation is used only in the log line and the condition
                            // parameters; it does not affect pass or fail.
                            dAif = readDCAifAtt_P15();

                            sMsg3 = String.Format("{0,-10}{1,-10}{2,-10:F2}{3,-10:F2}| ", iTxPort, iRxPort, dFreq, dAif);
                            if (sMode == null || sMode == "Store")
                            {
                                // Absolute check with inclusive limits: with LL -40 and UL -30,
                                // -30.0 passes and -29.9 fails.
                                if (dMeasured >= Meas_LL && dMeasured <= Meas_UL)
                                {
                                    sMsg2 = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", sMsg3, dMeasured, Meas_LL, Meas_UL);
                                }
                                else
                                {
                                    sMsg2 = String.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", sMsg3, dMeasured, Meas_LL, Meas_UL);
                                    this.Status = PrimaryOutcome.Fail;
                                }
                                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Critical, sMsg2);
                            }
                            else
                            {
                                // this is where we do the tests
                                dMeasuredDeltaTemp = dMeasured - dCalValue;
                                if (dMeasuredDeltaTemp > dMeasured2 || dMeasuredDeltaTemp < dLowerDelta)
                                {
                                    this.Status = PrimaryOutcome.Fail;
                                }
                            }
                            #endregion Results printing and datafile creation

                            #region Limits and Logging.
                            #region UpdateConditionStatus Params
                            string sParams = String.Format("Transmit Port(string);Receive Port(string);Frequency(double);AIFATT(double)");
                            #endregion
                            // The condition parameters are six values joined by semicolons; Mix
                            // and NF are integers but print with two decimals, as "1.00".
                            sParams = String.Format("{0};{1};{2:F2};{3:F2};{4:F2};{5:F2}", iTxPort, iRxPort, dFreq, dAif, iMix, iNF);
                            if(sMode == null || sMode == "Store")
                            {
                                // The status service receives the value, then the upper limit,
                                // then the lower limit. Store and no-mode runs report the absolute
                                // value against absolute limits; Read reports the delta against
                                // delta limits.
                                bool b = MiscUtils.CheckLimits(dMeasured, Meas_LL, Meas_UL);

                                StatusService.UpdateConditionStatus(this, sParams, dMeasured, Meas_UL, Meas_LL, b ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }
                            else
                            {
                                bool b = MiscUtils.CheckLimits(dMeasuredDeltaTemp, dLowerDelta, dMeasured2);
                                StatusService.UpdateConditionStatus(this, sParams, dMeasuredDeltaTemp, dMeasured2, dLowerDelta, b ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                            }

                            // An abort changes the outcome to Cancel, and the check at the start
                            // of the loop skips the remaining datapoints.
                            if (AbortRequested)
                                Status = PrimaryOutcome.Cancel;
                            #endregion Limits and Logging.

                        } while (conditionFailed );
                    }
                #endregion DUT Setup
                    #region Run Counter
                    calDataCounter++;
                    #endregion Run Counter
                } // End measurement Loop
                #region write out data file
                // Store writes one row per measurement, numbered from 1 in the Variables column,
                // with the same temperature on each row. It replaces any earlier baseline stored
                // under the same file name.
                if (sMode == "Store")
                {
                    int count = 1;
                    List<Dictionary<string, string>> writeDatapoints = new List<Dictionary<string, string>>();
                    foreach (double result in measurementResults)
                    {
                        Dictionary<string, string> curVar = new Dictionary<string, string>();
                        curVar.Add("Variables", Convert.ToString(count));
                        curVar.Add("Temperature", Convert.ToString(internalTemp));
                        curVar.Add("Calibration Value", Convert.ToString(result));
                        writeDatapoints.Add(curVar);
                        count++;
                    }                    
                    // The file is opened only now, so a run that throws keeps the last baseline.
                    sw = new System.IO.StreamWriter(csvFileName1);
                    M9430xSelfTestBase.WriteGenericCsvDatapoints(writeDatapoints, sw);
                    sw.Close();
                }
                #endregion write out data file

            } while (step );
                
            #endregion Test Limit Check Loop
            
            // The returned Status is Pass, Fail or Cancel as set during the datapoint loop.
            return Status;
        }
#endregion
    }
    
    /// <summary>
    /// Variant registered as algorithm 1407 that always runs the base test in Read mode.
    /// </summary>
    [CalTestAlgorithmAttribute(1407, "Loopback External Test Read", OperationTypeEnum.Verification, OperationRecoverTypeEnum.TestOnly)]
    [DesignerCategoryAttribute("Code")]
    public class LoopbackExternalTestsRead : LoopbackExternalTests
    {
        public LoopbackExternalTestsRead(IContainer container)
            : base(container)
        {
            //
            // Required for designer support
            //
        }
        
        
        #region LoopbackExternalTestsRead Constructors
        /// <summary>
        /// Default constructor.  Required for non-visual designer support.
        /// </summary>
        public LoopbackExternalTestsRead()
        {
            //
            // Required for designer support.
            //
        }
        #endregion //LoopbackExternalTestsRead Constructors


        #region Setup and Cleanup Methods ---------------------------------

        /// <summary>
        /// Assemble, setup and cleanup pass straight to LoopbackExternalTests, so this variant gets
        /// the same instrument preset and reset.
        /// </summary>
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
        #endregion
        
        ///////////////////////////////////////////////////////////////////////////////
        //////                         UserRun                              ///////////
        ///////////////////////////////////////////////////////////////////////////////
        public override PrimaryOutcome UserRun(params object[] vars)
        {
            // Any caller argument is replaced by "Read". The base returns Status, so returning
            // Status here gives the same outcome.
            vars = new object[] { "Read" };
            base.UserRun(vars);
            return Status;
        }
    }
    /// <summary>
    /// Variant registered as algorithm 1406 that always runs the base test in Store mode and
    /// rewrites the baseline file.
    /// </summary>
    [CalTestAlgorithmAttribute(1406, "Loopback External Test Store", OperationTypeEnum.Verification, OperationRecoverTypeEnum.TestOnly)]
    [DesignerCategoryAttribute("Code")]
    public class LoopbackExternalTestsStore : LoopbackExternalTests
    {
        public LoopbackExternalTestsStore(IContainer container)
            : base(container)
        {
            //
            // Required for designer support
            //
        }
        
        
        #region LoopbackExternalTestsStore Constructors
        /// <summary>
        /// Default constructor.  Required for non-visual designer support.
        /// </summary>
        public LoopbackExternalTestsStore()
        {
            //
            // Required for designer support.
            //
        }
        #endregion //LoopbackExternalTestsStore Constructors


        #region Setup and Cleanup Methods ---------------------------------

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
        #endregion
        
        ///////////////////////////////////////////////////////////////////////////////
        //////                         UserRun                              ///////////
        ///////////////////////////////////////////////////////////////////////////////
        public override PrimaryOutcome UserRun(params object[] vars)
        {
            // Any caller argument is replaced by "Store", so each run of this variant overwrites
            // the stored baseline with fresh measurements.
            vars = new object[] { "Store" };
            base.UserRun(vars);
            return Status;
        }
    }
    
}
