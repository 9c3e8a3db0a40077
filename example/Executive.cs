using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.Common.Drivers;
using Agilent.CalTest.Common.GraphControl;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xSelfTest.WrapperServices;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.MeasurementLab.Measurements;
using Agilent.TMFramework.ModuleServices;

namespace Start
{
    /// <summary>
    /// Plays the test executive: finds the algorithm with an operation number in the module, sites
    /// it in a container with the services and the instrument stand-in, and runs its four steps.
    /// </summary>
    public static class Executive
    {
        /// <summary>The container the executive sites algorithms in; it serves the services.</summary>
        private class ServiceContainer : Container
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            protected override object GetService(Type service)
            {
                object result;
                return Services.TryGetValue(service, out result) ? result : base.GetService(service);
            }
        }

        /// <summary>The algorithm class with this operation number, internal ones too; null if none.</summary>
        public static Type FindAlgorithm(int operationNumber)
        {
            foreach (Type type in typeof(SubModuleService).Assembly.GetTypes())
            {
                if (type.IsAbstract) continue;
                foreach (CalTestAlgorithmAttribute attribute in type.GetCustomAttributes(typeof(CalTestAlgorithmAttribute), false))
                    if (attribute.OperationNumber == operationNumber) return type;
            }
            return null;
        }

        /// <summary>
        /// Runs one algorithm with the working folder as the current folder, its tables in csv\ and
        /// the instrument's settings in instrument.ini; returns its outcome. setProperties, if given,
        /// sets the algorithm's user-defined properties before it runs, as the executive's property
        /// grid does; vars are the arguments the sequencer hands to UserRun.
        /// </summary>
        public static PrimaryOutcome Run(int operationNumber, string workingFolder, StatusService status,
            Action<TmrMeasurementModule> setProperties = null, object[] vars = null)
        {
            Type algorithm = FindAlgorithm(operationNumber);
            if (algorithm == null) throw new ArgumentException("No algorithm has operation number " + operationNumber);
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            workingFolder = Path.GetFullPath(workingFolder);
            Directory.SetCurrentDirectory(workingFolder);

            SimulatedInstrument instrument = new SimulatedInstrument(Path.Combine(workingFolder, "instrument.ini"));
            EquipmentService equipment = new EquipmentService();
            equipment.Add("DUT", instrument);
            equipment.Add("LF", new SimulatedPowerSensor(instrument));

            using (ServiceContainer container = new ServiceContainer())
            {
                SubModuleService subModules = new SubModuleService(equipment);
                container.Add(subModules);
                object dut = subModules.GetSubmodule(null, "DUT", typeof(IM9430xDutDriver), true);
                Type datapointService = typeof(SubModuleService).Assembly.GetType(typeof(SubModuleService).Namespace + ".M9430xDatapointService");
                container.Services[typeof(IDatapointService)] = Activator.CreateInstance(datapointService, dut);
                container.Services[typeof(IConfigurationService)] = new ConfigurationService(workingFolder);
                container.Services[typeof(IStatusService)] = status;
                container.Services[typeof(Agilent.CalTest.Common.Services.SubModuleService)] = subModules;
                container.Services[typeof(PauseService)] = new PauseService();
                container.Services[typeof(GraphingService)] = new GraphingService();

                TmrMeasurementModule module = (TmrMeasurementModule)Activator.CreateInstance(algorithm, true);
                container.Add(module);
                if (setProperties != null) setProperties(module);
                Console.WriteLine("Running {0} {1}", operationNumber, module.OperationName);
                return module.Execute(vars);
            }
        }
    }
}
