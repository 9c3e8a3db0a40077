namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    using CalTest.ModuleCommon;

    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Threading;
    using System.ComponentModel;
    using System.IO;

    using Agilent.Etms.DutDrivers.Interfaces;
    using Agilent.Etms.DutDrivers.MBO.Standalone;
    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
    using Agilent.TMDeveloper.ComponentModel.Common;
    using Agilent.TMFramework.ComponentModel;
    using Agilent.Apa.MfgTools.MfgUtils;
    using Microsoft.Win32;

    using SAFaultDetectives.TestLib;

    #endregion
    [CalTestAlgorithmAttribute(3300, "Loopback Duplex Test", OperationTypeEnum.Both, OperationRecoverTypeEnum.None)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class Cannon20LoopbackDuplexPort : Cannon20M9430xSelfTestBase
    {
        private double mXcal = 0.0;

        /// <summary>
        /// The component object constructor
        /// </summary>
        /// <param name="container">Container this object should belong to. If set to null the object will not belong to any container.</param>
        public Cannon20LoopbackDuplexPort(System.ComponentModel.IContainer container) :
            base(container)
        {
        }

        /// <summary>
        /// The component class constructor
        /// </summary>
        public Cannon20LoopbackDuplexPort()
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

            Dut.Source.Frequency_MHz = 1000.0;
            Dut.Source.Amplitude_dBm = -100.0;
            Dut.Source.RFState = true;

            Dut.RfPathSettingTx = "2";

            // Use AutoRange to ignore Clipping Detected Errors
            Dut.Analyzer.AutoRange = true;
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
            double Loss = 999.0;

            bool isFourDTransverter = Dut.ModelNumber == "M9431A";

            string mTestConfigFile;
            

            // Read Variables Array
            string OpSetting;
            if (vars != null) OpSetting = vars[0].ToString(); else OpSetting = null;
            if (OpSetting != "Read" && OpSetting != "Store") OpSetting = null;


            int count = 0;
            double deltaResult = 0.0;
            double mtemp= 0.0;

            // Find Directory where code is running in so we can store csv file in there

            string scriptPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string[] pathParts = scriptPath.Split(new Char[] { '\\' });
            string dir = "";
            for (int i = 0; i < ( pathParts.Length-1); i++)
            {
                dir = dir + pathParts[i] + "\\";
            }
 
 
            // Setup input file for reading/storing calibration values
            string header;
            header = Dut.GetHeaderInfo(142);
            string[] headerinfo = header.Split(new Char[] { ',' });
            String fileName = String.Format (@"{0}csv\SelfTestCalibrationValues_LoopbackDuplexPortTest1306_{1}.csv",dir,headerinfo[2]);
            StreamReader inputFile = null ; 
            StreamWriter inputStore = null;


            List<double> CalValues = new List<double>();


                // Read in csv file with test parameters including tests to perform, area, variables, and limits.
                if (isFourDTransverter)
                {
                    mTestConfigFile = ConfigurationService.WorkingDirectory + @"\csv\\SelfTestCannon20\LoopbackDuplexTest4FD.xml";
                }
                else
                {
                    mTestConfigFile = ConfigurationService.WorkingDirectory + @"\csv\\SelfTestCannon20\LoopbackDuplexTest.xml";
                }

                //AnalyzerMeasurements stores a list which contains all the test parameters, including area, limits and loss values.
                List<Dictionary<string, string>> measurements = M9430xUtils.ReadGenericXMLDatapoints(mTestConfigFile);

                // Print Header to display on Console/Text File
                if (OpSetting == null | OpSetting == "Store")
                {
                    // Print test results header to file
                    LoggingUtils.WriteTextBasedOnVerbosity(
                        LogVerbosityEnum.Low,
                        string.Format("{0,15},{1,25}, {2,15},{3,12}, {4,20}, {5,5}, {6,5}, {7,12}, {8,5}", "Area", "Port", "Mode", "Freq(MHz)", "Level(dBm)", "Result", "Lower", "Upper", "Status"));
                    
                    if (OpSetting == "Store")
                    {
                        mtemp = Dut.ReadAbus("Source_TEMP_RFIO", 1, 0, 0);
                        count++;
                    }
                }
                else
                {
                    // Read calibration file -- storing loopback results in a list 
                    List<Dictionary<string, string>> CalibrationValues;
                    using (inputFile = new StreamReader(fileName))
                        CalibrationValues = M9430xUtils.ReadGenericCsvDatapoints(inputFile);

                    mtemp = Convert.ToDouble(CalibrationValues[1]["Temperature"]);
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
                    string.Format("{0,15},{1,25}, {2,15},{3,12}, {4,20}, {5,5}, {6,5}, {7,12}, {8,5}", "Area", "Port", "Mode", "Freq(MHz)", "Level(dBm)", "Delta", "Lower", "Upper", "Status"));
                }
              
                //Loop through loaded tests and perform measurements
                foreach (Dictionary<string, string> record in measurements)
                {
                    // These are used to populate the status array
                    double frequency = Convert.ToDouble(record["Frequency"]);
                    string units = record["Units"];
                    double sourceLevel = Convert.ToDouble(record["Source Level"]);
                    string area = record["Area"];
                    string pointMode = record["Point Mode"];
                    string pathMode = record["Loopback Mode"];

                    // Skip Test?
                    bool skip = record["Skip Status"] == "TRUE";
                    string functionTestResult = "PASS";

                    // Read Limits
                    double lowerLimit = Convert.ToDouble(record["Lower Limits"]);
                    double upperLimit = Convert.ToDouble(record["Upper Limits"]);

                    double calibrationValue = 0.0;
                    double yscale = 1.0;
                    double deltaloss = -1.0;

                    if (OpSetting == "Read")
                    {
                        if (!skip) calibrationValue = Convert.ToDouble(CalValues[count]);
                        yscale = Convert.ToDouble(record["Upper Delta Limit"]);
                        deltaloss = Convert.ToDouble(record["Lower Delta Limit"]);
                    }

 

                    // Make measurement
                    if (!skip)
                    {
                        // Setup Source/Analyzer
                        Dut.Source.Frequency_MHz = frequency;
                        Dut.Source.Amplitude_dBm = sourceLevel;

                        Dut.Analyzer.Frequency_MHz = frequency;
                        Dut.Analyzer.TrigCont = true;

                        // Setup Switch
                        switch (pathMode)
                        {
                            case "HD1_LOOPBACK":
                                Dut.RfPathSettingTx = "Latch Control HD1 LOPWR";
                                break;

                            case "HD1_LOOPBACK_HIPWR":
                                Dut.RfPathSettingTx = "Latch Control HD1 HIPWR";
                                break;

                            case "HD2_LOOPBACK":
                                Dut.RfPathSettingTx = "Latch Control HD2 LOPWR";
                                break;

                            case "HD2_LOOPBACK_HIPWR":
                                Dut.RfPathSettingTx = "Latch Control HD2 HIPWR";
                                break;

                            case "FD1":
                                Dut.RfPathSettingTx = "RFFD";
                                Dut.RfPathSettingRx = "RFFD";
                                break;

                            case "FD2":
                                Dut.RfPathSettingTx = "1";
                                Dut.RfPathSettingRx = "1";
                                break;

                            case "FD3":
                                Dut.RfPathSettingTx = "3";
                                Dut.RfPathSettingRx = "3";
                                break;

                            case "FD4":
                                Dut.RfPathSettingTx = "4";
                                Dut.RfPathSettingRx = "4";
                                break;
 


                            default: // Should not get here

                                throw new System.Exception("Invalid Loopback Mode");
                        }


                        Wait(100); // Wait 100ms after RF Port Path Select
                        Dut.OperationComplete();

                        // Make Measurement     
                        double testResult = Math.Round(Dut.Analyzer.MeanPower_dBm, 3);
 

                        // Store Reference Level 
                        if (pointMode == "Reference")
                        {
                            Loss = testResult;
                        }
 
                        // If Not Reference, subtract reference
                        else
                        {
                            testResult = Math.Round(testResult - Loss, 3);
                        }

                        CalValues.Add(testResult);

                        // Check limits
                        if (OpSetting == null | OpSetting == "Store") 
                        {
                            if (testResult < lowerLimit || testResult > upperLimit)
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


                        string seqNodeLocation = string.Format("Location(string);Loopback(string);Mode(string);Freq(double);Level(double)");
                        seqNodeLocation = string.Format("{0};{1};{2};{3};{4}", area, pathMode, pointMode,frequency,sourceLevel);

                        // do not use Eora StepCount (it is a loop count for formal test cases)
                        if (OpSetting == null | OpSetting == "Store") 
                        {
                          bool isResultWithinLimits = MiscUtils.CheckLimits(testResult, lowerLimit, upperLimit);

                          // Update Status COntainer array and status it for output
                          StatusService.UpdateConditionStatus(this, seqNodeLocation, testResult, upperLimit, lowerLimit, isResultWithinLimits ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
                        }
                        else
                        {
                          bool isResultWithinLimits = MiscUtils.CheckLimits(deltaResult, deltaloss, yscale);

                          // Update Status COntainer array and status it for output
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
                        newRecord.Add("Temperature",Convert.ToString(mtemp));                        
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
    
        private double makeAnalyzerMeasurement(bool autorange, bool refMeas)
        {
            int WaitTime = 30;
            // Make Reference/Cross-Cal Measurement 
            if (autorange)
            {
                if (refMeas)
                {
                    Dut.Analyzer.AutoRange = true;
                    Dut.Analyzer.ReferenceLevel_dBm = 10;
                    MiscUtils.sleep(WaitTime);
                    Dut.Analyzer.InitiateMeasurement();

                    double referenceLevel = Dut.Analyzer.MeanPower_dBm;

                    Dut.Analyzer.AutoRange = false;
                    mXcal = 0.0;
 
                    return referenceLevel;
                }
                else
                {
                    MiscUtils.sleep(WaitTime);

                    Dut.Analyzer.InitiateMeasurement();

                    double Measurement = Dut.Analyzer.MeanPower_dBm;

                    Dut.Analyzer.ReferenceLevel_dBm = -40;
                    mDut.FEGainState = "32";
                    MiscUtils.sleep(WaitTime);

                    Dut.Analyzer.InitiateMeasurement();
                    mXcal = Measurement - Dut.Analyzer.MeanPower_dBm;
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, "Cross Cal factor = " + mXcal + " dB");

                    if (Dut.Analyzer.OverloadCond)
                    {
                        int gainSetting = Convert.ToInt16(Dut.FEGainState);
                        int ampIndex = 0;
                        do
                        {
                            gainSetting = gainSetting - 4;
                            ampIndex = ampIndex + 1;
                            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, "Analyzer ADC may be overloaded.  Try decreasing FE Gain.");
                            mDut.FEGainState = Convert.ToString(gainSetting);
                            MiscUtils.sleep(WaitTime);
                            Dut.Analyzer.InitiateMeasurement();
                            mXcal = Measurement - Dut.Analyzer.MeanPower_dBm;
                        }
                        while (Dut.Analyzer.OverloadCond & ampIndex <= 2);
                        LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Medium, "Cross Cal factor = " + mXcal + " dB");
                    }
                    return Measurement;
                }
            }
            else
            {
                MiscUtils.sleep(WaitTime);
                Dut.Analyzer.InitiateMeasurement(); // Need to perform INIT because we left TRIGGER Channel set on....

                mDut.OperationComplete();

                if (Dut.Analyzer.OverloadCond)
                {
                    LoggingUtils.logErrorMessage("makeAnalyzerMeasurement", "Analyzer is overrange.  Cal result will not be valid");
                }

                return Dut.Analyzer.MeanPower_dBm + mXcal;

            }
 
        }

    }
    [CalTestAlgorithmAttribute(3307, "Loopback Duplex Test Read", OperationTypeEnum.Both, OperationRecoverTypeEnum.None)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class Cannon20LoopbackDuplexPortRead : Cannon20LoopbackDuplexPort
    {
        /// <summary>
        /// The component object constructor
        /// </summary>
        /// <param name="container">Container this object should belong to. If set to null the object will not belong to any container.</param>
        public Cannon20LoopbackDuplexPortRead(System.ComponentModel.IContainer container) :
            base(container)
        {
        }

        /// <summary>
        /// The component class constructor
        /// </summary>
        public Cannon20LoopbackDuplexPortRead()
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

            vars = new object[] { "Read" };

            base.UserRun(vars);

            return this.Status;

        }
    }
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(3306, "Loopback Duplex Test Store", OperationTypeEnum.Both, OperationRecoverTypeEnum.None)]
    public class Cannon20LoopbackDuplexPortStore : Cannon20LoopbackDuplexPort
    {
        /// <summary>
        /// The component object constructor
        /// </summary>
        /// <param name="container">Container this object should belong to. If set to null the object will not belong to any container.</param>
        public Cannon20LoopbackDuplexPortStore(System.ComponentModel.IContainer container) :
            base(container)
        {
        }

        /// <summary>
        /// The component class constructor
        /// </summary>
        public Cannon20LoopbackDuplexPortStore()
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
