// Stand-in for the instrument (a device, modelled plainly, with no physics), its driver
// M9430xDutDriver and the power sensor "LF". The instrument answers from what was last written to
// it and from its settings file (instrument.ini in the working folder; README tells the keys).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public interface IInstrument
    {
        void OperationComplete();
        void Reset();
        int TimeOut_ms { set; }
        string ModelNumber { get; }
    }

    public interface IM9430xDutDriver : IInstrument
    {
        string SerialNumber { get; }
        M9430xSource Source { get; }
        M9430xAnalyzer Analyzer { get; }
        string RfPathSettingTx { set; }
        string RfPathSettingRx { set; }
        string FEGainState { get; set; }
        bool FEGainStateAutoMode { set; }
        void UnlockLatch(string name);
        void WriteLatch(string name, double value);
        void WriteLatch(string name, string value);
        double ReadLatch(string name);
        void WriteDevice(string command);
        string ReadDevice();
        string GetHeaderInfo(int item);
        double ReadAbus(string node, int count, double a = 0, double b = 0);
        void WriteCalArray(string name, List<double> array);
        List<double> GetCalArray(string name);
        void SetCalArraySize(string name, int size);
        int GetCalArraySize(string name);
        void StoreCal(string name);
        void RefreshCals();
    }

    public interface IPowerSensor
    {
        void Reset();
        double Frequency_MHz { set; }
        double ReadPower();
    }
}

namespace Agilent.Etms.DutDrivers.MBO.Standalone
{
    public class M9430xSource
    {
        public double Frequency_MHz { get; set; }
        public double Amplitude_dBm { get; set; }
        public bool RFState { get; set; }
        public bool DigModState { get; set; }
        public bool ARBState { get; set; }

        public void ChangeArbLoadDirectory(string directory)
        {
        }

        public void LoadArbWaveform(string name)
        {
        }

        public void DeleteArb(string name)
        {
        }
    }

    public class M9430xAnalyzer
    {
        private readonly SimulatedInstrument mInstrument;

        public M9430xAnalyzer(SimulatedInstrument instrument)
        {
            mInstrument = instrument;
        }

        public bool AutoRange { get; set; }
        public double Frequency_MHz { get; set; }
        public string TriggerType { get; set; }
        public double DigIfBw_kHz { get; set; }
        public double BurstAbsTriggerLevel { get; set; }
        public bool SweepContinuous { get; set; }
        public bool TrigCont { get; set; }
        public double ReferenceLevel_dBm { get; set; }

        public void RestartMeasurement()
        {
        }

        public void ModePreset()
        {
        }

        public void InitiateMeasurement()
        {
        }

        /// <summary>The source amplitude, capped at the saturation level, with RF on; else the noise floor.</summary>
        public double MeanPower_dBm
        {
            get
            {
                M9430xSource source = mInstrument.Source;
                return source.RFState ? Math.Min(source.Amplitude_dBm, mInstrument.Number("Saturation")) : mInstrument.Number("NoiseFloor");
            }
        }

        public bool OverloadCond
        {
            get { return mInstrument.Source.RFState && mInstrument.Source.Amplitude_dBm > mInstrument.Number("Saturation"); }
        }

        public bool statusOperCond
        {
            get
            {
                M9430xSource source = mInstrument.Source;
                return source.RFState && source.ARBState && source.Amplitude_dBm >= BurstAbsTriggerLevel;
            }
        }
    }

    /// <summary>
    /// The instrument: its settings, latches, source, analyzer, spectrum markers, SCPI replies,
    /// queue of errors and cal arrays.
    /// </summary>
    public class SimulatedInstrument : IDirectIO
    {
        private readonly Dictionary<string, string> mSettings = new Dictionary<string, string>();
        public readonly Queue<string> Errors = new Queue<string>();
        internal readonly Dictionary<string, double> Latches = new Dictionary<string, double>();
        internal readonly Dictionary<string, List<double>> CalArrays = new Dictionary<string, List<double>>();
        internal readonly List<string> Commands = new List<string>();
        public readonly M9430xSource Source = new M9430xSource { Frequency_MHz = 1000, Amplitude_dBm = -10, RFState = true };
        public readonly M9430xAnalyzer Analyzer;
        private double mSpan_MHz = 10, mMarkerFrequency_Hz, mMarkerAmplitude_dBm;
        private string mReply = "";

        /// <summary>Reads the settings: one key=value a line; each Error line queues an error.</summary>
        public SimulatedInstrument(string settingsFile)
        {
            Analyzer = new M9430xAnalyzer(this) { Frequency_MHz = 1000 };
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                int split = line.IndexOf('=');
                if (line.StartsWith("#") || split < 0) continue;
                string key = line.Substring(0, split).Trim(), value = line.Substring(split + 1).Trim();
                if (key == "Error") Errors.Enqueue(value);
                else mSettings[key] = value;
            }
        }

        public string Setting(string key)
        {
            string value;
            if (!mSettings.TryGetValue(key, out value)) throw new KeyNotFoundException("The instrument has no setting " + key);
            return value;
        }

        public double Number(string key)
        {
            return double.Parse(Setting(key), CultureInfo.InvariantCulture);
        }

        /// <summary>A latch reads its last written value, else its setting Latch.name, else 0.</summary>
        public double ReadLatch(string name)
        {
            double value;
            if (Latches.TryGetValue(name, out value)) return value;
            string setting;
            return mSettings.TryGetValue("Latch." + name, out setting) ? double.Parse(setting, CultureInfo.InvariantCulture) : 0;
        }

        public double ReadAbus(string node)
        {
            return Number("Abus." + node);
        }

        /// <summary>
        /// Each call returns the last reply again and keeps it through any later write. Under IEEE
        /// 488.2, reading consumes the response, and a read with no query pending raises a Query
        /// UNTERMINATED error.
        /// </summary>
        public string Read()
        {
            return mReply;
        }

        public void Write(string command)
        {
            string text = command.Trim(), upper = text.ToUpperInvariant();
            // Only these exact spellings are matched. Under SCPI, long forms and equivalents give
            // the same result, such as SYSTem:ERRor:NEXT? for SYST:ERR? or OUTP 1 for OUTP ON.
            // Here they are only added to Commands and change nothing. *CLS empties the error
            // queue under IEEE 488.2, but here it is only recorded and Errors keeps its entries.
            // With the queue empty, the reply is +0,No error, where SCPI quotes the text, as 0,"No
            // error".
            if (upper == "*OPC?") mReply = "1";
            else if (upper == "*IDN?") mReply = string.Join(",", new[] { "Stand-in", Setting("Model"), Setting("Serial"), Setting("Firmware") });
            else if (upper == "SYST:ERR:COUN?") mReply = Errors.Count.ToString();
            else if (upper == "SYST:ERR?") mReply = Errors.Count > 0 ? Errors.Dequeue() : "+0,No error";
            else if (upper == "OUTP ON" || upper == "OUTP OFF") Source.RFState = upper == "OUTP ON";
            else if (upper.StartsWith(":SPECTRUM:FREQUENCY:SPAN ")) mSpan_MHz = double.Parse(text.Split(' ')[1], CultureInfo.InvariantCulture);
            else if (upper == ":CALCULATE:SPECTRUM:MARKER:MAXIMUM") MarkerToPeak(double.PositiveInfinity);
            else if (upper == "CALC:SPEC:MARK:MAX:NEXT") MarkerToPeak(mMarkerAmplitude_dBm);
            else if (upper == ":CALCULATE:SPECTRUM:MARKER:Y?") mReply = mMarkerAmplitude_dBm.ToString("R", CultureInfo.InvariantCulture);
            else if (upper == ":CALCULATE:SPECTRUM:MARKER:X?") mReply = mMarkerFrequency_Hz.ToString("R", CultureInfo.InvariantCulture);
            else Commands.Add(text);
        }

        /// <summary>
        /// Puts the marker on the highest component in the analyzer's window below the given level:
        /// the carrier (RF on) and its spur. With none there, a peak search lands on the noise floor
        /// at the centre, a next-peak search at the window's upper edge.
        /// </summary>
        private void MarkerToPeak(double below_dBm)
        {
            double center_Hz = Analyzer.Frequency_MHz * 1e6, halfSpan_Hz = mSpan_MHz * 1e6 / 2;
            mMarkerAmplitude_dBm = Number("NoiseFloor");
            mMarkerFrequency_Hz = double.IsPositiveInfinity(below_dBm) ? center_Hz : center_Hz + halfSpan_Hz;
            if (!Source.RFState) return;
            double[][] components = {
                new[] { Source.Frequency_MHz * 1e6, Source.Amplitude_dBm },
                new[] { (Source.Frequency_MHz + Number("SpurOffsetMHz")) * 1e6, Source.Amplitude_dBm - Number("SpurBelowCarrier") } };
            bool found = false;
            foreach (double[] component in components)
            {
                if (Math.Abs(component[0] - center_Hz) > halfSpan_Hz || component[1] >= below_dBm) continue;
                if (found && component[1] <= mMarkerAmplitude_dBm) continue;
                mMarkerFrequency_Hz = component[0];
                mMarkerAmplitude_dBm = component[1];
                found = true;
            }
        }
    }

    /// <summary>The power sensor "LF": the source amplitude plus its offset when tuned to the source with RF on.</summary>
    public class SimulatedPowerSensor : IPowerSensor
    {
        private readonly SimulatedInstrument mInstrument;

        public SimulatedPowerSensor(SimulatedInstrument instrument)
        {
            mInstrument = instrument;
        }

        public double Frequency_MHz { private get; set; }

        public void Reset()
        {
        }

        public double ReadPower()
        {
            M9430xSource source = mInstrument.Source;
            bool tuned = Math.Abs(Frequency_MHz - source.Frequency_MHz) < 1e-6 && source.RFState;
            return tuned ? source.Amplitude_dBm + mInstrument.Number("SensorOffset") : mInstrument.Number("NoiseFloor");
        }
    }
}

namespace Agilent.Etms.DutDrivers.MBO
{
    /// <summary>The instrument's driver, built on its I/O channel.</summary>
    public class M9430xDutDriver : IM9430xDutDriver
    {
        private readonly SimulatedInstrument mInstrument;

        public M9430xDutDriver(IDirectIO io)
        {
            mInstrument = (SimulatedInstrument)io;
        }

        public M9430xSource Source { get { return mInstrument.Source; } }
        public M9430xAnalyzer Analyzer { get { return mInstrument.Analyzer; } }
        public string ModelNumber { get { return mInstrument.Setting("Model"); } }
        public string SerialNumber { get { return mInstrument.Setting("Serial"); } }
        public int TimeOut_ms { set { } }
        public string RfPathSettingTx { set { mInstrument.Commands.Add("RfPathSettingTx " + value); } }
        public string RfPathSettingRx { set { mInstrument.Commands.Add("RfPathSettingRx " + value); } }
        public string FEGainState { get; set; }
        public bool FEGainStateAutoMode { set { } }

        public void OperationComplete()
        {
        }

        /// <summary>Clears the latches.</summary>
        public void Reset()
        {
            mInstrument.Latches.Clear();
        }

        public void UnlockLatch(string name)
        {
            if (name == "ALL") mInstrument.Latches.Clear();
            else mInstrument.Latches.Remove(name);
        }

        public void WriteLatch(string name, double value)
        {
            mInstrument.Latches[name] = value;
        }

        public void WriteLatch(string name, string value)
        {
            double number;
            WriteLatch(name, double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : double.NaN);
        }

        public double ReadLatch(string name)
        {
            return mInstrument.ReadLatch(name);
        }

        public void WriteDevice(string command)
        {
            mInstrument.Write(command);
        }

        public string ReadDevice()
        {
            return mInstrument.Read();
        }

        public string GetHeaderInfo(int item)
        {
            return mInstrument.Setting("Header");
        }

        public double ReadAbus(string node, int count, double a = 0, double b = 0)
        {
            return mInstrument.ReadAbus(node);
        }

        public void WriteCalArray(string name, List<double> array)
        {
            mInstrument.CalArrays[name] = new List<double>(array);
        }

        public List<double> GetCalArray(string name)
        {
            List<double> array;
            return mInstrument.CalArrays.TryGetValue(name, out array) ? new List<double>(array) : new List<double>();
        }

        public void SetCalArraySize(string name, int size)
        {
            List<double> array = GetCalArray(name);
            while (array.Count < size) array.Add(0);
            mInstrument.CalArrays[name] = array.GetRange(0, size);
        }

        public int GetCalArraySize(string name)
        {
            return GetCalArray(name).Count;
        }

        public void StoreCal(string name)
        {
        }

        public void RefreshCals()
        {
        }
    }
}
