/*
 * These are start-up checks. Every generated XML table must mirror its CSV, the dummy self-tests
 * must pass and fail according to the identification query, and Program.Main must return a
 * non-zero exit code for an unknown operation number.
 */
using System.IO;
using System.Linq;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;
using Agilent.SAFaultDetectives.TestLib;
using Agilent.TMFramework.ComponentModel;
using Start;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void BuildXmlWritesEveryTableWithTheRowsOfItsCsv()
        {
            using (Bench bench = new Bench())
            {
                // All CSV tables under the csv folder, including subfolders, are collected,
                // leaving out the DatapointLimits files. Exactly 42 must remain.
                string[] tables = Directory.GetFiles(Path.Combine(bench.Folder, "csv"), "*.csv", SearchOption.AllDirectories)
                    .Where(f => !f.EndsWith("DatapointLimits.csv")).ToArray();
                Assert.Equal(42, tables.Length);
                foreach (string table in tables)
                {
                    CSVDrivingData csv = new CSVDrivingData(table);
                    // Each table's XML sits beside it with the same name and must contain one row
                    // per CSV key.
                    var rows = M9430xUtils.ReadGenericXMLDatapoints(Path.ChangeExtension(table, ".xml"));
                    Assert.Equal(csv.GetKeyDataList().Count, rows.Count);
                    for (int i = 0; i < rows.Count; i++)
                        foreach (var pair in rows[i])
                        {
                            string value;
                            // The i-th XML row is matched to the i-th CSV key, so both files must
                            // keep their rows in the same order.
                            csv.GetData(csv.GetKeyDataList()[i].ToString(), pair.Key, out value);
                            Assert.Equal(value, pair.Value);
                        }
                }
            }
        }

        [Fact]
        public void DummySelfTestPassesAgainstTheInstrument()
        {
            using (Bench bench = new Bench())
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(401));
        }

        /// <summary>An instrument that cannot answer *IDN? (here: with no firmware setting) fails the dummy self-tests.</summary>
        [Fact]
        public void DummySelfTestsFailWhenTheIdentificationQueryThrows()
        {
            using (Bench bench = new Bench())
            {
                // Setting "Firmware" with no value leaves the instrument without a firmware
                // setting, so its identification query throws.
                bench.Set("Firmware");
                Assert.Equal(PrimaryOutcome.Fail, bench.Run(401));
                Assert.Equal(PrimaryOutcome.Fail, bench.Run(2401));
            }
        }

        [Fact]
        public void AnUnknownOperationNumberIsSaidSoWithANonZeroExit()
        {
            // Main returns 1 for an operation number that maps to no algorithm.
            Assert.Equal(1, Program.Main(new[] { "1234" }));
        }
    }
}
