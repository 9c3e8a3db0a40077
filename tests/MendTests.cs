/*
 * Regression checks that run numbered operations on a Bench and then inspect the returned
 * PrimaryOutcome and the conditions left in bench.Status. Each test builds its own Bench in a
 * using block, so any Set or Edit stays inside that test. Run takes an operation number, an
 * optional action applied to the measurement object before it runs, and optional run arguments.
 * Several tests run two operation numbers 2000 apart, such as 402 and 2402 or 1500 and 3500, under
 * the same setting and expect the same result from both.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;
using Agilent.TMFramework.ComponentModel;
using Start;
using Xunit;

namespace Tests
{
    /// <summary>The mended slips: each test failed before its mend.</summary>
    public class MendTests
    {
        [Fact]
        public void LoopbackExternalJobsReadNfAndMixFromThe4FDTable()
        {
            using (Bench bench = new Bench())
            {
                bench.Set("Model=M9431A");
                // The three runs share one bench in this order, so the status read below holds the
                // conditions of the last run, 1407, after 1406 has stored.
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(1400));
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(1406));
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(1407));
                // The second condition's name must begin with "2;3;2500.00", which is the row
                // these jobs pick from the 4FD table when the model is M9431A.
                Assert.StartsWith("2;3;2500.00", bench.Status.Conditions[1].Name);
            }
        }

        [Fact]
        public void Cannon20LimitingAmpStoreWritesTheBaselineItsReadComparesWith()
        {
            using (Bench bench = new Bench())
            {
                // Moving the row's value from -20 to -17 makes the store write a different
                // baseline. The read in 2907 can only pass if it compares against that newly
                // written baseline.
                bench.Edit("SelfTestCannon20/LimAmpCHK.csv", "2000,-20", "2000,-17");
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(2906));
                // The store's second condition must report 8 before the read is attempted.
                Assert.Equal(8, bench.Status.Conditions[1].Value);
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(2907));
            }
        }

        [Fact]
        public void Cannon20LoopbackExternalStoreIsOperation3406()
        {
            // FindAlgorithm maps an operation number to a type. 1406 and 3406 must resolve to two
            // distinct store types.
            Assert.Equal(typeof(LoopbackExternalTestsStore), Executive.FindAlgorithm(1406));
            Assert.Equal(typeof(Cannon20LoopbackExternalTestsStore), Executive.FindAlgorithm(3406));
        }

        [Fact]
        public void Cannon20TxSpurKeepsTheLargerSideWindowPeakAsTheNearSpur()
        {
            using (Bench bench = new Bench())
            {
                // This places a spur 0.000125 MHz from the carrier and 40 dB below it.
                bench.Set("SpurOffsetMHz=0.000125;SpurBelowCarrier=40");
                // 3600 reports Failed while 1600 reports Fail. These are different PrimaryOutcome
                // members, and each operation is held to its own one.
                Assert.Equal(PrimaryOutcome.Failed, bench.Run(3600));
                // The third argument compares to 6 decimal places, so the near spur must be
                // reported at -40 and not at the smaller side-window peak.
                Assert.Equal(-40, bench.Status.Conditions[1].Value, 6);
                Assert.Equal(PrimaryOutcome.Fail, bench.Run(1600));
                Assert.Equal(-40, bench.Status.Conditions[1].Value, 6);
            }
        }

        /// <summary>A partial sweep that starts at the top grid point (3000 MHz) measures that point.</summary>
        [Fact]
        public void APartialExampleSweepFromTheTopGridPointMeasuresIt()
        {
            using (Bench bench = new Bench())
            {
                // The action casts the measurement and turns off the full sweep before it runs.
                // Assert.Single then demands exactly one condition, the 3000 MHz point.
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(402, m => { ((ExampleCal)m).FullSelfTest = false; ((ExampleCal)m).StartFreq_MHz = 3000; }));
                Assert.Equal("SOURCE OUTPUT POWER CORRECTION;3000", Assert.Single(bench.Status.Conditions).Name);
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(2402, m => { ((Cannon20ExampleCal)m).FullSelfTest = false; ((Cannon20ExampleCal)m).StartFreq_MHz = 3000; }));
                Assert.Equal("SOURCE OUTPUT POWER CORRECTION;3000", Assert.Single(bench.Status.Conditions).Name);
            }
        }

        /// <summary>A PLL row whose shadow copy stays busy fails after a bounded wait instead of hanging.</summary>
        [Fact]
        public void APllRowWhoseShadowCopyStaysBusyFailsInsteadOfHanging()
        {
            using (Bench bench = new Bench())
            {
                // Setting the busy flag to 1 keeps the shadow copy busy for both operations in the
                // loop.
                bench.Set("Latch.Source Status-SlugShadowBusy=1");
                foreach (int operation in new[] { 200, 2200 })
                {
                    // The run happens on a worker task so that a hang shows up as a failed Wait
                    // after 30000 ms instead of stalling the test run.
                    Task<PrimaryOutcome> run = Task.Run(() => bench.Run(operation));
                    Assert.True(run.Wait(30000), operation + " hangs");
                    Assert.Equal(PrimaryOutcome.Fail, run.Result);
                    // The bounded wait must still leave two conditions, valued 1000 and 0.
                    Assert.Equal(new[] { 1000.0, 0.0 }, bench.Status.Conditions.Select(c => c.Value));
                }
            }
        }

        /// <summary>A mode other than Read or Store from the sequencer runs the plain limit check.</summary>
        [Fact]
        public void AnEmptyRunModeRunsThePlainLimitCheck()
        {
            using (Bench bench = new Bench())
            {
                foreach (int operation in new[] { 500, 900, 1150, 1200, 1300, 1400, 2500, 2900, 3150, 3200, 3300, 3400 })
                {
                    // A plain run with no arguments sets the reference outcome and conditions for
                    // this operation.
                    PrimaryOutcome plain = bench.Run(operation);
                    string[] conditions = bench.Conditions;
                    // Passing a single empty string as the run mode must reproduce the same
                    // outcome. The next line then checks that the condition strings match element
                    // by element.
                    Assert.Equal(plain, bench.Run(operation, null, new object[] { "" }));
                    Assert.Equal(conditions, bench.Conditions);
                }
            }
        }

        /// <summary>A Store run that throws keeps the baseline of the last Store run.</summary>
        [Fact]
        public void AStoreRunThatThrowsKeepsTheLastBaseline()
        {
            using (Bench bench = new Bench())
            {
                // This store must pass first, so the baseline file exists before it is
                // snapshotted.
                Assert.Equal(PrimaryOutcome.Passed, bench.Run(3306));
                string baseline = Path.Combine(bench.Folder, "csv", "SelfTestCalibrationValues_LoopbackDuplexPortTest1306_SN000001.csv");
                string stored = File.ReadAllText(baseline);
                // Replacing FD1 with FD9 makes the next 3306 run throw. The baseline text must
                // then equal the snapshot byte for byte.
                bench.Edit("SelfTestCannon20/LoopbackDuplexTest.csv", "FD1", "FD9");
                Assert.Throws<Exception>(() => bench.Run(3306));
                Assert.Equal(stored, File.ReadAllText(baseline));
            }
        }

        /// <summary>A receive spur row at the top frequency of the AIF attenuation table gets that row's attenuation.</summary>
        [Fact]
        public void ARxSpurRowAtTheTopAttenuationFrequencyGetsTheLastRowsAttenuation()
        {
            using (Bench bench = new Bench())
            {
                // Both the plain table and the Cannon20 table move the row from 2000 to 6000, so
                // 1500 and 3500 meet the same row.
                bench.Edit("RxSpurCheckTest.csv", "1,1,2000", "1,1,6000");
                bench.Edit("SelfTestCannon20/RxSpurCheckTest.csv", "1,1,2000", "1,1,6000");
                foreach (int operation in new[] { 1500, 3500 })
                {
                    bench.Run(operation);
                    // The third field, 16.00, is the attenuation the 6000 MHz row must receive.
                    Assert.StartsWith("1;6000.00;16.00;", bench.Status.Conditions[0].Name);
                }
            }
        }

        /// <summary>The sequencer runs the same Build XML step twice.</summary>
        [Fact]
        public void BuildXmlRunsTwiceOnTheSameInstance()
        {
            // The action calls Execute(null) on the measurement before Bench runs it, so the step
            // runs twice on one instance and both runs must pass.
            using (Bench bench = new Bench())
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(10, m => Assert.Equal(PrimaryOutcome.Pass, m.Execute(null))));
        }

        [Fact]
        public void Cannon20TxSpurAndLoopbackExternalPassWhenEveryRowPasses()
        {
            using (Bench bench = new Bench())
            {
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(3600));
                Assert.Equal(PrimaryOutcome.Pass, bench.Run(3400));
                // The status belongs to 3400, the last run. Each of its values must lie within its
                // limits, with the limits themselves included.
                Assert.True(bench.Status.Conditions.All(c => c.Value >= c.LowerLimit && c.Value <= c.UpperLimit));
            }
        }
    }
}
