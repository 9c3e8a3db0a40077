using System;

using Agilent.CalTest.Common;
using Agilent.Etms.Drivers;
using Agilent.TMFramework.Common;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.MeasurementTree;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.TestMethods.ComponentModel;

using Agilent.CalTest.ModuleCommon;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    #region TemplateTest
    /// <summary>
    /// Template test step; each observation sets a condition name and value, compares it to limits
    /// and may repeat while the pause/flag check asks for a rerun.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    [CalTestAlgorithm(999, "Template Test")]
    internal class TemplateTest : M9430xSelfTestBase
    {

        public TemplateTest(System.ComponentModel.IContainer container)
            : base(container)
        {

        }
        public TemplateTest()
            : base()
        {

        } 

        public override PrimaryOutcome UserRun(object[] passParameters)
        {
            bool bCheck = false, bRun = false, bPause = false;
            int iOpn = OperationNumber;

            string testConditionStr;
            double testResult;
            PrimaryOutcome status;
            // The outer loop repeats the whole step while CheckFlagsAndPause sets bCheck; status
            // is reset to Pass at the top of each pass so an earlier failure does not carry over.
            do
            {
                status = PrimaryOutcome.Pass;
                bCheck = false;
                int i = 0;

                if (!bCheck && !AbortRequested)
                {
                    do
                    {
                        #region Test Pseudo Code

                        testConditionStr = "Condition Name";///Set for each observarion.
                        testResult = 1.0;///Set for each observarion.
                        // A single failing observation marks the step Fail, but the loop keeps
                        // going so flags and pauses are still handled.
                        if (!CompareDatumToLimits(i, testResult, testConditionStr))
                            status = PrimaryOutcome.Fail;

                        // -- check for flags, pauses

                        CheckFlagsAndPause(i, testResult, testConditionStr, out bRun, out bCheck, out bPause);   // required for TrueTest data

                        #endregion
                    } while (bRun);
                    // Add test results to the data service and check limits, always check FLAGS here
                    AddTestResult(i, testResult, testConditionStr);
                }
                //Check if module needs to abort.
                if (AbortRequested)
                    status = PrimaryOutcome.Abort;

            } while (bCheck);

            return status;
        }

        //Buffer to Store Latch and Register Values.
        private static string[] latchList = new string[0];  //Hardware Latch Variable Array
        /// <summary>
        /// Sized from latchList at type initialisation, so with the empty list shown it is a
        /// zero-length array.
        /// </summary>
        private static UInt32[] latchValues = new UInt32[latchList.Length];
    }
    #endregion TemplateTest
}
