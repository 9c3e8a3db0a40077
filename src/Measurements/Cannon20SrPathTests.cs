#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.MeasurementDrivers.Interfaces.FrequencyConvertorTrait;
using Agilent.CalTest.Common.GraphControl;
using System.IO;
using System.Reflection;

#endregion

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	/// <summary>
	/// Measures path response at each row of SrPathTests.xml. With no run mode it checks the
	/// absolute limits, Store also saves each result as a reference value, and Read compares each
	/// result with the saved value using the delta limits.
	/// </summary>
	[DesignerCategory("Code")]
	[CalTestAlgorithm(2500,
		"Source Path Response Tests",
		OperationTypeEnum.StandardOperation,
		OperationRecoverTypeEnum.MultipleTestErrorRequireCallToDo)]
	public class Cannon20SrPathTests : Cannon20M9430xSelfTestBase
	{
		#region Construction
		/// <summary>
		/// Required designer constructor for .netCF designer support.
		/// </summary>
		public Cannon20SrPathTests(IContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// Default constructor used by class factory to create instance of this class.
		/// </summary>
		public Cannon20SrPathTests()
		{
		}
		#endregion

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds so the hardware can
        /// settle before a reading.
        /// </summary>
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);

        }
		// Called by the connection configuration activity after all connections have been made to allow
		// the algorithm set up its configuration properties.
		protected override void UserAssemble()
		{
			base.UserAssemble();
		}

		/// <summary>
		/// Called before the algorithm runs. Use this to do any additional configuraion based on algorithm parameters
		/// passed in by the test station operator via the SequenceEditor or SequenceRunner
		/// </summary>
		protected override void UserSetup()
		{
			base.UserSetup();

            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            Dut.Source.Frequency_MHz = 380;
            Dut.Source.Amplitude_dBm = -100;
            Dut.WriteLatch("Source RfControl-OutputChannel", 8);
            Dut.Source.RFState = true;
        }

		/// <summary>
		/// Called after the algorithm has finished running. Use this to do any additional cleanup based on algorithm parameters
		/// passed in by the test station operator via the SequenceEditor or SequenceRunner.
		/// </summary>
		protected override void UserCleanup()
		{
            base.UserCleanup();

            Dut.UnlockLatch("ALL");
            // Unlike the detector test, cleanup does not call Reset after the transceiver reset
            // latch.
            Dut.WriteLatch("Source ResetTransceiver", 1);
		}

		/// <summary>
		/// Required by the Algorithm interface.  This method is called by the sequencer when the algorithm needs to run.
		/// This method only hosts the standard main subroutine loop that all Algorithm should have.
		/// </summary>
		/// <param name="vars">See runtime documentation for description.</param>
		/// <returns>See <see cref="PrimaryOutcome"/> runtime documentation for description.</returns>
		public override PrimaryOutcome UserRun(object[] vars)
		{
			Status = PrimaryOutcome.PassedWithNoPass;
            bool status_local = true;
            double relativeToZero=0,refPowerTempCal, refPowerInstTemp = 0;
            double deltaMeasurment = 0,tempOffset, tempDelta;
            // refPwr starts at 999 so any row measured before the first Reference row is divided
            // by 999 rather than by zero.
            double refPwr = 999,pwr, freq;
            double IQAmp = 26300;
            // step1 read CLI variables
            string runMode = null;
            // Only the first element of vars is used, and it is read only when vars is not null,
            // so a null vars, or a mode other than Read or Store, means plain verification with
            // no file access.
            if(vars != null)
                runMode = vars[0].ToString();
            if (runMode != "Read" && runMode != "Store") runMode = null;
            // In Store mode the counter starts at 1, but it only matters in Read mode, where it
            // indexes the saved values.
            int calValueCounter = 0;
            // Path to generated code file
            string genCodePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // Everything before the last backslash is kept, so C:\a\b\x.dll gives C:\a\b\ as the
            // directory of the executing assembly.
            string[] tempPath = genCodePath.Split('\\');
            string modulePath = "" ;
            // Copy over paths
            for (int i = 0; i < tempPath.Length - 1 ; i++)
            {
                modulePath = modulePath + tempPath[i] +'\\';
            }
            // prepare headers
            string header = this.Dut.GetHeaderInfo(142); // Read header info from Dut

            string[] headerinfo = header.Split(',');
            // The third comma-separated header field becomes the file name suffix, so the header
            // text must contain at least three fields.
            string filePathAppendix = string.Format("{0}{1}{2}", modulePath, "csv\\SelfTestCalibrationValues_SrPathTest506_", headerinfo[2]);
            // Prepare To Read/Write Files
            StreamReader f1 = null;
            StreamWriter f2 = null;
            
            // Declare expected Constant Arrays
            List<double> cal_Const = new List<double>();
            string dataFile = ConfigurationService.WorkingDirectory + "\\csv\\" + "\\SelfTestCannon20\\SrPathTests.xml";
            List<Dictionary<string, string>> txPowTests = M9430xUtils.ReadGenericXMLDatapoints(dataFile);
            LogVerbosityEnum verbosityConfiguration = LogVerbosityEnum.NoVerbosity;
            string formatString = "{0,12} {1,20} {2,10} {3,5} {4,5} {5,10} {6,20} {7,10} {8,10},{9,10}";
            if (runMode == null || runMode == "Store")
            {
                // Write header
                LoggingUtils.WriteTextBasedOnVerbosity(verbosityConfiguration,
                    string.Format(formatString,
                    "Location",
                    "Abus Name",
                    "Mode",
                    "ATT1",
                    "ATT2",
                    "Freq(MHz)",
                    "Result",
                    "Lower Limit",
                    "Upper Limit",
                    "Status"));
                if (runMode == "Store")
                {
                    refPowerInstTemp = this.Dut.ReadAbus("Source_TEMP_RFIO", 1);
                    calValueCounter++;
                }
            }
            else
            {
                List<Dictionary<string, string>> T;
                using (f1 = new StreamReader(filePathAppendix + ".csv"))
                    T = M9430xUtils.ReadGenericCsvDatapoints(f1); // get infomation
                // The temperature comes from the second data row, so a saved file needs at least
                // two rows.
                refPowerTempCal = Convert.ToDouble(T[1]["Temperature"]);
                foreach (Dictionary<string, string> m in T)
                {
                    cal_Const.Add(Convert.ToDouble(m["Calibration Value"]));
                }
                refPowerInstTemp = this.Dut.ReadAbus("Source_TEMP_RFIO", 1);
                LoggingUtils.WriteTextBasedOnVerbosity(verbosityConfiguration,
                    string.Format("Temperature offset from calibration = {0} deg C", (refPowerInstTemp - refPowerTempCal)));
                // Only a drift of more than 3 deg C from the stored temperature gives a warning;
                // the run carries on either way.
                if (Math.Abs(refPowerInstTemp - refPowerTempCal) > 3)
                    LoggingUtils.WriteTextBasedOnVerbosity(verbosityConfiguration,
                    string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));
                LoggingUtils.WriteTextBasedOnVerbosity(verbosityConfiguration,
                    string.Format(formatString,
                    "Location",
                    "Abus Name",
                    "Mode",
                    "ATT1",
                    "ATT2",
                    "Freq(MHz)",
                    "Delta",
                    "Lower Limit",
                    "Upper Limit",
                    "Status"));
            }

            //run all tests
            foreach (Dictionary<string, string> m in txPowTests)
			{
                // step1 read parameters

                string Abus = m["Detection Node"];
                string units = m["Units"];
                string mode = m["Mode"];
                string area = m["Area"];
                // Attenuation text must fit in Int16 or the conversion throws and the whole run
                // stops.
                int attenuationValueH = Convert.ToInt16(m["ATT1"]);
                int attenuationValueL = Convert.ToInt16(m["ATT2"]);
                bool skip = (m["Skip Status"] == "TRUE");
                string testResultStatus = "PASS";
                double lowerLimit = Convert.ToDouble(m["Lower Limit"]);
                double upperLimit = Convert.ToDouble(m["Upper Limit"]);
                freq = Convert.ToDouble(m["Frequency"]);
                relativeToZero = 0;
                tempDelta = 1;
                tempOffset = -1;
                if (runMode == "Read")
                {
                    if (skip == false)
                        relativeToZero = Convert.ToDouble(cal_Const[calValueCounter]);
                    tempDelta = Convert.ToDouble(m["Upper Delta Limit"]);
                    tempOffset = Convert.ToDouble(m["Lower Delta Limit"]);
                }
                // step2 tune instrument
                if(skip == false)
                {
                    this.Dut.Source.Frequency_MHz = freq;
                    this.Dut.WriteLatch("Source RfAtten-ATT1", attenuationValueH);
                    this.Dut.WriteLatch("Source RfAtten-ATT2", attenuationValueL);
                    // run tests
                    Wait(20);
                    pwr = Math.Round(Dut.ReadAbus(Abus, 10), 8);
                    if (mode == "Reference")
                    {
                        //search power levels
                        IQAmp = 26300;
                        // Drive level steps down by 1000 from 26300 until the RF detector reads at
                        // least 0.15 or the level reaches 5000, so the loop runs at most 21 times,
                        // ending at 26300 - 21 * 1000 = 5300.
                        do
                        {
                            IQAmp = IQAmp - 1000;
                            this.Dut.WriteLatch("Source IQDriveLevel_nmdB", IQAmp); // increase power levels till section fo 0.15V
                            Wait(20);
                            pwr = Math.Round(Dut.ReadAbus("Source_RF_DET", 100), 8);
                        } while ((pwr < 0.15) && (IQAmp > 5000));
                        // Every later non-Reference row is computed against this reading until the
                        // next Reference row.
                        refPwr = pwr;
                    }
                    else
                    {
                        // Calculate Power
                        pwr = Math.Round(24 * Math.Log((pwr / refPwr)), 3);
                    }
                    // store data if in calibration mode
                    if (runMode == "Store")
                        cal_Const.Add(pwr);

                    // Verification Code
                    if ((runMode == null) || (runMode == "Store"))  // First Check for measuremnt limits
                    {
                        // check limits 
                        if (pwr < lowerLimit || pwr > upperLimit)
                        {
                            // log if fail
                            testResultStatus = "FAIL";
                            status_local = false;
                        }
                    }
                    else // 2nd check for temp offset limits
                    {
                        // In Read mode the check uses the drift from the stored value, so a row
                        // that read -16.6 when stored and now reads -16.2 has a delta of 0.4.
                        deltaMeasurment = pwr - relativeToZero;
                        if (deltaMeasurment > tempDelta || deltaMeasurment < tempOffset)
                        {
                            // log if fail
                            testResultStatus = "FAIL";
                            status_local = false;
                        }
                    }
                    // Report Conditions
                    string conditionName = string.Format("Location(string);ABUS(string);Mode(string);ATT1(string);ATT2(string);Freq(double)");
                    conditionName = string.Format("{0};{1};{2};{3};{4};{5}", area, Abus, mode, attenuationValueH, attenuationValueL, freq);
                    if ((runMode == null) || (runMode == "Store"))
                    {
                        // update Measurment limits
                        bool localStatus = MiscUtils.CheckLimits(pwr, lowerLimit, upperLimit);
                        StatusService.UpdateConditionStatus(this, conditionName, pwr, upperLimit, lowerLimit, localStatus ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                    }
                    else
                    {
                        // update temp delta limits
                        bool localStatus = MiscUtils.CheckLimits(deltaMeasurment, tempOffset, tempDelta);
                        StatusService.UpdateConditionStatus(this, conditionName, deltaMeasurment, tempDelta, tempOffset, localStatus ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
                    }
                }
                // The counter moves on only for rows that ran, keeping it in step with the values
                // stored in cal_Const.
                if(skip == false)
                    calValueCounter++;
            }
            // Write data to file
            if(runMode == "Store")
            {
                // CONVERT LIST TO DICTIONARY GENERIC TEST
                int varIndex = 1;
                // The stored row count matches the number of non-skipped rows, and each row
                // carries the same temperature that was read before the loop.
                List<Dictionary<string, string>> GenericFileFormat = new List<Dictionary<string, string>>();
                foreach (double m in cal_Const)
                {
                    Dictionary<string, string> tempString = new Dictionary<string, string>();
                    tempString.Add("Variables", System.Convert.ToString(varIndex));
                    tempString.Add("Temperature", System.Convert.ToString(refPowerInstTemp));
                    tempString.Add("Calibration Value", System.Convert.ToString(m));
                    GenericFileFormat.Add(tempString);
                    varIndex++;
                }
                // The file is opened only now, so a run that throws keeps the last baseline.
                f2 = new StreamWriter(filePathAppendix + ".csv");
                WriteGenericCsvDatapoints(GenericFileFormat, f2);
                f2.Close();
            }
            // Set Status
            if (AbortRequested)
                Status = PrimaryOutcome.UnknownOrNotSet;
            else if (!status_local)
                Status = PrimaryOutcome.Failed;
            else
                Status = PrimaryOutcome.Passed;

            return Status;
		}
	}
    #region Other Classes
    /// <summary>
    /// Runs the path test in Read mode no matter which arguments the sequencer passes.
    /// </summary>
    [CalTestAlgorithm(2507, "Source Path Test Read", OperationTypeEnum.StandardOperation, OperationRecoverTypeEnum.MultipleTestErrorRequireCallToDo)]
    [DesignerCategory("Code")]
    public class Cannon20SrPathTestRead : Cannon20SrPathTests
    {
        public Cannon20SrPathTestRead(IContainer container)
            : base(container)
        {
        }

        public Cannon20SrPathTestRead()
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
            // Any arguments from the sequencer are replaced, so the mode cannot be changed from
            // the sequence.
            vars = new object[] { "Read" };
            base.UserRun(vars);
            return Status;
        }
    }
    /// <summary>
    /// Runs the path test in Store mode no matter which arguments the sequencer passes.
    /// </summary>
    [CalTestAlgorithm(2506, "Source Path Test Store", OperationTypeEnum.StandardOperation, OperationRecoverTypeEnum.MultipleTestErrorRequireCallToDo)]
    [DesignerCategory("Code")]
    public class Cannon20SrPathTestStore : Cannon20SrPathTests
    {
        public Cannon20SrPathTestStore(IContainer container)
            : base(container)
        {
        }

        public Cannon20SrPathTestStore()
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
            // Forces Store mode, so each run writes a new reference file for the header-derived
            // name.
            vars = new object[] { "Store" };
            base.UserRun(vars);
            return Status;
        }
    }
    #endregion
}
