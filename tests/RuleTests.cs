/*
 * These tests cover the rules the operations rely on: skipped rows, reference-relative
 * measurement, 4FD table selection for the M9431A, and the exceptions raised for bad modes,
 * refused port settings and malformed tables. The last two tests call M9430xUtils readers directly
 * on an in-memory stream and on a temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void SkippedRowsAreNeitherMeasuredNorReported()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(1206));
                // The stored file has a header line, so subtracting one counts the data rows. Only
                // the two rows that are not skipped get written.
                Assert.Equal(2, File.ReadAllLines(Path.Combine(bench.Folder, "csv", "SelfTestCalibrationValues_LoopbackReceiverTest1206_SN000001.csv")).Length - 1);
                bench.Edit("ABUS_VAL_CHK.csv", "V,TRUE", "V,FALSE");
                // After the V row is marked FALSE, operation 100 throws KeyNotFoundException
                // because that row is absent from the run's data.
                Assert.Throws<KeyNotFoundException>(() => bench.Run(100));
            }
        }

        [Fact]
        public void MeasureRowsAreRelativeToTheLastReferenceRow()
        {
            using (Bench bench = new Bench())
            {
                // Lowering the reference row from -10 to -12 makes the reference condition -12.
                // The measure row still reports -8, and the run now fails.
                bench.Edit("LoopbackReceiverTest.csv", "Reference,0,0,0,0,0,0,-10", "Reference,0,0,0,0,0,0,-12");
                Assert.Equal(PrimaryOutcome.Fail, bench.Run(1200));
                Assert.Equal(new[] { -12.0, -8.0 }, bench.Status.Conditions.Select(c => c.Value));
                bench.Edit("SelfTestCannon20/LoopbackDuplexTest.csv", "Reference,1000,-10", "Reference,1000,-12");
                // The Cannon20 duplex run reports Failed rather than Fail, with one reference and
                // two measure conditions.
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(3300));
                Assert.Equal(new[] { -12.0, -8.0, -8.0 }, bench.Status.Conditions.Select(c => c.Value));
            }
        }

        [Fact]
        public void TheM9431AReadsThe4FDTables()
        {
            using (Bench bench = new Bench())
            {
                bench.Set("Model=M9431A");
                foreach (int operation in new[] { 1300, 3300 })
                {
                    Assert.Equal(PrimaryOutcome.Passed, bench.Run(operation));
                    // Every condition name must begin with "Duplex4FD;FD", which shows the 4FD
                    // table was read.
                    Assert.All(bench.Status.Conditions, c => Assert.StartsWith("Duplex4FD;FD", c.Name));
                }
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(3400));
                // Only the first 11 characters of each name are compared, so the assertion checks
                // just the row identifiers.
                Assert.Equal(new[] { "4;1;1500.00", "2;3;2500.00" }, bench.Status.Conditions.Select(c => c.Name.Substring(0, 11)));
            }
        }

        [Fact]
        public void AnUnknownLoopbackModeThrows()
        {
            using (Bench bench = new Bench())
            {
                bench.Edit("LoopbackDuplexTest.csv", "FD1", "FD9");
                // The exception message must match "Invalid Loopback Mode" exactly, for both the
                // plain and the Cannon20 table.
                Assert.Equal("Invalid Loopback Mode", Assert.Throws<Exception>(() => bench.Run(1300)).Message);
                bench.Edit("SelfTestCannon20/LoopbackDuplexTest.csv", "FD1", "FD9");
                Assert.Equal("Invalid Loopback Mode", Assert.Throws<Exception>(() => bench.Run(3300)).Message);
            }
        }

        [Fact]
        public void Cannon20PortSettingRefusesRxPort4AndTxPort1()
        {
            using (Bench bench = new Bench())
            {
                bench.Edit("TxSpurCheckTest.csv", "1,4,1,1000", "1,4,4,1000");
                // This text, spelled as it stands, must match the thrown message character for
                // character.
                const string refused = "No such port setting for Cannnon2.0, please check xml settings";
                Assert.Equal(refused, Assert.Throws<Exception>(() => bench.Run(1600)).Message);
                // A second, separate row edit makes 3400 raise the same refusal.
                bench.Edit("SelfTestCannon20/LoopbackExternalTest.csv", "1,4,1,1000", "1,1,1,1000");
                Assert.Equal(refused, Assert.Throws<Exception>(() => bench.Run(3400)).Message);
            }
        }

        [Fact]
        public void ACsvRowSkipsItsEmptyCells()
        {
            // Row 1 leaves Temperature empty and row 2 leaves Note empty.
            var rows = M9430xUtils.ReadGenericCsvDatapoints(new StreamReader(new MemoryStream(
                System.Text.Encoding.ASCII.GetBytes("Variables,Temperature,Calibration Value,Note\n1,,7,x\n2,25,0.5,\n"))));
            // The Variables column never becomes a key, and the empty Temperature cell is dropped
            // from row 1.
            Assert.Equal(new[] { "Calibration Value", "Note" }, rows[0].Keys);
            Assert.Equal("0.5", rows[1]["Calibration Value"]);
        }

        [Fact]
        public void AnXmlTableWithoutDatapointsRootThrows()
        {
            string xml = Path.GetTempFileName();
            // The root element is Other rather than Datapoints, so the reader cannot reach the
            // first Datapoint and throws.
            File.WriteAllText(xml, "<Other><Datapoint /></Other>");
            Assert.Equal("Unable to seek to first datapoint in XML file.",
                Assert.Throws<Exception>(() => M9430xUtils.ReadGenericXMLDatapoints(xml)).Message);
        }
    }
}
