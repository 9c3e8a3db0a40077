/*
 * Runs a loopback source self-test. Each row of an XML settings table sets the source and analyzer
 * frequency, writes the source attenuator latches ATT1, ATT2, ATT3X, ATT5 and ATT6 and selects the
 * output channel, then reads the analyzer's mean power. That power is checked against absolute
 * limits or, in Read mode, against a per-system baseline CSV. vars[0] picks the mode: null or
 * unrecognised text runs the limit test, Store records the start temperature and writes one value
 * per measured row, and Read loads the baseline file first. Non-Reference rows are reported
 * relative to the latest Reference row, and UserSetup routes transmit to LOOPBACK1 before the run.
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
    /// Registered under number 1150; this test sets no source amplitude and writes its latch values
    /// as text.
    /// </summary>
    [CalTestAlgorithm(1150, "Loopback Source Test(Latch)")]
    [DesignerCategory("Code")]
    public class LoopbackSrLatchTests : Measurements.M9430xSelfTestBase
    {
        public LoopbackSrLatchTests(IContainer container)
            : base(container)
        {
        }

        public LoopbackSrLatchTests()
            : base()
        {
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds; UserRun waits 200 ms
        /// after the latch writes.
        /// </summary>
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);
        }
        protected override void UserAssemble()
        {
            // This is an optional method.
            // Use it to perform one time initialization code.
            base.UserAssemble();
        }

        /// <summary>
        /// Writes the transceiver reset latch, resets the unit and the analyzer mode, turns RF
        /// output on and routes transmit to LOOPBACK1. Auto range, triggering and front-end gain
        /// are left as the resets set them.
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

            // Important to turn on RF out at the end of setup
            Dut.Source.RFState = true;
            Dut.RfPathSettingTx = "LOOPBACK1";
        }

        protected override void UserCleanup()
        {
            // This is an optional method.
            // Use it to perform any one time clean up actions.
            base.UserCleanup();
            // After releasing every latch and writing the transceiver reset latch, cleanup also
            // resets the unit.
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
        }

        /// <summary>
        /// The <see cref="Run"/> method is the entry point to execute the measurments.  
        /// All the measurement code goes under this method.
        /// The code here should be independent of the user interface.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] vars)
        {
            // Status is cleared on entry and assigned at the end, so a caller reading the field
            // afterwards sees this run's outcome.
            Status = default(PrimaryOutcome);
            bool bAllPass = true;

            //variables passed from inherited class
            double refLevelCorr = 999;
            string readOrStore = null;
            // A non-null vars must hold at least one element; only the texts Read and Store change
            // the mode.
            if (vars != null) readOrStore = vars[0].ToString();
            if (readOrStore != "Read" && readOrStore != "Store") readOrStore = null;

            Int32 limitsIndex = 0;      // start at beginning
            double deltaVal = 0;
            double tempCorr = 0;

            #region get path info
            // Directory of the running assembly, rebuilt from every backslash-separated part
            // except the file name and ending in a backslash; the baseline CSV sits in its csv
            // subfolder.
            string thisAssemPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            string[] pathList = thisAssemPath.Split('\\');

            string calPath = "";

            // the directory of this assembly
            for (int i = 0; i < pathList.Length - 1; i++)
            {
                calPath = calPath + pathList[i] + "\\";
            }

            string sysInfo;
            // The third comma-separated field of this header gives each system its own baseline
            // file name; fewer than three fields throws.
            sysInfo = Dut.GetHeaderInfo(142);
            string[] fields = sysInfo.Split(',');

            // the path to the specific error terms file for this system
            string fileName = string.Format("{0}csv\\SelfTestCalibrationValues_LoopbackSourceLatchTest1156_{1}.csv", calPath, fields[2]);

            // open the file for read or save
            StreamReader sr = null;
            StreamWriter sw = null;

            List<double> csvVals = new List<double>();

            #endregion

            // make an xml settings list
            string filePath = ConfigurationService.WorkingDirectory + "\\csv\\LoopbackSourceTest_L.xml";
            // Each row is keyed by column name. Frequency, Units, Area, Mode, ATT1, ATT2, ATT3X,
            // ATT5, ATT6, AMP7, Skip Status and both limits are read from every row, plus the
            // delta limits in Read mode, so a missing column throws KeyNotFoundException.
            List<Dictionary<string, string>> xmlList = M9430xUtils.ReadGenericXMLDatapoints(filePath);

            // *********************************************************************
            // print table header

            if (readOrStore == null | readOrStore == "Store")
            {
                // table header
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("{0,20},{1,8}, {2,15}, {3,10}, {4,10}, {5,10}, {6,10}, {7,10}, {8,10},{9,12},{10,8},{11,8},{12,10}",
                    "Location", "Frequency", "Mode", "ATT1", "ATT2", "ATT3X", "ATT5", "ATT6", "AMP7", "Result", "Lower", "Upper", "Status"));

                // store the temperature at start of cal
                if (readOrStore == "Store")
                {
                    // The start temperature is kept in tempCorr and written into every baseline
                    // row.
                    tempCorr = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0.0);
                    limitsIndex++;
                }
            }
            else
            {
                // read the table on top of the temperature
                List<Dictionary<string, string>> valuesList;
                // Throws if the baseline file is absent. The start temperature then comes from row
                // index 1, so the file needs at least two rows, and the stored values enter
                // csvVals ahead of any measured ones.
                using (sr = new StreamReader(fileName))
                    valuesList = M9430xUtils.ReadGenericCsvDatapoints(sr);

                // read temperature at start of cal
                tempCorr = Convert.ToDouble(valuesList[1]["Temperature"]);

                foreach (Dictionary<string, string> valueRow in valuesList)
                {
                    Dictionary<string, string> dict = valueRow;
                    csvVals.Add(Convert.ToDouble(dict["Calibration Value"]));
                }

                // read current temperature
                double tempNow = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0.0);

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("Temperature offset from calibration = {0} deg C", (tempNow - tempCorr)));
                // More than 3 deg C away from the stored temperature only logs a warning; the run
                // continues.
                if (Math.Abs(tempNow - tempCorr) > 3) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                //table header               
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Terse,
                    string.Format("{0,20},{1,8}, {2,15}, {3,10}, {4,10}, {5,10}, {6,10}, {7,10}, {8,10},{9,12},{10,8},{11,8},{12,10}",
                    "Location", "Frequency", "Mode", "ATT1", "ATT2", "ATT3X", "ATT5", "ATT6", "AMP7", "Delta", "Lower", "Upper", "Status"));

            }
            // *********************************************************************

            // *********************************************************************
            // iterate through the frequency list

            foreach (Dictionary<string, string> valueRow in xmlList)
            {
                Dictionary<string, string> dict = valueRow;
                double freqVal = Convert.ToDouble(dict["Frequency"]);
                string spMeasUnits = dict["Units"];
                string locVal = dict["Area"];
                string modeVal = dict["Mode"];
                string atten1Val = dict["ATT1"];
                string atten2Val = dict["ATT2"];
                string atten3Val = dict["ATT3X"];
                string atten5Val = dict["ATT5"];
                string atten6Val = dict["ATT6"];
                string amp7Val = dict["AMP7"];
                // Only the exact text TRUE skips a row; skipped rows write no latches and do not
                // advance limitsIndex.
                bool skipTest = (dict["Skip Status"] == "TRUE");
                string testStatus = "PASS";
                double limLow = Convert.ToDouble(dict["Lower Limits"]);
                double limHigh = Convert.ToDouble(dict["Upper Limits"]);

                deltaVal = 0;
                double upperDeltaLimit = 1;
                double lowerDeltaLimit = -1;

                //handle ref/val
                if (readOrStore == "Read")
                {
                    // Baselines are matched by position among measured rows, so Skip Status must
                    // match the Store run: if only row 1 is skipped, row 2 reads csvVals[0].
                    if (!skipTest) deltaVal = Convert.ToDouble(csvVals[limitsIndex]);
                    upperDeltaLimit = Convert.ToDouble(dict["Upper Delta Limit"]);
                    lowerDeltaLimit = Convert.ToDouble(dict["Lower Delta Limit"]);

                }
                if (!skipTest)
                {

                    // *********************************************************************
                    // setup the analyzer and sources

                    Dut.Source.Frequency_MHz = freqVal;
                    Dut.Analyzer.Frequency_MHz = freqVal;

                    Dut.OperationComplete();

                    // write the latches for attenuator and pre-amp settings

                    string tempAtt1 = Convert.ToString(Convert.ToSingle(atten1Val) * 2.0f); // because we're dealing in 0.5 dB increments
                    // ATT1 and ATT2 are written as twice their dB value, as text: 3.5 dB writes 7.
                    Dut.WriteLatch("Source RfAtten-ATT1", tempAtt1);
                    string tempAtt2 = Convert.ToString(Convert.ToSingle(atten2Val) * 2.0f); // because we're dealing in 0.5 dB increments
                    Dut.WriteLatch("Source RfAtten-ATT2", tempAtt2);
                    Single tempAtt3Sing1, tempAtt3Sing2;
                    // ATT3X uses value 16 for a 30 dB section above 30 dB and counts the rest in 2
                    // dB steps, summed as floats and written as text. For example, 36 dB gives 16
                    // + 3 = 19, 20 dB gives 0 + 10 = 10, and exactly 30 dB stays in the low part
                    // as 15.
                    if (Convert.ToSingle(atten3Val) > 30.0f)
                    {
                        tempAtt3Sing1 = 1;
                    }
                    else
                    {
                        tempAtt3Sing1 = 0;
                    }
                    tempAtt3Sing2 = (Convert.ToSingle(atten3Val) - (tempAtt3Sing1 * 30.0f)) / 2.0f;

                    string tempAtt3 = Convert.ToString((tempAtt3Sing1 * 16.0f) + tempAtt3Sing2);
                    Dut.WriteLatch("Source RfAtten-ATT3X", tempAtt3);
                    // ATT5 and ATT6 are written as the XML text, with no conversion.
                    Dut.WriteLatch("Source RfioControl-ATT5", atten5Val);
                    Dut.WriteLatch("Source RfioControl-ATT6", atten6Val);

                    // AMP7 equal to the text 1 selects output channel 7; any other value selects
                    // 8.
                    if (amp7Val == "1")
                    {
                        Dut.WriteLatch("Source RfControl-OutputChannel", 7);
                    }
                    else
                    {
                        Dut.WriteLatch("Source RfControl-OutputChannel", 8);
                    }

                    // *********************************************************************

                    // start settle time... should be variable based on measurement frequency and points.
                    Wait(200);
                    // stop settle time

                    Dut.OperationComplete();

                    // the analyzer results
                    double result = Math.Round(Dut.Analyzer.MeanPower_dBm, 3);

                    // A Reference row stores its absolute reading, and later rows report the
                    // difference: a -10.000 dBm reference and a -25.250 dBm reading give -15.250
                    // dB. Before any Reference row has run, 999 is subtracted.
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
                        // A result equal to either limit passes.
                        if (result < limLow || result > limHigh)
                        {
                            testStatus = "FAIL";
                            bAllPass = false;
                        }

                    }
                    else // compare to reference
                    {
                        // Read mode turns deltaVal from the stored baseline into result minus
                        // baseline: -15.250 against a baseline of -15.100 gives -0.15, which is
                        // then checked against the row's delta limits.
                        deltaVal = result - deltaVal;
                        if (deltaVal > upperDeltaLimit || deltaVal < lowerDeltaLimit)
                        {
                            testStatus = "FAIL";
                            bAllPass = false;
                        }
                    }
                    // *********************************************************************

                    string testLocationString = string.Format(
                            "Location(string);Freq(double);Mode(string);ATT1(double);ATT2(double);ATT3X(double);ATT5(double);ATT6(double);AMP7(double)");
                    // The semicolon-joined row settings are the condition label passed to
                    // StatusService.
                    string testDataString = string.Format(
                        "{0};{1};{2};{3};{4};{5};{6};{7};{8}",
                        locVal, freqVal, modeVal, atten1Val, atten2Val, atten3Val, atten5Val, atten6Val, amp7Val);
                    testLocationString = testDataString;

                    if (readOrStore == null || readOrStore == "Store") // just measure
                    {
                        // StatusService receives the same value and bounds that set testStatus,
                        // with the upper limit first.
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
                // Advancing only on measured rows keeps limitsIndex in step with the one value per
                // measured row that Store writes.
                if (!skipTest) limitsIndex++;
            }

            // if the table was saved
            if (readOrStore == "Store")
            {
                // write the measurements													
                int datapointNumber = 1;
                // Rows are numbered from 1, and each carries the start temperature and one
                // measured value, in the order Read consumes them.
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
                // The file is opened only now, so a run that throws keeps the last baseline.
                sw = new StreamWriter(fileName);
                M9430xSelfTestBase.WriteGenericCsvDatapoints(values, sw);

                sw.Close();
            }

            // determine which status to return
            if (AbortRequested)
            {

                // An abort request outranks a failure.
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

    }
}
