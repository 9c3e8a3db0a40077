/*
 * Registers two algorithms, 3157 (Read) and 3156 (Store), as thin subclasses of
 * Cannon20LoopbackSrLatchTests. Each forwards assemble, setup and cleanup straight to the base
 * class and differs only in UserRun. There it replaces whatever arguments the sequencer passes
 * with a one-element array holding the mode string "Read" or "Store", then runs the base test with
 * it. The outcome returned is the Status property as the base run leaves it.
 */
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon.Algorithms;
using Agilent.CalTest.ModuleCommon.Algorithms.TestLimitService;
using Agilent.CalTest.ModuleCommon.Services;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.MBO.Interfaces;
using Agilent.TMDeveloper.ComponentModel.Common;
using Agilent.Gondor.Base;
using Agilent.Etms.DutDrivers.MBO.Interfaces;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.Drivers.Standalone;
using Agilent.CalTest.ModuleCommon;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ComponentModel.Interfaces;
using Agilent.CalTest.ModuleCommon.Services.MBO;
using System.Windows.Forms;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Summary description for Cannon20LoopbackSrLatchTest_RdStrTest.
    /// </summary>
    [DesignerCategory("Code")]
    [CalTestAlgorithmAttribute(3157, "Loopback Source Test(Latch) Read", OperationTypeEnum.ConstructorDriver, OperationRecoverTypeEnum.ReExecutable)]
    public class Cannon20LoopbackSrLatchTestsRead : Cannon20LoopbackSrLatchTests
    {
        public Cannon20LoopbackSrLatchTestsRead(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20LoopbackSrLatchTestsRead()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            // The caller's vars is discarded, not extended: the base run always sees exactly one
            // element, "Read", whatever was passed in.
            vars = new object[1] { "Read" };
            base.UserRun(vars);
            // The return value of base.UserRun is not used; the result comes from the Status
            // property, so the base run has to set Status for this to mean anything.
            return Status;
        }
    }

    /// <summary>
    /// Summary description for Cannon20LoopbackSrLatchTest_RdStrTest.
    /// </summary>
    [CalTestAlgorithmAttribute(3156, "Loopback Source Test(Latch) Store", OperationTypeEnum.ConstructorDriver, OperationRecoverTypeEnum.ReExecutable)]
    [DesignerCategory("Code")]
    public class Cannon20LoopbackSrLatchTestsStore : Cannon20LoopbackSrLatchTests
    {
        public Cannon20LoopbackSrLatchTestsStore(System.ComponentModel.IContainer container)
            : base(container)
        {
        }
        public Cannon20LoopbackSrLatchTestsStore()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        protected override void UserSetup()
        {
            base.UserSetup();
        }

        protected override void UserCleanup()
        {
            base.UserCleanup();
        }

        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Same pattern as the Read variant: the base run receives the single mode string
            // "Store" in place of the caller's arguments.
            vars = new object[1] { "Store" };
            base.UserRun(vars);
            return Status;
        }
    }
}
