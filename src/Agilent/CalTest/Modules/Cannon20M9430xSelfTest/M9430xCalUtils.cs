/*
 * Reads and logs the instrument's queued error messages through the DUT driver. CheckInstErrors
 * asks for the error count, then pulls errors one at a time through GetInstError and logs each
 * one. It returns whether the count was above zero.
 */
using System;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.Cannon20M9430xSelfTest
{
    namespace Utilities
    {
        public class M9430xCalUtils
        {
            #region Public Methods
            public static bool CheckInstErrors(Agilent.Etms.DutDrivers.MBO.M9430xDutDriver dut)
            {
                string sCheckError = "";
                string sErrorMsg = "";
                string sNoErrorStr = "+0,No error";
                bool bInstErr = false;
                int iErrCount = 0;
                int iErrCountMax = 30;

                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Loud, "Checking Instrument Errors.");

                dut.WriteDevice("SYST:ERR:COUN?");
                sCheckError = dut.ReadDevice();
                // The count reply is parsed with the invariant culture, so "+2" gives 2. A
                // non-numeric reply makes Convert throw before any error is read.
                if (Convert.ToInt32(sCheckError, System.Globalization.CultureInfo.InvariantCulture) > 0) bInstErr = true; //True = there is err, error count is greater than 0

                // One error is read even when the count is zero, and it is not logged in that
                // case.
                sCheckError = GetInstError(dut);

                // Stops at the no-error reply or after 30 logged errors, whichever comes first.
                while (bInstErr && sCheckError != sNoErrorStr && iErrCount < iErrCountMax)
                {
                    iErrCount++;
                    sErrorMsg = string.Format("{0}{1,2:d}{2}{3}", "Error ", iErrCount, ": ", sCheckError);
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Quiet, sErrorMsg);
                    sCheckError = GetInstError(dut);
                }
                if (!bInstErr)
                {
                    LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Loud, "No Instrument Errors Found.");
                }
                return bInstErr;
            }

            public static string GetInstError(Agilent.Etms.DutDrivers.MBO.M9430xDutDriver dut)
            {
                dut.WriteDevice("SYST:ERR?");
                return dut.ReadDevice();
            }
            #endregion Public Methods
        }
    }
}
