// Stand-in for the executive's utility libraries: MfgUtils (logging, limit check, sleep) and
// TestLib's CSVDrivingData (a CSV table whose first column is the row key).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Agilent.Apa.MfgTools.MfgUtils
{
    public enum LogVerbosityEnum
    {
        NoVerbosity, None, Quiet, Terse, Low, LogVerbosityLow, CoarseSteps, Critical, DutErrorOnly,
        OperatorNeeded, normalVerbosity, NORMAL, Med, Medium, Custom, Loud, Verbose, VERBOSE, Debug
    }

    public static class LoggingUtils
    {
        public static void WriteTextBasedOnVerbosity(LogVerbosityEnum verbosity, string text)
        {
            Console.WriteLine(text);
        }

        public static void logErrorMessage(string source, string message)
        {
            Console.WriteLine("Error in {0}: {1}", source, message);
        }
    }

    public static class MiscUtils
    {
        /// <summary>True when value lies within the limits, both ends included.</summary>
        public static bool CheckLimits(double value, double lowerLimit, double upperLimit)
        {
            return value >= lowerLimit && value <= upperLimit;
        }

        public static void sleep(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }
    }
}

namespace Agilent.SAFaultDetectives.TestLib
{
    /// <summary>A CSV table: a header line, then one row a line keyed by its first column.</summary>
    public class CSVDrivingData
    {
        private readonly List<string> mFields;
        private readonly ArrayList mKeys = new ArrayList();
        private readonly Dictionary<string, string[]> mRows = new Dictionary<string, string[]>();

        public CSVDrivingData(string path)
        {
            string[] lines = File.ReadAllLines(path);
            mFields = new List<string>(Split(lines[0]));
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim() == "") continue;
                string[] cells = Split(lines[i]);
                mKeys.Add(cells[0]);
                mRows.Add(cells[0], cells);
            }
        }

        private static string[] Split(string line)
        {
            string[] cells = line.Split(',');
            for (int i = 0; i < cells.Length; i++) cells[i] = cells[i].Trim();
            return cells;
        }

        public ArrayList GetKeyDataList()
        {
            return new ArrayList(mKeys);
        }

        public void GetData(string key, string field, out string value)
        {
            string[] row;
            if (!mRows.TryGetValue(key, out row)) throw new KeyNotFoundException("No row " + key);
            int column = mFields.IndexOf(field);
            if (column < 0) throw new KeyNotFoundException("No column " + field);
            value = column < row.Length ? row[column] : "";
        }

        public void GetData(string key, string field, out double value)
        {
            string text;
            GetData(key, field, out text);
            value = double.Parse(text);
        }
    }
}
