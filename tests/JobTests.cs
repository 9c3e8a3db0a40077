/*
 * Each theory builds its own Bench, so every case starts from fresh copies of the tables and
 * settings, already processed by operation 10. The assembly-wide setting makes the cases run one
 * at a time. The passing theory pins each job's outcome and its count of reported conditions. The
 * failing theories change one instrument setting or one table row, then require the job's failing
 * outcome and at least one out-of-limit condition flagged as failing.
 */
using System.Linq;
using Agilent.CalTest.ModuleCommon;
using Agilent.TMFramework.ComponentModel;
using Xunit;

namespace Tests
{
    /// <summary>Every job of the module through the start, on the shipped tables after operation 10.</summary>
    public class JobTests
    {
        /// <summary>
        /// Some jobs report success as Pass and others as Passed, so each row names the one it
        /// expects.
        /// </summary>
        private const PrimaryOutcome Pass = PrimaryOutcome.Pass, Passed = PrimaryOutcome.Passed;

        /// <summary>A Read job (number ending in 7) runs after its Store job.</summary>
        [Theory]
        [InlineData(100, Pass, 2)] [InlineData(200, Pass, 2)] [InlineData(400, Pass, 2)] [InlineData(401, Pass, 0)]
        [InlineData(402, Pass, 300)] [InlineData(500, Pass, 2)] [InlineData(506, Pass, 2)] [InlineData(507, Pass, 2)]
        [InlineData(700, Pass, 2)] [InlineData(900, Passed, 2)] [InlineData(906, Passed, 2)] [InlineData(907, Passed, 2)]
        [InlineData(999, Pass, 1)] [InlineData(1000, Pass, 2)] [InlineData(1150, Pass, 2)] [InlineData(1156, Pass, 2)]
        [InlineData(1157, Pass, 2)] [InlineData(1200, Pass, 2)] [InlineData(1206, Pass, 2)] [InlineData(1207, Pass, 2)]
        [InlineData(1300, Passed, 3)] [InlineData(1306, Passed, 3)] [InlineData(1307, Passed, 3)] [InlineData(1400, Pass, 2)]
        [InlineData(1406, Pass, 2)] [InlineData(1407, Pass, 2)] [InlineData(1500, Pass, 2)] [InlineData(1600, Pass, 2)]
        [InlineData(2100, Pass, 2)] [InlineData(2200, Pass, 2)] [InlineData(2400, Passed, 2)] [InlineData(2401, Pass, 0)]
        [InlineData(2402, Pass, 300)] [InlineData(2500, Passed, 2)] [InlineData(2506, Passed, 2)] [InlineData(2507, Passed, 2)]
        [InlineData(2700, Pass, 2)] [InlineData(2900, Pass, 2)] [InlineData(2906, Pass, 2)] [InlineData(2907, Pass, 2)]
        [InlineData(2999, Passed, 1)] [InlineData(3000, Pass, 2)] [InlineData(3150, Pass, 2)] [InlineData(3156, Pass, 2)]
        [InlineData(3157, Pass, 2)] [InlineData(3200, Pass, 2)] [InlineData(3206, Pass, 2)] [InlineData(3207, Pass, 2)]
        [InlineData(3300, Passed, 3)] [InlineData(3306, Passed, 3)] [InlineData(3307, Passed, 3)] [InlineData(3400, Pass, 2)]
        [InlineData(3406, Pass, 2)] [InlineData(3407, Pass, 2)] [InlineData(3500, Pass, 2)] [InlineData(3600, Pass, 2)]
        public void JobPassesWithEveryConditionWithinItsLimits(int operation, PrimaryOutcome outcome, int conditions)
        {
            using (Bench bench = new Bench())
            {
                // Gives the Read job its baseline, e.g. 1157 runs 1156 first. The Store's outcome
                // is not checked, and its conditions vanish when the next Run replaces Status, so
                // the count below covers the Read alone.
                if (operation % 10 == 7) bench.Run(operation - 1);
                Assert.Equal(outcome, bench.Run(operation));
                Assert.Equal(conditions, bench.Status.Conditions.Count);
                // InRange includes both ends. With no conditions, as for 401, this holds
                // trivially, so the count check is what guards such a job.
                Assert.All(bench.Status.Conditions, c => Assert.InRange(c.Value, c.LowerLimit, c.UpperLimit));
            }
        }

        /// <summary>
        /// The statuses taken as a failure report; Pass, Passed, Data and the rest of the enum are
        /// not.
        /// </summary>
        private static readonly CalTestStatusEnum[] Failing = { CalTestStatusEnum.Fail, CalTestStatusEnum.Failed, CalTestStatusEnum.Failure, CalTestStatusEnum.Error };

        /// <summary>The job ends in the outcome and reports at least one condition outside its limits as failing.</summary>
        private static void AssertFails(Bench bench, int operation, PrimaryOutcome outcome)
        {
            Assert.Equal(outcome, bench.Run(operation));
            // One offending condition suffices, but it must be both outside its limits and flagged
            // failing. A job that fails without such a report, or flags only in-range values, does
            // not satisfy this.
            Assert.Contains(bench.Status.Conditions, c => (c.Value < c.LowerLimit || c.Value > c.UpperLimit) && Failing.Contains(c.Status));
        }

        /// <summary>One reading of the instrument, or one limit of a table, put outside its limits.</summary>
        [Theory]
        [InlineData(100, "Abus.Source_RF_DET=0.9", PrimaryOutcome.Fail)]
        [InlineData(2100, "Abus.Source_RF_DET=0.9", PrimaryOutcome.Fail)]
        [InlineData(200, "Latch.Source Status-PllUnlock=1", PrimaryOutcome.Fail)]
        [InlineData(2200, "Latch.Receiver Status-PllUnlock=1", PrimaryOutcome.Fail)]
        [InlineData(400, "Abus.Source_RF_DET=0.2", PrimaryOutcome.Fail)]
        [InlineData(2400, "Abus.Source_RF_DET=0.2", PrimaryOutcome.Failed)]
        [InlineData(402, "SensorOffset=2", PrimaryOutcome.Fail)]
        [InlineData(2402, "SensorOffset=-2", PrimaryOutcome.Fail)]
        [InlineData(500, "Abus.Source_PATH_DET=0.1", PrimaryOutcome.Fail)]
        [InlineData(2500, "Abus.Source_PATH_DET=0.1", PrimaryOutcome.Failed)]
        [InlineData(900, "Saturation=-20", PrimaryOutcome.Failed)]
        [InlineData(2900, "Saturation=-20", PrimaryOutcome.Fail)]
        [InlineData(1150, "Saturation=-30", PrimaryOutcome.Fail)]
        [InlineData(3150, "Saturation=-30", PrimaryOutcome.Fail)]
        [InlineData(1200, "Saturation=-30", PrimaryOutcome.Fail)]
        [InlineData(3200, "Saturation=-30", PrimaryOutcome.Fail)]
        [InlineData(1300, "Saturation=-30", PrimaryOutcome.Failed)]
        [InlineData(3300, "Saturation=-30", PrimaryOutcome.Failed)]
        [InlineData(1500, "NoiseFloor=-90", PrimaryOutcome.Fail)]
        [InlineData(3500, "NoiseFloor=-90", PrimaryOutcome.Fail)]
        [InlineData(1600, "SpurBelowCarrier=40", PrimaryOutcome.Fail)]
        [InlineData(3600, "SpurBelowCarrier=40", PrimaryOutcome.Failed)]
        public void JobFailsWhenAReadingLeavesItsLimits(int operation, string setting, PrimaryOutcome outcome)
        {
            using (Bench bench = new Bench())
            {
                // Each setting steers a stub reading. Abus.node is what ReadAbus returns, and
                // Latch.name is what an unwritten latch reads. Saturation caps the analyzer's mean
                // power. NoiseFloor is what it and the sensor read with RF off or untuned.
                // SensorOffset is added to the sensor reading, and SpurBelowCarrier sets the
                // spur's distance below the carrier.
                bench.Set(setting);
                AssertFails(bench, operation, outcome);
            }
        }

        /// <summary>
        /// Edit asserts that the old text is present, so each row string must match the copied
        /// table exactly, spaces included, or the case stops inside Edit. Paths under
        /// SelfTestCannon20 name the copy in that subfolder of csv.
        /// </summary>
        [Theory]
        [InlineData(700, "ModulatorEnvelopeTest.csv", "0,5,380", "1,5,380", PrimaryOutcome.Fail)]
        [InlineData(2700, "SelfTestCannon20/ModulatorEnvelopeTest.csv", "0,5,380", "1,5,380", PrimaryOutcome.Fail)]
        [InlineData(999, "DatapointLimits.csv", "999;Condition Name;0,0,2", "999;Condition Name;0,2,3", PrimaryOutcome.Fail)]
        [InlineData(2999, "DatapointLimits.csv", "2999;Condition Name;0,0,2", "2999;Condition Name;0,2,3", PrimaryOutcome.Failed)]
        [InlineData(1000, "RxTriggerTests.csv", "-0.5,0.5,1000", "0.5,1,1000", PrimaryOutcome.Fail)]
        [InlineData(3000, "SelfTestCannon20/RxTriggerTests.csv", "-0.5,0.5,1000", "0.5,1,1000", PrimaryOutcome.Fail)]
        [InlineData(1400, "LoopbackExternalTest.csv", "-60,-50", "-50,-40", PrimaryOutcome.Fail)]
        [InlineData(3400, "SelfTestCannon20/LoopbackExternalTest.csv", "-5,5", "1,5", PrimaryOutcome.Fail)]
        public void JobFailsWhenALimitOfItsTableExcludesTheReading(int operation, string table, string row, string edited, PrimaryOutcome outcome)
        {
            using (Bench bench = new Bench())
            {
                bench.Edit(table, row, edited);
                AssertFails(bench, operation, outcome);
            }
        }

        /// <summary>A Read job compares with its Store job's baseline within the delta limits.</summary>
        [Theory]
        [InlineData(506, "Abus.Source_PATH_DET=0.4", PrimaryOutcome.Fail)]
        [InlineData(2506, "Abus.Source_PATH_DET=0.4", PrimaryOutcome.Failed)]
        [InlineData(906, "Saturation=0", PrimaryOutcome.Failed)]
        [InlineData(2906, "Saturation=0", PrimaryOutcome.Fail)]
        [InlineData(1156, "Saturation=-12", PrimaryOutcome.Fail)]
        [InlineData(3156, "Saturation=-12", PrimaryOutcome.Fail)]
        [InlineData(1206, "Saturation=-15", PrimaryOutcome.Fail)]
        [InlineData(3206, "Saturation=-15", PrimaryOutcome.Fail)]
        [InlineData(1306, "Saturation=-15", PrimaryOutcome.Failed)]
        [InlineData(3306, "Saturation=-15", PrimaryOutcome.Failed)]
        [InlineData(1406, "SpurOffsetMHz=0;SpurBelowCarrier=-5", PrimaryOutcome.Fail)]
        [InlineData(3406, "SpurOffsetMHz=0;SpurBelowCarrier=-5", PrimaryOutcome.Fail)]
        public void ReadFailsWhenAReadingHasMovedPastADeltaLimitSinceStore(int store, string setting, PrimaryOutcome outcome)
        {
            using (Bench bench = new Bench())
            {
                // The Store job runs under the unchanged settings, and only afterwards does Set
                // move the reading. The Read therefore meets a change since Store, not an absolute
                // value out of range.
                bench.Run(store);
                // For the spur case, SpurOffsetMHz=0 puts the spur on the carrier and
                // SpurBelowCarrier=-5 lifts it 5 dB above. With the carrier at A dBm in the
                // analyzer's window, a peak search then lands at A+5, and a next-peak search finds
                // the carrier at A.
                bench.Set(setting);
                AssertFails(bench, store + 1, outcome);
            }
        }
    }
}
