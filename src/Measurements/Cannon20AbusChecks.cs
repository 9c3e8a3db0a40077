/*
 * Runs an ABUS self test. Each row of an XML table names a detection node with a source frequency,
 * a source level and limits. For each row not marked skipped, the source is retuned to that row,
 * the node is read through Dut.ReadAbus, and the reading is checked against the row's limits and
 * reported to StatusService. UserSetup first puts the source and analyzer in a fixed starting
 * state, and UserCleanup afterwards unlocks every latch and writes the transceiver reset latch.
 * The final outcome is Abort, Fail or Pass.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Timers;
using Agilent;
using Agilent.TMFramework;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ModuleServices;
using Agilent.TMFramework.SubModuleServices;
using Agilent.TMFramework.MeasurementServices;
using Agilent.TMFramework.AbortExceptions;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Gondor.Base;


namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    [CalTestAlgorithm(2100,
                      "ABUS Check Self Test",
                      OperationTypeEnum.Execution,
                      OperationRecoverTypeEnum.ResumeCurrentTest)]
    [DesignerCategory("Code")]
    public class Cannon20AbusChecks : Cannon20M9430xSelfTestBase
    {
        public Cannon20AbusChecks(IContainer container)
            : base(container)
        {
        }

        public Cannon20AbusChecks()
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
            Dut.WriteLatch("Source ResetTransceiver", 1);
            Dut.Reset();
            // Leaves the source on at 1000 MHz and -20 dBm with the analyzer preset. Each row in
            // UserRun then changes only frequency and level from this state.
            Dut.Source.Frequency_MHz = 1000;
            Dut.Source.Amplitude_dBm = -20;
            Dut.Source.RFState = true;
            Dut.Analyzer.ModePreset();
        }
        protected override void UserCleanup()
        {
            base.UserCleanup();
            // Releases every latch, then writes the transceiver reset latch once more, repeating
            // the first step of UserSetup.
            Dut.UnlockLatch("ALL");
            Dut.WriteLatch("Source ResetTransceiver", 1);

        }
        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Finished;
            bool status = true;
        
            
            // The table is read from the working directory. Each row comes back as one dictionary
            // keyed by column name.
            string xmlPath = @ConfigurationService.WorkingDirectory + @"\csv\" + @"\SelfTestCannon20\ABUS_VAL_CHK.xml";


            List<Dictionary<String, String>> xmldictList = M9430xUtils.ReadGenericXMLDatapoints(@xmlPath);

            LogVerbosityEnum verbosity = LogVerbosityEnum.CoarseSteps;
            String printformat = "{0,9},{1,9},{2,12},{3,12},{4,35},  {5,14}, {6,11}, {7,11}, {8,9},{9,15},";

            String areaName, portnum, units, typicalStr, location;
            Boolean skipStatus;
            String abusresult = "PASS";
            double frequency, level, ll, ul;

            LoggingUtils.WriteTextBasedOnVerbosity(verbosity, String.Format(printformat, "Location", "Port", "Freq(MHz)", "Level(dBm)", "Abus Name", "Units", "Result", "Lower Limit", "Upper Limit", "Status"));
            // Every key below is read before the skip flag is tested. A row missing any of these
            // columns, or with non-numeric Freq, Level or limit text, throws even when it is
            // marked skipped.
            foreach (Dictionary<String, String> xmldict in xmldictList)
            {
                areaName = xmldict["Detection Node"];
                portnum = xmldict["Port"];
                units = xmldict["Units"];
                typicalStr = xmldict["Typical"];
                location = xmldict["Area"];
                // Only the exact text TRUE skips a row; true or any other value runs it.
                skipStatus = (xmldict["Skip Status"] == "TRUE");

                abusresult = "PASS";

                frequency = Convert.ToDouble(xmldict["Freq"]);
                level = Convert.ToDouble(xmldict["Level"]);
                ll = Convert.ToDouble(xmldict["Lower Limits"]);
                ul = Convert.ToDouble(xmldict["Upper Limits"]);
                double abusdata;

                if (skipStatus == false)
                {

                    Dut.Source.Frequency_MHz = frequency;
                    Dut.Source.Amplitude_dBm = level;
                    // Waits for the source retune to complete before the ABUS is sampled, so the
                    // reading reflects the new frequency and level.
                    Dut.OperationComplete();

                    // The reading is rounded to six decimals before the limit test. With an upper
                    // limit of 1.5, a raw 1.5000004 becomes 1.5 and passes.
                    abusdata = Math.Round(Dut.ReadAbus(areaName, 10, 0, 0), 6);

                    // Limits are inclusive, so a reading equal to ll or ul passes. One failing row
                    // clears status, and no later row sets it back.
                    if (abusdata > ul || abusdata < ll)
                    {
                        abusresult = "FAIL";
                        status = false;
                    }

                    String statusItemKey = string.Format("Location(string);Port(string);Freq(double);Level(double);Abus_name(string)");

                    String statusItemValue = string.Format("{0};{1};{2};{3};{4} ", location, portnum, frequency, level, areaName);


                    bool bCheckPass = MiscUtils.CheckLimits(abusdata, ll, ul);

                    // Reports the row keyed by location, port, frequency, level and node name. The
                    // upper limit is passed before the lower one.
                    StatusService.UpdateConditionStatus(this, statusItemValue, abusdata, ul, ll, bCheckPass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);

                }
            }
            // Abort is tested only once, after all rows, and it outranks a failure. An empty table
            // ends as Pass.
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
}
