using System.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// This variant measures against the absolute limits and writes the results to a per-system
    /// baseline CSV file, which the Read test uses later.
    /// </summary>
    [CalTestAlgorithm(1206, "Loopback Receiver Test Store")]
    [DesignerCategory("Code")]
    public class LoopbackRcvrTestsStore : Measurements.LoopbackRcvrTests
    {
        public LoopbackRcvrTestsStore(IContainer container)
            : base(container)
        {
        }

        public LoopbackRcvrTestsStore()
            : base()
        {
        }

        protected override void UserAssemble()
        {
            // This is an optional method.
            // Use it to perform one time initialization code.
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            // This is an optional method.
            // Use it to perform configuration that is required
            // before performing one or more iterations of the test.
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            // This is an optional method.
            // Use it to perform any one time clean up actions.
            base.UserCleanup();
        }

        /// <summary>
        /// The <see cref="Run"/> method is the entry point to execute the measurments.  
        /// All the measurement code goes under this method.
        /// The code here should be independent of the user interface.
        /// </summary>
        public override Agilent.TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] vars)
        {
            // Any arguments from the caller are replaced, so this always runs in Store mode.
            // Running it overwrites any existing baseline for this system.
            vars = new object[] { "Store" };
            base.UserRun(vars);

            return Status;
        }

    }
}
