/*
 * Runs the SrPathTests sequence in "Store" mode. It measures every enabled path against absolute
 * limits and then writes the measured values, together with the board temperature read at the
 * start, to this unit's baseline CSV. A later SrPathTestRead run reads that file and scores drift
 * as a delta against it. This test therefore has to run before SrPathTestRead on a given unit.
 */
using System.ComponentModel;
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    using System.IO;

    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.Common.Drivers;
    using Agilent.CalTest.Common.Utilities;
    using Agilent.CalTest.Common.Deployment;

    using Agilent.SAFaultDetectives.TestLib;
    using Agilent.Apa.MfgTools.MfgUtils;

    using Agilent.TMFramework.ComponentModel;
    using Agilent.TMDeveloper.ComponentModel.Common;

    using Agilent.Etms.Drivers.Interfaces;
    using Agilent.Etms.Drivers.Standalone;
    using Agilent.Etms.DutDrivers.MBO.Interfaces;
    using Agilent.Etms.DutDrivers.MBO.Standalone;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
    using Agilent.Etms.MeasurementDrivers.MBO.Standalone;


    [CalTestAlgorithm(506, "Source Path Test Store", OperationTypeEnum.SingleUser, OperationRecoverTypeEnum.SingleUser)]
    [DesignerCategory("Code")]
    public class SrPathTestStore : SrPathTests
    {
        #region Constructors
        public SrPathTestStore(IContainer container)
            : base(container)
        { }

        public SrPathTestStore()
            : base()
        { }
        #endregion

        #region Test Assemble Methods

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        #endregion

        #region UserSetup Method Implementation
        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }
        #endregion
        #region User Run

        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Any arguments passed in by the caller are replaced, so the base class always stores
            // a new baseline. The file is written only after all rows have been measured.
            vars = new object[] { "Store" };
            base.UserRun(vars);
            // The base method's return value is ignored. Status, which base.UserRun sets, is
            // returned instead.
            return Status;
        }
        #endregion

    }
}
