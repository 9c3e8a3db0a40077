using System.ComponentModel;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// This variant compares each measurement against the stored baseline for this system (the
    /// Store file that goes with test 1206) and applies the delta limits.
    /// </summary>
    [CalTestAlgorithm(1207, "Loopback Receiver Test Read")]
    [DesignerCategory("Code")]
    public class LoopbackRcvrTestsRead : Measurements.LoopbackRcvrTests
    {
        public LoopbackRcvrTestsRead(IContainer container)
            : base(container)
        {
        }

        public LoopbackRcvrTestsRead()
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
            // Any arguments from the caller are replaced, so this always runs in Read mode.
            // base.UserRun sets Status, and that value is returned.
            vars = new object[] { "Read" };
            base.UserRun(vars);

            return Status;

        }

    }
}
