/*
 * Runs an external loopback self-test over the rows of an XML table, where each row gives a
 * transmit port, a receive port and a frequency, and reads the peak tone level on the analyzer for
 * each row. With no mode, each level is checked against the row's absolute limits. Store mode runs
 * the same checks, then writes the levels and the RFIO temperature to a CSV file named by the
 * unit's serial field. Read mode loads that CSV and judges each row by how far it moved from its
 * stored value, using the row's delta limits. Two subclasses fix the mode by replacing the run
 * arguments, setup presets the instrument before the run and cleanup resets it after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using Agilent.TMFramework.ComponentModel;
using Agilent.Gondor.Base;
using Agilent.CalTest;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Algorithm 3400 runs the loopback against absolute limits from the XML table; subclasses 3407
    /// and 3406 reuse UserRun in Read and Store modes.
    /// </summary>
    [DesignerCategory("Code")] // required for designer support
    [CalTestAlgorithm(3400, "Loopback External Test", OperationTypeEnum.Verification, OperationRecoverTypeEnum.Abort)]
    public class Cannon20LoopbackExternalTests : Cannon20M9430xSelfTestBase
    {
        public Cannon20LoopbackExternalTests()
        {
        }

        public Cannon20LoopbackExternalTests(IContainer container)
            : base(container)
        {
        }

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

        /// <summary>
        /// Runs the base setup first, then loads the transmit status table and turns analyzer
        /// autoranging off, so the reference level set in the run is the one used. Latches are
        /// unlocked before the reset, transceiver reset, preset and continuous-off sequence.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
            readTxStatusTableDataToArray();
            Dut.Analyzer.AutoRange = false;
            #region Cannon TM Setup
            Dut.UnlockLatch("ALL");
            Dut.Reset();
            Dut.OperationComplete();
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.WriteDevice(":SYSTem:PRESet"); // preset instrument so it's in a known state
            Dut.OperationComplete();
            PresetUser();
            Dut.WriteDevice(":INIT:CONT OFF"); // turn continuous off
            Dut.OperationComplete();
            #endregion
        }

        /// <summary>
        /// Runs the base cleanup first, then resets the transceiver, unlocks every latch and resets
        /// the instrument, so it is left reset after any run.
        /// </summary>
        protected override void UserCleanup()
        {
            base.UserCleanup();
            #region Cannon TM Setup
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.UnlockLatch("ALL");
            Dut.Reset();
            #endregion
        }

        /// <summary>
        /// Returns the Status field after a pass over the XML rows. The first argument selects the
        /// mode, and a null argument array gives the absolute-limit mode.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {
            #region Required Declarations
            bool retry = false;
            bool repeat = false;
            bool fail = false;
            int i = 0;
            string str_msg, infostr;
            int tx1, rx1, tx2, rx2;
            int prev_loopbackstat = -1, prev_rx2 = -1;
            double meas = 0, deltaA = 0, temp = 0;

            double IF_Source = 0.010;		//10 MHz
            double RBW = 1;				//1000 Hz

            string strSetAmplitude;
            int aifAtt;

            string TestOP;
            if (vars != null)
            {
                TestOP = vars[0].ToString();
            }
            else
            {
                TestOP = null;
            }
            // The comparison is case-sensitive, so an argument of "read" becomes null and selects
            // the absolute-limit mode.
            if (TestOP != "Read" && TestOP != "Store") TestOP = null;

            // Rebuilds the assembly's folder by splitting its path on backslashes and joining
            // every part but the last, each part followed by a backslash; for example
            // C:\a\b\mod.dll gives C:\a\b\.
            string compositedir = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string[] arr = compositedir.Split('\\');
            string csvfolder = "";
            for (int j = 0; j < arr.Length - 1; j++)
            {
                csvfolder = csvfolder + arr[j] + "\\";
            }
            // The header text is split on commas and its third field goes into the CSV name, so
            // each unit keeps its own baseline; with fewer than three fields the indexing throws.
            string moduleserialnumber = Dut.GetHeaderInfo(142);
            string[] modelserial = moduleserialnumber.Split(',');
            string fileName = string.Format("{0}csv\\SelfTestCalibrationValues_LoopbackExternal1606_{1}.csv", csvfolder, modelserial[2]);
            System.IO.StreamReader csvRead = null;
            System.IO.StreamWriter csvWrite = null;

            // In Read mode iter indexes the stored values. It advances once per XML row, measured
            // or not, so XML row k pairs with CSV row k.
            int iter = 0;
            // In Read mode this list first holds the stored values, and new readings are appended
            // after them, so iter only reaches the stored part. In Store mode it holds just this
            // pass's readings, which become the CSV.
            List<double> MeasuredValueList = new List<double>();
            double InitialTemp = 0;
            double FinalTemp = 0;

            String filePath;
            // M9431A units read their own limit table; every other model uses the shared table.
            if (Dut.ModelNumber == "M9431A")
            {
                filePath = ConfigurationService.WorkingDirectory + "\\csv\\SelfTestCannon20\\LoopbackExternalTest4FD.xml";
            }
            else
            {
                filePath = ConfigurationService.WorkingDirectory + "\\csv\\SelfTestCannon20\\LoopbackExternalTest.xml";
            }
            #endregion

            // Each dictionary is one XML row keyed by column name; the row loop below reads the
            // port, frequency and limit columns, and in Read mode the delta-limit columns as well.
            List<Dictionary<String, String>> liDict = M9430xUtils.ReadGenericXMLDatapoints(filePath);

            do
            {
                // Status only moves from Pass to Fail or Aborted. If no rows run, the result stays
                // Pass.
                Status = PrimaryOutcome.Pass;
                retry = false;
                i = 0;

                if (TestOP == null || TestOP == "Store")
                {
                    str_msg = "{0,-10}{1,-10}{2,-10}{3,-10}| {4}";
                    str_msg = string.Format(str_msg, "Transmit", "Receive", "Frequency", "AIFATT", "TestResult  LL        UL           Result");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, str_msg);

                    str_msg = "{0,-10}{1,-10}{2,-10}{3,-10}| {4}";
                    str_msg = string.Format(str_msg, "Port", "Port", "(MHz)", "(dB)", "(dBm)       (dBm)       (dBm)   ");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, str_msg);

                    str_msg = "{0,-10}{1,-10}{2,-10}{3,-10}| {4}";
                    str_msg = string.Format(str_msg, "----", "----", "----", "----", "-----------------------");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, str_msg);

                    if (TestOP == "Store")
                    {
                        // Store mode saves this RFIO temperature with every baseline row.
                        FinalTemp = Dut.ReadAbus("Source_TEMP_RFIO", 1);
                        iter += 1;
                    }
                }
                else
                {
                    List<Dictionary<String, String>> readcsv;
                    using (csvRead = new System.IO.StreamReader(fileName))
                        readcsv = M9430xUtils.ReadGenericCsvDatapoints(csvRead);

                    // The stored temperature comes from the second CSV row, so the file needs at
                    // least two rows; Store writes the same temperature on every row, so which row
                    // is read does not change the value.
                    FinalTemp = Convert.ToDouble(readcsv[1]["Temperature"]);
                    foreach (var row in readcsv)
                    {
                        MeasuredValueList.Add(Convert.ToDouble(row["Calibration Value"]));
                    }
                    // Compares the present reading with the stored one. For example, a stored 45.0
                    // and a present 49.5 give an offset of 4.5, which is above 3, so the warm-up
                    // warning is logged. The offset only warns and never changes Status.
                    InitialTemp = Dut.ReadAbus("Source_TEMP_RFIO", 1);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium,
                        string.Format("Temperature offset from calibration = {0} deg C",
                        InitialTemp - FinalTemp));

                    if (Math.Abs(InitialTemp - FinalTemp) > 3)
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium,
                            string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));

                    str_msg = "{0,-10}{1,-10}{2,-10}{3,-10}| {4}";
                    str_msg = string.Format(str_msg, "Transmit", "Receive", "Frequency", "AIFATT", "Delta      LL      UL         Result");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, str_msg);

                    str_msg = "{0,-10}{1,-10}{2,-10}{3,-10}| {4}";
                    str_msg = string.Format(str_msg, "Port", "Port", "(MHz)", "(dB)", "(dBm)       (dBm)       (dBm)   ");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, str_msg);

                    str_msg = "{0,-10}{1,-10}{2,-10}{3,-10}| {4}";
                    str_msg = string.Format(str_msg, "----", "----", "----", "----", "-----------------------");
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, str_msg);
                }

                #region Cannon TM Setup
                // Basic mode is configured once per pass, before any row is measured.
                Dut.WriteDevice(":CONFigure:BASIC");
                Dut.OperationComplete();
                Dut.WriteDevice(":INIT:CONT OFF");
                Dut.OperationComplete();
                #endregion
                foreach (Dictionary<String, String> row in liDict)
                {
                    tx1 = int.Parse(row["TransmitPort"]);
                    rx2 = int.Parse(row["ReceivePort"]);
                    var dFreq = double.Parse(row["Frequency(MHz)"]);
                    var Meas_LL = double.Parse(row["Lower Limits"]);
                    var Meas_UL = double.Parse(row["Upper Limits"]);
                    // Outside Read mode these defaults stay in place but are never used, because
                    // the absolute-limit branch ignores them.
                    double calvalue = 0;
                    double up_delta = 1;
                    double lw_delta = -1;
                    if (TestOP == "Read")
                    {
                        calvalue = Convert.ToDouble(MeasuredValueList[iter]);
                        up_delta = Convert.ToDouble(row["Upper Delta Limit"]);
                        lw_delta = Convert.ToDouble(row["Lower Delta Limit"]);
                    }
                    // Both ports pass through TransferTxPort, and the pair of results decides
                    // below whether the routing must be rebuilt.
                    rx1 = TransferTxPort(tx1);
                    tx2 = TransferTxPort(rx2);
                    if (!retry)
                    {
                        // When an abort is requested the row is skipped without a reading, but
                        // iter still advances after it.
                        if (!AbortRequested)
                        {
                            do
                            {
                                // Routing and the source are rebuilt only when the mapped port
                                // pair differs from the last one configured, and the -1 start
                                // values force a full setup on the first row. For example, rows on
                                // ports 1 to 2 at 100 MHz and then 200 MHz rebuild once; the
                                // second row only retunes frequency and amplitude.
                                if (prev_loopbackstat != rx1 || prev_rx2 != tx2)
                                {
                                    Dut.UnlockLatch("ALL");
                                    Dut.OperationComplete();
                                    Dut.WriteDevice(":SYSTem:PRESet");
                                    Dut.OperationComplete();
                                    PresetUser();
                                    Dut.WriteDevice(":INIT:CONT OFF");
                                    Dut.OperationComplete();
                                    Dut.WriteLatch("Receiver_UseShiftIF", 0);
                                    setRxPortCannon2_0(rx2);

                                    setTxPortCannon2_0(tx1);
                                    Dut.Source.Amplitude_dBm = 0.0;
                                    setOutputON();
                                    setReceiverToReferenceState(tx2);
                                    // Transmit port 4 also gets front-end gain state -20 on top of
                                    // the reference state.
                                    if (tx1 == 4)
                                        setReceiverFEGainState(-20);
                                    prev_loopbackstat = rx1;
                                    prev_rx2 = tx2;
                                }
                                Dut.Source.Frequency_MHz = dFreq;
                                // The amplitude latch name is built from the mapped port, so
                                // mapped port 2 gives RFIO2_SourceAmp_RFIOAmp, applied at the
                                // row's frequency.
                                strSetAmplitude = string.Format("RFIO{0}_SourceAmp_RFIOAmp", rx1);
                                SetAmplitudeCannon2_0(strSetAmplitude, dFreq);
                                setIQAnalyzerReferenceLevel(0, "dBm");
                                Dut.OperationComplete();
                                Dut.Analyzer.Frequency_MHz = dFreq;
                                Dut.OperationComplete();
                                setIQAnalyzerSpan(IF_Source, "MHz");
                                Dut.OperationComplete();
                                setIQAnalyzerResBandwidth(RBW, "kHz");
                                Dut.OperationComplete();
                                // The measurement restarts only after frequency, span and
                                // bandwidth are set, so the peak read next comes from this row's
                                // settings.
                                Dut.Analyzer.RestartMeasurement();
                                Dut.OperationComplete();
                                setIQAnalyzerMarkerToPeak();
                                // The peak marker level in dBm is the row's reading, and it is
                                // appended to the list in every mode.
                                temp = readIQAnalyzerMarkerAmplitude("dBm");
                                MeasuredValueList.Add(temp);
                                aifAtt = readDCAifAtt_P15();

                                str_msg = "{0,-10}{1,-10}{2,-10:F2}{3,-10:F2}| ";
                                str_msg = string.Format(str_msg, tx1, rx2, dFreq, aifAtt);



                                if (TestOP == null || TestOP == "Store")
                                {
                                    // The limits are inclusive, so a reading equal to LL or UL
                                    // passes.
                                    if (temp >= Meas_LL && temp <= Meas_UL)
                                    {
                                        str_msg = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  ", str_msg, temp, Meas_LL, Meas_UL);
                                    }
                                    else
                                    {
                                        str_msg = string.Format("{0}{1,-10:F3}{2,-10}{3,-10}  FAIL", str_msg, temp, Meas_LL, Meas_UL);
                                        Status = PrimaryOutcome.Fail;
                                    }
                                }
                                else
                                {
                                    // For example, a stored -10.2 and a reading of -10.9 give a
                                    // delta of -0.7, which passes with delta limits of -1 and 1; a
                                    // reading of -11.5 gives -1.3 and fails.
                                    deltaA = temp - calvalue;
                                    if (deltaA > up_delta || deltaA < lw_delta)
                                    {
                                        Status = PrimaryOutcome.Fail;
                                    }
                                }

                                infostr = string.Format("Transmit Port(string);Receive Port(string);Frequency(double);AIFATT(double)");

                                infostr = string.Format("{0};{1};{2:F2};{3:F2}", tx1, rx2, dFreq, aifAtt);

                                #region Log Results


                                if (TestOP == null || TestOP == "Store")
                                {
                                    // The status service gets the same value and limits that set
                                    // Status, with the upper limit passed before the lower. Read
                                    // mode reports the delta rather than the absolute level.
                                    bool limit4 = MiscUtils.CheckLimits(temp, Meas_LL, Meas_UL);
                                    StatusService.UpdateConditionStatus(this, infostr, temp, Meas_UL, Meas_LL,
                                     limit4 ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                }
                                else
                                {
                                    bool limit4 = MiscUtils.CheckLimits(deltaA, lw_delta, up_delta);
                                    StatusService.UpdateConditionStatus(this, infostr, deltaA, up_delta, lw_delta,
                                     limit4 ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                                }


                                // While the abort request stays set, every later row is skipped by
                                // the check above, so Aborted is not replaced by Fail.
                                if (AbortRequested)
                                    Status = PrimaryOutcome.Aborted;
                                #endregion
                            } while (fail == true);
                        }

                    }
                    iter += 1;
                }
                // Writes one CSV row per reading, numbered from 1 under Variables, each with the
                // temperature read at the start of the pass. Read mode looks up these same
                // Temperature and Calibration Value columns.
                if (TestOP == "Store")
                {
                    int csv_iter = 1;
                    List<Dictionary<String, String>> writecsv = new List<Dictionary<string, string>>();
                    foreach (var Items in MeasuredValueList)
                    {
                        temp = Items;

                        Dictionary<string, string> liTempValues = new Dictionary<string, string>();
                        liTempValues.Add("Variables", Convert.ToString(csv_iter));
                        liTempValues.Add("Temperature", Convert.ToString(FinalTemp));
                        liTempValues.Add("Calibration Value", Convert.ToString(temp));
                        writecsv.Add(liTempValues);
                        csv_iter += 1;
                    }
                    // The writer is opened only now, so a run that throws keeps the last
                    // baseline; closing it flushes the baseline to disk.
                    csvWrite = new System.IO.StreamWriter(fileName);
                    WriteGenericCsvDatapoints(writecsv, csvWrite);
                    csvWrite.Close();
                }
            } while (repeat);

            return Status;
        }
    }

    [DesignerCategory("Code")] // required for designer support
    [CalTestAlgorithm(3407, "Loopback External Test Read", OperationTypeEnum.Verification, OperationRecoverTypeEnum.Abort)]
    public class Cannon20LoopbackExternalTestsRead : Cannon20LoopbackExternalTests
    {
        public Cannon20LoopbackExternalTestsRead()
        {
        }

        public Cannon20LoopbackExternalTestsRead(IContainer container)
            : base(container)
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
            // Whatever the caller passed is replaced, so this algorithm always compares against
            // the stored baseline and needs the CSV from an earlier Store run.
            vars = new object[1] { "Read" };
            base.UserRun(vars);
            // Returns the Status field the base run set, which equals the base return value.
            return Status;
        }
    }

    [DesignerCategory("Code")] // required for designer support
    [CalTestAlgorithm(3406, "Loopback External Test Store", OperationTypeEnum.Verification, OperationRecoverTypeEnum.Abort)]
    public class Cannon20LoopbackExternalTestsStore : Cannon20LoopbackExternalTests
    {
        public Cannon20LoopbackExternalTestsStore()
        {
        }

        public Cannon20LoopbackExternalTestsStore(IContainer container)
            : base(container)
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
            // Whatever the caller passed is replaced, so this algorithm always checks absolute
            // limits and then overwrites the unit's CSV with this run's readings.
            vars = new object[1] { "Store" };
            base.UserRun(vars);
            return Status;
        }
    }
}
