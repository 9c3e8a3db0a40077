/*
 * These tests call the module's static utilities directly, without a bench. The error-check tests
 * use a SimulatedInstrument whose settings file seeds an error queue. The list tests carry typed
 * rows from a CSV file to XML and back through temp files.
 */
using System.IO;
using System.Xml;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.Etms.DutDrivers.MBO.Standalone;
using Agilent.SAFaultDetectives.TestLib;
using Xunit;
using Cannon20CalUtils = Agilent.CalTest.Modules.Cannon20M9430xSelfTest.Utilities.M9430xCalUtils;
using LegacyCalUtils = Agilent.CalTest.Modules.M9430xSelfTest.Utilities.M9430xCalUtils;

namespace Tests
{
    /// <summary>The module's public calls that no algorithm makes.</summary>
    public class PublicCallTests
    {
        /// <summary>
        /// Each argument becomes one line of a fresh temp settings file. Lines of the form
        /// "Error=code,text" fill the simulated instrument's error queue.
        /// </summary>
        private static SimulatedInstrument Instrument(params string[] errors)
        {
            string settings = Path.GetTempFileName();
            File.WriteAllLines(settings, errors);
            return new SimulatedInstrument(settings);
        }

        [Fact]
        public void CheckInstErrorsReportsAndEmptiesTheErrorQueue()
        {
            SimulatedInstrument instrument = Instrument("Error=-113,Undefined header", "Error=-222,Data out of range");
            // The first check returns true because the queue holds errors, and it drains them. The
            // second check on the now-empty queue returns false.
            Assert.True(LegacyCalUtils.CheckInstErrors(new M9430xDutDriver(instrument)));
            Assert.Empty(instrument.Errors);
            Assert.False(LegacyCalUtils.CheckInstErrors(new M9430xDutDriver(instrument)));
        }

        [Fact]
        public void Cannon20CheckInstErrorsReportsAndEmptiesTheErrorQueue()
        {
            SimulatedInstrument instrument = Instrument("Error=-113,Undefined header");
            Assert.True(Cannon20CalUtils.CheckInstErrors(new M9430xDutDriver(instrument)));
            Assert.Empty(instrument.Errors);
            Assert.False(Cannon20CalUtils.CheckInstErrors(new M9430xDutDriver(instrument)));
        }

        [Fact]
        public void TypedListsGoFromCsvToXmlAndBack()
        {
            string csv = Path.GetTempFileName(), xml = Path.GetTempFileName();
            // A header row is followed by two data rows.
            File.WriteAllLines(csv, new[] { "Key,Measurement,Units,Upper Limit,Lower Limit,FE Gain State",
                "1,Power,dBm,1.5,-1.5,16", "2,Gain,dB,3,-2,32" });
            var points = M9430xUtils.ReadCSVList<RXAlignDatapoint>(csv);
            M9430xUtils.WriteXmlList(xml, points);
            var read = M9430xUtils.ReadXmlList<RXAlignDatapoint>(xml);
            Assert.Equal(2, read.Count);
            // ConditionString joins the row's Measurement and FE Gain State with ';', giving
            // "Gain;32" for the second row.
            Assert.Equal("Gain;32", read[1].ConditionString());
            Assert.Equal(-1.5, read[0].LowerLimit);
            Assert.Equal(3, read[1].UpperLimit);

            // The same xml file is rewritten here. CSVListToXML writes only the rows, so the test
            // supplies the enclosing ListRoot element itself.
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                writer.WriteStartElement("ListRoot");
                M9430xUtils.CSVListToXML<Datapoint>(new CSVDrivingData(csv), writer);
                writer.WriteEndElement();
            }
            // The XmlReader overload must read the rewritten file and return the first row, Power.
            using (XmlReader reader = XmlReader.Create(xml))
                Assert.Equal("Power", M9430xUtils.ReadXmlList<Datapoint>(reader)[0].Measurement);
        }
    }
}
