/*
 * Measures source path detector responses for each enabled row of SrPathTests.xml, with the row's
 * frequency and attenuator settings applied. A "Reference" row lowers the IQ drive level until the
 * RF detector reads at least 0.15 and keeps that reading as the reference. Other rows are
 * expressed as 24 times the natural log of their reading divided by that reference, so row order
 * matters. With no mode, rows are checked against absolute limits. "Store" also records the
 * temperature and every result into a per-serial CSV. "Read" loads that CSV and checks each row's
 * change from its stored value against delta limits.
 */
using System.ComponentModel;
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.DutDrivers.MBO.Standalone;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.TMDeveloper.ComponentModel.Common;
    using Agilent.TMFramework.ComponentModel;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;


    [CalTestAlgorithm(500, "Source Path Response Tests", OperationTypeEnum.SingleUser, OperationRecoverTypeEnum.SingleUser)]
    [DesignerCategory("Code")]
    public class SrPathTests : M9430xSelfTestBase
    {
        #region Constructors
        public SrPathTests(IContainer container)
            : base(container)
        { }

        public SrPathTests()
            : base()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Blocks the calling thread for mSecond milliseconds. UserRun uses it to let latch writes
        /// settle before detector reads.
        /// </summary>
        public void Wait(int mSecond)
        {
            Thread.Sleep(mSecond);
        }
        #endregion
        #region Test Assemble Methods

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        #endregion

        #region UserSetup Method Implementation
        /// <summary>
        /// The transceiver reset latch and Dut.Reset run first, then the source is set to 380 MHz
        /// at -100 dBm with the output channel latch written and RF on. Each row later overrides
        /// the frequency.
        /// </summary>
        protected override void UserSetup()
        {
            #region Base setup
            base.UserSetup();
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            #endregion

            Dut.Source.Frequency_MHz = 380.0;
            Dut.Source.Amplitude_dBm = -100.0;
            Dut.WriteLatch("Source RfControl-OutputChannel", 0x8);
            Dut.Source.RFState = true;
         

        }

        /// <summary>
        /// Base cleanup runs, then all latches are unlocked and the transceiver reset latch is
        /// written.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
        }

        #endregion


        #region RF Power Calibration, User Run

        /// <summary>
        /// The result is Inconclusive on abort, otherwise Fail if any measured row failed its
        /// absolute or delta check, otherwise Pass.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = default(PrimaryOutcome);
            bool TestPass = true;

            double refLevel;
            double vval;
            double mainRefLevel = 26300.0;
            string testMode;
            // A null vars gives plain mode. An empty array would throw, because vars[0] is read
            // without a length check.
            if (vars != null)
                testMode = vars[0].ToString();
            else
                testMode = null;
            // Anything other than exactly "Read" or "Store" falls back to plain limit checking.
            if (testMode != "Read" && testMode != "Store") testMode = null;
            int testCount = 0;
            double reference = 0;
            double delta = 0;
            // refLevel keeps 999 until a Reference row is measured, so ratio rows placed before it
            // are divided by 999.
            refLevel = 999.0;

            // read filenames
            String path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Rebuilds the assembly's folder with a trailing backslash by joining every path
            // segment but the file name. For example, C:\a\b\x.dll becomes C:\a\b\.
            String[] newPath = path.Split('\\');
            String newString = "";
            for (int i = 0; i < newPath.Length - 1; i++)
            {
                newString = newString + newPath[i] + "\\";
            }

            // read serial number

            String tempString = Dut.GetHeaderInfo(142);//Get serial number
            string[] stringSeparators = { "," };


            // The third comma-separated field of header item 142 becomes part of the file name. A
            // header with fewer than three fields throws IndexOutOfRangeException.
            String[] tempaString = tempString.Split(stringSeparators, StringSplitOptions.None);

            // The baseline CSV sits in a csv folder beside the assembly, not under the working
            // directory that the XML comes from.
            String filename = String.Format("{0}csv\\SelfTestCalibrationValues_SrPathTest506_{1}.csv", newString, tempaString[2]);

            StreamReader readFileStream = null;
            StreamWriter fileStream = null;


            List<double> cal_values = new List<double>();

            string commStr = ConfigurationService.WorkingDirectory + "\\csv\\" + "SrPathTests.xml";
            List<Dictionary<string, string>> switchPathSPList = M9430xUtils.ReadGenericXMLDatapoints(commStr);

            if (testMode == null || testMode == "Store")
            {
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("{0,12} {1,20} {2,10} {3,5} {4,5} {5,10} {6,20} {7,10} {8,10},{9,10}", "Location", "Abus Name", "Mode", "ATT1", "ATT2", "Freq(MHz)", "Result", "Lower Limit", "Upper Limit", "Status"));

                //Read temperature and store
                if (testMode == "Store")
                {

                    reference = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);
                    // In Store mode testCount begins at 1. It only counts rows and is not used to
                    // index cal_values in that mode.
                    testCount++;
                }
            }
            else
            {
                #region read file storage
                // "Read" requires this unit's baseline file to exist.
                List<Dictionary<string, string>> fileParameters;
                // A missing baseline file makes the StreamReader constructor throw
                // FileNotFoundException.
                using (readFileStream = new StreamReader(filename))
                    fileParameters = M9430xUtils.ReadGenericCsvDatapoints(readFileStream);
                // Temperature is taken from the second parsed row, so the file needs at least two
                // rows. Every stored row carries the same temperature. Each row's Calibration
                // Value is kept in file order.
                reference = Convert.ToDouble(fileParameters[1]["Temperature"]);
                foreach (Dictionary<string, string> setting in fileParameters)
                {
                    cal_values.Add(Convert.ToDouble(setting["Calibration Value"]));
                }
                double temperatureCheck = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("Temperature offset from calibration = {0} deg C", temperatureCheck - reference));
                // A warning is logged when the board has drifted more than 3 degrees C from the
                // stored temperature. For example, 45.0 stored against 49.2 now gives an offset of
                // 4.2. The run continues either way.
                if (Math.Abs(temperatureCheck - reference) > 3)
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("{0,12} {1,20} {2,10} {3,5} {4,5} {5,10} {6,20} {7,10} {8,10},{9,10}", "Location", "Abus Name", "Mode", "ATT1", "ATT2", "Freq(MHz)", "Delta", "Lower Limit", "Upper Limit", "Status"));

                #endregion read file storage
            }
            foreach (Dictionary<string, string> setting in switchPathSPList)
            {

                string DetectorNode = setting["Detection Node"];
                string dutUnits = setting["Units"];
                string modeStr = setting["Mode"];
                string location = setting["Area"];
                // Convert.ToInt16 throws OverflowException for values outside -32768 to 32767.
                int att1 = Convert.ToInt16(setting["ATT1"]);
                int att2 = Convert.ToInt16(setting["ATT2"]);
                bool skipStatus = setting["Skip Status"] == "TRUE";
                string subTestStatus = "PASS";
                double lowerLimit = Convert.ToDouble(setting["Lower Limit"]);
                double upperLimit = Convert.ToDouble(setting["Upper Limit"]);
                double leveling_frequency = Convert.ToDouble(setting["Frequency"]);
                // These defaults only matter in Read mode, where the delta limits are then
                // replaced from the row.
                double past_value = 0.0;
                double loLimitOffset = 0;
                double hiLimitOffset = 1;
                double deltaMeasurementLowerLimit = -1.0;
                if (testMode == "Read")
                {
                    // Only measured rows have a stored value. testCount counts measured rows, so
                    // cal_values[testCount] stays aligned with this row. The delta limit columns
                    // are read even for skipped rows.
                    if (!skipStatus)
                        past_value = Convert.ToDouble(cal_values[testCount]);
                    hiLimitOffset = Convert.ToDouble(setting["Upper Delta Limit"]);
                    deltaMeasurementLowerLimit = Convert.ToDouble(setting["Lower Delta Limit"]);
                }




                if (!skipStatus)
                {
                    Dut.Source.Frequency_MHz = leveling_frequency;

                    // The frequency and both attenuator latches are set and given 20 ms to settle
                    // before the detector is read. The reading is rounded to eight decimals.
                    Dut.WriteLatch("Source RfAtten-ATT1", att1);
                    Dut.WriteLatch("Source RfAtten-ATT2", att2);
                    Wait(20);
                    //read detector

                    vval = Math.Round(Dut.ReadAbus(DetectorNode, 10, 0, 0), 8);

                    if (modeStr == "Reference")
                    {

                        // The drive level restarts at 26300 for every Reference row and drops by
                        // 1000 before each write, so the first write is 25300. The loop stops once
                        // the detector reads 0.15 or more, or after writing 4300. That is at most
                        // 22 steps.
                        mainRefLevel = 26300.0;

                        do
                        {
                            mainRefLevel -= 1000.0;
                            Dut.WriteLatch("Source IQDriveLevel_nmdB", mainRefLevel);
                            Wait(20);

                            refLevel = Math.Round(Dut.ReadAbus("Source_RF_DET", 100, 0, 0), 8);
                        }
                        while ((refLevel < 0.15) && (mainRefLevel > 5000));
                        // A Reference row reports the RF detector reading and discards the node
                        // reading taken above. The reading is kept in refLevel for the ratio rows
                        // that follow, and the IQ drive level stays at the last value written.
                        vval = refLevel;

                        refLevel = vval;

                    }
                    else
                    {
                        // For example, a reading of 0.075 against a reference of 0.15 gives 24
                        // times ln(0.5), which is -16.636 after rounding to three decimals. A zero
                        // reading gives negative infinity.
                        vval = Math.Round(24 * Math.Log(vval / refLevel), 3);
                    }

                    //collect data
                    if ((testMode == null) || (testMode == "Store"))
                    {
                        // In Store mode the value saved is the same one checked against absolute
                        // limits: the detector reading for Reference rows and the log ratio for
                        // the others. Both limits are inclusive.
                        if (testMode == "Store")
                            cal_values.Add(vval);
                        if ((vval < lowerLimit) || (vval > upperLimit))
                        {
                            subTestStatus = "FAIL";
                            TestPass = false;

                        }
                    }
                    else //read test
                    {
                        // The delta is the new value minus the stored one. For example, stored
                        // -16.636 and new -16.100 give 0.536, which passes only if it lies within
                        // the inclusive Lower and Upper Delta Limits.
                        delta = vval - past_value;
                        if ((delta > hiLimitOffset) || (delta < deltaMeasurementLowerLimit))
                        {
                            subTestStatus = "FAIL";
                            TestPass = false;
                        }
                    }
                    //create location string for datalogger


                    // The location tells the Results subsystem where to put this measurement in the UI.
                    string value = string.Format("Location(string);ABUS(string);Mode(string);ATT1(string);ATT2(string);Freq(double)");

                    // the value that go along with this limit location
                    value = string.Format("{0};{1};{2};{3};{4};{5}", location, DetectorNode, modeStr, att1, att2, leveling_frequency);

                    // this boolean is produced by the test case itself.
                    if ((testMode == null) || (testMode == "Store"))
                    {


                        bool passStatus = MiscUtils.CheckLimits(vval, lowerLimit, upperLimit);

                        StatusService.UpdateConditionStatus(this,
                                                            value,
                                                            vval,
                                                            upperLimit,
                                                            lowerLimit,
                                                            (passStatus == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                    }
                    else
                    {
                        // In Read mode the reported value and limits are the delta and the delta
                        // limits, not the absolute result.
                        bool passStatus = MiscUtils.CheckLimits(delta, deltaMeasurementLowerLimit, hiLimitOffset);

                        StatusService.UpdateConditionStatus(this,
                                                            value,
                                                            delta,
                                                            hiLimitOffset,
                                                            deltaMeasurementLowerLimit,
                                                            (passStatus == true) ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                    }


                }
                // Skipped rows do not advance testCount, which keeps it aligned with cal_values.
                if (!skipStatus)
                    testCount++;
            }


            if (testMode == "Store")
            {
                // Each stored row gets a 1-based Variables index, the starting temperature and one
                // calibration value, in measurement order. This is the layout the Read branch
                // parses.
                int variable_counter = 1;
                List<Dictionary<string, string>> fileStoreDataList = new List<Dictionary<string, string>>();
                foreach (double elem in cal_values) //entry summary
                {
                    double calibrationValue = elem;
                    Dictionary<string, string> fileStoreMap = new Dictionary<string, string>();
                    fileStoreMap.Add("Variables", Convert.ToString(variable_counter));
                    fileStoreMap.Add("Temperature", Convert.ToString(reference));
                    fileStoreMap.Add("Calibration Value", Convert.ToString(calibrationValue));
                    fileStoreDataList.Add(fileStoreMap);
                    variable_counter++;

                }
                // "Store" overwrites this unit's baseline file, opened only after all rows, so an
                // exception earlier keeps the last baseline.
                fileStream = new StreamWriter(filename);
                WriteGenericCsvDatapoints(fileStoreDataList, fileStream);
                fileStream.Close();
            }

            // An abort takes priority over a limit failure. In Store mode the baseline file has
            // already been written by this point.
            if (AbortRequested)
                Status = PrimaryOutcome.Inconclusive;
            else if (!TestPass)
                Status = PrimaryOutcome.Fail;
            else
                Status = PrimaryOutcome.Pass;

            return Status;

        }

        #endregion
    }
}
