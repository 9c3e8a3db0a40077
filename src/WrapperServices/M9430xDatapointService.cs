/*
 * Specializes DatapointService for the M9430x self-test; it is built from an IM9430xDutDriver, and
 * DesignerCategory("Code") makes the designer open it as code.
 */
using System.ComponentModel;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xSelfTest.WrapperServices
{
    [DesignerCategory("Code")]
    class M9430xDatapointService : DatapointService
    {
        public M9430xDatapointService(IM9430xDutDriver dut) { }
    }
}
