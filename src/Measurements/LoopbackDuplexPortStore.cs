/*
 * Runs the shared loopback duplex test in Store mode. The base class checks each measurement
 * against the absolute limits. It then writes every measured value, with the RFIO temperature, to
 * the per-serial-number CSV that the Read test compares against.
 */
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
   [CalTestAlgorithmAttribute(1306, "Loopback Duplex Test Store", OperationTypeEnum.StandardAcquire, OperationRecoverTypeEnum.None)]
   [DesignerCategory("Code")]
   public class LoopbackDuplexPortStore : LoopbackDuplexPort
 {
    #region Constructor / Component Designer Stuff
    public LoopbackDuplexPortStore(IContainer container) : base(container)
    {
    }
 
    public LoopbackDuplexPortStore()
    {
    }
    #endregion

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
      // Caller arguments are overwritten, so each run writes a new baseline file.
      vars = new object[] { "Store" };
      base.UserRun(vars);
      return Status;
   } 
   }  // End of LoopbackDuplexPortStore class
}
