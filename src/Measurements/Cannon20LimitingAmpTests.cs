/*
 * For each row of an XML table, finds the source level at which the analyzer's output stops
 * following the source. Over the loopback path, the source steps up 5 dB at a time until one step
 * raises the mean power by 2.5 dB or less. The run mode comes from vars[0]. With no mode, each
 * level is checked against the row's absolute limits. Store does the same and then writes the
 * levels with the RFIO temperature to a CSV file. Read loads that file and checks each new level's
 * difference from its stored value against delta limits. Cannon20LimitingAmpTestsRead runs this
 * same code with Read forced.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using Agilent;
using Agilent.TMFramework;
using Agilent.TMFramework.ModuleServices;
using Agilent.TMFramework.MeasurementServices;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.SubModuleServices;
using Agilent.TMFramework.AbortExceptions;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Gondor.Base;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// LimitingAmp Self Test.
    /// </summary>
    /// 

    [CalTestAlgorithm(2900,
                    "Limiting Amplifier Check",
                     OperationTypeEnum.Execution,
                    OperationRecoverTypeEnum.ResumeCurrentTest)]
    [DesignerCategory("Code")]
    public class Cannon20LimitingAmpTests : Cannon20M9430xSelfTestBase
    {
        private int mRfioHwRev = -999;

        public Cannon20LimitingAmpTests(IContainer container)
            : base(container)
        {
        }

        public Cannon20LimitingAmpTests()
            : base()
        {
        }

        /// <summary>
        /// Blocks the calling thread. It provides the settle delays in setup and in the measurement
        /// loop.
        /// </summary>
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);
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
            Dut.Source.Frequency_MHz = 1000;
            Dut.Source.Amplitude_dBm = -80;
            // Routes the source to the analyzer through the loopback path. The source starts at
            // -80 dBm, and UserRun sets each row's own start level later.
            Dut.RfPathSettingTx = "LOOPBACK2";
            Dut.Source.RFState = true;
            Dut.Analyzer.AutoRange = true;

            Wait(100);
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
            // Repeats UserSetup's first two steps, then resets the device.
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Finished;
            bool status = true;

            string RWReadCalFile = null;
            // A non-null vars must hold at least one element, since vars[0] is read. Any value
            // other than the exact strings Read or Store, such as read, falls back to the plain
            // absolute-limit mode.
            if (vars != null)
                RWReadCalFile = vars[0].ToString();
            if (RWReadCalFile != "Read" && RWReadCalFile != "Store") RWReadCalFile = null;
            int ctr = 0;
            double deltaLevelcalDependant = 0;
            double temperature = 0;





            // obtain exe path using the exepath property 
            string fullpath = Assembly.GetExecutingAssembly().Location;
            // Rebuilds the folder of the running assembly by joining every path segment except the
            // last, keeping a trailing backslash.
            string[] pathArry = fullpath.Split('\\');
            String folderpath = "";
            for (int i = 0; i < pathArry.Length - 1; i++)
            {
                folderpath = folderpath + pathArry[i] + "\\";
            }

            // The header value must have at least three comma-separated fields. The third one
            // names the CSV file, so each unit gets its own baseline file under the assembly
            // folder, while the XML table comes from the working directory.
            string CCANumString = Dut.GetHeaderInfo(142);
            string[] CCANumArry = CCANumString.Split(',');

            string CSVFilePath = String.Format("{0}csv\\SelfTestCalibrationValues_LimAmpCheck906_{1}.csv", folderpath, CCANumArry[2]);


            StreamReader tr = null;
            StreamWriter tw = null;
            //create list values to store and sort all of measurment value
            List<double> calmeaslist = new List<double>();

            String xmlPath = @ConfigurationService.WorkingDirectory + @"\csv\" + @"\SelfTestCannon20\LimAmpCHK.xml";
            List<Dictionary<String, String>> xmldictList = M9430xUtils.ReadGenericXMLDatapoints(@xmlPath);

            if (RWReadCalFile == null || RWReadCalFile == "Store")
            {
                LogVerbosityEnum verbosity = LogVerbosityEnum.CoarseSteps;
                String printformat = "{0,10}, {1,9}, {2,14}, {3,11}, {4,11}, {5,9},{6,15}";
                LoggingUtils.WriteTextBasedOnVerbosity(verbosity, String.Format(printformat, "Location", "Freq_MHz", "Start Level", "Result", "Lower Limit", "Upper Limit", "Status"));
                if (RWReadCalFile == "Store")
                {
                    // Store reads the RFIO temperature once, before any row is measured, and that
                    // single value is written to every CSV row.
                    temperature = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);
                    ctr++;
                }
            }
            else
            {
                List<Dictionary<string, string>> csvdictList;
                // Read mode needs the file written by an earlier Store run; a missing file throws
                // here.
                using (tr = new StreamReader(CSVFilePath))
                    csvdictList = M9430xUtils.ReadGenericCsvDatapoints(tr);
                // Takes the temperature from the second row, so the file needs at least two rows.
                // Store writes the same temperature on every row.
                temperature = Convert.ToDouble(csvdictList[1]["Temperature"]);

                string CCA = Dut.SerialNumber;
                string module_num = Dut.ModelNumber;
                string CCANumber = Dut.GetHeaderInfo(142);

                foreach (Dictionary<String, String> csvdict in csvdictList)
                {
                    // Loads the stored levels in file order. In this mode ctr starts at 0 and
                    // indexes this list.
                    calmeaslist.Add(Convert.ToDouble(csvdict["Calibration Value"]));
                }

                double ctemp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.CoarseSteps, String.Format("Temperature offset from calibration = {0} deg C", ctemp - temperature));
                // A drift above 3 degrees only logs a warning and does not fail the test. For
                // example, calibrated at 40.0 and now at 44.5, the 4.5 degree offset triggers the
                // warning.
                if (Math.Abs(ctemp - temperature) > 3) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.CoarseSteps, String.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));

                LogVerbosityEnum verbosity = LogVerbosityEnum.CoarseSteps;
                String printformat = "{0,10}, {1,9}, {2,14}, {3,11}, {4,11}, {5,9},{6,15}";
                LoggingUtils.WriteTextBasedOnVerbosity(verbosity, String.Format(printformat, "Location", "Freq_MHz", "Start Level", "Delta", "Lower Limit", "Upper Limit", "Status"));
            }

            foreach (Dictionary<String, String> xmldict in xmldictList)
            {
                // Get parameters list via attribute name.

                String units = xmldict["Units"];
                double lowerLimits = Convert.ToDouble(xmldict["Lower Limit"]);
                double upperLimits = Convert.ToDouble(xmldict["Upper Limit"]);
                String area = xmldict["Area"];
                double frequency = Convert.ToDouble(xmldict["Frequency"]);
                double startlevel = Convert.ToDouble(xmldict["Start Level"]);
                Boolean skipStatus = (xmldict["Skip Status"] == "TRUE");

                String returndata = "PASS";
                double deltaLevel = 0;
                // The values of +1 and -1 are placeholders. Read mode replaces both from the row,
                // and only Read mode checks against them.
                double ampspecllzperf = 1;
                double ampspeclllimit = -1;


                if (RWReadCalFile == "Read")
                {
                    // The baseline is picked by ctr, which advances only past measured rows, so
                    // the n-th stored value pairs with the n-th unskipped row. The rows and skip
                    // flags must match those of the Store run.
                    if (skipStatus == false) deltaLevelcalDependant = Convert.ToDouble(calmeaslist[ctr]);
                    ampspecllzperf = Convert.ToDouble(xmldict["Upper Delta Limit"]);
                    ampspeclllimit = Convert.ToDouble(xmldict["Lower Delta Limit"]);
                }
                if (skipStatus == false)
                {
                    Dut.Source.Frequency_MHz = frequency;
                    Dut.Source.Amplitude_dBm = startlevel;
                    Dut.Analyzer.Frequency_MHz = frequency;
                    // Settles 500 ms after the retune, before the reference reading at the start
                    // level.
                    Wait(500); // give a little time to settle

                    Dut.Analyzer.InitiateMeasurement();
                    Dut.OperationComplete();
                    double LastMeanPower = Dut.Analyzer.MeanPower_dBm;

                    // start measurement
                    double sourceLevel = startlevel;
                    double MeanPowerDelta = 0;
                    int levelStep = 5;
                    double LevelLimit = 2.5;
                   

                    // Each pass raises the source 5 dB and remeasures, and the loop ends at the
                    // first step whose rise is 2.5 dB or less. From a start of -40 dBm with rises
                    // of 5.0, 4.9 and 1.2 dB, it stops at -25 dBm.
                    do
                    {
                        sourceLevel += levelStep;
                        Dut.Source.Amplitude_dBm = sourceLevel;
                        Wait(50);
                        Dut.OperationComplete();
                        Dut.Analyzer.InitiateMeasurement();
                        Dut.OperationComplete();
                        MeanPowerDelta = Dut.Analyzer.MeanPower_dBm - LastMeanPower;
                        // This equals the latest reading, so each delta compares neighbouring
                        // steps rather than comparing against the start.
                        LastMeanPower = LastMeanPower + MeanPowerDelta;

                    } while (MeanPowerDelta > LevelLimit);

                    // The result is the source setting at the step that first fell short of 2.5
                    // dB, so it is always the start level plus a positive multiple of 5.
                    double measuredLevel = sourceLevel;
                    // Appended in every mode. In Read mode these values land after the stored
                    // ones, so ctr still indexes only the baseline part, and only Store writes the
                    // list out.
                    calmeaslist.Add(measuredLevel);

                    if (RWReadCalFile == null || RWReadCalFile == "Store")
                    {
                        // Absolute limits are inclusive.
                        if (measuredLevel < lowerLimits || measuredLevel > upperLimits)
                        {
                            returndata = "FAIL";
                            status = false;
                        }
                    }
                    else
                    {
                        // Positive when the level has moved up since calibration. A baseline of
                        // -25 and a new -20 give +5 dB, which fails unless the upper delta limit
                        // is at least 5.
                        deltaLevel = measuredLevel - deltaLevelcalDependant;
                        if (deltaLevel > ampspecllzperf || deltaLevel < ampspeclllimit)
                        {
                            returndata = "FAIL";
                            status = false;
                        }

                    }

                    String statusItemKey = string.Format("Location(string);Freq(double);Level(double)");
                    // Reported under area, frequency and start level. The value and limits are
                    // absolute in the plain and Store modes, and are the delta and delta limits in
                    // Read mode.
                    String statusItemValue = string.Format("{0};{1};{2}", area, frequency, startlevel);
                    if (RWReadCalFile == null || RWReadCalFile == "Store")
                    {

                        bool bCheckPass = MiscUtils.CheckLimits(measuredLevel, lowerLimits, upperLimits);
                        StatusService.UpdateConditionStatus(this, statusItemValue, measuredLevel, upperLimits, lowerLimits, bCheckPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }
                    else
                    {
                        bool bCheckPass = MiscUtils.CheckLimits(deltaLevel, ampspeclllimit, ampspecllzperf);
                        StatusService.UpdateConditionStatus(this, statusItemValue, deltaLevel, ampspecllzperf, ampspeclllimit, bCheckPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }

                }
                if (skipStatus == false)
                    ctr++;
            }

            if (RWReadCalFile == "Store")
            {
                // Step numbers start at 1 and follow the order of measured rows, which is the
                // order in which Read consumes them.
                int step = 1;
                List<Dictionary<String, String>> csvdictList = new List<Dictionary<string, string>>();
                foreach (double calmeasdata in calmeaslist)
                {
                    Dictionary<String, String> csvdict = new Dictionary<string, string>();
                    csvdict.Add("Variables", Convert.ToString(step));
                    csvdict.Add("Temperature", Convert.ToString(temperature));
                    csvdict.Add("Calibration Value", Convert.ToString(calmeasdata));
                    csvdictList.Add(csvdict);
                    step = step + 1;
                }
                // StreamWriter overwrites any existing file at this path; it is opened only now,
                // so a run that throws keeps the last baseline.
                tw = new StreamWriter(CSVFilePath);
                // The columns are Variables, Temperature and Calibration Value, and Read looks up
                // the last two by these names.
                WriteGenericCsvDatapoints(csvdictList, tw);
                tw.Close();
            }


            // Abort is checked only after every row is done, and it outranks a failure.
            if (AbortRequested)
            {
                Status = PrimaryOutcome.Abort;
            }
            else if (!status)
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

    /// <summary>
    /// Runs the limiting amplifier check against the stored
    /// calibration values.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(2907,
                     "Limiting Amp Check Read",
                     OperationTypeEnum.Execution,
                     OperationRecoverTypeEnum.ResumeCurrentTest)]
    public class Cannon20LimitingAmpTestsRead : Cannon20LimitingAmpTests
    {
        public Cannon20LimitingAmpTestsRead(IContainer container)
            : base(container)
        {
        }

        public Cannon20LimitingAmpTestsRead()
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
        public override PrimaryOutcome UserRun(Object[] vars)
        {

            // Any vars from the caller are replaced, so this test always compares against the
            // stored baseline. The base call sets Status, which is then returned.
            vars = new Object[] { "Read" };
            base.UserRun(vars);
            return Status;
        }


    }
}
