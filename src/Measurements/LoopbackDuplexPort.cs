using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using System.Threading;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
   /// <summary>
   /// Runs in three modes picked by vars[0]: null checks each point against absolute limits,
   /// "Store" also writes the results to a per-serial-number file, and "Read" compares each result
   /// with the stored value against delta limits.
   /// </summary>
   [CalTestAlgorithm(1300, "Loopback Duplex Test", OperationTypeEnum.StandardAcquire, OperationRecoverTypeEnum.None)]
   [DesignerCategory("Code")]
   public class LoopbackDuplexPort : M9430xSelfTestBase
   {
      // cal factor for cross cal - stored as member so it can be used for the analyzer assertion test
      double mXcal = 0;

      #region Constructor / Component Designer Stuff
      public LoopbackDuplexPort(IContainer container) : base(container)
      {
      }

      public LoopbackDuplexPort()
      {
      }

      public void Wait(int mSecond)
      {
         System.Threading.Thread.Sleep(mSecond);
      }
      #endregion

      protected override void UserAssemble()
      {
         base.UserAssemble();
      }

      protected override void UserSetup()
      {
         base.UserSetup();
         //Resetting Transceivers
         Dut.WriteLatch("Source ResetTransceiver", 1);
         // The transceiver reset latch is written before Dut.Reset so the switch reset starts from
         // a reset transceiver; cleanup repeats the same order.
         Dut.Reset();  // reset the switches

         Dut.Analyzer.ModePreset();
         Dut.Source.Frequency_MHz = 1000;
         Dut.Source.Amplitude_dBm = -100;
         // The source is left on at -100 dBm, 1000 MHz so each point only has to change frequency
         // and level.
         Dut.Source.RFState = true;
         //Open Loop path
         Dut.WriteDevice("SERV:RF:PATH:LOOP OFF");
         Dut.WriteDevice("SENS:FEED:RF:PORT:INP RFIN");
         Dut.WriteDevice("SENS:FEED:RF:PORT:OUTP RFHD");
         Dut.Analyzer.AutoRange = true;
      }

      protected override void UserCleanup()
      {
         base.UserCleanup();
         // Latches are unlocked before the reset so the reset can drive every switch, including
         // ones a measurement locked.
         Dut.UnlockLatch("ALL");
         Dut.WriteLatch("Source ResetTransceiver", 1);
         Dut.Reset();
      }

      /// <summary>
      /// Perform the assertion
      /// </summary>
      public override PrimaryOutcome UserRun(object[] vars)
      {
         Status = default(PrimaryOutcome);
         bool overall = true;
         // 999 holds until a "Reference" point runs; a relative point that comes before any
         // reference is measured against 999.
         double reference = 999;

         // Model M9431A uses the four-port duplex point list; every other model uses the standard
         // list.
         bool isFourDTransverter = Dut.ModelNumber == "M9431A";

         string OpSetting = null;
         if (vars != null)
            OpSetting = vars[0].ToString();
         if (OpSetting != "Read" && OpSetting != "Store") OpSetting = null;

         // OK, Here is the Plan:
         //
         // 1) Get the compensation set-up.
         // 
         // The Cal Mode dictates how things should be done.  
         // During Cal mode a file should be created-- store all the measured compensation values in this file.
         //    While in cal mode also keep a list in memory of each result and make the comp mods as soon as they are complete
         //   because the intruments will need the results at each stage to perform subsequent measurements.
         //
         // During Read mode, this file should be loaded into memory as a set of new cal values.
         // After measuring each point apply the adjustments as stated in the file.
         //   Save a message to the status service with very detail about how the adjustment 
         //   arrived at its result.
         
         int count = 0;
         double calValue = 0, measRaw = 0;
         double temperature = 0;
         String assyDir = System.Reflection.Assembly.GetExecutingAssembly().Location;
         string[] tmp = new string[0];
         tmp = assyDir.Split('\\');
         string serNumFile = "";
         // Drops the last path element, the assembly file name, so serNumFile ends in the assembly
         // folder with a trailing backslash.
         for (int numDirs = 0; numDirs < tmp.Length -1; numDirs++)
         {
            serNumFile += tmp[numDirs] + "\\";
         }

         // get some info from the instrument (slot number, model number, and serial number and use this to name the file
         string idNInfo = Dut.GetHeaderInfo(142);
         string[] items = idNInfo.Split(',');

         // Example: folder C:\Mod\ and items[2] = 123456 give
         // C:\Mod\csv\SelfTestCalibrationValues_LoopbackDuplexPortTest1306_123456.csv. 1306
         // matches the Store algorithm id, so Store and Read share one file.
         string modelSerialNum = String.Format("{0}csv\\SelfTestCalibrationValues_LoopbackDuplexPortTest{1}_{2}.csv", 
                                                serNumFile, 1306, items[2]); // index 2 contains M9xxx,S##,######,XXXXX       serial number only returns ######

         StreamReader sr = null;
         StreamWriter sw = null;

         #region Read Compensation Points from CSV

         List<double> Meas2Cal = new List<double>();

         List<Dictionary<string, string>> compPoints;

         // get the "default values" or cal point definitions from a long list.
         string filename;
         if (isFourDTransverter)
         {
            filename = ConfigurationService.WorkingDirectory + "\\csv\\" + "LoopbackDuplexTest4FD" + ".xml";
         }
         else
         {
            filename = ConfigurationService.WorkingDirectory + "\\csv\\" + "LoopbackDuplexTest" + ".xml";
         }
         // Each dictionary is one point; the keys read in the loop below must all be present or
         // the lookup throws.
         compPoints = M9430xUtils.ReadGenericXMLDatapoints(filename);

         #endregion

         // pull everything from the csv file
         if ((OpSetting == null) || (OpSetting == "Store"))
         {
            LogVerbosityEnum logVerbosity;
            logVerbosity = LogVerbosityEnum.None;
            LoggingUtils.WriteTextBasedOnVerbosity(logVerbosity, String.Format("{0,15},{1,25}, {2,15},{3,12}, {4,20}, {5,5}, {6,5}, {7,12}, {8,5}",
                                                                     "Area",
                                                                     "Port",
                                                                     "Mode",
                                                                     "Freq(MHz)",
                                                                     "Level(dBm)",
                                                                     "Result",
                                                                     "Lower",
                                                                     "Upper",
                                                                     "Status"));
            if (OpSetting == "Store")
            {
               // Save temperature in line one of file.
               temperature = Dut.ReadAbus("Source_TEMP_RFIO", 1);
               // In Store mode count is never used as an index, so this increment only keeps it in
               // step with the Read bookkeeping.
               count++;
            }
         }
         else // Read mode  - get all the cal values and the adjustment values
         {
            List<Dictionary<string, string>> allCalPoints;
            // Read needs the file from an earlier Store run; if it does not exist the constructor
            // throws before anything is measured.
            using (sr = new StreamReader(modelSerialNum))
               allCalPoints = M9430xUtils.ReadGenericCsvDatapoints(sr);
            // look for the values from the stored file that represent the adjustment points.
            temperature = Convert.ToDouble(allCalPoints[1]["Temperature"]);
            foreach (Dictionary<string, string> dict in allCalPoints)
            {
               Dictionary<string, string> p_dict_allCal = dict;
               // Meas2Cal is filled in file order, one value per non-skipped point; count indexes
               // it below, so the point list must match the one used for Store.
               Meas2Cal.Add(Convert.ToDouble(p_dict_allCal["Calibration Value"]));
            }
            // perform a measurement on the thermocouple
            double tempReading = Dut.ReadAbus("Source_TEMP_RFIO", 1);
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, String.Format("Temperature offset from calibration = {0} deg C", tempReading - temperature));
            // A drift over 3 deg C from the stored temperature only logs a warning and does not
            // fail the test.
            if (Math.Abs(tempReading - temperature) > 3.0)
               LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, String.Format("WARNING: Large Temperature Offset, Make sure system has been warmed up"));

            // don't pull all the CSV data if In Read mode - it will be stored in the Compensation List on the tab (memory)
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.None, String.Format("{0,15},{1,25}, {2,15},{3,12}, {4,20}, {5,5}, {6,5}, {7,12}, {8,5}",
                                                                           "Area",
                                                                           "Port",
                                                                           "Mode",
                                                                           "Freq(MHz)",
                                                                           "Level(dBm)",
                                                                           "Delta",
                                                                           "Lower",
                                                                           "Upper",
                                                                           "Status"));
         }
         foreach (Dictionary<string, string> dict in compPoints)
         {
            Dictionary<string, string> p_dict_comp = dict;
            Double F = Convert.ToDouble(p_dict_comp["Frequency"]);
            string units = p_dict_comp["Units"];
            Double L = Convert.ToDouble(p_dict_comp["Source Level"]);
            string location = p_dict_comp["Area"];
            string mode = p_dict_comp["Point Mode"];
            string LoopbackMode = p_dict_comp["Loopback Mode"];
            // A skipped point is not measured, does not advance count and adds no value to
            // Meas2Cal, so skipped rows have no entry in the stored file.
            bool SkipStatus = p_dict_comp["Skip Status"] == "TRUE";
            string testStatus = "PASS";
            double lower = Convert.ToDouble(p_dict_comp["Lower Limits"]);
            double upper = Convert.ToDouble(p_dict_comp["Upper Limits"]);
            double oldCalLvl = 0;
            double upperDelta = 1;
            double lowerDelta = -1;

            // Without Read mode the deltas stay at +/-1 dB, but they are only used in Read mode.
            if ((OpSetting == "Read"))
            {
               if (!SkipStatus)
                  oldCalLvl = Convert.ToDouble(Meas2Cal[count]);
                  
               // pull delta values from csv and use them if there is data there.
               upperDelta = Convert.ToDouble(p_dict_comp["Upper Delta Limit"]);
               lowerDelta = Convert.ToDouble(p_dict_comp["Lower Delta Limit"]);
            }
            if (!SkipStatus)
            {
               // Configure the source and measurement device
               Dut.Source.Frequency_MHz = F;
               Dut.Source.Amplitude_dBm = L;
               Dut.Analyzer.Frequency_MHz = F;
               Dut.Analyzer.TrigCont = true;

               switch (LoopbackMode)
               {
                  case "HD1_LOOPBACK":
                     Dut.RfPathSettingTx = "Latch Control HD1 LOPWR";
                  break;
                  case "HD1_LOOPBACK_HIPWR":
                     Dut.RfPathSettingTx = "Latch Control HD1 HIPWR";
                  break;
                  case "HD2_LOOPBACK":
                     Dut.RfPathSettingTx = "Latch Control HD2 LOPWR";
                     Dut.WriteLatch("Source RfControl-OutputChannel", 7);  //LOPWR
                     Dut.WriteLatch("Receiver RfioControl-SW21", 0);
                     Dut.WriteLatch("Source RfioControl-SW22", 0);
                     Dut.WriteLatch("Receiver RfioControl-SW31", 1);
             
                     Dut.WriteLatch("Source RfioControl-SrcRfio1HiPwrEn", 0);
                     Dut.WriteLatch("Source RfioControl-SrcRfio1LoPwrEn", 0);
                     Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 1);
                     Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 0);
                     Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 1);
                     Dut.WriteLatch("Receiver RfioControl-RecPreampEn", 1);
                     Dut.WriteLatch("Source RfioControl-SrcRfio2PortEn", 0);
                  break;
                  case "HD2_LOOPBACK_HIPWR":
                     Dut.WriteLatch("Receiver RfioControl-RecPreampEn", 1);
                     Dut.WriteLatch("Source RfioControl-SrcRfio2PortEn", 0);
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
                  default:
                     // An unknown mode stops the whole run; the file opened for Store is left
                     // unwritten and not closed.
                     throw new Exception("Invalid Loopback Mode");
               }
               //Settinbg latches for the FD cal
               Dut.WriteLatch("Receiver RfioControl-RecPathSel", 1);
               Dut.WriteLatch("Receiver RfioControl-NFPath", 1);

               // add a small wait after the above latch settings to make sure it settled
               Wait(100);

               // Rounded to 0.001 dB so the value written in Store mode compares equal to what
               // Read mode parses back.
               measRaw = Math.Round(Dut.Analyzer.MeanPower_dBm, 3);
               // If running in Cal Mode (Store) - need to create the cal values in memory
               // otherwise retrieve the compensation values (while still in memory).
               if (mode == "Reference")
               {
                  reference = measRaw;
               }
               else
               {
                  // Relative points give the difference from the latest "Reference" point; e.g.
                  // -12.345 dBm with a reference of -10.000 dBm stores -2.345.
                  measRaw = Math.Round(measRaw - reference, 3);
               }
               // In Read mode this adds after the loaded values; nothing is written from the list
               // in that mode.
               Meas2Cal.Add(measRaw);
               if (OpSetting == null || OpSetting == "Store")
               {
                  if (measRaw < lower  || measRaw > upper)
                  {
                     //measurement failed.
                     testStatus = "FAIL";
                     overall = false;
                  }
               }
               else //  should only be "Read" mode here
               {
                  // Example: 0.120 now against 0.000 stored gives 0.120, a pass within the default
                  // +/-1 dB.
                  calValue = (measRaw - oldCalLvl);
                  if ((calValue > upperDelta) || (calValue < lowerDelta))
                  {
                     testStatus = "FAIL";
                     overall = false;
                  }
               }

               // Collecting meas data and test resutls in the standard format
               String s_condition = String.Format("Location(string);Loopback(string);Mode(string);Freq(double);Level(double)");
               s_condition = String.Format("{0};{1};{2};{3};{4}", location, LoopbackMode, mode, F, L);

               if ((OpSetting == null) || (OpSetting == "Store"))
               {
                  Boolean successFlag = MiscUtils.CheckLimits(measRaw, lower, upper);
                  StatusService.UpdateConditionStatus(this, s_condition, measRaw, upper, lower,
                     successFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
               }
               else
               {
                  Boolean successFlag = MiscUtils.CheckLimits(calValue, lowerDelta, upperDelta);
                  StatusService.UpdateConditionStatus(this, s_condition, calValue, upperDelta, lowerDelta,
                     successFlag ? CalTestStatusEnum.Passed : CalTestStatusEnum.Failed);
               }
            } // end of "skip" if statement.
            if (!SkipStatus)
               count++;
         } // Cal points for the current mode are finished.
         
         // store mode - dump the cal data points out to file
         if (OpSetting == "Store")
         {
            int i = 1;
            List<Dictionary<string, string>> calPoints = new List<Dictionary<string, string>>();

            //Write the Cal Values to the File
            foreach (double p_calValue in Meas2Cal)
            {
               Double calVal = (Double)p_calValue;
               Dictionary<string, string> dict1 = new Dictionary<string, string>();
               dict1.Add("Variables", Convert.ToString(i));
               dict1.Add("Temperature", Convert.ToString(temperature));
               dict1.Add("Calibration Value", Convert.ToString(calVal));
               calPoints.Add(dict1);
               i++;
            }
            // Rows are numbered from 1 under "Variables"; each row repeats the temperature read
            // once before the loop.
            // The file is opened only now, so a run that throws keeps the last baseline.
            sw = new StreamWriter(modelSerialNum);
            M9430xSelfTestBase.WriteGenericCsvDatapoints(calPoints, sw);
            sw.Close();
         }
         
         #region Setting Status
         // An abort request takes precedence over failed points when the outcome is reported.
         if (AbortRequested)
            Status =PrimaryOutcome.AbortRequested;
         else if (!overall)
            Status = PrimaryOutcome.Failed;
         else
            Status = PrimaryOutcome.Passed;
         #endregion
         
         return Status;
      }

      /// <summary>
      /// With autorange, a reference measurement sets the analyzer range and clears mXcal.
      /// Otherwise it measures once, then again at -40 dBm reference level and FE gain 32, and
      /// keeps the difference as mXcal. Without autorange it returns the reading plus mXcal.
      /// </summary>
      private double makeAnalyzerMeasurement(bool autorange, bool refMeas)
      {
         int chanSwitchTime = 30;
         if (autorange)
         {
            if (refMeas)
            {
               Dut.Analyzer.AutoRange = true;
               Dut.Analyzer.ReferenceLevel_dBm = 10.0;
               MiscUtils.sleep(chanSwitchTime);
               Dut.Analyzer.InitiateMeasurement();
               double pwr = Dut.Analyzer.MeanPower_dBm;
               Dut.Analyzer.AutoRange = false;
               mXcal = 0;
               return pwr;
            }
            else
            {
               MiscUtils.sleep(chanSwitchTime);
               Dut.Analyzer.InitiateMeasurement();
               double lvl1 = Dut.Analyzer.MeanPower_dBm;
               Dut.Analyzer.ReferenceLevel_dBm = -40.0;
               mDut.FEGainState = "32";
               MiscUtils.sleep(chanSwitchTime);
               Dut.Analyzer.InitiateMeasurement();
               // Example: 5.0 dBm first, 4.2 dBm at the higher gain gives mXcal = 0.8 dB.
               mXcal = lvl1 - Dut.Analyzer.MeanPower_dBm;
               LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Med, "Cross Cal factor = " + mXcal + " dB");
               // check the status bit for the compression condition
               // if so reduce FE gain by 4dB then retry the cal, three tries to try and lower it out of saturation/compression
               if (Dut.Analyzer.OverloadCond)
               {
                  int newGainState = Convert.ToInt16(Dut.FEGainState);
                  int trys = 0;
                  do
                  {
                     // The gain drops 4 per try with up to three tries; e.g. 32 falls to 28, 24,
                     // 20. If it is still overloaded after that, the last mXcal is kept.
                     newGainState = newGainState - 4;
                     trys++;
                     LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Med, "Analyzer ADC may be overloaded.  Try decreasing FE Gain.");
                     mDut.FEGainState = Convert.ToString(newGainState);
                     MiscUtils.sleep(chanSwitchTime);
                     Dut.Analyzer.InitiateMeasurement();
                     mXcal = lvl1 - Dut.Analyzer.MeanPower_dBm;
                  } while (Dut.Analyzer.OverloadCond && trys <= 2);
                  LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Med, "Cross Cal factor = " + mXcal + " dB");
               }
               return lvl1;
            }
         }
         else // just take the reading and make the cross cal adjustment
         {
            MiscUtils.sleep(chanSwitchTime);
            Dut.Analyzer.InitiateMeasurement();
            Dut.OperationComplete();
            if (Dut.Analyzer.OverloadCond)
            {
               LoggingUtils.logErrorMessage("makeAnalyzerMeasurement", "Analyzer is overrange.  Cal result will not be valid");
            }
            // An overload is only logged; the reading is still returned with the cross cal
            // applied.
            return Dut.Analyzer.MeanPower_dBm + mXcal;
         }
      }
   }  // end of LoopbackDuplexPort class
}
