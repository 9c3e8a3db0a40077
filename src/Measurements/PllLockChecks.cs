/*
 * Checks PLL lock for each row of a register-check XML table by tuning across the row's frequency
 * span and reading a lock-status latch at each point. UserSetup resets the transceiver, turns on
 * the source at 1000 MHz and -100 dBm, and presets the analyzer mode. For each row that is not
 * skipped, UserRun tunes the analyzer or the source, triggers a shadow register read, and polls
 * its busy latch. It then reads the row's node latch. The first failing frequency, or 0, goes to
 * the status service against limits of ±0.5. UserCleanup unlocks all latches and resets the
 * transceiver through the latch.
 */
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	using System;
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
	[CalTestAlgorithmAttribute(200, "PLL Lock Check Self Test", OperationTypeEnum.Test, OperationRecoverTypeEnum.None)]

	public class PllLockChecks : M9430xSelfTestBase
	{

		public PllLockChecks(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public PllLockChecks() :
			base()
		{
		}

		/// <summary>
		/// Sleeps the calling thread; the busy polls use it in 10 ms steps.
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
			Dut.WriteLatch("Source ResetTransceiver", 1);
			Dut.Reset();

			Dut.Source.Frequency_MHz = 1000;
			Dut.Source.Amplitude_dBm = -100;
			Dut.Source.RFState = true;

			
			// PLL lock check
			Dut.Analyzer.ModePreset();
		}

		protected override void UserCleanup()
		{
			base.UserCleanup();
			// Cleanup releases every latch lock and issues the reset latch, without the driver
			// Reset that setup follows it with.
			Dut.UnlockLatch("ALL");

			Dut.WriteLatch("Source ResetTransceiver", 1);
		}

		public override PrimaryOutcome UserRun(object[] vars)
		{
			Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.NoResult;
			bool passFail = true;


			double errorfrequency;
			
			// csv Read
			string csvfile = this.ConfigurationService.WorkingDirectory + @"\csv\REG_VAL_CHK.xml";

			// Rows are dictionaries keyed by column name; a missing column throws when indexed.
			List<Dictionary<string, string>> datapoints = M9430xUtils.ReadGenericXMLDatapoints(csvfile);

			// Write log Head
			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DutErrorOnly,
				string.Format("{0,29}, {1,9}, {2,10}, {3,40},{4,14},{5,14}",
				"Location", "Start Freq", "Stop Freq", "Node", "Err Frequency", "Status"));

			foreach (Dictionary<string, string> data in datapoints)
			{
				// read parameter form csv
				string node = data["Detection Node"];
				string unit = data["Units"];
				string area = data["Area"];
				// Only the exact text TRUE skips a row; any other value runs it.
				bool skipStatus = (data["Skip Status"] == "TRUE") ? true : false;

				string status = "PASS";

				// Parsed with the current culture and used as MHz for both the analyzer and the
				// source.
				double startfreq = Convert.ToDouble(data["Start Freq"]);
				double stopfreq = Convert.ToDouble(data["Stop Freq"]);

				double store = 0;
				double start = 0;

				bool delstatus = true;

				// Reset for each row, so a row that passes reports 0 to the status service.
				errorfrequency = 0;

				if (!skipStatus)
				{

					// Tests five frequencies at quarter steps of the span, both ends included; a
					// row from 100 to 500 tests 100, 200, 300, 400 and 500.
					for (int i = 0; i <= 4; i++)
					{
						start = startfreq + i * (stopfreq - startfreq) * 0.25;
						int polls = 0;
						// Rows whose Area begins with the case-sensitive prefix DC tune the
						// analyzer and use the receiver latches; all others tune the source and
						// use the source latches.
						if (area.StartsWith("DC"))
						{
							
							Dut.Analyzer.Frequency_MHz = start;

							Dut.WriteLatch("Receiver Command2-SlugRegRead", 1);

							// Polls every 10 ms until the shadow register read is no longer busy, for
							// at most one second; a read still busy then counts as a lock failure.
							do
							{
								Wait(10);
							}
							while (Dut.ReadLatch("Receiver Status-SlugShadowBusy") == 1 && ++polls < 100);
						}
						else
						{
							Dut.Source.Frequency_MHz = start;
							Dut.WriteLatch("Source Command-SlugRegRead", 1);

							do
							{
								Wait(10);
							}
							while  (Dut.ReadLatch("Source Status-SlugShadowBusy") == 1 && ++polls < 100);
						}

						Dut.OperationComplete(); 

						store = Dut.ReadLatch(node);

						// A point passes only when the node latch reads 0 and the poll ended
						// before its limit; polls equal to 100 means the read was still busy.
						delstatus = (store == 0 && polls < 100) ? true : false;

						if (delstatus == false)
						{
							// The first failing point ends the sweep for this row, and its
							// frequency becomes the reported value.
							errorfrequency = start;
							break;
						}
					}

					if (delstatus == false)
					{
						status = "FAIL";
						passFail = false;
					}
					// For example, a passing row reports 0, which lies within ±0.5 and passes; a
					// row failing at 300 MHz reports 300 and fails.
					double upperLimits = 0.5;
					double lowerLimits = -0.5;
					
					string sr_key = string.Format(PART_STATUS_FORMAT + ";Sta_Freq(double);Stp_Freq(double);Node(string)");
					string sr_value = String.Format("{0};{1};{2};{3} ",
						area, startfreq, stopfreq, node);
					// update part status field appropriately for overall status
					bool testResult = MiscUtils.CheckLimits(errorfrequency, lowerLimits, upperLimits);
					this.StatusService.UpdateConditionStatus(this, sr_value, errorfrequency,
						upperLimits, lowerLimits, testResult ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
				}
			} //foreach (Dictionary<string, string> data in datapoints)

			// AbortRequested is consulted only after every row has run, and it takes precedence
			// over Fail.
			if (AbortRequested) Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Aborted;
			else if (!passFail) Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Fail;
			else Status = Agilent.TMFramework.ComponentModel.PrimaryOutcome.Pass;

			return Status;
		}//public override PrimaryOutcome UserRun(object[] vars)

	}
}
