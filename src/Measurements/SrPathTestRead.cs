/*
 * Runs the SrPathTests sequence in "Read" mode. Each measured row is compared as a delta against
 * the baseline values stored earlier for this unit, instead of against absolute limits.
 */
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{




    using System.ComponentModel;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMFramework.ComponentModel;

    [DesignerCategory("Code")]
    [CalTestAlgorithm(507, "Source Path Test Read", OperationTypeEnum.SingleUser, OperationRecoverTypeEnum.SingleUser)]
    public class SrPathTestRead : SrPathTests
    {
        #region Constructor
        public SrPathTestRead(IContainer container)
            : base(container)
        { }

        public SrPathTestRead()
            : base()
        { }
        #endregion
        #region Assembly Methods

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        #endregion
        #region Setup Methods

        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
        #endregion
        #region Run Method


        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Any arguments passed in by the caller are replaced, so the base class always runs in
            // Read mode. That mode needs this unit's baseline CSV to exist. Status is returned
            // because it is set by base.UserRun.
            vars = new object[] { "Read" };
            base.UserRun(vars);
            return Status;
        }
        #endregion
    }
}
