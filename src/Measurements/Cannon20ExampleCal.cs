/*
 * Sweeps the source over a fixed 10 MHz grid, reads its output with a power sensor at each point,
 * and records the negated reading as a power correction in dB. UserAssemble binds the sensor.
 * UserSetup resets both instruments and builds the grid together with a zero-filled correction
 * list of the same length. UserRun picks a start and stop index into that grid, then measures,
 * plots, logs and reports each point against limits of -1 and +1 dB. The two lists are shared
 * state indexed in step, so they must keep equal length.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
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

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// An Example for small External Source.
    /// 
    /// Measures the source output power with a power sensor over
    /// frequency and reports the resulting power correction.
    /// </summary>
    /// 
    [DesignerCategory("Code")]
    [CalTestAlgorithm(2402,
                    "Example SelfTest",
                     OperationTypeEnum.Execution,
                    OperationRecoverTypeEnum.ResumeCurrentTest)]
    public class Cannon20ExampleCal : Cannon20M9430xSelfTestBase
    {
        /// <summary>
        /// Bound in UserAssemble. UserSetup and UserRun both use it, so they depend on UserAssemble
        /// having run first.
        /// </summary>
        [Resource(ResourceKind.Submodule, "LF")]
        IPowerSensor mPowerSensor;

        /// <summary>
        /// Holds the frequency grid in Hz and, in the next field, the matching corrections in dB.
        /// Element i of one list belongs to element i of the other.
        /// </summary>
        List<double> mFrequencyIndices = new List<double>();
        List<double> mPowerCorrection = new List<double>();

        bool mFullSelfTest = true;
        double mStartFreq_Mhz = 10;
        double mStopFreq_Mhz = 3000;
        [BrowsableAttribute(true)]
        [Category("User Defined")]
        [DescriptionAttribute("Perform full SelfTest")]
        public bool FullSelfTest
        { 
            get
            {
                return mFullSelfTest;
            }
            set
            {
                mFullSelfTest = value;
            }
        }

        [DescriptionAttribute("Start frequency in MHz if not performing full SelfTest")]
        [BrowsableAttribute(true)]
        [Category("User Defined")]
        public double StartFreq_MHz
        {
            get
            {
                return mStartFreq_Mhz;
            }
            set
            {
                mStartFreq_Mhz = value;
            }
        }

        [BrowsableAttribute(true)]
        [Category("User Defined")]
        [DescriptionAttribute("Stop frequency in MHz if not performing full SelfTest")]
        public double StopFreq_MHz
        {
            get
            {
                return mStopFreq_Mhz;
            }
            set
            {
                mStopFreq_Mhz = value;
            }
        }

        public Cannon20ExampleCal(IContainer container)
            : base(container)
        {
        }

        public Cannon20ExampleCal()
            : base()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();

            // Requests the submodule registered under LF as an IPowerSensor. The cast throws if
            // the returned object is of another type.
            mPowerSensor = (IPowerSensor)SubmoduleService.GetSubmodule(this, "LF", typeof(IPowerSensor));
        }
        protected override void UserSetup()
        {
            base.UserSetup();
            Dut.Reset();
            mPowerSensor.Reset();

            mFrequencyIndices = GetCalArrayForRead("SOURCE FREQ INDEX");
            mPowerCorrection = GetCalArrayForReadWrite("SOURCE OUTPUT POWER CORRECTION");
            
            //we need to do this in order to have the frequency indexes on the right frequency points
            mFrequencyIndices = new List<double>();
            mPowerCorrection = new List<double>();

            // Steps of exactly 10e6 add without rounding error in a double. The grid therefore
            // holds 300 points, from 10 MHz at index 0 to 3000 MHz at index 299, each with a
            // correction of 0.
            for (double i = 10e6; i <= 3e9; i += 10e6)
            {
                mFrequencyIndices.Add(i);
                mPowerCorrection.Add(0);
            }

        }
        protected override void UserCleanup()
        {
            base.UserCleanup();
            Dut.Reset();
        }
        public override PrimaryOutcome UserRun(object[] vars)
        {
            Status = PrimaryOutcome.Finished;
            bool status = true;

            double plowerCorrLL = -1;
            double plowerCorrUL = 1;

            int start_freq_index;
            int stop_freq_index;
            // A full run covers every grid index. Otherwise the range is widened outward to the
            // nearest grid points around the requested band.
            if (mFullSelfTest)
            {
                start_freq_index = 0;
                stop_freq_index = mFrequencyIndices.Count - 1;
            }
            else
            {
                // Finds the first point strictly above the start, then steps back one index so the
                // grid point at or just below the start is included. For a start of 15 MHz, the
                // first point above is 20 MHz at index 1, so the sweep starts at index 0 (10 MHz).
                start_freq_index = mFrequencyIndices.FindIndex(delegate(double freq)
                                                                            {
                                                                                return freq > mStartFreq_Mhz * 1e6;
                                                                            });
                // With no grid point above the start, the sweep starts at the last point.
                if (start_freq_index < 0)
                    start_freq_index = mFrequencyIndices.Count - 1;
                else if (start_freq_index > 0)
                    start_freq_index--;
                // Mirrors the start search: it finds the last point strictly below the stop, then
                // moves one index up. A stop of 2995 MHz finds 2990 MHz at index 298 and ends at
                // 299 (3000 MHz). If no point lies below the stop, -1 is raised to 0.
                stop_freq_index = mFrequencyIndices.FindLastIndex(delegate(double freq)
                                                                            {
                                                                                return freq < mStopFreq_Mhz * 1e6;
                                                                            });
                if (stop_freq_index < mFrequencyIndices.Count - 1)
                    stop_freq_index++;
            }
            //update progress bar
            SetProgressBarTotalSteps(stop_freq_index - start_freq_index + 1);

            IXYGraphProperties graph;
            IXYCurveProperties curve;
            // Must run after UserSetup. The x axis spans the whole grid from its first to its last
            // point, whichever part is swept.
            CreateGraph(out graph, out curve);

            // log power meas results
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.CoarseSteps, String.Format("\n{0,16} {1,15} {2,15} {3,7}", "Freq (MHz)", "Meas Power", "Correction", "Status"));

            for (int i = start_freq_index; i <= stop_freq_index; i++)
            {
                Dut.Source.Frequency_MHz = mFrequencyIndices[i] / 1e6;
                // Each point is driven at 0 dBm, so the negated sensor reading is the offset from
                // nominal. A reading of -0.4 dBm gives a correction of +0.4 dB.
                Dut.Source.Amplitude_dBm = 0;
                mPowerSensor.Frequency_MHz = mFrequencyIndices[i] / 1e6;

                //settle
                MiscUtils.sleep(10);

                // Taken after a 10 ms settle that follows the retune of both source and sensor.
                double power_reading = mPowerSensor.ReadPower();

                // Writes in place at index i, so points outside the swept range keep their
                // correction of 0.
                mPowerCorrection[i] = -power_reading;

                GraphingService.AddPointToCurve(graph, curve, mFrequencyIndices[i] / 1e6, mPowerCorrection[i]);


                String infomessage = string.Format("{0,16} {1,15:f6} {2,15:f6}", mFrequencyIndices[i] / 1e6, power_reading, -power_reading);
                // Limits are inclusive at -1 and +1 dB. A reading of -1.2 dBm gives a correction
                // of 1.2 dB and marks the run failed, but the sweep continues.
                if (mPowerCorrection[i] < plowerCorrLL || mPowerCorrection[i] > plowerCorrUL)
                {
                    infomessage += "    FAIL";
                    status = false;
                }
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.CoarseSteps, infomessage);

                 // Stores the point by its frequency in MHz with unit dB. The upper limit is
                 // passed before the lower one.
                 UpdateFrequencyIndexedResult("SOURCE OUTPUT POWER CORRECTION", mFrequencyIndices[i] / 1e6, mPowerCorrection[i], "dB",
                     plowerCorrUL, plowerCorrLL);

                // Progress is counted before the abort check, so the point just measured is still
                // shown as done.
                IncrementProgress();
                if (AbortRequested)
                {
                    // Abort requested during calibration.  Then we drop from the
                    // loop not to have further measurement.
                    break;
                }
            }

            // Abort outranks failure, so a stopped sweep with failed points still reports Abort.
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
        /// <summary>
        /// CreateGraph(), create new graph and curve properties
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="curve"></param>
        private void CreateGraph(out IXYGraphProperties graph, out IXYCurveProperties curve)
        {
            //create new graph and curve properties
            graph = GraphingService.GetGraphProperties();
            curve = GraphingService.GetCurveProperties();
            curve.Color = System.Drawing.Color.Green;
            curve.SymbolType = SymbolType.Pentagon;
            curve.Label = "Power Correction";
            graph.Name = OperationName;
            graph.Title = "Power Correction (dB) vs. Frequency (MHz)";
            graph.YAxisLabel = "Power Correction (dB)";
            graph.XAxisLabel = "Frequency (MHz)";
            // Reads the first and last grid points, so this needs the non-empty grid built in
            // UserSetup. With 300 points, the axis runs from 10 to 3000 MHz.
            graph.XAxisMin = mFrequencyIndices[0] / 1e6;
            graph.XAxisMax = mFrequencyIndices[mFrequencyIndices.Count - 1] / 1e6;
            graph.YAxisMaxAutoScale = true;
            graph.YAxisMinAutoScale = true;
            graph.CurveColorAutoMode = false;
            graph.SymbolTypeAutoMode = false;
            // Plots the still-empty curve so that UserRun can add points to it one at a time.
            GraphingService.PlotCurveOnGraph(graph, curve);
        }

    }
}
