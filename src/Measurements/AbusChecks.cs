/*
 * Runs an ABUS self test on the M9430x device: setup resets the transceiver and programs a known
 * source and analyzer state, then UserRun reads test points from an XML file in the working
 * directory. For each point not marked as skipped, it tunes the source, reads an ABUS detection
 * node, logs the result against that row's limits and reports it to the status service. The
 * verdict is Canceled if an abort was requested, otherwise Fail if any measured point fell outside
 * its limits, otherwise Pass. Cleanup releases latches and resets the transceiver again.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using System.Windows.Forms;
using Agilent.TMFramework.UI;
using Agilent.TMFramework.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TestLib.PluginManager;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    [CalTestAlgorithmAttribute(100, "ABUS Check Self Test")]
    [DesignerCategory("Code")]
    public class AbusChecks : M9430xSelfTestBase
    {
        #region constructors

        /// <summary>
        ///     Initializes a new instance of <see cref="AbusChecks" />.
        /// </summary>
        /// <param name="container">The name of the container.</param>
        public AbusChecks(IContainer container) : base(container)
        {
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="AbusChecks" />.
        /// </summary>
        public AbusChecks()
        {
        }

        #endregion

        #region IConfigurable

        /// <summary>
        ///     User assembly phase.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
        }


        #endregion

        #region method prototype

        /// <summary>
        ///     Resets the transceiver and programs the source and analyzer to their initial state before the test runs.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();

            // The transceiver reset latch is written before Dut.Reset, then the source is left at
            // 1000 MHz and -20 dBm with RF off, so no signal is applied until UserRun sets each
            // point.
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            Dut.Source.Frequency_MHz = 1000;
            Dut.Source.Amplitude_dBm = -20;
            Dut.Source.RFState = false;
            Dut.Analyzer.ModePreset();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();

            // Every latch is unlocked before the transceiver reset latch is written again, so the
            // device ends in the same reset state that setup began with.
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.None;

            bool passFail = true;

            // Each returned dictionary is one row keyed by column name; a row missing any column
            // read below throws when it is indexed.
            string filePath = ConfigurationService.WorkingDirectory + @"\csv\ABUS_VAL_CHK.xml";
            List<Dictionary<string, string>> readings = M9430xUtils.ReadGenericXMLDatapoints(filePath);
            
            var verbosity = LogVerbosityEnum.normalVerbosity;

            LoggingUtils.WriteTextBasedOnVerbosity(verbosity, string.Format("{0,9},{1,9},{2,12},{3,12},{4,35},  {5,14}, {6,11}, {7,11}, {8,9},{9,15},", "Location", "Port", "Freq(MHz)", "Level(dBm)", "Abus Name", "Units", "Result", "Lower Limit", "Upper Limit", "Status"));
            foreach (Dictionary<string, string> line in readings)
            {
              string detectionNode = line["Detection Node"];
              string port = line["Port"];
              string units = line["Units"];
              string typical = line["Typical"];
              string area = line["Area"];
              // Only the exact text "TRUE" skips a row; any other value, including "true", causes
              // it to be measured.
              bool skipStatus = (line["Skip Status"] == "TRUE") ? true : false;

              string testStatus = "PASS";
              // These conversions use the current culture, so a malformed number in the file
              // throws and ends the run.
              double freq = Convert.ToDouble(line["Freq"]);
              double level = Convert.ToDouble(line["Level"]);
              double lowerLimit = Convert.ToDouble(line["Lower Limits"]);
              double upperLimit = Convert.ToDouble(line["Upper Limits"]);

              if (!skipStatus)
              {
                  Dut.Source.Frequency_MHz = freq;
                  Dut.Source.Amplitude_dBm = level;
                  // Waiting for operation complete lets the new frequency and level settle before
                  // the ABUS is read.
                  Dut.OperationComplete();

                  // The reading is rounded to six decimals before the limit check, so 0.12345678
                  // becomes 0.123457.
                  double currentResult = Math.Round(Dut.ReadAbus(detectionNode, 10, 0, 0), 6);
                  // Limits come from the same row, so a reading of 1.6 against 0.5 and 1.5 marks
                  // the point FAIL and makes the whole run fail.
                  if ((currentResult > upperLimit) || (currentResult < lowerLimit))
                  {
                      testStatus = "FAIL";
                      passFail = false;
                  }

                  string comment = String.Format("Location(string);Port(string);Freq(double);Level(double);Abus_name(string)", new object[0]);
                  comment = String.Format("{0};{1};{2};{3};{4} ", area, port, freq, level, detectionNode);

                  bool retval = MiscUtils.CheckLimits(currentResult, lowerLimit, upperLimit);
                  StatusService.UpdateConditionStatus(this, comment, currentResult, upperLimit, lowerLimit, retval ? Agilent.CalTest.ModuleCommon.CalTestStatusEnum.Pass : Agilent.CalTest.ModuleCommon.CalTestStatusEnum.Fail);
              }
            }

            // An abort takes precedence over a failed point, and both are checked only after every
            // row has been processed.
            if (AbortRequested)
                Status = PrimaryOutcome.Canceled;
            else if (!passFail)
                Status = PrimaryOutcome.Fail;
            else
                Status = PrimaryOutcome.Pass;

            return Status;
        }

        #endregion
    }
}
