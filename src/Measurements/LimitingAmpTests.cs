namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    using CalTest.ModuleCommon;

    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;

    using Agilent.Apa.MfgTools.MfgUtils;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.DutDrivers.Interfaces;
    using Agilent.Etms.DutDrivers.MBO.Standalone;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
    using Agilent.TMDeveloper.ComponentModel.Common;
    using Agilent.TMFramework.ComponentModel;

    using SAFaultDetectives.TestLib;
    using System.Threading;

    #endregion

    [CalTestAlgorithmAttribute(900, "Limiting Amplifier Check", OperationTypeEnum.Both, OperationRecoverTypeEnum.None)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class LimitingAmpTests : M9430xSelfTestBase
    {
        private int mRfioHwRev = -999; 
        /// <summary>
        /// The component object constructor
        /// </summary>
        /// <param name="container">Container this object should belong to. If set to null the object will not belong to any container.</param>
        public LimitingAmpTests(System.ComponentModel.IContainer container) :
            base(container)
        {
        }

        /// <summary>
        /// The component class constructor
        /// </summary>
        public LimitingAmpTests()
            :
            base()
        {
        }
        public void Wait(int mSecond)
        {
            System.Threading.Thread.Sleep(mSecond);
        }
        /// <summary>
        /// Virtual method. Used to instantiate subcompnents.
        /// </summary>
        protected override void UserAssemble()
        {
            // Assemble base class
            base.UserAssemble();
        }

        /// <summary>
        /// Virtual method. Used to assign properties/methods to sub-components
        /// </summary>
        protected override void UserSetup()
        {
            // Setup base class
            base.UserSetup();

            // Assign Instrument Settings
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            Dut.Analyzer.ModePreset();

            Dut.Source.Frequency_MHz = 1000;
            Dut.Source.Amplitude_dBm = -80;
            Dut.RfPathSettingTx = "LOOPBACK2";

            Dut.Source.RFState = true;

            // Use AutoRange to ignore Clipping Detected Errors
            Dut.Analyzer.AutoRange = true;
            Wait(100); // Wait 100ms after RF Port Path Select

        }

        protected override void UserCleanup()
        {
            // Cleanup Base
            base.UserCleanup();

            // Unlock interface and reset instruments
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
        }

        public override PrimaryOutcome UserRun(System.Object[] vars)
        {
            // Set Status to not run in case we get aborted
            Status = PrimaryOutcome.NotRun;
            bool overall = true;

            // Read Variables Array
            string OpSetting;
            if (vars != null) OpSetting = vars[0].ToString(); else OpSetting = null;
            if (OpSetting != "Read" && OpSetting != "Store") OpSetting = null;


            int count = 0;
            double deltaResult = 0.0;
            double mtemp = 0.0;

            // Find Directory where code is running in so we can store csv file in there

            string scriptPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string[] pathParts = scriptPath.Split(new Char[] { '\\' });
            string dir = "";
            for (int i = 0; i < (pathParts.Length - 1); i++)
            {
                dir = dir + pathParts[i] + "\\";
            }
 
 
            // Setup input file for reading/storing calibration values
            string header;
            header = Dut.GetHeaderInfo(142);
            string[] headerinfo = header.Split(new Char[] { ',' });
            String fileName = String.Format(@"{0}csv\SelfTestCalibrationValues_LimAmpCheck906_{1}.csv", dir, headerinfo[2]);
            StreamReader inputFile = null;
            StreamWriter inputStore = null;

            List<double> CalValues = new List<double>();
            string csvFile = ConfigurationService.WorkingDirectory + @"\csv\LimAmpCHK.xml";
            //AnalyzerMeasurements stores a list which contains all the test parameters, including area, limits and loss values.
            List<Dictionary<string, string>> measurements = M9430xUtils.ReadGenericXMLDatapoints(csvFile);


             //Print Header to display on Console/Text File
            if (OpSetting == null | OpSetting == "Store")
            {
                // Print test results header to file
                LoggingUtils.WriteTextBasedOnVerbosity(
                    LogVerbosityEnum.Low,
                    string.Format("{0,10}, {1,9}, {2,14}, {3,11}, {4,11}, {5,9},{6,15}",
                        "Location",
                        "Freq_MHz",
                        "Start Level",
                        "Result",
                        "Lower Limit",
                        "Upper Limit",
                        "Status"));

                if (OpSetting == "Store")
                {
                    mtemp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0); 
                    count++;

                }
            }
            else
            {
                // Read calibration file -- storing limiting amp results in a list 
                List<Dictionary<string, string>> CalibrationValues;
                using (inputFile = new StreamReader(fileName))
                    CalibrationValues = M9430xUtils.ReadGenericCsvDatapoints(inputFile);

                mtemp = Convert.ToDouble(CalibrationValues[1]["Temperature"]);
 

                string serialNumber = Dut.SerialNumber;
                string modelNumber = Dut.ModelNumber;

                string firmwareRev = Dut.GetHeaderInfo(142);
                // Read cal values and put in list
                foreach (Dictionary<string, string> g in CalibrationValues)
                {
                    CalValues.Add(Convert.ToDouble(g["Calibration Value"]));
                }

                double tempReading = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("Temperature offset from calibration = {0} deg C", tempReading - mtemp));
                if (Math.Abs(tempReading - mtemp) > 3) LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Low, string.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));


                // Print test results header to file
                LoggingUtils.WriteTextBasedOnVerbosity(
                    LogVerbosityEnum.Low,
                    string.Format("{0,10}, {1,9}, {2,14}, {3,11}, {4,11}, {5,9},{6,15}",
                        "Location",
                        "Freq_MHz",
                        "Start Level",
                        "Delta",
                        "Lower Limit",
                        "Upper Limit",
                        "Status"));

 

            }

                //Loop through loaded tests and perform measurements
             foreach (Dictionary<string, string> record in measurements)
             {
                // These are used to populate the status array
                string Units = record["Units"];
                double Upper = Convert.ToDouble(record["Lower Limit"]);
                double Lower = Convert.ToDouble(record["Upper Limit"]);
                string Area = record["Area"];
                double Frequency = Convert.ToDouble(record["Frequency"]);
                double startLevel = Convert.ToDouble(record["Start Level"]);

                // Skip Test?
                bool skip = record["Skip Status"] == "TRUE";
                string functionTestResult = "PASS";

                double calibrationValue = 0.0;
                double yscale = 1.0;
                double deltaloss = -1.0;

                if (OpSetting=="Read")
                {
                  if (!skip) calibrationValue = Convert.ToDouble(CalValues[count]);
                  yscale = Convert.ToDouble(record["Upper Delta Limit"]);
                  deltaloss = Convert.ToDouble(record["Lower Delta Limit"]);
                }

                if (!skip)
                {
                    // Setup Switch
                    Dut.Source.Frequency_MHz = Frequency;
                    Dut.Source.Amplitude_dBm = startLevel;

                    Dut.Analyzer.Frequency_MHz = Frequency;
                    Dut.WriteLatch("Source RfioControl-EVMSelect", 1); // Set RF Path back to standard


                    Wait(500); // Wait 500ms after RF Port Path Select

                    Dut.Analyzer.InitiateMeasurement();
                    Dut.OperationComplete();
                    double startMeasurement =   Dut.Analyzer.MeanPower_dBm;
                    double testAmplitude = startLevel;
                    double deltaMeasurement = 5.0;
                    int incrementMeasurementdB = 5;
                    double measurementStepsize = 2.5;
                    do
                    {
                        testAmplitude = testAmplitude + incrementMeasurementdB;
                        Dut.Source.Amplitude_dBm = testAmplitude;
                        Wait(50);
                        Dut.OperationComplete();
                        Dut.Analyzer.InitiateMeasurement();
                        Dut.OperationComplete();
                        deltaMeasurement = Dut.Analyzer.MeanPower_dBm - startMeasurement;
                        startMeasurement = startMeasurement + deltaMeasurement;
                    }
                    while(deltaMeasurement>measurementStepsize);

                    double testResult = testAmplitude;
                    CalValues.Add(testResult);
                    // Check limits
                    if (OpSetting == null | OpSetting == "Store") 
                    {
                      if (testResult < Upper || testResult > Lower)
                      {
                          functionTestResult = "FAIL";
                          overall = false;
                      }
                    }
                    else
                    {
                        deltaResult = testResult - calibrationValue;
 
                        if (deltaResult > yscale || deltaResult < deltaloss) 
                        {
                            functionTestResult = "FAIL";
                            overall = false;
                        }

                    }

                    //Set Condition point
                    string seqNodeLocation = string.Format("Location(string);Freq(double);Level(double)");

                    seqNodeLocation = string.Format("{0};{1};{2}", Area, Frequency, startLevel);

                    // do not use Eora StepCount (it is a loop count for formal test cases)
                    if (OpSetting == null | OpSetting == "Store") 
                    {
                        bool isResultWithinLimits = MiscUtils.CheckLimits(testResult, Upper, Lower);
                        StatusService.UpdateConditionStatus(this, seqNodeLocation, testResult, Lower, Upper, isResultWithinLimits ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                    }
                    else
                    {
                        bool isResultWithinLimits = MiscUtils.CheckLimits(deltaResult, deltaloss, yscale);
                        StatusService.UpdateConditionStatus(this, seqNodeLocation, deltaResult, yscale, deltaloss, isResultWithinLimits ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                    }
 
 
  
                }

                if (!skip) count++;

              }

             if (OpSetting == "Store")
             {
                 // Store calibration results to file

                 int point = 1;
                 List<Dictionary<string, string>> writeList = new List<Dictionary<string, string>>();
                 foreach (double n in CalValues)
                 {
                     Dictionary<string, string> newRecord = new Dictionary<string, string>();
                     newRecord.Add("Variables", Convert.ToString(point));
                     newRecord.Add("Temperature", Convert.ToString(mtemp));
                     newRecord.Add("Calibration Value", Convert.ToString(n));
                     writeList.Add(newRecord);
                     point = point + 1;
                 }
                 // The file is opened only now, so a run that throws keeps the last baseline.
                 inputStore = new StreamWriter(fileName);
                 WriteGenericCsvDatapoints(writeList, inputStore);
                 inputStore.Close();
             }
 

            // Print Verdict 
            if (AbortRequested) Status = PrimaryOutcome.Aborted;
            else if (!overall) Status = PrimaryOutcome.Failed;
            else Status = PrimaryOutcome.Passed;

 
            return this.Status;

        }
    }

    [CalTestAlgorithmAttribute(2906, "Limiting Amp Check Store", OperationTypeEnum.Both, OperationRecoverTypeEnum.None)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class Cannon20LimitingAmpTestsStore : Cannon20LimitingAmpTests
    {
        /// <summary>
        /// The component object constructor
        /// </summary>
        /// <param name="container">Container this object should belong to. If set to null the object will not belong to any container.</param>
        public Cannon20LimitingAmpTestsStore(System.ComponentModel.IContainer container) :
            base(container)
        {
        }

        /// <summary>
        /// The component class constructor
        /// </summary>
        public Cannon20LimitingAmpTestsStore()
            :
            base()
        {
        }
        protected override void UserAssemble()
        {
            // Assemble base class
            base.UserAssemble();
        }

        /// <summary>
        /// Virtual method. Used to assign properties/methods to sub-components
        /// </summary>
        protected override void UserSetup()
        {
            // Setup base class
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            // Cleanup Base
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(System.Object[] vars)
        {
            // Read Variables Array

            vars = new object[] { "Store" }; 

            base.UserRun(vars);

            return this.Status;

        }
    }
}
