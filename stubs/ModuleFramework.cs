// Stand-in for the test executive's module framework (TMFramework, CalTest.ModuleCommon,
// CalTest.Common, TMDeveloper): the enums, attributes and service interfaces the module uses, and
// the module base class TmrMeasurementModule, which runs the four steps of an algorithm.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.CalTest.Common.GraphControl;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.ModuleServices;

namespace Agilent.TMFramework.ComponentModel
{
    public enum PrimaryOutcome
    {
        None, Unknown, UnknownOrNotSet, NoResult, NotRun, Start, Measuring, Finished, Ok,
        Pass, Passed, PassedWithNoPass, Fail, Failed, Inconclusive, Skip,
        Abort, AbortRequested, Aborted, TestAborted, Cancel, Canceled
    }
}

namespace Agilent.CalTest.ModuleCommon
{
    public enum CalTestStatusEnum { Data, Error, Fail, Failed, Failure, Pass, Passed, Removed, Success }

    public enum OperationTypeEnum
    {
        None, Both, ConstructorDriver, Custom, Execution, N9030A, SingleUser, StandardAcquire,
        StandardOperation, Test, Verification
    }

    public enum OperationRecoverTypeEnum
    {
        None, Abort, Exception, MultipleTestErrorRequireCallToDo, ReExecutable, ResumeCurrentTest,
        SingleUser, TestOnly
    }

    /// <summary>Marks an algorithm class with its operation number and name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CalTestAlgorithmAttribute : Attribute
    {
        public CalTestAlgorithmAttribute(int operationNumber, string operationName)
        {
            OperationNumber = operationNumber;
            OperationName = operationName;
        }

        public CalTestAlgorithmAttribute(int operationNumber, string operationName,
            OperationTypeEnum operationType, OperationRecoverTypeEnum recoverType)
            : this(operationNumber, operationName)
        {
        }

        public int OperationNumber { get; private set; }

        internal string OperationName { get; private set; }
    }

    public interface IConfigurationService
    {
        string WorkingDirectory { get; }
    }

    public interface IStatusService
    {
        void UpdateConditionStatus(object module, string condition, double value, double upperLimit,
            double lowerLimit, CalTestStatusEnum status);
    }

    public interface IDatapointService
    {
        void GetLimits(object module, Dictionary<string, object> conditions, out double lowerLimit,
            out double upperLimit);
    }

    public interface ISequenceService
    {
        int PopupDialogBox(string message, string button1, string button2, string button3,
            string button4, string button5);
    }
}

namespace Agilent.CalTest.Common.CommonTypes
{
    public class CommonTypes
    {
        public enum DiagnosticFlagsEnum { None }
    }
}

namespace Agilent.TMDeveloper.ComponentModel
{
    public enum ResourceKind { Dut, PowerSensor, Submodule }

    /// <summary>Names the resource a field of an algorithm is given.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResourceAttribute : Attribute
    {
        public ResourceAttribute(ResourceKind kind, string name)
        {
        }
    }
}

namespace Agilent.CalTest.Common.BaseTypes
{
    /// <summary>One reported condition, with the flags the pause service may set.</summary>
    public class ConditionResult
    {
        public ConditionResult(string name, double value, double lowerLimit, double upperLimit, bool enabled)
        {
        }

        public bool RepeatCondition { get; private set; }
        public bool RepeatTest { get; private set; }
        public bool AbortFlag { get; private set; }
    }

    /// <summary>
    /// Base class of every algorithm. The executive sites it in its container, from which it gets
    /// its services, and calls Execute, which runs UserAssemble, UserSetup, UserRun and UserCleanup.
    /// </summary>
    public abstract class TmrMeasurementModule : Component
    {
        protected const string PART_STATUS_FORMAT = "Location(string)";

        protected TmrMeasurementModule()
        {
        }

        protected TmrMeasurementModule(IContainer container)
        {
            if (container != null) container.Add(this);
        }

        public abstract int OperationNumber { get; }

        public string OperationName
        {
            get
            {
                object[] attributes = GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
                return attributes.Length > 0 ? ((CalTestAlgorithmAttribute)attributes[0]).OperationName : GetType().Name;
            }
        }

        public PrimaryOutcome Status { get; set; }

        /// <summary>No operator is present, so no abort is ever requested.</summary>
        public bool AbortRequested
        {
            get { return false; }
        }

        public ConditionResult TestCondition { get; set; }

        protected PauseService PauseService
        {
            get { return (PauseService)GetService(typeof(PauseService)); }
        }

        protected Services.SubModuleService SubmoduleService
        {
            get { return (Services.SubModuleService)GetService(typeof(Services.SubModuleService)); }
        }

        protected GraphingService GraphingService
        {
            get { return (GraphingService)GetService(typeof(GraphingService)); }
        }

        /// <summary>
        /// Runs the four steps and returns the outcome of UserRun; UserCleanup also runs after a
        /// step has thrown, and the step's exception is passed on.
        /// </summary>
        public PrimaryOutcome Execute(object[] vars)
        {
            PrimaryOutcome outcome;
            try
            {
                UserAssemble();
                UserSetup();
                outcome = UserRun(vars);
            }
            catch
            {
                try { UserCleanup(); } catch { }
                throw;
            }
            UserCleanup();
            return outcome;
        }

        protected virtual void UserAssemble()
        {
        }

        protected virtual void UserSetup()
        {
        }

        protected abstract void UserCleanup();

        public abstract PrimaryOutcome UserRun(object[] vars);

        protected virtual void UpdateIndexedResult(string arrayName, int calArrayIndex, double value,
            string valueUnits, double uL, double lL)
        {
            ReportResult(arrayName + ";" + calArrayIndex, value, uL, lL);
        }

        protected virtual void UpdateFrequencyIndexedResult(string arrayName, double frequency_MHz,
            double value, string valueUnits, double uL, double lL)
        {
            ReportResult(arrayName + ";" + frequency_MHz, value, uL, lL);
        }

        private void ReportResult(string condition, double value, double upper, double lower)
        {
            bool pass = value >= lower && value <= upper;
            ((IStatusService)GetService(typeof(IStatusService))).UpdateConditionStatus(this, condition,
                value, upper, lower, pass ? CalTestStatusEnum.Pass : CalTestStatusEnum.Fail);
        }

        protected abstract void WriteCalArray(string calArrayName, List<double> array);
        protected abstract List<double> GetCalArray(string calArrayName);
        protected abstract void SetCalArraySize(string calArrayName, int size);
        protected abstract int GetCalArraySize(string calArrayName);
        protected abstract void PersistCalArrays();
        protected abstract void ApplyCalArrays();

        protected List<double> GetCalArrayForRead(string calArrayName)
        {
            return GetCalArray(calArrayName);
        }

        protected List<double> GetCalArrayForReadWrite(string calArrayName)
        {
            return GetCalArray(calArrayName);
        }

        protected void SetProgressBarTotalSteps(int steps)
        {
        }

        protected void IncrementProgress()
        {
        }
    }
}
