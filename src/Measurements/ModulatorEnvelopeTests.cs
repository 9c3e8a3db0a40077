/*
 * Measures the source modulator's envelope ripple for each row of an XML table and reports each
 * result against that row's limits. UserSetup resets the transceiver, parks the source at 380 MHz
 * and -100 dBm with RF on, and sets the output channel and IQ drive level latches. UserRun then
 * handles each row that is not skipped. It tunes the source, forces both attenuator latches, loads
 * the row's ARB waveform, enables modulation, samples an ABUS node ten times, deletes the
 * waveform, and posts the result to the status service. UserCleanup unlocks all latches, resets
 * the transceiver again and points the ARB load directory back to its fixed path.
 */
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	using System;
	using System.Linq;
	using Agilent.TMDeveloper.ComponentModel;
	using Agilent.CalTest.ModuleCommon;
	using Agilent.Etms.MeasurementDrivers.Interfaces;
	using Agilent.TMFramework.ComponentModel;
	using Agilent.Gondor.Base;
	using Agilent.Apa.MfgTools.MfgUtils;
	using Agilent.Etms.DutDrivers.MBO;
	using Agilent.Etms.Drivers;
	using Agilent.SAFaultDetectives.TestLib;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using System.ComponentModel;
	using Agilent.Etms.DataAcquisitionProgram;
	using Agilent.Etms.DutDrivers.MBO.Standalone;
	using Agilent.Etms.Drivers.Standalone;
	using MfgUtils = Agilent.Apa.MfgTools.MfgUtils;

	[DesignerCategory("Code")]
	[CalTestAlgorithmAttribute(700, "Source Modulator Envelope Tests", OperationTypeEnum.Test, OperationRecoverTypeEnum.None)]

	public class ModulatorEnvelopeTests : M9430xSelfTestBase
	{

		public ModulatorEnvelopeTests(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public ModulatorEnvelopeTests() :
			base()
		{
		}

		/// <summary>
		/// Blocks the calling thread for the given milliseconds; used for the settling delays after
		/// loading and after enabling the waveform.
		/// </summary>
		public void Wait(int mSecond)
		{
		   System.Threading.Thread.Sleep(mSecond);
		}

		protected override void UserAssemble()
		{
			base.UserAssemble();
			
		}

		protected override void UserSetup()
		{
			base.UserSetup();
			// Setup and cleanup both issue the transceiver reset latch followed by a driver Reset.
			Dut.WriteLatch("Source ResetTransceiver", 1);
			Dut.Reset();
			
			Dut.Source.Frequency_MHz = 380;
			Dut.Source.Amplitude_dBm = -100;
	

			Dut.WriteLatch("Source RfControl-OutputChannel", 8);
			Dut.Source.RFState = true;

			// separate modulator out from output, directly measurable at modulator out
			Dut.WriteLatch("Source IQDriveLevel_nmdB", 15000);
		}

		protected override void UserCleanup()
		{
			base.UserCleanup();
			Dut.UnlockLatch("ALL");

			Dut.WriteLatch("Source ResetTransceiver", 1);
			Dut.Reset();
			// Restores the ARB load directory that UserRun switches to the local Waveform folder
			// for every row.
			Dut.Source.ChangeArbLoadDirectory("D:\\NVARB");
		}

		public override PrimaryOutcome UserRun(object[] vars)
		{
			Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.NoResult;
			bool passFail = true;

			// Rows come from an XML file in the csv folder under the working directory; each row
			// is a dictionary keyed by column name, and a missing column throws when indexed.
			string csvfile = this.ConfigurationService.WorkingDirectory + @"\csv\ModulatorEnvelopeTest.xml";
			List<Dictionary<string, string>> datapoints = M9430xUtils.ReadGenericXMLDatapoints(csvfile);
			
			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DutErrorOnly,
				string.Format("{0,20},{1,8},  {2,10}, {3,12}, {4,8}, {5,8},{6,10},{7,10}",
				"Location", "ARB", "Frequency", "Result", "Lower Limit", "Upper Limit", "Unit", "Status"));

			foreach (Dictionary<string, string> data in datapoints)
			{
				string node = data["Detection Node"];
				string unit = data["Units"];
				string area = data["Area"];
				string arb = data["ARB"];
				// Only the exact text TRUE skips a row; any other value, including lower-case
				// true, runs it.
				bool skipStatus = (data["Skip Status"] == "TRUE") ? true : false;
				string status = "PASS";

				double freq = Convert.ToDouble(data["Frequency"]);
				double lowerLimits = Convert.ToDouble(data["Lower Limits"]);
				double upperLimits = Convert.ToDouble(data["Upper Limits"]);

				double[] sigValue = new double[10];

				if (!skipStatus)
				{
							Dut.Source.Frequency_MHz = freq;
									
					
					//FORCE 10dB attenuation;
					Dut.WriteLatch("Source RfAtten-ATT1", 8);
					Dut.WriteLatch("Source RfAtten-ATT2", 8);

						Dut.Source.ChangeArbLoadDirectory(@".\Waveform");
						Dut.Source.LoadArbWaveform(arb);
						Wait(500);

					Dut.Source.DigModState = true;
					Dut.Source.ARBState = true;
					Wait(1000);
					for (int i = 0; i< 10; i++)
					{
						// Each of the ten samples is rounded to six decimal places before the
						// ripple is computed from them.
						sigValue[i] = Math.Round(Dut.ReadAbus(node, 1, 0.0, 0.0), 6);
					}

					// Ripple as a percentage of the mean, rounded to three places. For example,
					// samples with maximum 1.02, minimum 0.98 and average 1.00 give 100 × 0.04 /
					// 1.00 = 4.000.
					double actual = Math.Round(100 * (sigValue.Max() - sigValue.Min()) / (sigValue.Average()), 3);
					// The waveform is removed once sampled; each row loads its own ARB by name.
					Dut.Source.DeleteArb(arb);

					// A breach clears passFail, which makes the final outcome Fail unless an abort
					// was requested.
					if ((actual < lowerLimits) || (actual > upperLimits))
					{
						status = "FAIL";
						passFail = false;
					}

					string sr_key = string.Format(PART_STATUS_FORMAT + ";ARB(string);Freq(double)");
					string sr_value =  string.Format("{0};{1};{2}", area, arb, freq);
					// update part status field appropriately for overall status

					bool testResult1 = MiscUtils.CheckLimits(actual, lowerLimits, upperLimits);
					// An out-of-limit result is reported to the status service as Fail; the
					// overall Fail comes from passFail.
					this.StatusService.UpdateConditionStatus(this, sr_value, actual,
						upperLimits, lowerLimits, testResult1 ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
				}
			}

			// AbortRequested is checked only here, after every row has run, and it takes
			// precedence over Fail.
			if (AbortRequested) Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Aborted;
			else if (!passFail) Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Fail;
			else Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Pass;

			return Status;
		}//public override PrimaryOutcome UserRun(object[] vars)

	}
}
