/*
 * Runs a loopback receiver self-test. Each row of an XML settings table sets the source and
 * analyzer frequency, the source level, the receiver amplifier switches and the ATT7 to ATT11
 * latches, then measures mean power. That power is checked against absolute limits or, in Read
 * mode, against a stored per-system baseline CSV. UserRun takes its mode from vars[0]: null or
 * unrecognised text runs the plain limit test, Store also records the start temperature and writes
 * one value per measured row, and Read loads that file first and compares. UserSetup resets the
 * unit and routes transmit to LOOPBACK1, and UserCleanup unlocks all latches. AttenValue and
 * AttenLatchVal convert between dB and latch codes, and makeAnalyzerMeasurement keeps a
 * cross-calibration offset in mXcal between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Registered with the test framework under number 1200; the Read and Store variants derive
    /// from this class and reuse its UserRun.
    /// </summary>
    [CalTestAlgorithm(1200, "Loopback Receiver Test")]
    [DesignerCategory("Code")]
    public class LoopbackRcvrTests : Measurements.M9430xSelfTestBase
    {
        public LoopbackRcvrTests(IContainer container)
            : base(container)
        {
        }
        /// <summary>
        /// Cross-calibration offset in dB shared between makeAnalyzerMeasurement calls: the
        /// autorange reference path clears it to 0, the autorange non-reference path sets it to the
        /// high-level reading minus the low-level reading, and the non-autorange path adds it to
        /// its reading.
        /// </summary>
        double mXcal = 0;

        public LoopbackRcvrTests()
            : base()
        {
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds; UserRun waits 500 ms
        /// after writing latches.
        /// </summary>
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);
        }
        /// <summary>
        /// Converts a latch code into dB for an attenuator index. Indices 1, 2 and 10 count 0.5 dB
        /// steps, 5 to 9 count 1 dB, 4 counts 2 dB and 3 counts 30 dB. Index 34 splits the code
        /// into a 30 dB count above the low four bits and a 2 dB count in them. Any other index,
        /// including 11, returns 0.
        /// </summary>
        public double AttenValue(int attenLatchVal, int whichAtten)
        {
            double ret = 0;

            switch (whichAtten)
            {
                case 1:
                case 2:
                case 10:
                    ret = attenLatchVal * 0.5;
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                     ret = attenLatchVal ;
                    break;
                case 4:
                     ret = attenLatchVal * 2;
                     break;
                case 3:
                    ret = attenLatchVal * 30;
                    break;
               case 34:
                    // Code 19 (binary 1 0011) has 1 in the upper part, giving 30 dB, and 3 in the
                    // low nibble, giving 6 dB, so the result is 36 dB.
                    Int32 tempAtt3p5 = (attenLatchVal >> 4) * 30;
                     Int32 tempAtt4 = (attenLatchVal & 15) * 2;
                     ret = tempAtt3p5 + tempAtt4;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Inverse of AttenValue: turns dB into a latch code, truncating toward zero, so 3.7 dB on
        /// index 1 gives (int)7.4 = 7. Index 11 shares the 2 dB rule with index 4, and unknown
        /// indices return 0.
        /// </summary>
        public int AttenLatchVal(double attenVal, int whichAtten)
        {
            int ret = 0;

            switch (whichAtten)
            {
                case 1:
                case 2:
                case 10:
                    ret = (int)(attenVal * 2);
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    ret = (int)attenVal;
                    break;
                case 4:
                case 11:
                    // The cast happens before the division, so the dB value is truncated and then
                    // integer-divided: 5.5 becomes 5, and 5 / 2 gives 2.
                    ret = (int)attenVal/2;               
                    break;
                case 3:
                    ret = (int)(attenVal / 30);
                    break;
                case 34:
                    Int32 tempAtt2;

                    // Values above 30 dB set the 30 dB section as bit 4 and put the remainder in 2
                    // dB steps in the low bits: 36 dB gives (1 << 4) | 3 = 19. Exactly 30 dB stays
                    // in the low bits as 15, which AttenValue maps back to 30.
                    if (attenVal > 30) tempAtt2 = 1;
                    else tempAtt2 = 0;
                    Int32 tempAtt4 = ((Int32)(attenVal - (tempAtt2 * 30))) / 2;
                    ret = (tempAtt2 << 4) | tempAtt4;
                    break;
            }
            return ret;
        }

        protected override void UserAssemble()
        {
            // This is an optional method.
            // Use it to perform one time initialization code.
            base.UserAssemble();
        }

        /// <summary>
        /// Writes the transceiver reset latch, resets the unit and the analyzer mode, then turns
        /// off automatic front-end gain, analyzer auto range and continuous triggering. This leaves
        /// each reading in UserRun to be started explicitly by InitiateMeasurement.
        /// </summary>
        protected override void UserSetup()
        {
            // This is an optional method.
            // Use it to perform configuration that is required
            // before performing one or more iterations of the test.
            base.UserSetup();
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            Dut.Analyzer.ModePreset();

            Dut.FEGainStateAutoMode = false;
            Dut.Analyzer.AutoRange = false;
            Dut.Analyzer.TrigCont = false;
            // Important to turn on RF out at the end of setup
            Dut.Source.RFState = true;
			// UserRun measures on this transmit routing and never changes it during the run.
			Dut.RfPathSettingTx = "LOOPBACK1";
        }

        protected override void UserCleanup()
        {
            // This is an optional method.
            // Use it to perform any one time clean up actions.
            base.UserCleanup();
            // Releases every latch held during the run and writes the transceiver reset latch
            // again, as UserSetup does at its start.
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
        }

        /// <summary>
        /// The <see cref="Run"/> method is the entry point to execute the measurments.  
        /// All the measurement code goes under this method.
        /// The code here should be independent of the user interface.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] vars)
        {
            // Status is cleared on entry and assigned at the end; the Read and Store subclasses
            // return this field rather than the method's return value.
            Status = default(PrimaryOutcome);
            bool bAllPass = true;

            //variables passed from inherited class
            double refLevelCorr = 999;
            // This is null for the plain limit test. The Read and Store subclasses pass "Read" or
            // "Store" here, and any other value runs the plain limit test too.
            string readOrStore = null;
            // A non-null vars must hold at least one element; only its first entry is used.
            if (vars != null) readOrStore = vars[0].ToString();
            if (readOrStore != "Read" && readOrStore != "Store") readOrStore = null;

            // Index into csvVals for the baseline of the next measured row; only Read mode reads
            // it.
            Int32 limitsIndex = 0;      // start at beginning
            double deltaVal = 0;
            double tempCorr = 0;

            #region get path info
            // Rebuilds the running assembly's directory by joining every backslash-separated part
            // except the last, keeping a trailing backslash: C:\T\M\x.dll gives C:\T\M\.
            string thisAssemPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            string[] pathList = thisAssemPath.Split('\\');

            string calPath = "";

            // the directory of this assembly
            for (int i = 0; i < pathList.Length - 1; i++)
            {
                calPath = calPath + pathList[i] + "\\";
            }

            string sysInfo;
            // The third comma-separated field of this header names the baseline file, giving each
            // system its own file; a header with fewer than three fields throws.
            sysInfo = Dut.GetHeaderInfo(142);
            string[] fields = sysInfo.Split(',');

            // the path to the specific error terms file for this system
            string fileName = string.Format("{0}csv\\SelfTestCalibrationValues_LoopbackReceiverTest1206_{1}.csv", calPath, fields[2]);

            // open the file for read or save
            StreamReader sr = null;
            StreamWriter sw = null;

            List<double> csvVals = new List<double>();

            #endregion

            // make an xml settings list
            string filePath = ConfigurationService.WorkingDirectory + "\\csv\\LoopbackReceiverTest.xml";
            // Each dictionary is one test row keyed by column name. The loop reads Frequency,
            // Units, Source Level, Area, Mode, AMP11, AMP12, ATT7 to ATT11, Skip Status and both
            // limits from every row, plus the delta limits in Read mode, so a missing column
            // throws KeyNotFoundException.
            List<Dictionary<string, string>> xmlList = M9430xUtils.ReadGenericXMLDatapoints(filePath);

            // *********************************************************************
            // print table header

            if (readOrStore == null | readOrStore == "Store")
            {
                // table header
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("{0,10},{1,8}, {2,10}, {3,5}, {4,5}, {5,5}, {6,5}, {7,5}, {8,5},{9,8},{10,8},{11,8},{12,10},{13,8}",
                    "Location", "Frequency", "Mode", "AMP11", "AMP12", "ATT7", "ATT8", "ATT9", "ATT11", "Source Level", "Result", "Lower", "Upper", "Status"));

                // store the temperature at start of cal
                if (readOrStore == "Store")
                {
                    // The start temperature is kept in tempCorr and later written into every row
                    // of the baseline file.
                    tempCorr = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0.0);
                    limitsIndex++;
                }
            }
            else
            {
                // read the table on top of the temperature
                // Read throws if the file does not exist.
                List<Dictionary<string, string>> valuesList;
                // After loading, the start temperature is taken from row index 1, so the file
                // needs at least two rows; Store writes the same temperature into every row.
                using (sr = new StreamReader(fileName))
                    valuesList = M9430xUtils.ReadGenericCsvDatapoints(sr);

                // read temperature at start of cal
                tempCorr = Convert.ToDouble(valuesList[1]["Temperature"]);

                // Stored values fill csvVals first, so measurements appended during the loop land
                // after them and do not shift the baseline indices.
                foreach (Dictionary<string, string> valueRow in valuesList)
                {
                    Dictionary<string, string> dict = valueRow;
                    csvVals.Add(Convert.ToDouble(dict["Calibration Value"]));
                }

                // read current temperature
                double tempNow = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0.0);

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("Temperature offset from calibration = {0} deg C", (tempNow - tempCorr)));
                // A drift of more than 3 deg C only logs a warning; the comparison still runs.
                if (Math.Abs(tempNow - tempCorr) > 3) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                //table header               
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("{0,10},{1,8}, {2,10}, {3,5}, {4,5}, {5,5}, {6,5}, {7,5}, {8,5},{9,8},{10,8},{11,8},{12,10},{13,8}",
                    "Location", "Frequency", "Mode", "AMP11", "AMP12", "ATT7", "ATT8", "ATT9", "ATT11", "Source Level", "Delta", "Lower Limit", "Upper Limit", "Status"));

            }
            // *********************************************************************

            // *********************************************************************
            // iterate through the frequency list

            foreach (Dictionary<string, string> valueRow in xmlList)
            {
                // Each row is one measurement point; skipped rows still have their limits parsed,
                // but touch no hardware and do not advance limitsIndex.
                Dictionary<string, string> dict = valueRow;
                double freqVal = Convert.ToDouble(dict["Frequency"]);
                string spMeasUnits = dict["Units"];
                double spMeasMag = Convert.ToDouble(dict["Source Level"]);
                string locVal = dict["Area"];
                string modeVal = dict["Mode"];
                string amp11Val = dict["AMP11"];
                string amp12Val = dict["AMP12"];
                string atten7Val = dict["ATT7"];
                string atten8Val = dict["ATT8"];
                string atten9Val = dict["ATT9"];
                string atten11Val = dict["ATT11"];
                // Only the exact text TRUE skips a row; any other value, including lowercase true,
                // runs it.
                bool skipTest = (dict["Skip Status"] == "TRUE");
                string testStatus = "PASS";
                double limLow = Convert.ToDouble(dict["Lower Limits"]);
                double limHigh = Convert.ToDouble(dict["Upper Limits"]);

                deltaVal = 0;
                // Default delta limits of ±1 dB hold unless Read mode takes them from the row.
                double upperDeltaLimit = 1;
                double lowerDeltaLimit = -1;

                //handle ref/val
                if (readOrStore == "Read")
                {
                    // Baselines are matched by position among measured rows, so the Skip Status
                    // pattern must match the Store run: if only row 2 is skipped, row 3 reads
                    // csvVals[1].
                    if (!skipTest) deltaVal = Convert.ToDouble(csvVals[limitsIndex]);
                    upperDeltaLimit = Convert.ToDouble(dict["Upper Delta Limit"]);
                    lowerDeltaLimit = Convert.ToDouble(dict["Lower Delta Limit"]);

                }
                if (!skipTest)
                {
                    Dut.Source.Frequency_MHz = freqVal;
                    Dut.Source.Amplitude_dBm = spMeasMag;
                    Dut.Analyzer.Frequency_MHz = freqVal;

                    Dut.OperationComplete();
                    // *********************************************************************

                    // do the attenuation settings
                    if (amp11Val == "1")
                    {
                        // Both amplifiers count as on only for the text 1; AMP11 off writes 0 to
                        // its switch latch, while AMP12 off writes 2 to the preamp enable latch.
                        Dut.WriteLatch("Receiver RfioControl-SW35_36", 1);
                    }
                    else
                    {
                        Dut.WriteLatch("Receiver RfioControl-SW35_36", 0);
                    }

                    if (amp12Val == "1")
                    {
                        Dut.WriteLatch("Receiver RfAtten-PreampEnable", 1);
                    }
                    else
                    {
                        Dut.WriteLatch("Receiver RfAtten-PreampEnable", 2);
                    }

                    // Convert.ToInt16 throws FormatException on text that is not a whole number,
                    // so the ATT columns must hold integers.
                    int tempAtt7 = AttenLatchVal(Convert.ToInt16(atten7Val), 7);
                    int tempAtt8 = AttenLatchVal(Convert.ToInt16(atten8Val), 8);
                    int tempAtt9 = AttenLatchVal(Convert.ToInt16(atten9Val), 9);
                    int tempAtt11 = AttenLatchVal(Convert.ToInt16(atten11Val), 11);

                    // ATT7 to ATT9 take whole dB, so 10 dB writes 10; ATT11 uses the 2 dB rule, so
                    // 10 dB writes 5.
                    Dut.WriteLatch("Receiver RfioControl-ATT7", AttenLatchVal(Convert.ToDouble(atten7Val), 7));
                    Dut.WriteLatch("Receiver RfAtten-ATT8", AttenLatchVal(Convert.ToDouble(atten8Val), 8));
                    Dut.WriteLatch("Receiver RfAtten-ATT9", AttenLatchVal(Convert.ToDouble(atten9Val), 9));
                    Dut.WriteLatch("Receiver RfAtten-ATT11", AttenLatchVal(Convert.ToDouble(atten11Val), 11));

                    // Half a second passes after the frequency, level and latch writes before the
                    // single measurement is started.
                    Wait(500);
                    Dut.Analyzer.InitiateMeasurement();
                    Dut.OperationComplete();

                    // the analyzer results
                    double result = Math.Round(Dut.Analyzer.MeanPower_dBm, 3);

                    // A Reference row keeps its absolute power as the new reference, and later
                    // rows in other modes report their difference from it. For example, a
                    // reference of -10.000 dBm and a reading of -22.500 dBm give -12.500 dB.
                    // Before any Reference row has run, the 999 start value is subtracted.
                    if (modeVal == "Reference")
                    {

                        refLevelCorr = result;
                    }
                    else
                    {


                        result = Math.Round(result - refLevelCorr, 3);
                    }

                    // for storing the data
                    csvVals.Add(result);

                    // **********************************************
                    // PASS/FAIL
                    // LOWER LIMIT
                    // UPPER LIMIT
                    if (readOrStore == null || readOrStore == "Store") // just measure
                    {
                        // In plain and Store modes the result is checked against the row's Lower
                        // and Upper Limits, and a value equal to either limit passes.
                        if (result < limLow || result > limHigh)
                        {
                            testStatus = "FAIL";
                            bAllPass = false;
                        }

                    }
                    else // compare to reference
                    {
                        // Read mode replaces the baseline held in deltaVal with result minus
                        // baseline: a baseline of -12.500 and a result of -12.300 give 0.2.
                        deltaVal = result - deltaVal;
                        if (deltaVal > upperDeltaLimit || deltaVal < lowerDeltaLimit)
                        {
                            testStatus = "FAIL";
                            bAllPass = false;
                        }
                    }
                    // *********************************************************************

                    string testLocationString = string.Format(
                            "Location(string);Freq(double);Mode(string);AMP11(double);AMP12(double);ATT7(double);ATT8(double);ATT9(double);ATT11(double);Sr_Level(dBm)");
                    // The semicolon-joined row settings become the condition label that
                    // StatusService receives for this point.
                    string testDataString = string.Format(
                        "{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}",
                        locVal, freqVal, modeVal, amp11Val, amp12Val, atten7Val, atten8Val, atten9Val, atten11Val, spMeasMag);
                    testLocationString = testDataString;

                    if (readOrStore == null || readOrStore == "Store") // just measure
                    {
                        // StatusService gets the same value and bounds that set testStatus, with
                        // the upper limit passed first.
                        bool goodTest = MiscUtils.CheckLimits(result, limLow, limHigh);
                        StatusService.UpdateConditionStatus(this, testLocationString, result,
                            limHigh, limLow, goodTest ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }
                    else // compare to reference
                    {
                        bool goodTest = MiscUtils.CheckLimits(deltaVal, lowerDeltaLimit, upperDeltaLimit);
                        StatusService.UpdateConditionStatus(this, testLocationString, deltaVal,
                            upperDeltaLimit, lowerDeltaLimit, goodTest ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }

                }
                // limitsIndex advances only on measured rows, keeping it in step with the one
                // value per measured row that Store writes.
                if (!skipTest) limitsIndex++;
            }

            // if the table was saved
            if (readOrStore == "Store")
            {
                // write the measurements													
                int datapointNumber = 1;
                // Each measured value becomes one CSV row with a 1-based Variables number, the
                // start temperature and the value, in the order Read later consumes them.
                List<Dictionary<string, string>> values = new List<Dictionary<string, string>>();

                foreach (double csvValues in csvVals)
                {
                    double val = csvValues;
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("Variables", Convert.ToString(datapointNumber));
                    dict.Add("Temperature", Convert.ToString(tempCorr));
                    dict.Add("Calibration Value", Convert.ToString(val));
                    values.Add(dict);
                    datapointNumber++;
                }
                // Store overwrites the existing baseline file, opened only now so that a run that
                // throws keeps the last baseline.
                sw = new StreamWriter(fileName);
                M9430xSelfTestBase.WriteGenericCsvDatapoints(values, sw);

                sw.Close();
            }

            // determine which status to return
            if (AbortRequested)
            {

                // An abort request takes priority over any failure when the outcome is chosen.
                Status = PrimaryOutcome.TestAborted;
            }

            else if (!bAllPass)
            {
                Status = PrimaryOutcome.Fail;
            }

            else
            {
                Status = PrimaryOutcome.Pass;
            }

            return Status;

        }



        /// <summary>
        /// Measures mean power in three ways that share mXcal, each waiting 30 ms before
        /// initiating. With autorange and refMeas it measures at a 10 dBm reference level under
        /// auto range, turns auto range off and clears mXcal. With autorange alone it measures at
        /// the current setting, then at -40 dBm reference with front-end gain 32, and stores the
        /// difference. Without autorange it measures once and adds mXcal.
        /// </summary>
        private double makeAnalyzerMeasurement(bool autorange, bool refMeas)
        {

            Int32 settleTime = 30;
            if (autorange)
            {
                if (refMeas == true)
                {
                    Dut.Analyzer.AutoRange = true;
                    Dut.Analyzer.ReferenceLevel_dBm = 10;
                    MiscUtils.sleep(settleTime);
                    Dut.Analyzer.InitiateMeasurement();
                    double powerCal = Dut.Analyzer.MeanPower_dBm;

                    Dut.Analyzer.AutoRange = false;
                    mXcal = 0;
                    return powerCal;
                }
                else
                {

                    MiscUtils.sleep(settleTime);
                    Dut.Analyzer.InitiateMeasurement();
                    double highResult = Dut.Analyzer.MeanPower_dBm;
                    Dut.Analyzer.ReferenceLevel_dBm = -40;
                    mDut.FEGainState = "32"; // force to minimum
                    MiscUtils.sleep(settleTime);
                    Dut.Analyzer.InitiateMeasurement();
                    mXcal = highResult - Dut.Analyzer.MeanPower_dBm;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Cross Cal factor = " + mXcal + " dB");
                    if (Dut.Analyzer.OverloadCond)
                    {
                        int tempFEG = Convert.ToInt16(Dut.FEGainState);
                        int limNum = 0; // don't loop forever
                        // On overload the front-end gain drops by 4 and the low-level reading is
                        // retaken at most three times: from 32 it tries 28, 24 and 20, stopping
                        // once the overload clears. mXcal keeps the last attempt and highResult is
                        // returned either way.
                        do
                        {
                            tempFEG -= 4;
                            limNum++;
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Analyzer ADC may be overloaded.  Try decreasing FE Gain.");
                            mDut.FEGainState = Convert.ToString(tempFEG);
                            MiscUtils.sleep(settleTime);
                            Dut.Analyzer.InitiateMeasurement();
                            mXcal = highResult - Dut.Analyzer.MeanPower_dBm;
                        } while (Dut.Analyzer.OverloadCond & limNum <= 2);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Verbose, "Cross Cal factor = " + mXcal + " dB");
                    }
                    return highResult;

                }
            }
            else
            {

                MiscUtils.sleep(settleTime);
                Dut.Analyzer.InitiateMeasurement();
                mDut.OperationComplete();
                // An overload here is only logged; the reading is still returned with mXcal added.
                if (Dut.Analyzer.OverloadCond)
                {
                    LoggingUtils.logErrorMessage("makeAnalyzerMeasurement", "Analyzer is overrange.  Cal result will not be valid");
                }
                return Dut.Analyzer.MeanPower_dBm + mXcal;


            }
        }

    }


}
