// Stand-in for the test executive's services: configuration, status, pause, graphing, datapoint
// limits, equipment and submodules. The executive (example/) creates them and serves them from
// the container it sites an algorithm in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Gondor.Base;
using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.TMFramework.MeasurementLab.Measurements
{
    public class ConfigurationService : IConfigurationService
    {
        public ConfigurationService(string workingDirectory)
        {
            WorkingDirectory = workingDirectory;
        }

        public string WorkingDirectory { get; private set; }
    }

    /// <summary>Keeps and prints each condition an algorithm reports.</summary>
    public class StatusService : IStatusService
    {
        public class Condition
        {
            public string Name;
            public double Value, UpperLimit, LowerLimit;
            public CalTestStatusEnum Status;
        }

        public readonly List<Condition> Conditions = new List<Condition>();

        public void UpdateConditionStatus(object module, string condition, double value, double upperLimit,
            double lowerLimit, CalTestStatusEnum status)
        {
            Conditions.Add(new Condition { Name = condition, Value = value, UpperLimit = upperLimit, LowerLimit = lowerLimit, Status = status });
            Console.WriteLine("Condition {0}: {1} [{2}, {3}] {4}", condition, value, lowerLimit, upperLimit, status);
        }
    }
}

namespace Agilent.TMFramework.ModuleServices
{
    /// <summary>No operator: a check leaves the condition's repeat and abort flags as they are.</summary>
    public class PauseService
    {
        public void Check(object module)
        {
        }
    }
}

namespace Agilent.Gondor.Base
{
    public enum SymbolType { Hexagon, Pentagon }

    public class IXYGraphProperties
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string YAxisLabel { get; set; }
        public string XAxisLabel { get; set; }
        public double XAxisMin { get; set; }
        public double XAxisMax { get; set; }
        public bool YAxisMaxAutoScale { get; set; }
        public bool YAxisMinAutoScale { get; set; }
        public bool CurveColorAutoMode { get; set; }
        public bool SymbolTypeAutoMode { get; set; }
    }

    public class IXYCurveProperties
    {
        public System.Drawing.Color Color { get; set; }
        public SymbolType SymbolType { get; set; }
        public string Label { get; set; }
    }
}

namespace Agilent.CalTest.Common.GraphControl
{
    /// <summary>Keeps each curve's points and prints a line when a curve is plotted.</summary>
    public class GraphingService
    {
        private readonly Dictionary<IXYCurveProperties, List<double[]>> Curves = new Dictionary<IXYCurveProperties, List<double[]>>();

        public IXYGraphProperties GetGraphProperties()
        {
            return new IXYGraphProperties();
        }

        public IXYCurveProperties GetCurveProperties()
        {
            IXYCurveProperties curve = new IXYCurveProperties();
            Curves.Add(curve, new List<double[]>());
            return curve;
        }

        public void AddPointToCurve(IXYGraphProperties graph, IXYCurveProperties curve, double x, double y)
        {
            Curves[curve].Add(new double[] { x, y });
        }

        public void PlotCurveOnGraph(IXYGraphProperties graph, IXYCurveProperties curve)
        {
            Console.WriteLine("Graph {0}: curve {1} plotted with {2} points", graph.Title, curve.Label, Curves[curve].Count);
        }
    }
}

namespace Agilent.CalTest.Common
{
    /// <summary>
    /// Answers the limits of (operation number, condition name, index) from the table
    /// csv\DatapointLimits.csv of the working folder, whose row key is "number;condition;index".
    /// </summary>
    public class DatapointService : IDatapointService
    {
        public void GetLimits(object module, Dictionary<string, object> conditions, out double lowerLimit,
            out double upperLimit)
        {
            TmrMeasurementModule algorithm = (TmrMeasurementModule)module;
            IConfigurationService configuration = (IConfigurationService)algorithm.Site.GetService(typeof(IConfigurationService));
            CSVDrivingData limits = new CSVDrivingData(Path.Combine(Path.Combine(configuration.WorkingDirectory, "csv"), "DatapointLimits.csv"));
            string key = algorithm.OperationNumber.ToString();
            foreach (KeyValuePair<string, object> condition in conditions)
                key += ";" + condition.Key + ";" + condition.Value;
            limits.GetData(key, "Lower Limit", out lowerLimit);
            limits.GetData(key, "Upper Limit", out upperLimit);
        }
    }
}

namespace Agilent.Etms.Drivers.Interfaces
{
    /// <summary>The instrument's I/O channel, which a driver is built on.</summary>
    public interface IDirectIO
    {
    }

    public interface IEquipmentService
    {
        object GetDevice(string name, Type type);
    }
}

namespace Agilent.CalTest.Common.Drivers
{
    /// <summary>Serves the devices of the bench by name.</summary>
    public class EquipmentService : IEquipmentService
    {
        private readonly Dictionary<string, object> mDevices = new Dictionary<string, object>();

        public void Add(string name, object device)
        {
            mDevices.Add(name, device);
        }

        public object GetDevice(string name, Type type)
        {
            object device;
            return mDevices.TryGetValue(name, out device) && type.IsInstanceOfType(device) ? device : null;
        }
    }
}

namespace Agilent.CalTest.Common.Services
{
    /// <summary>
    /// Hands algorithms their submodules: those already handed out by name, else (for the
    /// three-argument request) the equipment service's device of that name and type.
    /// </summary>
    public class SubModuleService : Component
    {
        protected IEquipmentService mEquipmentService;
        protected Dictionary<string, object> mDriverDictionary = new Dictionary<string, object>();

        public SubModuleService(IEquipmentService equipmentService)
        {
            mEquipmentService = equipmentService;
        }

        public virtual object GetSubmodule(object requestor, string moduleName, Type type, bool throwException)
        {
            return GetSubmodule(requestor, moduleName, throwException);
        }

        public object GetSubmodule(object requestor, string moduleName, bool throwException)
        {
            object result;
            if (!mDriverDictionary.TryGetValue(moduleName, out result) && throwException)
                throw new ArgumentException("No submodule named " + moduleName);
            return result;
        }

        public object GetSubmodule(object requestor, string moduleName, Type type)
        {
            object result = GetSubmodule(requestor, moduleName, type, false);
            if (result == null)
            {
                result = mEquipmentService.GetDevice(moduleName, type);
                if (result == null) throw new ArgumentException("No submodule named " + moduleName + " of type " + type.Name);
                mDriverDictionary.Add(moduleName, result);
            }
            return result;
        }
    }
}
