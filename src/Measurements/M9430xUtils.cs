using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections;

using Agilent.SAFaultDetectives.TestLib;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// M9430X utility classes.
    /// </summary>
    public static class M9430xUtils
    {

        /// <summary>
        /// Converts a generic CSV file, ThermLossDataFile.csv, in Windows-1252 encoding convention
        /// to an XML file according to the specified field names.
        /// </summary>
        /// <param name="csvfilepath">
        /// The csv input file path.
        /// </param>
        /// <param name="xmlfilepath">
        /// The xml output file path.
        /// </param>
        public static void GenericCSVListToXML(string csvfilepath, string xmlfilepath, List<string> fields)
        {
            // read data from csv file
            CSVDrivingData data = new CSVDrivingData(csvfilepath);
            // Converts every key row of the CSV into a Datapoint element holding Field/Value
            // pairs, in the order the fields are given; a field listed twice makes the dictionary
            // Add throw.
            XmlWriterSettings xmlwritersettings = new XmlWriterSettings();
            xmlwritersettings.Indent = true;
            xmlwritersettings.ConformanceLevel = ConformanceLevel.Document;
            // FileMode.Create truncates any existing file; the stream is closed even when an
            // exception is thrown.
            using (FileStream xmlfilestream = File.Open(xmlfilepath, FileMode.Create, FileAccess.Write))
            {
                XmlWriter writer = XmlWriter.Create(xmlfilestream, xmlwritersettings);

                // go parse through the data! wheeeeeeeeeeeeeeeee
                ArrayList keyList = data.GetKeyDataList();
                List<Dictionary<string, string>> wholefile = new List<Dictionary<string, string>>();
                string key, value;
                for (int i = 0; i < keyList.Count; i++)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    key = keyList[i].ToString();
                    for (int j = 0; j < fields.Count; j++)
                    {
                        data.GetData(key, fields[j], out value);
                        row.Add(fields[j], value);
                    }
                    wholefile.Add(row);
                }

                // write the xml file
                writer.WriteStartDocument();

                // start root element
                writer.WriteStartElement("DatapointsRoot");
                foreach (Dictionary<string, string> dict in wholefile)
                {
                    // start datapoint element
                    writer.WriteStartElement("Datapoint");

                    // Write the fields and values
                    foreach (KeyValuePair<string, string> pair in dict)
                    {
                        writer.WriteStartElement("FieldValuePair");
                        writer.WriteElementString("Field", pair.Key);
                        writer.WriteElementString("Value", pair.Value);
                        writer.WriteEndElement();
                    }

                    // end datapoint element
                    writer.WriteEndElement();
                }
                // end root element
                writer.WriteEndElement();

                // end document
                writer.WriteEndDocument();
                // The writer must be flushed before the stream closes, or buffered XML is lost.
                writer.Flush();
                xmlfilestream.Close();

            }
        }


        //
        // given a StreamReader pointing to a file with the following form:
        //
        // Datapoint, Field1, Field2, ...
        // Datapoint1, value1, value2, ...
        // Datapoint2, value1, value2, ...
        //
        // returns a list of maps, where each map in the list represents a row of the csv file and maps the field name to the value
        //
        public static List<Dictionary<string, string>> ReadGenericCsvDatapoints(StreamReader DatapointFile)
        {
            List<Dictionary<string, string>> listOfDicts = new List<Dictionary<string, string>>();

            bool endOfFile = false;
            // The first line is the header; column 0 is the datapoint name and is never stored as
            // a field.
            string TopLine = DatapointFile.ReadLine();
            string[] GenericHeader = TopLine.Split(',');
            Dictionary<string, string> temp;
            string[] lineValues;

            // One dictionary per remaining line; reading stops at end of stream. An empty file
            // makes TopLine null and Split throws.
            do
            {
                temp = new Dictionary<string, string>();
                if (!DatapointFile.EndOfStream)
                {
                    string line = DatapointFile.ReadLine();
                    lineValues = line.Split(',');

                    // An empty cell is skipped, so its field is absent from the row; a row longer
                    // than the header throws IndexOutOfRange, and a duplicate header name throws
                    // on Add.
                    for (int j = 1; j < lineValues.Length; j++)
                    {
                        if (lineValues[j] != "") temp.Add(GenericHeader[j], lineValues[j]);
                    }

                    listOfDicts.Add(temp);
                }
                else
                {
                    endOfFile = true;
                }
            } while (!endOfFile);

            return listOfDicts;
        }

        //
        // given the path to an xml file, parses it and returns a list of maps, where each map in the list represents a datapoint
        //
        public static List<Dictionary<string, string>> ReadGenericXMLDatapoints(string xmlfilepath)
        {
            List<Dictionary<string, string>> listOfDicts = new List<Dictionary<string, string>>();
            bool rootFound = true;

            using (FileStream xmlfilestream = File.Open(xmlfilepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                XmlReader reader = XmlReader.Create(xmlfilestream, settings);

                // rootFound turns false only when there is no DatapointsRoot; the method then
                // throws below.
                if (reader.LocalName != "DatapointsRoot") rootFound = reader.ReadToFollowing("DatapointsRoot");
                if (rootFound)
                {
                    // A table with no rows is written as an empty root, <DatapointsRoot />.
                    bool IsEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement();
                    // Assumes the element layout written by GenericCSVListToXML; any other element, or
                    // an empty element written as <x/> inside the root, makes the
                    // ReadStart/ReadElementString calls throw.
                    while (!IsEmpty && reader.NodeType != XmlNodeType.EndElement)
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        string field, value;
                        reader.ReadStartElement("Datapoint");
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            reader.ReadStartElement("FieldValuePair");
                            field = reader.ReadElementString("Field");
                            value = reader.ReadElementString("Value");
                            reader.ReadEndElement();
                            // Duplicate Field names inside one Datapoint throw on Add.
                            dict.Add(field, value);
                        }
                        reader.ReadEndElement();
                        listOfDicts.Add(dict);
                    }
                }
                else
                {
                    throw new Exception("Unable to seek to first datapoint in XML file.");
                }
                reader.Close();
                xmlfilestream.Close();
            }
            return listOfDicts;
        }

        /// <summary>
        /// Parse a CSV file containing drivingdata kit_key phrases.
        /// For each kit_key, instantiate an object of type T and populate its fields as defined by
        /// the field mapping for type T to the field name in the CSV file.
        /// Returns a list of these instantiated objects of type T to the caller.
        /// The CSV is unchanged.
        /// </summary>
        /// <typeparam name="T">
        /// The type of object that will hold the data from the CSV file.  Each row in the CSV is
        /// transferred to an instance of an object of this type and those instances are returned
        /// as a List<T> to the caller.
        /// Must implement ICSVDrivingDataReadable and System.Xml.Serialization.IXmlSerializable and
        /// have a no-arg constructor.
        /// </typeparam>
        /// <param name="CsvFile">The CSV file to read.  Must already be opened/initialized.</param>
        /// <param name="XmlFile">The Xml file to update.  Must not be wholly populated.
        /// Will be populated with all datapoints in the csv file.</param>
        public static void CSVListToXML<T>(CSVDrivingData CsvFile, XmlWriter XmlFile) where T : ICSVDrivingDataReadable, IXmlSerializable, new()
        {
            // Needs the writer already inside a document; this adds one List.<TypeName> element
            // and does not close the document.
            List<T> ListFromCSV = ReadCSVList<T>(CsvFile);
            WriteXmlList<T>(XmlFile, ListFromCSV);
        }

        /// <summary>
        /// Reads a list of datapoints from an already-opened CSV file.
        /// </summary>
        /// <typeparam name="T">
        /// The type of object that will hold the data from the CSV file.  Each row in the CSV is
        /// transferred to an instance of an object of this type and those instances are returned
        /// as a List<T> to the caller.
        /// Must implement ICSVDrivingDataReadable and have a no-arg constructor.
        /// </typeparam>
        /// <param name="CsvFile">The csv file to read.</param>
        /// <returns>A list of datapoints with the Datapoint derived from each row in the CSV file.</returns>
        public static List<T> ReadCSVList<T>(CSVDrivingData CsvFile) where T : ICSVDrivingDataReadable, new()
        {
            List<T> ListFromCSV = new List<T>();
            T FromCSV;
            ArrayList DataKeyList = CsvFile.GetKeyDataList();
            for (int i = 0; i < DataKeyList.Count; i++)
            {
                string DataKey = DataKeyList[i].ToString();
                FromCSV = new T();
                FromCSV.ReadFromCSV(CsvFile, DataKey);
                ListFromCSV.Add(FromCSV);
            }

            return ListFromCSV;
        }

        /// <summary>
        /// Reads a list of datapoints from the given CSV file.
        /// </summary>
        /// <typeparam name="T">
        /// The type of object that will hold the data from the CSV file.  Each row in the CSV is
        /// transferred to an instance of an object of this type and those instances are returned
        /// as a List<T> to the caller.
        /// Must implement ICSVDrivingDataReadable and have a no-arg constructor.
        /// </typeparam>
        /// <param name="CsvFileName">The csv file to read.</param>
        /// <returns>A list of datapoints with the Datapoing derived from each row in the CSV file.</returns>
        public static List<T> ReadCSVList<T>(string CsvFileName) where T : ICSVDrivingDataReadable, new()
        {
            CSVDrivingData CsvFile = new CSVDrivingData(CsvFileName);
            List<T> ListFromCSV = ReadCSVList<T>(CsvFile);
            return ListFromCSV;
        }

        /// <summary>
        /// Writes a generic list of XmlSerializable datapoints to the given already-initiatilzed xml file.
        /// </summary>
        /// <typeparam name="T">The type of datapoints in the list.  Each row in the csv is converted into an element of type T.</typeparam>
        /// <param name="writer">An initialized xml writer.</param>
        /// <param name="items">A list of items of type T.</param>
        public static void WriteXmlList<T>(XmlWriter writer, List<T> items) where T : IXmlSerializable
        {
            // Items are written in list order inside List.<T.Name>, matching the element
            // ReadXmlList<T> looks for.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string ItemName = typeof(T).Name;

            // Put all the items in a root element List.<T.Name>
            writer.WriteStartElement("List." + ItemName);
            foreach (T item in items)
            {
                serializer.Serialize(writer, item);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a generic list of XmlSerializable datapoints to the given file name.
        /// </summary>
        /// <typeparam name="T">The type of datapoints in the list.  Each row in the csv is converted into an element of type T.</typeparam>
        /// <param name="XmlFilePath">The path to the file to be written.  Will be overwritten if it already exists.</param>
        /// <param name="items">A list of items of type T.</param>
        public static void WriteXmlList<T>(string XmlFilePath, List<T> items) where T : IXmlSerializable
        {
            using (FileStream XmlFile = File.Open(XmlFilePath, FileMode.Create, FileAccess.Write))
            {
                XmlWriterSettings xmlwritersettings = new XmlWriterSettings();
                xmlwritersettings.Indent = true;
                xmlwritersettings.ConformanceLevel = ConformanceLevel.Document;
                XmlWriter writer = XmlWriter.Create(XmlFile, xmlwritersettings);

                writer.WriteStartDocument();
                writer.WriteStartElement("ListRoot");
                WriteXmlList<T>(writer, items);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                XmlFile.Close();
            }
        }

        /// <summary>
        /// Reads a generic list of XmlSerializable datapoints from the given already-initiatilzed xml file.
        /// </summary>
        /// <typeparam name="T">The type of object to read in from the file.</typeparam>
        /// <param name="reader">An initialized xml reader.</param>
        public static List<T> ReadXmlList<T>(XmlReader reader) where T : IXmlSerializable
        {
            List<T> items = new List<T>();
            T item;
            // listFound turns false only when the List element cannot be found.
            bool listFound = true;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            string ItemName = typeof(T).Name;

            // Put all the items in a root element List.<T.Name>
            if (reader.LocalName != "List." + ItemName)
            {
                listFound = reader.ReadToFollowing("List." + ItemName);
            }
            if (!listFound)
            {
                throw new Exception("Unable to find XML tag for list of " + ItemName + "s: List." + ItemName);
            }

            // An empty list is written as <List.TypeName />, which has no end element.
            bool IsEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            while (!IsEmpty && reader.NodeType != XmlNodeType.EndElement)
            {
                // Only elements named after T are deserialized; any other node is skipped one Read
                // at a time.
                if (reader.LocalName == ItemName)
                {
                    item = (T)serializer.Deserialize(reader);
                    items.Add(item);
                }
                else
                {
                    reader.Read();
                }
            }
            if (!IsEmpty) reader.ReadEndElement();

            // Leaves the reader just after the list's end element, so a caller may keep reading
            // the same document.
            return items;
        }

        /// <summary>
        /// Reads a generic list of XmlSerializable datapoints from the given path to an xml file.
        /// </summary>
        /// <typeparam name="T">The type of datapoints in the list.  Each row in the csv is converted into an element of type T.</typeparam>
        /// <param name="XmlFilePath">The path to the file to be read.</param>
        public static List<T> ReadXmlList<T>(string XmlFilePath) where T : IXmlSerializable
        {

            using (FileStream XmlFile = File.Open(XmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.IgnoreWhitespace = true;
                xmlReaderSettings.ConformanceLevel = ConformanceLevel.Document;
                XmlReader reader = XmlReader.Create(XmlFile, xmlReaderSettings);
                List<T> items = ReadXmlList<T>(reader);
                reader.Close();
                XmlFile.Close();
                return items;
            }
        }

    }

    /// <summary>
    /// A class corresponding to datapoints in Sant* and MTS data files but which doesn't contain any
    /// instrument-specific values, like number of averages, minimum IF RBW, and the like.
    /// </summary>
    public class Datapoint : IXmlSerializable, ICSVDrivingDataReadable
    {
        private string m_Measurement;
        private string m_ResultUnits;
        private double m_UpperLimit;
        private double m_LowerLimit;

        public string Measurement
        {
            get { return m_Measurement; }
            set { m_Measurement = value; }
        }
        public string ResultUnits
        {
            get { return m_ResultUnits; }
            set { m_ResultUnits = value; }
        }
        public double UpperLimit
        {
            get { return m_UpperLimit; }
            set { m_UpperLimit = value; }
        }
        public double LowerLimit
        {
            get { return m_LowerLimit; }
            set { m_LowerLimit = value; }
        }

        /// <summary>
        /// Defaults are null strings and zero limits until they are set from CSV or XML.
        /// </summary>
        public Datapoint()
        {
            Measurement = null;
            UpperLimit = 0.0;
            LowerLimit = 0.0;
            ResultUnits = null;
        }

        #region ICSVDrivingDataReadable Members

        public virtual void ReadFromCSV(CSVDrivingData CsvFile, string key)
        {
            string measurement;
            CsvFile.GetData(key, "Measurement", out measurement);
            string units;
            CsvFile.GetData(key, "Units", out units);
            double upper;
            CsvFile.GetData(key, "Upper Limit", out upper);
            double lower;
            CsvFile.GetData(key, "Lower Limit", out lower);
            Measurement = measurement;
            ResultUnits = units;
            UpperLimit = upper;
            LowerLimit = lower;
        }

        #endregion

        public virtual string ConditionString()
        {
            return Measurement;
        }

        public virtual string FieldsString()
        {
            return "Measurement";
        }

        #region XmlSerializer Methods

        /// <summary>
        /// Elements must come in exactly the order WriteToXML writes them; ReadElementString throws
        /// on any other order.
        /// </summary>
        public virtual void ReadFromXML(XmlReader reader)
        {
            Measurement = reader.ReadElementString("Measurement");
            ResultUnits = reader.ReadElementString("ResultUnits");
            // Limits are written with four decimals (F4), so a round trip keeps only that
            // precision.
            UpperLimit = Double.Parse(reader.ReadElementString("UpperLimit"));
            LowerLimit = Double.Parse(reader.ReadElementString("LowerLimit"));
        }

        public virtual void WriteToXML(XmlWriter writer)
        {
            writer.WriteElementString("Measurement", Measurement);
            writer.WriteElementString("ResultUnits", ResultUnits);
            writer.WriteElementString("UpperLimit", UpperLimit.ToString("F4"));
            writer.WriteElementString("LowerLimit", LowerLimit.ToString("F4"));
        }

        #endregion

        #region IXmlSerializable Members

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // IsEmptyElement must be read before ReadStartElement moves the reader past the
            // element.
            bool IsEmpty = reader.IsEmptyElement;   //turns out we need to keep the thing we're calling now since it's destructive
            reader.ReadStartElement();              //eats an element but only for reading

            // An empty element has no end element; ReadStartElement has already consumed it.
            if (!IsEmpty)
            {
                ReadFromXML(reader);
                reader.ReadEndElement();
            }

        }

        /// <summary>
        /// Writes only the child elements; XmlSerializer writes the enclosing element named after
        /// the type.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            WriteToXML(writer);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        #endregion

    }

    /// <summary>
    /// A Datapoint containing an FE Gain State field.
    /// </summary>
    public class RXAlignDatapoint : Datapoint
    {
        private string m_FeGainState;

        public RXAlignDatapoint()
        {
            FeGainState = null;
        }

        public string FeGainState
        {
            get { return m_FeGainState; }
            set { m_FeGainState = value; }
        }

        public override string ConditionString()
        {
            return base.ConditionString() + ";" + FeGainState;
        }

        public override string FieldsString()
        {
            return base.FieldsString() + ";FE Gain State";
        }

        public override void ReadFromCSV(CSVDrivingData CsvFile, string key)
        {
            base.ReadFromCSV(CsvFile, key);
            string FeGain;
            CsvFile.GetData(key, "FE Gain State", out FeGain);
            FeGainState = FeGain;
        }

        public override void ReadFromXML(XmlReader reader)
        {
            base.ReadFromXML(reader);
            // FeGainState goes after the base elements, matching the order WriteToXML uses.
            FeGainState = reader.ReadElementString("FeGainState");
        }

        public override void WriteToXML(XmlWriter writer)
        {
            base.WriteToXML(writer);
            writer.WriteElementString("FeGainState", FeGainState);
        }

    }

}
