/*
 * Runs as a CalTest step that handles 42 self-test tables: 21 kept under \csv and 21 with the same
 * base names under \csv\SelfTestCannon20. Each table is described by three parallel fields that
 * share a numeric suffix: a relative CSV path, a relative XML path and a list of column names.
 * When UserRun is called, GenericCSVToXMLTest first prefixes the working directory to every path,
 * once per instance. Then, for each table in turn, it passes the CSV path, XML path and column
 * list to M9430xUtils.GenericCSVListToXML and reads the same XML path back with
 * M9430xUtils.ReadGenericXMLDatapoints. The step logs the entry counts of the first two tables and
 * reports Pass once all 42 call pairs have returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Modules.M9430xSelfTest.Measurements;
using Agilent.Apa.MfgTools.MfgUtils;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Utilities
{
    /// <summary>
    /// Tables are keyed by suffix: N in mCSVfilenameN, mXMLfilenameN and mFieldsN must name the
    /// same table, and GenericCSVToXMLTest repeats that suffix in its join and in its call pair. In
    /// the \csv set the suffixes are 1, 2 and 4 to 22. In the SelfTestCannon20 set they are 43 for
    /// ABUS_VAL_CHK, 23 for REG_VAL_CHK and 24 to 42 for the rest, so from 24 on a Cannon20 suffix
    /// is its \csv twin plus 20. Adding a table means adding all three fields plus a join and a
    /// call pair.
    /// </summary>
    [CalTestAlgorithm(10, "Build XML files needed for SelfTest",
    OperationTypeEnum.Custom, OperationRecoverTypeEnum.Exception)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class SelfTestBuildXML : M9430xSelfTestBase
    {
        #region Private variables initialized

        // transmit values have a different number of fields than receive values.
       
        private bool mPathsJoined = false;
        /// <summary>
        /// Relative to the working directory and starting with a backslash, as the plain string
        /// join needs. The XMLfilename property reads and writes this field directly, so after the
        /// first run it holds the absolute path. The mPathsJoined flag above stays false until that
        /// join has been done.
        /// </summary>
        private string mXMLfilename = @"\csv\ABUS_VAL_CHK.xml";
        /// <summary>
        /// Table 2; together with table 1 it supplies the only entry counts that appear in the log
        /// line at the end of GenericCSVToXMLTest.
        /// </summary>
        private string mXMLfilename2 = @"\csv\REG_VAL_CHK.xml";
       
        /// <summary>
        /// The \csv set jumps from suffix 2 to 4, and nothing in the class uses suffix 3, so
        /// reusing it means declaring all three fields and adding both the join and the call pair
        /// together.
        /// </summary>
        private string mXMLfilename4 = @"\csv\DetectorTests.xml";
        private string mXMLfilename5 = @"\csv\LimAmpCHK.xml";
        private string mXMLfilename6 = @"\csv\LoopbackReceiverTest.xml";
        /// <summary>
        /// RxTriggerTests, converted with mFields7, whose Cannon20 twin is suffix 27.
        /// </summary>
        private string mXMLfilename7 = @"\csv\RxTriggerTests.xml";
        private string mXMLfilename8 = @"\csv\SrPathTests.xml";
        private string mXMLfilename9 = @"\csv\LoopbackDuplexTest.xml";
        private string mXMLfilename10 = @"\csv\ModulatorEnvelopeTest.xml";
        private string mXMLfilename11 = @"\csv\LoopbackSourceTest_L.xml";
        private string mXMLfilename12 = @"\csv\LoopbackExternalTest.xml";
        /// <summary>
        /// The receive and transmit spur tables, 13 and 14, take lists of 5 and 8 names
        /// respectively.
        /// </summary>
        private string mXMLfilename13 = @"\csv\RxSpurCheckTest.xml";
        private string mXMLfilename14 = @"\csv\TxSpurCheckTest.xml";
        private string mXMLfilename15 = @"\csv\RXAIFATT.xml";
        /// <summary>
        /// Paired with mFields16, which holds a single column name.
        /// </summary>
        private string mXMLfilename16 = @"\csv\TXStatusTableCatalog.xml";
        /// <summary>
        /// The four per-port RFIO tables, suffixes 17 to 20, share one column layout, but each
        /// table gets its own list object.
        /// </summary>
        private string mXMLfilename17 = @"\csv\RFIO1_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename18 = @"\csv\RFIO2_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename19 = @"\csv\RFIO3_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename20 = @"\csv\RFIO4_SourceAmp_RFIOAmp.xml";
        /// <summary>
        /// The 4FD tables, 21 and 22, are converted with lists that repeat the names of mFields12
        /// and mFields9 respectively.
        /// </summary>
        private string mXMLfilename21 = @"\csv\LoopbackExternalTest4FD.xml";
        private string mXMLfilename22 = @"\csv\LoopbackDuplexTest4FD.xml";

        /// <summary>
        /// The SelfTestCannon20 set lists ABUS_VAL_CHK first under suffix 43. Declaration order,
        /// join order and conversion order all put 43 ahead of 23, even though the suffix breaks
        /// the otherwise ascending run.
        /// </summary>
        private string mXMLfilename43 = @"\csv\SelfTestCannon20\ABUS_VAL_CHK.xml";
        /// <summary>
        /// From here on, each Cannon20 path keeps the same base file name as its \csv twin; only
        /// the extra folder level differs.
        /// </summary>
        private string mXMLfilename23 = @"\csv\SelfTestCannon20\REG_VAL_CHK.xml";
        private string mXMLfilename24 = @"\csv\SelfTestCannon20\DetectorTests.xml";
        private string mXMLfilename25 = @"\csv\SelfTestCannon20\LimAmpCHK.xml";
        private string mXMLfilename26 = @"\csv\SelfTestCannon20\LoopbackReceiverTest.xml";
        private string mXMLfilename27 = @"\csv\SelfTestCannon20\RxTriggerTests.xml";
        private string mXMLfilename28 = @"\csv\SelfTestCannon20\SrPathTests.xml";
        private string mXMLfilename29 = @"\csv\SelfTestCannon20\LoopbackDuplexTest.xml";
        private string mXMLfilename30 = @"\csv\SelfTestCannon20\ModulatorEnvelopeTest.xml";
        private string mXMLfilename31 = @"\csv\SelfTestCannon20\LoopbackSourceTest_L.xml";
        private string mXMLfilename32 = @"\csv\SelfTestCannon20\LoopbackExternalTest.xml";
        private string mXMLfilename33 = @"\csv\SelfTestCannon20\RxSpurCheckTest.xml";
        private string mXMLfilename34 = @"\csv\SelfTestCannon20\TxSpurCheckTest.xml";
        private string mXMLfilename35 = @"\csv\SelfTestCannon20\RXAIFATT.xml";
        private string mXMLfilename36 = @"\csv\SelfTestCannon20\TXStatusTableCatalog.xml";
        private string mXMLfilename37 = @"\csv\SelfTestCannon20\RFIO1_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename38 = @"\csv\SelfTestCannon20\RFIO2_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename39 = @"\csv\SelfTestCannon20\RFIO3_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename40 = @"\csv\SelfTestCannon20\RFIO4_SourceAmp_RFIOAmp.xml";
        private string mXMLfilename41 = @"\csv\SelfTestCannon20\LoopbackExternalTest4FD.xml";
        private string mXMLfilename42 = @"\csv\SelfTestCannon20\LoopbackDuplexTest4FD.xml";

        /// <summary>
        /// CSV sources. Each mCSVfilenameN differs from mXMLfilenameN only in its .csv extension.
        /// Only table 1's CSV path is exposed, through the CSVfilename property.
        /// </summary>
        private string mCSVfilename = @"\csv\ABUS_VAL_CHK.csv";
        private string mCSVfilename2 = @"\csv\REG_VAL_CHK.csv";

         private string mCSVfilename4 = @"\csv\DetectorTests.csv";
        private string mCSVfilename5 = @"\csv\LimAmpCHK.csv";
        /// <summary>
        /// LoopbackReceiverTest, the table whose column list mFields6 is the longest of all, at 17
        /// names.
        /// </summary>
        private string mCSVfilename6 = @"\csv\LoopbackReceiverTest.csv";
        private string mCSVfilename7 = @"\csv\RxTriggerTests.csv";
        private string mCSVfilename8 = @"\csv\SrPathTests.csv";
        private string mCSVfilename9 = @"\csv\LoopbackDuplexTest.csv";
        private string mCSVfilename10 = @"\csv\ModulatorEnvelopeTest.csv";
        private string mCSVfilename11 = @"\csv\LoopbackSourceTest_L.csv";
        private string mCSVfilename12 = @"\csv\LoopbackExternalTest.csv";
        private string mCSVfilename13 = @"\csv\RxSpurCheckTest.csv";
        private string mCSVfilename14 = @"\csv\TxSpurCheckTest.csv";
        private string mCSVfilename15 = @"\csv\RXAIFATT.csv";
        private string mCSVfilename16 = @"\csv\TXStatusTableCatalog.csv";
        private string mCSVfilename17 = @"\csv\RFIO1_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename18 = @"\csv\RFIO2_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename19 = @"\csv\RFIO3_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename20 = @"\csv\RFIO4_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename21 = @"\csv\LoopbackExternalTest4FD.csv";
        private string mCSVfilename22 = @"\csv\LoopbackDuplexTest4FD.csv";

        /// <summary>
        /// Cannon20 CSV sources, using the same suffixes as the Cannon20 XML paths, so
        /// mCSVfilename43 pairs with mXMLfilename43 and mFields43.
        /// </summary>
        private string mCSVfilename43 = @"\csv\SelfTestCannon20\ABUS_VAL_CHK.csv";
        private string mCSVfilename23 = @"\csv\SelfTestCannon20\REG_VAL_CHK.csv";
        private string mCSVfilename24 = @"\csv\SelfTestCannon20\DetectorTests.csv";
        private string mCSVfilename25 = @"\csv\SelfTestCannon20\LimAmpCHK.csv";
        private string mCSVfilename26 = @"\csv\SelfTestCannon20\LoopbackReceiverTest.csv";
        private string mCSVfilename27 = @"\csv\SelfTestCannon20\RxTriggerTests.csv";
        private string mCSVfilename28 = @"\csv\SelfTestCannon20\SrPathTests.csv";
        private string mCSVfilename29 = @"\csv\SelfTestCannon20\LoopbackDuplexTest.csv";
        /// <summary>
        /// ModulatorEnvelopeTest under SelfTestCannon20; paired with mFields30, which carries an
        /// ARB column.
        /// </summary>
        private string mCSVfilename30 = @"\csv\SelfTestCannon20\ModulatorEnvelopeTest.csv";
        private string mCSVfilename31 = @"\csv\SelfTestCannon20\LoopbackSourceTest_L.csv";
        private string mCSVfilename32 = @"\csv\SelfTestCannon20\LoopbackExternalTest.csv";
        private string mCSVfilename33 = @"\csv\SelfTestCannon20\RxSpurCheckTest.csv";
        private string mCSVfilename34 = @"\csv\SelfTestCannon20\TxSpurCheckTest.csv";
        private string mCSVfilename35 = @"\csv\SelfTestCannon20\RXAIFATT.csv";
        private string mCSVfilename36 = @"\csv\SelfTestCannon20\TXStatusTableCatalog.csv";
        private string mCSVfilename37 = @"\csv\SelfTestCannon20\RFIO1_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename38 = @"\csv\SelfTestCannon20\RFIO2_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename39 = @"\csv\SelfTestCannon20\RFIO3_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename40 = @"\csv\SelfTestCannon20\RFIO4_SourceAmp_RFIOAmp.csv";
        private string mCSVfilename41 = @"\csv\SelfTestCannon20\LoopbackExternalTest4FD.csv";
        private string mCSVfilename42 = @"\csv\SelfTestCannon20\LoopbackDuplexTest4FD.csv";
        
       
        /// <summary>
        /// The 14 column names handed over with table 1 (ABUS_VAL_CHK). The Fields property returns
        /// and replaces this very list object, so changing it through the property affects table 1
        /// only, not its Cannon20 twin mFields43.
        /// </summary>
        private List<string> mFields = new List<string> { "Port", "Freq", "Level", "Area", "Lower Limits", "Upper Limits", "Typical", "Limit Scale Factor", "Detection Node", "PADB Test Name", "Note", "Uncty", "Units", "Skip Status" };

        /// <summary>
        /// Uses singular "Lower Limit"/"Upper Limit" where mFields uses the plural. Each list is
        /// passed verbatim, so names must be edited per table and cannot be assumed shared between
        /// tables.
        /// </summary>
        private List<string> mFields2 = new List<string> { "Area", "Lower Limit", "Upper Limit", "Start Freq", "Stop Freq", "Detection Node", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status"};
       
       
        /// <summary>
        /// Holds a single "Limit" column alongside "Lower Limits" and "Upper Limits"; its Cannon20
        /// twin is mFields24.
        /// </summary>
        private List<string> mFields4 = new List<string> { "Area", "Detection Node", "Limit", "Lower Limits", "Upper Limits", "Frequency", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status"};
        private List<string> mFields5 = new List<string> { "Area", "Lower Limit", "Upper Limit", "Frequency", "Start Level", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit"};
        /// <summary>
        /// At 17 names this is the longest list; mFields26 repeats it name for name.
        /// </summary>
        private List<string> mFields6 = new List<string> { "Area", "Loopback Mode", "Frequency", "Mode", "AMP11", "AMP12", "ATT7", "ATT8", "ATT9", "ATT11", "Source Level", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit"};
        private List<string> mFields7 = new List<string> { "Area", "Lower Limit", "Upper Limit", "Frequency", "Level", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status"};
        private List<string> mFields8 = new List<string> { "Area", "Detection Node", "Mode", "ATT1", "ATT2", "Lower Limit", "Upper Limit", "Frequency", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit"};
        private List<string> mFields9 = new List<string> { "Area", "Loopback Mode", "Point Mode", "Frequency", "Source Level", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };
        /// <summary>
        /// Adds an "ARB" column that the other detector-style lists lack; mFields30 repeats it.
        /// </summary>
        private List<string> mFields10 = new List<string> { "Area", "ARB", "Detection Node", "Lower Limits", "Upper Limits", "Frequency", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status"};
        private List<string> mFields11 = new List<string> { "Area", "Loopback Mode", "Mode", "Frequency", "ATT1", "ATT2", "ATT3X", "ATT5", "ATT6", "AMP7", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit"};
        /// <summary>
        /// This list ends with "NF" and "Mix", as does mFields21. mFields32 stops at "Upper Delta
        /// Limit", so the two LoopbackExternalTest tables do not share a field set across the folders.
        /// </summary>
        private List<string> mFields12 = new List<string> { "TransmitPort", "ReceivePort", "Frequency(MHz)", "Lower Limits", "Upper Limits", "Units", "ARB File Path", "ARB File Name", "IQOffset(MHz)", "Lower Delta Limit", "Upper Delta Limit", "NF", "Mix"};
        /// <summary>
        /// The receive-spur layout has 5 names, while the transmit-spur list mFields14 has 8: it
        /// adds TransmitPort, Amplitude(dBm) and IsNearbySpur.
        /// </summary>
        private List<string> mFields13 = new List<string> { "ReceivePort", "Frequency(MHz)", "Lower Limits", "Upper Limits", "Units" };
        private List<string> mFields14 = new List<string> { "TransmitPort", "ReceivePort", "Frequency(MHz)", "Amplitude(dBm)", "Lower Limits", "Upper Limits", "Units", "IsNearbySpur" };
        private List<string> mFields15 = new List<string> { "Freq(MHz)", "Port1-AIF ATT(dB)", "Port3-AIF ATT(dB)", "P1.5_Port1-AIF ATT(dB)", "P1.5_Port3-AIF ATT(dB)" };
        /// <summary>
        /// Table 16 is converted with this one-name list.
        /// </summary>
        private List<string> mFields16 = new List<string> { "Status Table Name" };
        /// <summary>
        /// Lists 17 to 20 hold the same ten names but are four distinct List objects, so editing
        /// one table's layout leaves the other three unchanged.
        /// </summary>
        private List<string> mFields17 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        private List<string> mFields18 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        private List<string> mFields19 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        private List<string> mFields20 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        /// <summary>
        /// The same 13 names as mFields12, including NF and Mix, but held in a separate list.
        /// </summary>
        private List<string> mFields21 = new List<string> { "TransmitPort", "ReceivePort", "Frequency(MHz)", "Lower Limits", "Upper Limits", "Units", "ARB File Path", "ARB File Name", "IQOffset(MHz)", "Lower Delta Limit", "Upper Delta Limit", "NF", "Mix" };
        /// <summary>
        /// The same 11 names as mFields9 for LoopbackDuplexTest, in the same order.
        /// </summary>
        private List<string> mFields22 = new List<string> { "Area", "Loopback Mode", "Point Mode", "Frequency", "Source Level", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };


        /// <summary>
        /// The same 14 names as mFields, but a separate object, so the Fields property never
        /// reaches this Cannon20 list.
        /// </summary>
        private List<string> mFields43 = new List<string> { "Port", "Freq", "Level", "Area", "Lower Limits", "Upper Limits", "Typical", "Limit Scale Factor", "Detection Node", "PADB Test Name", "Note", "Uncty", "Units", "Skip Status" };

        /// <summary>
        /// mFields23 repeats mFields2. Lists 24 to 31, 33 to 40 and 42 repeat their \csv twins at
        /// the suffix minus 20, name for name, while mFields41 stops short of NF and Mix.
        /// </summary>
        private List<string> mFields23 = new List<string> { "Area", "Lower Limit", "Upper Limit", "Start Freq", "Stop Freq", "Detection Node", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status" };
        
        
        private List<string> mFields24 = new List<string> { "Area", "Detection Node", "Limit", "Lower Limits", "Upper Limits", "Frequency", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status" };
        /// <summary>
        /// Like mFields5, this list ends with the two delta limit columns after "Skip Status".
        /// </summary>
        private List<string> mFields25 = new List<string> { "Area", "Lower Limit", "Upper Limit", "Frequency", "Start Level", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };
        private List<string> mFields26 = new List<string> { "Area", "Loopback Mode", "Frequency", "Mode", "AMP11", "AMP12", "ATT7", "ATT8", "ATT9", "ATT11", "Source Level", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };
        private List<string> mFields27 = new List<string> { "Area", "Lower Limit", "Upper Limit", "Frequency", "Level", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status" };
        private List<string> mFields28 = new List<string> { "Area", "Detection Node", "Mode", "ATT1", "ATT2", "Lower Limit", "Upper Limit", "Frequency", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };
        private List<string> mFields29 = new List<string> { "Area", "Loopback Mode", "Point Mode", "Frequency", "Source Level", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };
        /// <summary>
        /// Repeats mFields10, including the ARB column.
        /// </summary>
        private List<string> mFields30 = new List<string> { "Area", "ARB", "Detection Node", "Lower Limits", "Upper Limits", "Frequency", "PADB Test Name", "PADB Y Axis Label", "Units", "Skip Status" };
        private List<string> mFields31 = new List<string> { "Area", "Loopback Mode", "Mode", "Frequency", "ATT1", "ATT2", "ATT3X", "ATT5", "ATT6", "AMP7", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };
        private List<string> mFields32 = new List<string> { "TransmitPort", "ReceivePort", "Frequency(MHz)", "Lower Limits", "Upper Limits", "Units", "ARB File Path", "ARB File Name", "IQOffset(MHz)", "Lower Delta Limit", "Upper Delta Limit" };
        private List<string> mFields33 = new List<string> { "ReceivePort", "Frequency(MHz)", "Lower Limits", "Upper Limits", "Units" };
        private List<string> mFields34 = new List<string> { "TransmitPort", "ReceivePort", "Frequency(MHz)", "Amplitude(dBm)", "Lower Limits", "Upper Limits", "Units", "IsNearbySpur" };
        private List<string> mFields35 = new List<string> { "Freq(MHz)", "Port1-AIF ATT(dB)", "Port3-AIF ATT(dB)", "P1.5_Port1-AIF ATT(dB)", "P1.5_Port3-AIF ATT(dB)" };
        private List<string> mFields36 = new List<string> { "Status Table Name" };
        private List<string> mFields37 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        private List<string> mFields38 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        private List<string> mFields39 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        private List<string> mFields40 = new List<string> { "Freq(MHz)", "ATT1(dB)", "ATT2(dB)", "ATT3(dB)", "ATT4(dB)", "ATT5(dB)", "ATT6(dB)", "AMP7(bool)", "AMP9(bool)", "DAC Scaling" };
        /// <summary>
        /// Like mFields32, the Cannon20 4FD external list ends at "Upper Delta Limit", giving 11
        /// names against the 13 of mFields21.
        /// </summary>
        private List<string> mFields41 = new List<string> { "TransmitPort", "ReceivePort", "Frequency(MHz)", "Lower Limits", "Upper Limits", "Units", "ARB File Path", "ARB File Name", "IQOffset(MHz)", "Lower Delta Limit", "Upper Delta Limit" };
        /// <summary>
        /// The same 11 names as mFields22 and mFields29.
        /// </summary>
        private List<string> mFields42 = new List<string> { "Area", "Loopback Mode", "Point Mode", "Frequency", "Source Level", "Lower Limits", "Upper Limits", "Units", "Skip Status", "Lower Delta Limit", "Upper Delta Limit" };


        #endregion
        
        #region SelfTestBuildXML Constructors and CalTest Attributes

        /// <summary>
        /// Used when the step is created with a component container. Field initializers run before
        /// the base constructor, so the paths and lists are already set whichever constructor is
        /// chosen.
        /// </summary>
        public SelfTestBuildXML(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// The parameterless form likewise only forwards to the base, leaving every path relative
        /// and mPathsJoined false until the first run.
        /// </summary>
        public SelfTestBuildXML()
            : base()
        {
        }

        #endregion

        #region SelfTestBuildXML User Parameters and Public Variables

        /// <summary>
        /// The setter only replaces the relative path for the first table. Set it before the first run,
        /// because GenericCSVToXMLTest prefixes whatever value it holds at that point, once.
        /// </summary>
        [System.ComponentModel.Category("User Defined"),
        System.ComponentModel.Description("Perform full calibration"),
        System.ComponentModel.Browsable(true)]
        public string XMLfilename
        {
            // Relative before the first run and absolute after it, since GenericCSVToXMLTest
            // rewrites the field in place.
            get { return mXMLfilename; }
            // Stores the value verbatim with no separator check, so "C:\Work" joined with
            // "csv\a.xml" would give "C:\Workcsv\a.xml".
            set { mXMLfilename = value; }
        }

        /// <summary>
        /// Holds table 1's source path. Like XMLfilename it is prefixed once, on the first run, and
        /// a value set after that is passed to the helper exactly as given.
        /// </summary>
        [System.ComponentModel.Description("Perform full calibration"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Category("User Defined")]
        public string CSVfilename
        {
            // Returns the relative path before the first run and the joined absolute path
            // afterwards.
            get { return mCSVfilename; }
            set { mCSVfilename = value; }
        }

        /// <summary>
        /// Exposes the live mFields object, not a copy, so a caller that adds or removes names
        /// through the getter changes the column list that table 1 is converted with.
        /// </summary>
        [System.ComponentModel.Category("User Defined"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Perform full calibration")]
        public List<string>Fields
        {
            get { return mFields; }
            // A replacement list takes effect on the next run, because GenericCSVToXMLTest reads
            // mFields at call time.
            set { mFields = value; }
        }

        #endregion

        #region SelfTestBuildXML Setup, Cleanup, Assemble, Dispose, and Validation
        /// <summary>
        /// Adds nothing to the base assembly step.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();
        }

        /// <summary>
        /// Adds nothing to the base setup; the work of this step happens in UserRun.
        /// </summary>
        protected override void UserSetup()
        {
            base.UserSetup();
        }

        /// <summary>
        /// Empty and does not call the base class. The joined paths and mPathsJoined are left as
        /// they are, so they carry over to later runs of the same instance.
        /// </summary>
        protected override void UserCleanup()
        {
        }

        #endregion

        #region

        /// <summary>
        /// Handles all 42 tables in one fixed sequence: the \csv set first (1, 2, 4 to 22), then
        /// SelfTestCannon20 (43, 23 to 42). No call is wrapped in a handler, so an exception from
        /// any helper ends the sequence at that table and the later tables are not processed in
        /// that run.
        /// </summary>
        private void GenericCSVToXMLTest()
        {
            // The working directory is joined by plain string concatenation, so each stored
            // relative path must begin with a backslash. The fields are overwritten in place, once
            // per instance, so after this the XMLfilename and CSVfilename properties return
            // absolute paths and a later run of the same step reuses them.
            if (!mPathsJoined)
            {
                // Example: with a working directory of C:\Work, \csv\ABUS_VAL_CHK.csv becomes
                // C:\Work\csv\ABUS_VAL_CHK.csv, and the matching XML path becomes
                // C:\Work\csv\ABUS_VAL_CHK.xml.
                mCSVfilename = ConfigurationService.WorkingDirectory + mCSVfilename; 
                mXMLfilename = ConfigurationService.WorkingDirectory + mXMLfilename;

                // Every remaining pair is joined the same way. The working directory is read anew
                // for each assignment, so all 84 joins rely on it staying the same throughout this
                // block.
                mCSVfilename2 = ConfigurationService.WorkingDirectory + mCSVfilename2;
                mXMLfilename2 = ConfigurationService.WorkingDirectory + mXMLfilename2;
            
                mCSVfilename4 = ConfigurationService.WorkingDirectory + mCSVfilename4;
                mXMLfilename4 = ConfigurationService.WorkingDirectory + mXMLfilename4;
            
                mCSVfilename5 = ConfigurationService.WorkingDirectory + mCSVfilename5;
                mXMLfilename5 = ConfigurationService.WorkingDirectory + mXMLfilename5;
            
                mCSVfilename6 = ConfigurationService.WorkingDirectory + mCSVfilename6;
                mXMLfilename6 = ConfigurationService.WorkingDirectory + mXMLfilename6;
            
                mCSVfilename7 = ConfigurationService.WorkingDirectory + mCSVfilename7;
                mXMLfilename7 = ConfigurationService.WorkingDirectory + mXMLfilename7;

                mCSVfilename8 = ConfigurationService.WorkingDirectory + mCSVfilename8;
                mXMLfilename8 = ConfigurationService.WorkingDirectory + mXMLfilename8;

                mCSVfilename9 = ConfigurationService.WorkingDirectory + mCSVfilename9;
                mXMLfilename9 = ConfigurationService.WorkingDirectory + mXMLfilename9;

                mCSVfilename10 = ConfigurationService.WorkingDirectory + mCSVfilename10;
                mXMLfilename10 = ConfigurationService.WorkingDirectory + mXMLfilename10;

                mCSVfilename11 = ConfigurationService.WorkingDirectory + mCSVfilename11;
                mXMLfilename11 = ConfigurationService.WorkingDirectory + mXMLfilename11;
            
                // The LoopbackExternalTest pair, whose column list is the one that ends with NF
                // and Mix.
                mCSVfilename12 = ConfigurationService.WorkingDirectory + mCSVfilename12;
                mXMLfilename12 = ConfigurationService.WorkingDirectory + mXMLfilename12;

                mCSVfilename13 = ConfigurationService.WorkingDirectory + mCSVfilename13;
                mXMLfilename13 = ConfigurationService.WorkingDirectory + mXMLfilename13;

                mCSVfilename14 = ConfigurationService.WorkingDirectory + mCSVfilename14;
                mXMLfilename14 = ConfigurationService.WorkingDirectory + mXMLfilename14;

                mCSVfilename15 = ConfigurationService.WorkingDirectory + mCSVfilename15;
                mXMLfilename15 = ConfigurationService.WorkingDirectory + mXMLfilename15;

                mCSVfilename16 = ConfigurationService.WorkingDirectory + mCSVfilename16;
                mXMLfilename16 = ConfigurationService.WorkingDirectory + mXMLfilename16;

                mCSVfilename17 = ConfigurationService.WorkingDirectory + mCSVfilename17;
                mXMLfilename17 = ConfigurationService.WorkingDirectory + mXMLfilename17;

                mCSVfilename18 = ConfigurationService.WorkingDirectory + mCSVfilename18;
                mXMLfilename18 = ConfigurationService.WorkingDirectory + mXMLfilename18;

                mCSVfilename19 = ConfigurationService.WorkingDirectory + mCSVfilename19;
                mXMLfilename19 = ConfigurationService.WorkingDirectory + mXMLfilename19;

                mCSVfilename20 = ConfigurationService.WorkingDirectory + mCSVfilename20;
                mXMLfilename20 = ConfigurationService.WorkingDirectory + mXMLfilename20;

                mCSVfilename21 = ConfigurationService.WorkingDirectory + mCSVfilename21;
                mXMLfilename21 = ConfigurationService.WorkingDirectory + mXMLfilename21;
            
                mCSVfilename22 = ConfigurationService.WorkingDirectory + mCSVfilename22;
                mXMLfilename22 = ConfigurationService.WorkingDirectory + mXMLfilename22;


                // The Cannon20 set is joined starting with 43, matching the conversion order
                // below. Join order has no effect on the results, since each assignment touches
                // only its own field.
                mCSVfilename43 = ConfigurationService.WorkingDirectory + mCSVfilename43;
                mXMLfilename43 = ConfigurationService.WorkingDirectory + mXMLfilename43;

                mCSVfilename23 = ConfigurationService.WorkingDirectory + mCSVfilename23;
                mXMLfilename23 = ConfigurationService.WorkingDirectory + mXMLfilename23;

                mCSVfilename24 = ConfigurationService.WorkingDirectory + mCSVfilename24;
                mXMLfilename24 = ConfigurationService.WorkingDirectory + mXMLfilename24;

                mCSVfilename25 = ConfigurationService.WorkingDirectory + mCSVfilename25;
                mXMLfilename25 = ConfigurationService.WorkingDirectory + mXMLfilename25;

                mCSVfilename26 = ConfigurationService.WorkingDirectory + mCSVfilename26;
                mXMLfilename26 = ConfigurationService.WorkingDirectory + mXMLfilename26;

                mCSVfilename27 = ConfigurationService.WorkingDirectory + mCSVfilename27;
                mXMLfilename27 = ConfigurationService.WorkingDirectory + mXMLfilename27;

                mCSVfilename28 = ConfigurationService.WorkingDirectory + mCSVfilename28;
                mXMLfilename28 = ConfigurationService.WorkingDirectory + mXMLfilename28;
            
                mCSVfilename29 = ConfigurationService.WorkingDirectory + mCSVfilename29;
                mXMLfilename29 = ConfigurationService.WorkingDirectory + mXMLfilename29;
            
                mCSVfilename30 = ConfigurationService.WorkingDirectory + mCSVfilename30;
                mXMLfilename30 = ConfigurationService.WorkingDirectory + mXMLfilename30;
            
                mCSVfilename31 = ConfigurationService.WorkingDirectory + mCSVfilename31;
                mXMLfilename31 = ConfigurationService.WorkingDirectory + mXMLfilename31;

                mCSVfilename32 = ConfigurationService.WorkingDirectory + mCSVfilename32;
                mXMLfilename32 = ConfigurationService.WorkingDirectory + mXMLfilename32;

                mCSVfilename33 = ConfigurationService.WorkingDirectory + mCSVfilename33;
                mXMLfilename33 = ConfigurationService.WorkingDirectory + mXMLfilename33;

                mCSVfilename34 = ConfigurationService.WorkingDirectory + mCSVfilename34;
                mXMLfilename34 = ConfigurationService.WorkingDirectory + mXMLfilename34;

                mCSVfilename35 = ConfigurationService.WorkingDirectory + mCSVfilename35;
                mXMLfilename35 = ConfigurationService.WorkingDirectory + mXMLfilename35;

                mCSVfilename36 = ConfigurationService.WorkingDirectory + mCSVfilename36;
                mXMLfilename36 = ConfigurationService.WorkingDirectory + mXMLfilename36;

                mCSVfilename37 = ConfigurationService.WorkingDirectory + mCSVfilename37;
                mXMLfilename37 = ConfigurationService.WorkingDirectory + mXMLfilename37;

                mCSVfilename38 = ConfigurationService.WorkingDirectory + mCSVfilename38;
                mXMLfilename38 = ConfigurationService.WorkingDirectory + mXMLfilename38;

                mCSVfilename39 = ConfigurationService.WorkingDirectory + mCSVfilename39;
                mXMLfilename39 = ConfigurationService.WorkingDirectory + mXMLfilename39;

                mCSVfilename40 = ConfigurationService.WorkingDirectory + mCSVfilename40;
                mXMLfilename40 = ConfigurationService.WorkingDirectory + mXMLfilename40;

                mCSVfilename41 = ConfigurationService.WorkingDirectory + mCSVfilename41;
                mXMLfilename41 = ConfigurationService.WorkingDirectory + mXMLfilename41;

                mCSVfilename42 = ConfigurationService.WorkingDirectory + mCSVfilename42;
                mXMLfilename42 = ConfigurationService.WorkingDirectory + mXMLfilename42;
                // Set only after all 84 joins. Later calls skip the block, which keeps a second
                // run from producing C:\Work\C:\Work\csv\ABUS_VAL_CHK.csv.
                mPathsJoined = true;
            }
            

            // Each table takes two steps. The CSV path, XML path and column list go to
            // GenericCSVListToXML, then the same XML path is read back into a list of string
            // dictionaries. The pairs run strictly one after another, starting with table 1.
            M9430xUtils.GenericCSVListToXML(mCSVfilename, mXMLfilename, mFields);
            // This list and lldataPt2 are the two whose counts feed the log line.
            List<Dictionary<string, string>> lldataPt = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename);

            M9430xUtils.GenericCSVListToXML(mCSVfilename2, mXMLfilename2, mFields2);
            List<Dictionary<string, string>> lldataPt2 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename2);

            // From table 4 onward the \csv pass runs through suffixes 4 to 22 in ascending order.
            M9430xUtils.GenericCSVListToXML(mCSVfilename4, mXMLfilename4, mFields4);
            List<Dictionary<string, string>> lldataPt4 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename4);

            M9430xUtils.GenericCSVListToXML(mCSVfilename5, mXMLfilename5, mFields5);
            List<Dictionary<string, string>> lldataPt5 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename5);

            M9430xUtils.GenericCSVListToXML(mCSVfilename6, mXMLfilename6, mFields6);
            List<Dictionary<string, string>> lldataPt6 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename6);

            M9430xUtils.GenericCSVListToXML(mCSVfilename7, mXMLfilename7, mFields7);
            List<Dictionary<string, string>> lldataPt7 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename7);

            M9430xUtils.GenericCSVListToXML(mCSVfilename8, mXMLfilename8, mFields8);
            List<Dictionary<string, string>> lldataPt8 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename8);

            M9430xUtils.GenericCSVListToXML(mCSVfilename9, mXMLfilename9, mFields9);
            List<Dictionary<string, string>> lldataPt9 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename9);

            M9430xUtils.GenericCSVListToXML(mCSVfilename10, mXMLfilename10, mFields10);
            List<Dictionary<string, string>> lldataPt10 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename10);

            M9430xUtils.GenericCSVListToXML(mCSVfilename11, mXMLfilename11, mFields11);
            List<Dictionary<string, string>> lldataPt11 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename11);

            // Table 12 is converted with the list that ends in NF and Mix.
            M9430xUtils.GenericCSVListToXML(mCSVfilename12, mXMLfilename12, mFields12);
            List<Dictionary<string, string>> lldataPt12 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename12);

            M9430xUtils.GenericCSVListToXML(mCSVfilename13, mXMLfilename13, mFields13);
            List<Dictionary<string, string>> lldataPt13 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename13);

            M9430xUtils.GenericCSVListToXML(mCSVfilename14, mXMLfilename14, mFields14);
            List<Dictionary<string, string>> lldataPt14 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename14);

            M9430xUtils.GenericCSVListToXML(mCSVfilename15, mXMLfilename15, mFields15);
            List<Dictionary<string, string>> lldataPt15 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename15);

            // Table 16 goes with its one-name list.
            M9430xUtils.GenericCSVListToXML(mCSVfilename16, mXMLfilename16, mFields16);
            List<Dictionary<string, string>> lldataPt16 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename16);

            M9430xUtils.GenericCSVListToXML(mCSVfilename17, mXMLfilename17, mFields17);
            List<Dictionary<string, string>> lldataPt17 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename17);

            M9430xUtils.GenericCSVListToXML(mCSVfilename18, mXMLfilename18, mFields18);
            List<Dictionary<string, string>> lldataPt18 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename18);

            M9430xUtils.GenericCSVListToXML(mCSVfilename19, mXMLfilename19, mFields19);
            List<Dictionary<string, string>> lldataPt19 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename19);

            M9430xUtils.GenericCSVListToXML(mCSVfilename20, mXMLfilename20, mFields20);
            List<Dictionary<string, string>> lldataPt20 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename20);

            // The 4FD external table reuses the 13-name layout of table 12.
            M9430xUtils.GenericCSVListToXML(mCSVfilename21, mXMLfilename21, mFields21);
            List<Dictionary<string, string>> lldataPt21 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename21);

            M9430xUtils.GenericCSVListToXML(mCSVfilename22, mXMLfilename22, mFields22);
            List<Dictionary<string, string>> lldataPt22 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename22);

            // The Cannon20 pass starts here, with suffix 43 ahead of 23, mirroring the \csv pass
            // table for table.
            M9430xUtils.GenericCSVListToXML(mCSVfilename43, mXMLfilename43, mFields43);
            List<Dictionary<string, string>> lldataPt43 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename43);

            M9430xUtils.GenericCSVListToXML(mCSVfilename23, mXMLfilename23, mFields23);
            List<Dictionary<string, string>> lldataPt23 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename23);

            M9430xUtils.GenericCSVListToXML(mCSVfilename24, mXMLfilename24, mFields24);
            List<Dictionary<string, string>> lldataPt24 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename24);

            M9430xUtils.GenericCSVListToXML(mCSVfilename25, mXMLfilename25, mFields25);
            List<Dictionary<string, string>> lldataPt25 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename25);

            M9430xUtils.GenericCSVListToXML(mCSVfilename26, mXMLfilename26, mFields26);
            List<Dictionary<string, string>> lldataPt26 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename26);

            M9430xUtils.GenericCSVListToXML(mCSVfilename27, mXMLfilename27, mFields27);
            List<Dictionary<string, string>> lldataPt27 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename27);

            M9430xUtils.GenericCSVListToXML(mCSVfilename28, mXMLfilename28, mFields28);
            List<Dictionary<string, string>> lldataPt28 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename28);

            M9430xUtils.GenericCSVListToXML(mCSVfilename29, mXMLfilename29, mFields29);
            List<Dictionary<string, string>> lldataPt29 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename29);

            M9430xUtils.GenericCSVListToXML(mCSVfilename30, mXMLfilename30, mFields30);
            List<Dictionary<string, string>> lldataPt30 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename30);

            M9430xUtils.GenericCSVListToXML(mCSVfilename31, mXMLfilename31, mFields31);
            List<Dictionary<string, string>> lldataPt31 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename31);

            // Table 32 is converted with mFields32, which stops at "Upper Delta Limit", unlike
            // table 12 in the \csv pass.
            M9430xUtils.GenericCSVListToXML(mCSVfilename32, mXMLfilename32, mFields32);
            List<Dictionary<string, string>> lldataPt32 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename32);

            M9430xUtils.GenericCSVListToXML(mCSVfilename33, mXMLfilename33, mFields33);
            List<Dictionary<string, string>> lldataPt33 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename33);

            M9430xUtils.GenericCSVListToXML(mCSVfilename34, mXMLfilename34, mFields34);
            List<Dictionary<string, string>> lldataPt34 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename34);

            M9430xUtils.GenericCSVListToXML(mCSVfilename35, mXMLfilename35, mFields35);
            List<Dictionary<string, string>> lldataPt35 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename35);

            M9430xUtils.GenericCSVListToXML(mCSVfilename36, mXMLfilename36, mFields36);
            List<Dictionary<string, string>> lldataPt36 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename36);

            // The four Cannon20 RFIO tables, 37 to 40, each take their own copy of the ten-name
            // layout.
            M9430xUtils.GenericCSVListToXML(mCSVfilename37, mXMLfilename37, mFields37);
            List<Dictionary<string, string>> lldataPt37 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename37);

            M9430xUtils.GenericCSVListToXML(mCSVfilename38, mXMLfilename38, mFields38);
            List<Dictionary<string, string>> lldataPt38 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename38);

            M9430xUtils.GenericCSVListToXML(mCSVfilename39, mXMLfilename39, mFields39);
            List<Dictionary<string, string>> lldataPt39 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename39);

            M9430xUtils.GenericCSVListToXML(mCSVfilename40, mXMLfilename40, mFields40);
            List<Dictionary<string, string>> lldataPt40 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename40);

            // As with table 32, the Cannon20 4FD external table is converted with 11 names rather
            // than 13.
            M9430xUtils.GenericCSVListToXML(mCSVfilename41, mXMLfilename41, mFields41);
            List<Dictionary<string, string>> lldataPt41 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename41);

            // The last call pair; the log line runs only after it returns.
            M9430xUtils.GenericCSVListToXML(mCSVfilename42, mXMLfilename42, mFields42);
            List<Dictionary<string, string>> lldataPt42 = M9430xUtils.ReadGenericXMLDatapoints(mXMLfilename42);


            // Only tables 1 and 2 contribute to this figure. If table 1 gave 12 dictionaries and
            // table 2 gave 30, the text would be "Number of Datapoints read: 42"; the other 40
            // results are not included.
            LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.Custom, "Number of Datapoints read: " + (lldataPt2.Count + lldataPt.Count).ToString());

        }


        #endregion

        #region SelfTestBuildXML UserRun
        /// <summary>
        /// The entry point of the step; vars is not read. The status moves from Start to Pass only
        /// if GenericCSVToXMLTest returns, so an exception leaves Start in place and exits without
        /// a return value.
        /// </summary>
        public override TMFramework.ComponentModel.PrimaryOutcome UserRun(object[] vars)
        {
            Status = TMFramework.ComponentModel.PrimaryOutcome.Start;
            // Declares three steps for the progress bar; GenericCSVToXMLTest makes no progress
            // calls of its own.
            SetProgressBarTotalSteps(3);

            // Runs the path join (first call only) and then all 42 conversion and read pairs.
            GenericCSVToXMLTest();

            // Pass is set without inspecting the data read back, so reaching this line means only
            // that no call threw.
            Status = TMFramework.ComponentModel.PrimaryOutcome.Pass;
            return Status;
        }

    }


    #endregion

}
