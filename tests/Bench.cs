/*
 * Test fixture. Each instance gets a unique temporary folder, fills it with copies of the csv
 * tables and instrument.ini, and runs operation 10 on them before any test uses it. Run creates a
 * new StatusService each time, so Status and Conditions describe only the latest job. Set and Edit
 * change the copies in place, and Dispose deletes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.CalTest.Common.BaseTypes;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.MeasurementLab.Measurements;
using Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A working folder holding a copy of the shipped tables and instrument settings, in which
    /// jobs run through the start's own wiring (Executive.Run).
    /// </summary>
    public class Bench : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bench-" + Guid.NewGuid().ToString("N"));
        public StatusService Status;

        public Bench()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "instrument.ini"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            foreach (string file in Directory.GetFiles(Path.Combine(root, "csv"), "*.csv", SearchOption.AllDirectories))
            {
                // These files are not copied, so each bench starts without them.
                if (Path.GetFileName(file).StartsWith("SelfTestCalibrationValues_")) continue;
                // Keeps the path below root: root/csv/SelfTestCannon20/RxTriggerTests.csv becomes
                // Folder/csv/SelfTestCannon20/RxTriggerTests.csv.
                string copy = Path.Combine(Folder, file.Substring(root.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.Copy(Path.Combine(root, "instrument.ini"), Path.Combine(Folder, "instrument.ini"));
            // Operation 10 must pass here, so a table it cannot process fails every test at
            // construction.
            Assert.Equal(PrimaryOutcome.Pass, Run(10));
        }

        public PrimaryOutcome Run(int operationNumber, Action<TmrMeasurementModule> setProperties = null, object[] vars = null)
        {
            Status = new StatusService();
            return Executive.Run(operationNumber, Folder, Status, setProperties, vars);
        }

        public string[] Conditions
        {
            get { return Status.Conditions.Select(c => c.Name + "=" + c.Value).ToArray(); }
        }

        /// <summary>Sets (or adds) keys of the instrument's settings: "key=value;key=value".</summary>
        public void Set(string settings)
        {
            string path = Path.Combine(Folder, "instrument.ini");
            foreach (string setting in settings.Split(';'))
            {
                string key = setting.Split('=')[0] + "=";
                // Drops every line starting with exactly key= and appends the new setting, so a
                // repeated Set keeps one line per key.
                File.WriteAllLines(path, File.ReadAllLines(path).Where(l => !l.StartsWith(key)).Concat(new[] { setting }));
            }
        }

        /// <summary>Replaces text in a table and rebuilds the XML tables.</summary>
        public void Edit(string table, string oldText, string newText)
        {
            string path = Path.Combine(Folder, "csv", table);
            string text = File.ReadAllText(path);
            Assert.Contains(oldText, text);
            File.WriteAllText(path, text.Replace(oldText, newText));
            Assert.Equal(PrimaryOutcome.Pass, Run(10));
        }

        public void Dispose()
        {
            // Moves the process out of Folder first, since Windows will not delete a directory
            // that is the current directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }
    }
}
