/*
 * Runs the shared loopback duplex test in Read mode. The base class loads the per-serial-number
 * CSV written by the Store run and remeasures each point. It fails any point whose change from its
 * stored value falls outside that point's delta limits.
 */
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
   [CalTestAlgorithmAttribute(1307, "Loopback Duplex Test Read", OperationTypeEnum.StandardAcquire, OperationRecoverTypeEnum.None)]
   [DesignerCategory("Code")]
   public class LoopbackDuplexPortRead : LoopbackDuplexPort
 {
    #region Constructor / Component Designer Stuff
    public LoopbackDuplexPortRead(IContainer container) : base(container)
    {
    }
 
    public LoopbackDuplexPortRead()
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
      // Caller arguments are overwritten, so this class always runs Read.
      vars = new object[] { "Read" };
      // The base result is discarded; Status already holds it because the base assigns Status
      // before returning.
      base.UserRun(vars);
      return Status;
   } 
   }  // End of LoopbackDuplexPortRead class
}
