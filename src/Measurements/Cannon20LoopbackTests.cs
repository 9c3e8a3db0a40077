/*
 * Runs loopback self-tests that step an instrument's internal RF path through a list of XML test
 * points. For each point the code sets receiver or source attenuator and switch latches, reads
 * mean power from the analyzer and grades the reading. Cannon20LoopbackRcvrTests holds the
 * receiver test; its Read and Store subclasses only force the mode string passed to the shared
 * UserRun, and Cannon20LoopbackSrLatchTests repeats the same flow with source latches. With no
 * mode each point is checked against absolute limits; Store does the same and then writes every
 * measured value with the current temperature to a per-unit CSV baseline; Read loads that baseline
 * and checks each new reading's difference from it against delta limits. Points marked Reference
 * set the level that later points are reported against, so the order of test points in the XML
 * matters, and UserSetup must run before UserRun to reset the unit and select the loopback path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Threading;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ExceptionHandling;
using Agilent.TMFramework.MeasurementLab.Algorithms;
using Agilent.TMFramework.MeasurementLab.Algorithms.TestData;
using Agilent.TMFramework.Framework.Drivers;
using Agilent.CalTest.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers.Standalone;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using ConfigurationService = Agilent.TMFramework.MeasurementLab.Measurements.ConfigurationService;
using StatusService = Agilent.TMFramework.MeasurementLab.Measurements.StatusService;

using Agilent.TMDeveloper.ComponentModel.Common;




namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{									// Start_Namespace
	#region Class Cannon20LoopbackRcvrTests
	/// <summary>
	/// Receiver loopback test registered with the framework; UserRun takes its mode from vars[0],
	/// so this class runs the plain absolute-limit test, while the Read and Store subclasses reuse
	/// the same run for baseline comparison and capture.
	/// </summary>
	[CalTestAlgorithm(3200, "Loopback Receiver Test",
		OperationTypeEnum.None, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    public class Cannon20LoopbackRcvrTests : Cannon20M9430xSelfTestBase
	{											/* Start_Class Cannon20M9430xSelfTest for measurement class methods */

		#region local attributes
		/// <summary>
		/// Cross-calibration offset in dB, set by makeAnalyzerMeasurement's autorange branches and
		/// added to every later non-autorange reading; it lives on the instance between calls until
		/// a reference measurement clears it to 0.
		/// </summary>
		double mXcal = 0.0;
		#endregion local attributes

		#region constructors
		public Cannon20LoopbackRcvrTests(IContainer container) : base(container) { 	}
		public Cannon20LoopbackRcvrTests() { }
		#endregion	constructors

		#region delay routine
		/// <summary>
		/// Blocks the calling thread for the given milliseconds; UserRun uses it to let latch
		/// settings settle before the analyzer reading.
		/// </summary>
		public void Wait(int mSecond)               /* Start_Wait delay for mSecond */
		{			System.Threading.Thread.Sleep(mSecond); }  /* End_Wait */
		#endregion delay

		#region latch<->attenuation conversion routines
        /// <summary>
        /// Converts a latch code back to attenuation in dB for attenuator number whichAtten, and
        /// returns 0 for any number not listed. For 34 (ATT3X) the high nibble selects the 30 dB
        /// stage and the low nibble counts 2 dB steps, so code 23 (0x17) gives 1*30 + 7*2 = 44 dB;
        /// AttenLatchVal is its inverse for the listed attenuators.
        /// </summary>
        public double AttenValue(int attenLatchVal, int whichAtten)
        {
            double ret = 0.0;
            switch (whichAtten)
            {
                case 1:  //ATT1 0.5dB step
                case 2:  //ATT2 0.5dB step
                case 10: //ATT10 0.5dB step
                    ret = attenLatchVal * 0.5;
                    break;
                case 5:  //ATT5 1dB step
                case 6:  //ATT6 1dB step
                case 7:  //ATT7 1dB step
                case 8:  //ATT8 1dB step
                case 9:  //ATT9 1dB step
                    ret = attenLatchVal;
                    break;
                case 4:   //ATT4 2dB step: two stage: 2dB, 4dB
                    ret = attenLatchVal * 2;
                    break;
                case 3:   //ATT3 30dB step: two stage: 30dB, 60dB
                    ret = attenLatchVal * 30;
                    break;
                case 34:  //ATT3X 2dB step: two stage: 2dB, 30dB
                    // High nibble is the 30 dB stage flag, low nibble the number of 2 dB steps.
                    int a = (attenLatchVal >> 4) * 30;
                    int b = (attenLatchVal & 0x0f) * 2;
                    ret = a + b;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Converts attenuation in dB to the latch code for attenuator whichAtten, truncating
        /// toward zero rather than rounding, and returns 0 for any unlisted number. Example: 3.7 dB
        /// on ATT1 gives (int)7.4 = 7, the same code as 3.5 dB; 44 dB on ATT3X gives stage 1, (44 -
        /// 30) / 2 = 7 steps, code (1 &lt;&lt; 4) | 7 = 23.
        /// </summary>
        public int AttenLatchVal(double attenVal, int whichAtten)
        {
            int ret = 0;
            switch (whichAtten)
            {
                case 1: //ATT1 0.5dB step
                case 2: //ATT2 0.5dB step
                case 10: //ATT10 0.5dB step
                    ret = (int) (attenVal * 2);
                    break;
                case 5: //ATT5 1dB step
                case 6: //ATT6 1dB step
                case 7: //ATT7 1dB step
                case 8: //ATT8 1dB step
                case 9: //ATT9 1dB step
                    ret = (int)attenVal;
                    break;
                case 4: //ATT4 2dB step: two stage: 2dB, 4dB
                case 11: //ATT11 2db step
                    // The cast applies before the division, so this is integer division of the
                    // truncated dB value: 5.0 dB gives 5 / 2 = 2 steps. Number 11 has no case in
                    // AttenValue, which returns 0 for it.
                    ret = (int)attenVal / 2;
                    break;
                case 3: //ATT3 30dB step: two stage: 30dB, 60dB
                    ret = (int)(attenVal / 30);
                    break;
                case 34: //ATT3X 2dB step: two stage: 2dB, 30dB
                    int stage;
                    // Only values above 30 use the 30 dB stage, so exactly 30 dB is encoded as 15
                    // two-dB steps in the low nibble (code 15), which AttenValue decodes back to
                    // 30.
                    if (attenVal > 30)
                    { stage = 1; }
                    else
                    { stage = 0; }
                    int stepSel = (int) (attenVal - stage * 30) / 2;
                    ret = (stage << 4) | stepSel;
                    break;
            }
            return ret;
        }
        #endregion latch<->attenuation conversion routines

	
        #region UserAssemble()
        /// <summary>
        /// Delegates unchanged to the base class assembly step.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
        } //Cannon20LoopbackRcvrTests.UserAssemble
        #endregion UserAssemble()

		#region UserSetup()
        protected override void UserSetup() 
        {   // Perform user setup code associated with this DUT, i.e., set up measurement resources typically done 
            //only during first measurement run..
            base.UserSetup();
            base.Dut.WriteLatch("Source ResetTransceiver", 1); // causes a pulse on ResetTransceiver
            this.Dut.Reset();  //Force and confirm MCP reboot before continuing
            Dut.Analyzer.ModePreset();  //put PSA in a known initial state
            // Fixed front-end gain, fixed analyzer range and non-continuous triggering are set
            // once here; UserRun never changes them, so every loopback point is measured with the
            // same analyzer state.
            Dut.FEGainStateAutoMode = false;
            Dut.Analyzer.AutoRange = false;
            Dut.Analyzer.TrigCont = false;
            Dut.Source.RFState = true;		// Turn ext source on to enable internal path
            // The loopback path is selected last, after the reset and preset, and UserRun only
            // changes frequencies, amplitude and latches on top of it.
            Dut.RfPathSettingTx = "LOOPBACK1";
        } // Cannon20LoopbackRcvrTests.UserSetup
        #endregion UserSetup()

		#region UserCleanup()
        protected override void UserCleanup() 
        {   //Stop measurement if still running
            base.UserCleanup(); 
            // Releases all latch locks, then pulses the transceiver reset as UserSetup does, so
            // the latch values written by UserRun do not carry over past this test.
            Dut.UnlockLatch("ALL");
            //Turn RF off and Latch off so the blue LED is turned off.
            Dut.WriteLatch("Source ResetTransceiver", 1); // causes a pulse on ResetTransceiver
        } //Cannon20LoopbackRcvrTests.UserCleanup
        #endregion UserCleanup()

		#region UserRun()
        /// <summary>
        /// Runs every XML test point in order and grades it, with vars[0] choosing the mode: null
        /// gives absolute limits only, Store adds a baseline CSV written at the end, and Read loads
        /// that CSV first and grades each reading by its difference from the matching baseline
        /// value. The outcome is stored in base.Status and also returned.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {   //make measurements and return PrimaryOutcome to UserWrapUp() for flagging of return
            //PrimaryOutcome and return variables and SecondaryOutcome
            base.Status = PrimaryOutcome.Unknown;
            // Turns false on the first point out of limits and stays false; it decides Fail at the
            // end.
            bool LIMIT_RESULT = true;  /* Start_LIMIT_RESULT */
			#region Local Variables
			double PSAPower;
			// Holds this value until the first Reference row is measured, so a non-Reference row
			// placed before any Reference row is reported as its power minus 999.
			double ref_level = 999.0;
            string mode;
            // Callers pass either null or an array whose first element is the mode; any value
            // other than "Read" or "Store" falls back to null, the plain absolute-limit run with
            // no file access.
            if (vars != null)
                mode = vars[0].ToString();
            else
                mode = null;
            if (mode != "Read" && mode != "Store") mode = null;
			// Counts non-skipped points; in Read mode it is the index into the loaded baseline
			// values.
			int line_index = 0;
			double delta = 0.0;
			double curr_temp = 0.0;
            // The file name is stripped from the running assembly's path with a trailing backslash
            // kept, so the baseline CSV lives in a csv folder beside the assembly; for example
            // dir\sub\lib.dll becomes dir\sub\.
            string fileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string[] splitFilePath = fileName.Split('\\');

            String basepath = "";
            for (int x = 0; x < (splitFilePath.Length - 1); x++)
            {
                basepath = basepath + splitFilePath[x] + "\\";

            }
            //Get header infomation
            string HeaderInfo =this.Dut.GetHeaderInfo(142);
            // The third comma-separated field of the header text becomes part of the CSV name,
            // giving each unit its own baseline; the header must contain at least three fields.
            string[] HeaderSplit = HeaderInfo.Split(',');
            

            string fullcsvpath = string.Format("{0}csv\\SelfTestCalibrationValues_LoopbackReceiverTest1206_{1}.csv", basepath, HeaderSplit[2]);
			//filename for corresponding recalibration csv file with format
			//SelfTestCalibrationValues_(Name of Test)_(header info field)
            
			StreamReader sr = null;
			StreamWriter sw = null;
			#endregion Local Variables

			#region test process
            

            // Holds the baseline values in Read mode (loaded first) and this run's measured values
            // in Store or plain mode, one entry per non-skipped point in test point order.
            List<double> RecalibrateValues = new List<double>();
            string dpFileSource = ConfigurationService.WorkingDirectory + "\\csv\\\\SelfTestCannon20\\LoopbackReceiverTest.xml";
            // Each dictionary is one test point keyed by column name; the loop below reads
            // frequency, source level, mode, latch columns, Skip Status and limits from it.
            List<Dictionary<string, string>> testPoints = M9430xUtils.ReadGenericXMLDatapoints(dpFileSource);
            if ((mode == null) || (mode == "Store"))
            {
                
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL, string.Format(
                    "{0,10},{1,8}, {2,10}, {3,5}, {4,5}, {5,5}, {6,5}, {7,5}, {8,5}," +
                    "{9,8},{10,8},{11,8},{12,10},{13,8}", "Location", "Frequency",
                    "Mode", "AMP11", "AMP12", "ATT7", "ATT8", "ATT9", "ATT11",
                    "Source Level", "Result", "Lower", "Upper", "Status"));
                if (mode == "Store")
                {
                    // The temperature at the start of a Store run is written into every baseline
                    // row so a later Read run can compare against it.
                    curr_temp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0.0, 0.0);
                    // line_index is used as an index only in Read mode, so starting it at 1 here
                    // does not shift any stored value.
                    line_index++;
                }
            }
            else
            {
                List<Dictionary<string, string>> testPointsCalibration;
                // Read mode needs a baseline from an earlier Store run of the same unit; the using
                // block closes the file once it is parsed.
                using (sr = new System.IO.StreamReader(fullcsvpath))
                    testPointsCalibration = M9430xUtils.ReadGenericCsvDatapoints(sr);
                // Takes the temperature from the second parsed row; Store writes the same
                // temperature into every row, and the baseline must hold at least two rows.
                curr_temp = Convert.ToDouble(testPointsCalibration[1]["Temperature"]);
                // Every row's Calibration Value is appended in file order, which lines up with the
                // non-skipped points as long as the XML list is the same one used by Store.
                foreach (Dictionary<string, string> currCase in testPointsCalibration)
                {
                    Dictionary<string, string> testPoint = currCase;
                    RecalibrateValues.Add(Convert.ToDouble(testPoint["Calibration Value"]));
                }
                double tempReading = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0.0, 0.0);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL,
                    string.Format("Temperature offset from calibration = {0} deg C", (tempReading - curr_temp)));
                // A drift of more than 3 deg C from the baseline temperature only logs a warning;
                // it does not fail the test.
                if (Math.Abs(tempReading - curr_temp) > 3) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL,
                    string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                // Read mode logs Delta and delta-limit headings instead of Result and absolute
                // limits.
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL, string.Format(
                    "{0,10},{1,8}, {2,10}, {3,5}, {4,5}, {5,5}, {6,5}, {7,5}, {8,5}," +
                    "{9,8},{10,8},{11,8},{12,10},{13,8}", "Location", "Frequency",
                    "Mode", "AMP11", "AMP12", "ATT7", "ATT8", "ATT9", "ATT11",
                    "Source Level", "Delta", "Lower Limit", "Upper Limit", "Status"));
            }

            foreach (Dictionary<string, string> currCase in testPoints)
            {
                Dictionary<string, string> testPoint = currCase;
                double freqVal = Convert.ToDouble(testPoint["Frequency"]);
                string freqUnits = testPoint["Units"];

                double source_level = Convert.ToDouble(testPoint["Source Level"]);
                string area = testPoint["Area"];
                string mode1 = testPoint["Mode"];
                string monSw35_36 = testPoint["AMP11"];
                string preAmpEnable = testPoint["AMP12"];
                string atten7 = testPoint["ATT7"];
                string atten8 = testPoint["ATT8"];
                string atten9 = testPoint["ATT9"];
                string atten11 = testPoint["ATT11"];
                // Only the exact text TRUE skips a point; skipped points touch no hardware, report
                // no status, add no value and do not advance line_index.
                bool skipStatus = testPoint["Skip Status"] == "TRUE";
                string Status_spec = "PASS";
		            
                double Lower = Convert.ToDouble(testPoint["Lower Limits"]);
                double Upper = Convert.ToDouble(testPoint["Upper Limits"]);

                //For smart measurement Fields
                double recalibration = 0.0;
                // Default delta window of plus or minus 1 dB, replaced by the point's own delta
                // limits in Read mode; outside Read mode these values take no part in grading.
                double retuneDelta = 1.0;
                double retuneDeltaNeg = -1.0;
                if (mode == "Read")
                {
                    // Reads the baseline entry for this point's position among non-skipped points;
                    // the baseline must have at least as many rows as there are non-skipped
                    // points.
                    if (!skipStatus) recalibration = Convert.ToDouble(RecalibrateValues[line_index]);
                    retuneDelta = Convert.ToDouble(testPoint["Upper Delta Limit"]);
                    retuneDeltaNeg = Convert.ToDouble(testPoint["Lower Delta Limit"]);
                }

		            
                if (!skipStatus)
                {
                    // Source and analyzer are tuned to the same frequency in MHz so the analyzer
                    // measures the looped-back source tone.
                    Dut.Source.Frequency_MHz = freqVal;

                    Dut.Source.Amplitude_dBm = source_level;
                    Dut.Analyzer.Frequency_MHz = freqVal;

                    this.Dut.OperationComplete();
                    // An AMP11 value of "1" sets the SW35_36 latch to 1; any other text sets it to
                    // 0.
                    if (monSw35_36 == "1")
                        Dut.WriteLatch("Receiver RfioControl-SW35_36", 1);
                    else
                        Dut.WriteLatch("Receiver RfioControl-SW35_36", 0);
                    // Any AMP12 value other than "1" writes 2 to the preamp latch, not 0.
                    if (preAmpEnable == "1")
                        Dut.WriteLatch("Receiver RfAtten-PreampEnable", 1);
                    else
                        Dut.WriteLatch("Receiver RfAtten-PreampEnable", 2);

                    int intAtten7 = AttenLatchVal(Convert.ToInt16(atten7), 7);
                    int intAtten8 = AttenLatchVal(Convert.ToInt16(atten8), 8);
                    int intAtten9 = AttenLatchVal(Convert.ToInt16(atten9), 9);
                    int intAtten11 = AttenLatchVal(Convert.ToInt16(atten11), 11);
                    // Each attenuator column in dB is turned into its latch code: ATT7, ATT8 and
                    // ATT9 truncate to whole dB, and ATT11 is halved into 2 dB steps, so "6"
                    // writes 3.
                    Dut.WriteLatch("Receiver RfioControl-ATT7", AttenLatchVal(Convert.ToDouble(atten7), 7));
                    Dut.WriteLatch("Receiver RfAtten-ATT8", AttenLatchVal(Convert.ToDouble(atten8), 8));
                    Dut.WriteLatch("Receiver RfAtten-ATT9", AttenLatchVal(Convert.ToDouble(atten9), 9));
                    Dut.WriteLatch("Receiver RfAtten-ATT11", AttenLatchVal(Convert.ToDouble(atten11), 11));
                  
                    // Half a second of settling after the latch writes before the analyzer is
                    // triggered.
                    Wait(500);

                    Dut.Analyzer.InitiateMeasurement();
                    this.Dut.OperationComplete();
                    // Rounded to 3 decimals before any subtraction, so logged, stored and compared
                    // values agree.
                    PSAPower = Math.Round(Dut.Analyzer.MeanPower_dBm, 3);
                    // A Reference row's absolute power becomes the new reference and is itself
                    // graded and stored as absolute; every other row is taken relative to the
                    // latest reference, so -22.750 against a reference of -10.250 gives -12.500.
                    if (mode1 == "Reference")
                    { ref_level = PSAPower; }
                    else
                    {
                        PSAPower = Math.Round((PSAPower - ref_level), 3);
                    }
                    // Appended for every measured point in every mode; only Store writes the list
                    // out.
                    RecalibrateValues.Add(PSAPower);
                    if ((mode == null) || (mode == "Store"))
                    {
                        // Plain and Store runs grade the absolute or relative power against the
                        // XML Lower and Upper Limits.
                        if ((PSAPower < Lower) || (PSAPower > Upper))
                        {
                            Status_spec = "FAIL";
                            LIMIT_RESULT = false;
                        }
                    }
                    else
                    {
                        // Read runs grade drift from the baseline: a baseline of -12.400 and a
                        // reading of -12.950 give delta -0.550, which passes a -1 to 1 window.
                        delta = PSAPower - recalibration;
                        if (delta > retuneDelta || delta < retuneDeltaNeg)
                        {
                            Status_spec = "FAIL";
                            LIMIT_RESULT = false;
                        }
                    }
                    // Semicolon-separated settings of this point, sent with the result so the
                    // status display can tell the points apart.
                    string currInfo = string.Format("Location(string);Freq(double);Mode(string);" +
                    "AMP11(double);AMP12(double);ATT7(double);ATT8(double);ATT9(double);ATT11(double);Sr_Level(dBm)");
                    currInfo = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}",
                        area, freqVal, mode1, monSw35_36, preAmpEnable,atten7,atten8,atten9,atten11,source_level);
                    //Sending data point to UI
                    bool pngStatus;
                    if ((mode == null) || (mode == "Store"))
                    {
                        // Plain and Store runs report the power with the absolute limits;
                        // UpdateConditionStatus takes the upper limit before the lower.
                        pngStatus = MiscUtils.CheckLimits(PSAPower, Lower, Upper);
                        StatusService.UpdateConditionStatus(this, currInfo, PSAPower, Upper, Lower,
                            (pngStatus) ? CalTestStatusEnum.Success : CalTestStatusEnum.Failure);
                    }
                    else
                    {
                        // Read runs report delta with the delta window instead, again upper before
                        // lower.
                        pngStatus = MiscUtils.CheckLimits(delta, retuneDeltaNeg, retuneDelta);
                        StatusService.UpdateConditionStatus(this, currInfo, delta, retuneDelta, retuneDeltaNeg,
                            (pngStatus) ? CalTestStatusEnum.Success : CalTestStatusEnum.Failure);
                    }
                }
		            
                // Advanced only for measured points, which keeps baseline indexes aligned with the
                // non-skipped points.
                if (!skipStatus) line_index++;                   /* line_index*/
            }
            // Rows are numbered from 1 in the Variables column and each carries the run's start
            // temperature, the layout Read mode parses.
            if (mode == "Store")
            {
                int csvRowNumber = 1;
                List<Dictionary<string, string>> csvWriteOut = new List<Dictionary<string, string>>();
                foreach (double recalibratedValue in RecalibrateValues)
                {
                    Dictionary<string, string> currCase = new Dictionary<string, string>();
                    currCase.Add("Variables", Convert.ToString(csvRowNumber));
                    currCase.Add("Temperature", Convert.ToString(curr_temp));
                    currCase.Add("Calibration Value", Convert.ToString(recalibratedValue));
                    csvWriteOut.Add(currCase);
                    csvRowNumber++;
                }
                // The file is opened only now, so a run that throws keeps the last baseline.
                sw = new System.IO.StreamWriter(fullcsvpath);
                // Writes all rows to the file, replacing any earlier baseline for this unit.
                WriteGenericCsvDatapoints(csvWriteOut, sw);
                sw.Close();
            }
			#endregion test_process
            
            // For status reporting when the user aborts...
            if (base.AbortRequested) { base.Status = PrimaryOutcome.Aborted; }  // user abort
                                                                                // test pass/fail flag
            else if (!LIMIT_RESULT) { base.Status = PrimaryOutcome.Fail; }
            else { base.Status = PrimaryOutcome.Pass; }

            // An abort outranks a limit failure; the outcome is both stored in base.Status and
            // returned, and the Read and Store subclasses return base.Status after calling this.
            return base.Status;
        } //Cannon20LoopbackRcvrTests.UserRun
        #endregion UserRun()
        #region make_measurement
        /// <summary>
        /// Three measurement kinds that share mXcal: autorange with refMeas takes an autoranged
        /// reading at a 10 dBm reference level and clears mXcal; autorange without refMeas derives
        /// mXcal from two readings; no autorange takes one reading and adds mXcal. A cross-cal call
        /// must therefore come before monitor readings for the offset to apply.
        /// </summary>
        private double makeAnalyzerMeasurement(bool autorange, bool refMeas)
        {   //make a power measurement.  Autorange, refMeas determines the different types of measurements
            // 30 ms of settling before each trigger in every branch.
            int sleepMs = 30;
            if (autorange)
            {
                if (refMeas)
                {   //autorange measurement for Xcal calculation...
                    //make auto range measurement with RL=10, turn off autorange for X6 measurements
                    Dut.Analyzer.AutoRange = true;
                    Dut.Analyzer.ReferenceLevel_dBm = 10;
                    MiscUtils.sleep(sleepMs);
                    Dut.Analyzer.InitiateMeasurement();

                    double meas = Dut.Analyzer.MeanPower_dBm;
                    Dut.Analyzer.AutoRange = false;	//  Turn off range function after use
                    // A reference measurement clears any earlier cross-cal offset.
                    mXcal = 0;
                    return meas;
                }
                else //for xcal calculation
                {   
                    MiscUtils.sleep(sleepMs);
                    Dut.Analyzer.InitiateMeasurement();
                    double meas = Dut.Analyzer.MeanPower_dBm;
                    // A second reading at a -40 dBm reference level and FE gain state 32 is
                    // compared with the first: a first reading of -5.0 and a second of -20.3 give
                    // mXcal = 15.3 dB.
                    Dut.Analyzer.ReferenceLevel_dBm = -40;
                    mDut.FEGainState = "32";
                    MiscUtils.sleep(sleepMs);
                    Dut.Analyzer.InitiateMeasurement();
                    mXcal = meas - Dut.Analyzer.MeanPower_dBm;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.VERBOSE, "Cross Cal factor = " + mXcal + " dB");
                    
                    //retest for overrange
                    if (Dut.Analyzer.OverloadCond)
                    {
                        int fegain = Convert.ToInt16(Dut.FEGainState);
                        int i = 0;
                        do
                        {
                            fegain -= 4;
                            i++;
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.VERBOSE, "Analyzer ADC may be overloaded.  Try decreasing FE Gain.");
                            mDut.FEGainState = Convert.ToString(fegain);
                            MiscUtils.sleep(sleepMs);
                            Dut.Analyzer.InitiateMeasurement();
                            mXcal = meas - Dut.Analyzer.MeanPower_dBm;

                        } while (Dut.Analyzer.OverloadCond & i <= 2);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.VERBOSE, "Cross Cal factor = " + mXcal + " dB");
                    }
                    
                    return meas;
                }
            }
            else
            {   //monitor measurement with Xcal factor added
                // Monitor reading: triggers, waits for completion, only logs an overload, and adds
                // mXcal, so with mXcal 15.3 a raw reading of -30.0 returns -14.7.
                MiscUtils.sleep(sleepMs);
                Dut.Analyzer.InitiateMeasurement();
                mDut.OperationComplete();
                if (Dut.Analyzer.OverloadCond)
                {
                    LoggingUtils.logErrorMessage("makeAnalyzerMeasurement", "Analyzer is overrange.  Cal result will not be valid");
                }
                return Dut.Analyzer.MeanPower_dBm + mXcal;
            }
        }//Cannon20LoopbackRcvrTests.makeAnalyzerMeasurement
        #endregion make_measurement

    } //End_Class 
#endregion


    #region Class Cannon20LoopbackRcvrTestsRead

    /// <summary>
    /// Read variant of the receiver test: grades each point by its drift from the baseline stored
    /// by the Store variant for the same unit.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithm(3207, "Loopback Receiver Test Read",
		OperationTypeEnum.None, OperationRecoverTypeEnum.None)]
    public class Cannon20LoopbackRcvrTestsRead : Cannon20LoopbackRcvrTests
	{											// Start_Class Cannon20M9430xSelfTest for measurement class methods

		//constructors
		public Cannon20LoopbackRcvrTestsRead(IContainer container) : base(container) { }
		public Cannon20LoopbackRcvrTestsRead() { }

        #region UserAssemble()
        protected override void UserAssemble() 
        {   //  Perform user assembly code associated with this DUT.  
            // This is the first event raised when user opens or creates a new TestData TMTestEvent.Properties.Settings.Default.OpenTestDataWscDirectory.
            //  UserAssemble typically used to set up operation type time and other readonly parameters..
            base.UserAssemble();
        } //Cannon20LoopbackRcvrTestsRead.UserAssemble
        #endregion UserAssemble()


		#region UserSetup()
        protected override void UserSetup() 
        {   // Perform user setup code associated with this DUT, i.e., set up measurement resources typically done 
            //only during first measurement run..
            base.UserSetup();
        } // Cannon20LoopbackRcvrTestsRead.UserSetup
        #endregion UserSetup()


		#region UserCleanup()
        protected override void UserCleanup() 
        {   base.UserCleanup(); }
        #endregion UserCleanup()

        #region UserRun()
        /// <summary>
        /// Replaces whatever vars were passed with "Read", so this variant always compares against
        /// the stored baseline.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {   //make measurements and return PrimaryOutcome to UserWrapUp() for flagging of return
            //PrimaryOutcome and return variables and SecondaryOutcome
            vars = new object[] { "Read" };
            base.UserRun(vars);
            return base.Status;
        }
        #endregion UserRun()

    } //End_Class 
    #endregion
    #region Class Cannon20LoopbackRcvrTestsStore

    /// <summary>
    /// Store variant of the receiver test: grades against absolute limits and then overwrites the
    /// unit's baseline CSV with this run's values.
    /// </summary>
    [CalTestAlgorithm(3206, "Loopback Receiver Test Store",
		OperationTypeEnum.None, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    public class Cannon20LoopbackRcvrTestsStore : Cannon20LoopbackRcvrTests
	{											// Start_Class Cannon20M9430xSelfTest for measurement class methods

		//constructors
		public Cannon20LoopbackRcvrTestsStore(IContainer container) : base(container) { }
		public Cannon20LoopbackRcvrTestsStore() { }

        #region UserAssemble()
        protected override void UserAssemble() 
        {   //  Perform user assembly code associated with this DUT.  
            // This is the first event raised when user opens or creates a new TestData TMTestEvent.Properties.Settings.Default.OpenTestDataWscDirectory.
            //  UserAssemble typically used to set up operation type time and other readonly parameters..
            base.UserAssemble();
        } //Cannon20LoopbackRcvrTestsStore.UserAssemble
        #endregion UserAssemble()


		#region UserSetup()
        protected override void UserSetup() 
        {   // Perform user setup code associated with this DUT, i.e., set up measurement resources typically done 
            //only during first measurement run..
            base.UserSetup();
        } // Cannon20LoopbackRcvrTestsStore.UserSetup
        #endregion UserSetup()


		#region UserCleanup()
        protected override void UserCleanup() 
        {   base.UserCleanup(); }
        #endregion UserCleanup()

        #region UserRun()
        /// <summary>
        /// Replaces whatever vars were passed with "Store", so this variant always writes a new
        /// baseline.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {   //make measurements and return PrimaryOutcome to UserWrapUp() for flagging of return
            //PrimaryOutcome and return variables and SecondaryOutcome
            vars = new object[] { "Store" };
            base.UserRun(vars);
            return base.Status;
        }
        #endregion UserRun()
    } //End_Class 
#endregion

    #region Class Cannon20LoopbackSrLatchTests
	/// <summary>
	/// Source loopback test with the same flow as the receiver test, but it sets source attenuator
	/// and output channel latches and uses its own XML list and baseline CSV name.
	/// </summary>
	[CalTestAlgorithm(3150, "Loopback Source Test(Latch)",
		OperationTypeEnum.None, OperationRecoverTypeEnum.None)]
    [DesignerCategory("Code")]
    public class Cannon20LoopbackSrLatchTests : Cannon20M9430xSelfTestBase
	{											// Start_Class Cannon20M9430xSelfTest for measurement class methods
		#region constructors
		 public Cannon20LoopbackSrLatchTests(IContainer container) : base(container) { 	}
		public Cannon20LoopbackSrLatchTests() { }
		#endregion			// constructors

		#region delay routine
		/// <summary>
		/// Blocks the calling thread for the given milliseconds; UserRun uses it for latch
		/// settling.
		/// </summary>
		public void Wait(int mSecond)               /* Start_Wait delay for mSecond */
		{			System.Threading.Thread.Sleep(mSecond); }  /* End_Wait */
		#endregion delay
	
        #region UserAssemble()
        protected override void UserAssemble()
        {   //  Perform user assembly code associated with this DUT.  
            // This is the first event raised when user opens or creates a new TestData TMTestEvent.Properties.Settings.Default.OpenTestDataWscDirectory.
            //  UserAssemble typically used to set up operation type time and other readonly parameters..
            base.UserAssemble();
        } //Cannon20LoopbackSrLatchTests.UserAssemble
        #endregion UserAssemble()
		#region UserSetup()
        /// <summary>
        /// Unlike the receiver setup, leaves FE gain mode, autorange and triggering as ModePreset
        /// leaves them.
        /// </summary>
        protected override void UserSetup() 
        {   // Perform user setup code associated with this DUT, i.e., set up measurement resources typically done 
            //only during first measurement run..
            base.UserSetup();
            base.Dut.WriteLatch("Source ResetTransceiver", 1); // causes a pulse on ResetTransceiver
            this.Dut.Reset();  //Force and confirm MCP reboot before continuing
            Dut.Analyzer.ModePreset();  //put PSA in a known initial state
            Dut.Source.RFState = true;		// Turn ext source on to enable internal path
            Dut.RfPathSettingTx = "LOOPBACK1";
        
        } // Cannon20LoopbackSrLatchTests.UserSetup
        #endregion UserSetup()
		#region UserCleanup()
        /// <summary>
        /// Unlocks latches and pulses the transceiver reset like the receiver cleanup, then also
        /// reboots the unit.
        /// </summary>
        protected override void UserCleanup() 
        {   //Stop measurement if still running
            base.UserCleanup(); 
            Dut.UnlockLatch("ALL");
            
            //Turn RF off and Latch off so the blue LED is turned off.
            Dut.WriteLatch("Source ResetTransceiver", 1); // causes a pulse on ResetTransceiver
            this.Dut.Reset();  //Force and confirm MCP reboot before continuing
        } //Cannon20LoopbackSrLatchTests.UserCleanup
        #endregion UserCleanup()
        #region UserRun()
        /// <summary>
        /// Same mode handling, grading, baseline indexing and CSV layout as the receiver UserRun;
        /// it differs in the XML list, the CSV name and the latches written per point.
        /// </summary>
        public override PrimaryOutcome UserRun(object[] vars)
        {   //make measurements and return PrimaryOutcome to UserWrapUp() for flagging of return
            //PrimaryOutcome and return variables and SecondaryOutcome
            base.Status = PrimaryOutcome.Unknown;
            bool LIMIT_RESULT = true;  /* Start_LIMIT_RESULT */
			#region Local Variables
			double PSAPower;
			double ref_level = 999.0;
            string mode;
            if (vars != null)
                mode = vars[0].ToString();
            else
                mode = null;
            // Callers pass either null or an array whose first element is the mode; anything but
            // "Read" or "Store" falls back to the plain absolute-limit run.
            if (mode != "Read" && mode != "Store") mode = null;
			int line_index = 0;
			double delta = 0.0;
			double curr_temp = 0.0;
            string fileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string[] splitFilePath = fileName.Split('\\');

            String basepath = "";
            for (int x = 0; x < (splitFilePath.Length - 1); x++)
            {
                basepath = basepath + splitFilePath[x] + "\\";

            }
            //Get header infomation
            string HeaderInfo =this.Dut.GetHeaderInfo(142);
            string[] HeaderSplit = HeaderInfo.Split(',');
            

            // Baseline file name differs from the receiver test's, so the two tests never share a
            // baseline.
            string fullcsvpath = string.Format("{0}csv\\SelfTestCalibrationValues_LoopbackSourceLatchTest1156_{1}.csv", basepath, HeaderSplit[2]);
			//filename for corresponding recalibration csv file with format
			//SelfTestCalibrationValues_(Name of Test)_(header info field)
            
			StreamReader sr = null;
			StreamWriter sw = null;
			#endregion Local Variables

			#region test process
            

            List<double> RecalibrateValues = new List<double>();
            string dpFileSource = ConfigurationService.WorkingDirectory + "\\csv\\\\SelfTestCannon20\\LoopbackSourceTest_L.xml";
            List<Dictionary<string, string>> testPoints = M9430xUtils.ReadGenericXMLDatapoints(dpFileSource);
            if ((mode == null) || (mode == "Store"))
            {
                
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL, string.Format(
                    "{0,20},{1,8}, {2,15}, {3,10}, {4,10}, {5,10}, {6,10}, {7,10}, {8,10}," +
                    "{9,12},{10,8},{11,8},{12,10}", "Location", "Frequency",
                    "Mode", "ATT1", "ATT2", "ATT3X", "ATT5",
                    "ATT6", "AMP7", "Result", "Lower", "Upper", "Status"));

                if (mode == "Store")
                {
                    curr_temp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0.0, 0.0);
                    // line_index is used as an index only in Read mode, so starting it at 1 here
                    // does not shift any stored value.
                    line_index++;
                }
            }
            else
            {
                List<Dictionary<string, string>> testPointsCalibration;
                using (sr = new System.IO.StreamReader(fullcsvpath))
                    testPointsCalibration = M9430xUtils.ReadGenericCsvDatapoints(sr);
                // Takes the temperature from the second parsed row, so the baseline must hold at
                // least two rows.
                curr_temp = Convert.ToDouble(testPointsCalibration[1]["Temperature"]);
                foreach (Dictionary<string, string> currCase in testPointsCalibration)
                {
                    Dictionary<string, string> testPoint = currCase;
                    RecalibrateValues.Add(Convert.ToDouble(testPoint["Calibration Value"]));
                }
                double tempReading = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0.0, 0.0);
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL,
                    string.Format("Temperature offset from calibration = {0} deg C", (tempReading - curr_temp)));
                if (Math.Abs(tempReading - curr_temp) > 3) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL,
                    string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.NORMAL, string.Format(
                    "{0,20},{1,8}, {2,15}, {3,10}, {4,10}, {5,10}, {6,10}, {7,10}, {8,10}," +
                    "{9,12},{10,8},{11,8},{12,10}", "Location", "Frequency",
                    "Mode", "ATT1", "ATT2", "ATT3X", "ATT5",
                    "ATT6", "AMP7", "Delta", "Lower", "Upper", "Status"));
            }

            foreach (Dictionary<string, string> currCase in testPoints)
            {
                Dictionary<string, string> testPoint = currCase;
                double freqVal = Convert.ToDouble(testPoint["Frequency"]);
                string freqUnits = testPoint["Units"];
                string area = testPoint["Area"];
                string mode1 = testPoint["Mode"];
                string attenuator_val1 = testPoint["ATT1"];
                string attenuator_val2 = testPoint["ATT2"];
                string attenuator_val3 = testPoint["ATT3X"];
                string attenuator_val5 = testPoint["ATT5"];
                string attenuator_val6 = testPoint["ATT6"];
                string RFoutch7 = testPoint["AMP7"];
                // Only the exact text TRUE skips a point; skipped points touch no hardware, add no
                // value and do not advance line_index.
                bool skipStatus = testPoint["Skip Status"] == "TRUE";
                string Status_spec = "PASS";
		            
                double Lower = Convert.ToDouble(testPoint["Lower Limits"]);
                double Upper = Convert.ToDouble(testPoint["Upper Limits"]);
                double recalibration = 0.0;
                //For smart measurement Fields
                double retuneDelta = 1.0;
                double retuneDeltaNeg = -1.0;
                if (mode == "Read")
                {
                    // Baseline entry for this point's position among non-skipped points.
                    if (!skipStatus) recalibration = Convert.ToDouble(RecalibrateValues[line_index]);
                    retuneDelta = Convert.ToDouble(testPoint["Upper Delta Limit"]);
                    retuneDeltaNeg = Convert.ToDouble(testPoint["Lower Delta Limit"]);
                }

		            
                if (!skipStatus)
                {
                    // Only frequency is set on the source per point; its amplitude is left
                    // unchanged here.
                    Dut.Source.Frequency_MHz = freqVal;


                    Dut.Analyzer.Frequency_MHz = freqVal;

                    this.Dut.OperationComplete();
                    // ATT1 and ATT2 are written as the dB value times two, as text: "3.5" becomes
                    // "7".
                    string cuVal = Convert.ToString(Convert.ToSingle(attenuator_val1) * 2);
                    Dut.WriteLatch("Source RfAtten-ATT1", cuVal);

                    string clVal = Convert.ToString(Convert.ToSingle(attenuator_val2) * 2);
                    Dut.WriteLatch("Source RfAtten-ATT2", clVal);
                    Single freqStage; 
                    // Same ATT3X encoding as AttenLatchVal case 34 but in single precision: 44
                    // gives stage 1 and step 7, written as "23", and exactly 30 stays in stage 0
                    // as 15 steps.
                    if (Convert.ToSingle(attenuator_val3) > 30)
                    { freqStage = 1; }
                    else
                    { freqStage = 0; }
                    Single step = (Convert.ToSingle(attenuator_val3) - freqStage * 30) / 2;
                    string atten3Latch = Convert.ToString((freqStage * 16 + step));
                    Dut.WriteLatch("Source RfAtten-ATT3X", atten3Latch);
                    // ATT5 and ATT6 pass the column text straight to the latch with no conversion.
                    Dut.WriteLatch("Source RfioControl-ATT5", attenuator_val5);
                    Dut.WriteLatch("Source RfioControl-ATT6", attenuator_val6);

                    // An AMP7 value of "1" selects output channel 7; anything else selects 8.
                    if (RFoutch7 == "1")
                        Dut.WriteLatch("Source RfControl-OutputChannel", 7);
                    else
                        Dut.WriteLatch("Source RfControl-OutputChannel", 8);
                    // 200 ms of settling after the latch writes before power is read.
                    Wait(200);
                    
                    this.Dut.OperationComplete();
                    // Rounded to 3 decimals, then kept absolute on Reference rows and taken
                    // relative to the latest reference otherwise, as in the receiver test.
                    PSAPower = Math.Round(Dut.Analyzer.MeanPower_dBm, 3);
                    if (mode1 == "Reference")
                    { ref_level = PSAPower; }
                    else
                    {
                        PSAPower = Math.Round((PSAPower - ref_level), 3);
                    }
                    RecalibrateValues.Add(PSAPower);
                    if ((mode == null) || (mode == "Store"))
                    {
                        if ((PSAPower < Lower) || (PSAPower > Upper))
                        {
                            Status_spec = "FAIL";
                            LIMIT_RESULT = false;
                        }
                    }
                    else
                    {
                        // Read runs grade drift from the baseline against the point's delta
                        // limits.
                        delta = PSAPower - recalibration;
                        if (delta > retuneDelta || delta < retuneDeltaNeg)
                        {
                            Status_spec = "FAIL";
                            LIMIT_RESULT = false;
                        }
                    }
                    string currInfo = string.Format("Location(string);Freq(double);Mode(string);" +
                "ATT1(double);ATT2(double);ATT3X(double);ATT5(double);ATT6(double);AMP7(double)");
                    currInfo = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8}",
                        area, freqVal, mode1, attenuator_val1, attenuator_val2,
                        attenuator_val3, attenuator_val5, attenuator_val6, RFoutch7);
                    //Sending data point to UI
                    bool pngStatus;
                    if ((mode == null) || (mode == "Store"))
                    {
                        pngStatus = MiscUtils.CheckLimits(PSAPower, Lower, Upper);
                        StatusService.UpdateConditionStatus(this, currInfo, PSAPower, Upper, Lower,
                            (pngStatus) ? CalTestStatusEnum.Success : CalTestStatusEnum.Failure);
                    }
                    else
                    {
                        pngStatus = MiscUtils.CheckLimits(delta, retuneDeltaNeg, retuneDelta);
                        StatusService.UpdateConditionStatus(this, currInfo, delta, retuneDelta, retuneDeltaNeg,
                            (pngStatus) ? CalTestStatusEnum.Success : CalTestStatusEnum.Failure);
                    }
                }
		            
                // Advanced only for measured points, keeping baseline indexes aligned with
                // non-skipped points.
                if (!skipStatus) line_index++;                   /* line_index*/
            }
            // Writes one row per measured point, numbered from 1 with the start temperature, in
            // the layout Read mode parses.
            if (mode == "Store")
            {
                int csvRowNumber = 1;
                List<Dictionary<string, string>> csvWriteOut = new List<Dictionary<string, string>>();
                foreach (double recalibratedValue in RecalibrateValues)
                {
                    Dictionary<string, string> currCase = new Dictionary<string, string>();
                    currCase.Add("Variables", Convert.ToString(csvRowNumber));
                    currCase.Add("Temperature", Convert.ToString(curr_temp));
                    currCase.Add("Calibration Value", Convert.ToString(recalibratedValue));
                    csvWriteOut.Add(currCase);
                    csvRowNumber++;
                }
                // The file is opened only now, so a run that throws keeps the last baseline.
                sw = new System.IO.StreamWriter(fullcsvpath);
                WriteGenericCsvDatapoints(csvWriteOut, sw);
                sw.Close();
            }
			#endregion test_process
            
            // For status reporting when the user aborts...
            if (base.AbortRequested) { base.Status = PrimaryOutcome.Aborted; }  // user abort
                                                                                // test pass/fail flag
            else if (!LIMIT_RESULT) { base.Status = PrimaryOutcome.Fail; }
            else { base.Status = PrimaryOutcome.Pass; }

            // An abort outranks a limit failure; the outcome is stored in base.Status and
            // returned.
            return base.Status;
        } //Cannon20LoopbackSrLatchTests.UserRun
        #endregion UserRun()

    } //End_Class 
    #endregion                                                  /* End_Class */
} //Now_Namespace
