/*
 * Resolves submodules by name and can supply an M9430x DUT driver when the base lookup finds
 * nothing. It first tries a driver already in the Container, then wraps the equipment service's
 * IDirectIO device for that name. A newly resolved driver is recorded in mDriverDictionary.
 */
using System;
using Agilent.CalTest.Common.Services;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.CalTest.Common;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO;
using System.ComponentModel;

namespace Agilent.CalTest.Modules.M9430xSelfTest.WrapperServices
{
    [DesignerCategory("Code")]
    public class SubModuleService : Agilent.CalTest.Common.Services.SubModuleService
    {
        public SubModuleService(IEquipmentService eqService) : base(eqService) { }
        /// <summary>
        /// The three-argument base call never throws, so the throwException flag is applied only
        /// here. The message is built up front so it is ready if the lookup comes back empty.
        /// </summary>
        public override object GetSubmodule(object requestor, string moduleName, Type type, bool throwException)
        {
            //If it's never been instantiated...
            object result = base.GetSubmodule(requestor, moduleName, false);
            //create it using the equipment service
            Exception serviceException = new Exception(string.Format("SubModuleService could not find a match for {0} of type {1}", moduleName, type.Name));
            if (result == null)
            {
                // Use equipment service directly when no matching component is in the Container
                IDirectIO io = null;
                try
                {
                    // Checks whether an IM9430xDutDriver can satisfy the requested type, for
                    // example when type is IM9430xDutDriver itself or object. For any other type,
                    // result stays null.
                    if (type.IsAssignableFrom(typeof(IM9430xDutDriver)))
                    {                        
                        if (Container != null)
                        {
                            // Takes the first component that implements the driver, even if
                            // several do.
                            foreach (System.ComponentModel.IComponent io2 in Container.Components)
                                if (io2 is IM9430xDutDriver)
                                {
                                    result = io2 as IM9430xDutDriver;
                                    break;
                                }
                        }

                        if (result == null)
                        {
                            // Only reached when no component matched.
                            io = ((IDirectIO)mEquipmentService.GetDevice(moduleName, typeof(IDirectIO)));
                            if (io != null)
                                result = new Agilent.Etms.DutDrivers.MBO.M9430xDutDriver(io);
                        }
                    }
                    // Any exception in this block replaces the default exception. If the exception
                    // comes after result was set, for example from this Add, the driver is still
                    // returned and nothing is thrown.
                    if (result != null) mDriverDictionary.Add(moduleName, result);
                }
                catch (Exception e) { serviceException = e; }
            }
            // When result is null, null is returned unless throwException is set.
            if ((result == null) && throwException) throw serviceException;
            return result;
        }
    }
}
