/*
 * Runs the inherited loopback source latch test in its read mode. Each lifecycle override only
 * forwards to LoopbackSrLatchTests. UserRun discards the caller's arguments, passes a single Read
 * string instead and returns whatever Status holds afterwards.
 */
namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
	using Agilent.TMDeveloper.ComponentModel;
	using Agilent.CalTest.ModuleCommon;
	using Agilent.Etms.MeasurementDrivers.Interfaces;
	using Agilent.TMFramework.ComponentModel;
	using Agilent.Gondor.Base;
	using Agilent.Apa.MfgTools.MfgUtils;
	using Agilent.Etms.DutDrivers.MBO;
	using Agilent.Etms.Drivers;
	using Agilent.SAFaultDetectives.TestLib;
	using System.Xml.Serialization;
	using System.ComponentModel;
	using Agilent.Etms.DataAcquisitionProgram;
	using Agilent.Etms.DutDrivers.MBO.Standalone;
	using Agilent.Etms.Drivers.Standalone;
	using MfgUtils = Agilent.Apa.MfgTools.MfgUtils;

	[DesignerCategory("Code")]
	[CalTestAlgorithmAttribute(1157, "Loopback Source Test(Latch) Read", OperationTypeEnum.Test, OperationRecoverTypeEnum.None)]
	public class LoopbackSrLatchTestsRead : LoopbackSrLatchTests
	{

		public LoopbackSrLatchTestsRead(System.ComponentModel.IContainer container) : base(container)
		{
		}

		public LoopbackSrLatchTestsRead() : base()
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
			// Any vars supplied by the framework are replaced, so this operation always hands the
			// base exactly one argument.
			vars = new object[] {
				"Read"  // Read/Write
			};
			// The outcome returned here is dropped; only Status after the call is reported.
			base.UserRun(vars);
			return Status;

		}

	}
}
