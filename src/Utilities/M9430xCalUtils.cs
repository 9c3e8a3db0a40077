namespace Agilent.CalTest.Modules.M9430xSelfTest.Utilities
{
	using Agilent.Apa.MfgTools.MfgUtils;
	using Agilent.CalTest.ModuleCommon;
	using Agilent.Etms.DataAcquisitionProgram;
	using Agilent.Etms.Drivers;
	using Agilent.Etms.DutDrivers.MBO;
	using Agilent.Gondor.Base;
	using System;
	using Agilent.SAFaultDetectives.TestLib;
	using System.Globalization;
	using Agilent.TMFramework.ComponentModel;
	using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
	using Agilent.Etms.MeasurementDrivers.Interfaces;
	using Agilent.Etms.MeasurementDrivers;

	/// <summary>
	/// Generic functions for M9430x SelfTest
	/// </summary>
	public class M9430xCalUtils
	{
		/// <summary>
		/// Check for instrument errors.
		/// </summary>
		/// <param name="dut">The dut driver.</param>
		/// <returns>True if there are instrument errors</returns>
		public static bool CheckInstErrors(M9430xDutDriver dut)
		{
			// sout holds each reply read from the instrument: first the queue count, then each
			// error string.
			string sout = "";
			string display = "";
			// Compared as an exact string, so a reply in any other text or spacing counts as an
			// error entry.
			string noerr = "+0,No error";
			bool err = false;
			int cnt = 0;
			// Caps how many queue entries are read and logged so that a queue that never reports
			// "+0,No error" cannot loop forever.
			int maxerrcnt = 30;  // just being conservative

			LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OperatorNeeded, "Checking Instrument Errors.");

			// if the error status queue count is > 0 then there were errors
			dut.WriteDevice("SYST:ERR:COUN?");
			sout = dut.ReadDevice();
			// Convert.ToInt32 throws a FormatException if the reply is not a plain integer, so a
			// malformed reply ends the check with an exception.
			if (Convert.ToInt32(sout, CultureInfo.InvariantCulture) > 0)
				err = true;

			// first error from queue is in this format  "+0,No error"
			sout = GetInstError(dut);

			// keep reading error queue until 0 is returned or maxerrcnt limit is reached
			while (err && (sout != noerr) && (cnt < maxerrcnt))
			{
				cnt++;
				// Example: cnt 3 and "-113,Undefined header" give "Error  3: -113,Undefined
				// header".
				display = string.Format("{0}{1,2:d}{2}{3}", "Error ", cnt, ": ", sout);
				// write the results out to the log
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.DutErrorOnly, display);
				sout = GetInstError(dut);
			}

			if (!err)
			{
				LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.OperatorNeeded, "No Instrument Errors Found.");
			}

			return err;
		}

		/// <summary>
		/// Gets the instrument error.
		/// </summary>
		/// <param name="dut">The dut driver.</param>
		/// <returns>String output from instrument error queue.</returns>
		public static string GetInstError(M9430xDutDriver dut)
		{

			// Each query removes the oldest entry from the queue, so every call returns the next
			// error.
			dut.WriteDevice("SYST:ERR?");
			string sout = dut.ReadDevice();

			return sout;
		}
	}
}
