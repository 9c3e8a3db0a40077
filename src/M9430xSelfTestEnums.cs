/*
 * Declares the numeric identifiers of the self-test operations as enums nested in an abstract
 * holder class. The values match the numbers in the CalTestAlgorithmAttribute of the shown tests:
 * 200 for the PLL lock check, 700 for the modulator envelope test, 1157 for the loopback latch
 * read, and 401 and 402 for the dummy and example tests. A value here and the attribute number on
 * its test class go together. Within a test family, the base test sits on a round value, its Store
 * variant at base plus 6, and its Read or Write variant at base plus 7.
 */
namespace Agilent.CalTest.Modules.M9430xSelfTest
{
	/// <summary>
	/// Groups for M9430xSelfTest
	/// </summary>
	abstract class M9430xSelfTestEnums
	{
        /// <summary>
        /// Uses the names of SelfTestGroupsEnum with a Cannon20 prefix and the same numeric values,
        /// so keeping the two in step means changing both.
        /// </summary>
        public enum Cannon20SelfTestGroupsEnum
        {
            Cannon20AbusChecks = 100,
            Cannon20AbusCheckStore = 106,
            Cannon20AbusCheckWrite = 107,

            Cannon20PllLockChecks = 200,

            Cannon20SrDetectorTests = 400,

            Cannon20SrPathTests = 500,
            Cannon20SrPathTestsStore = 506,
            Cannon20SrPathTestsRead = 507,

            Cannon20ModulatorEnvelopeTests = 700,

            Cannon20LimitingAmpTests = 900,
            Cannon20LimitingAmpTestsStore = 906,
            Cannon20LimitingAmpTestsRead = 907,

            Cannon20RxTriggerTests = 1000,

            /// <summary>
            /// This family starts at 1150 rather than a multiple of 100, so its Store and Read
            /// variants fall at 1156 and 1157.
            /// </summary>
            Cannon20LoopbackSrLatchTests = 1150,
            Cannon20LoopbackSrLatchTestsStore = 1156,
            Cannon20LoopbackSrLatchTestsRead = 1157,

            Cannon20LoopbackRcvrTests = 1200,
            Cannon20LoopbackRcvrTestsStore = 1206,
            Cannon20LoopbackRcvrTestsRead = 1207,

            Cannon20LoopbackDuplexPort = 1300,
            Cannon20LoopbackDuplexPortStore = 1306,
            Cannon20LoopbackDuplexPortRead = 1307,

            Cannon20LoopbackExternalTests = 1400,
            Cannon20LoopbackExternalTestsStore = 1406,
            Cannon20LoopbackExternalTestsRead = 1407,

            Cannon20RxSpurCheckTests = 1500,

            Cannon20TxSpurCheckTests = 1600
        }
        public enum GroupsEnum
		{
			Cannon2 = 10,
            Cannon20 = 2000,
            Cannon25 = 4000
        }
        public enum MiscAlignmentsEnum
		{
			/// <summary>
			/// The numbers given to the attributes of DummyCal and ExampleCal; they lie between
			/// SrDetectorTests at 400 and SrPathTests at 500 without sharing a value with either.
			/// </summary>
			DummyCal = 401,
			ExampleCal = 402,
        }
        public enum SelfTestGroupsEnum
		{
			AbusChecks = 100,
			AbusCheckStore = 106,
			AbusCheckWrite = 107,
			PllLockChecks = 200,
			SrDetectorTests = 400,
			SrPathTests = 500,
			SrPathTestsStore = 506,
			SrPathTestsRead = 507,
			ModulatorEnvelopeTests = 700,
			LimitingAmpTests = 900,
			LimitingAmpTestsStore = 906,
			LimitingAmpTestsRead = 907,
			RxTriggerTests = 1000,
			LoopbackSrLatchTests = 1150,
			LoopbackSrLatchTestsStore = 1156,
			LoopbackSrLatchTestsRead = 1157,
			LoopbackRcvrTests=1200,
			LoopbackRcvrTestsStore = 1206,
			LoopbackRcvrTestsRead = 1207,
			LoopbackDuplexPort=1300,
			LoopbackDuplexPortStore = 1306,
			LoopbackDuplexPortRead = 1307,
			LoopbackExternalTests = 1400,
			LoopbackExternalTestsStore = 1406,
			LoopbackExternalTestsRead = 1407,
			RxSpurCheckTests = 1500,
			TxSpurCheckTests = 1600
		}
		public enum SelfTestUtilitiesEnum
		{
			XmlFileBuild = 10,
		}

		public enum TemplateEnum
		{
			TemplateTest = 999,
		}
        public enum UtilitiesEnum
		{
			RXBuildXML = 800,
			GenericBuildXML = 801,			
        }
	}
}
