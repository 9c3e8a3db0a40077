/*
 * Provides the shared plumbing that the self-test measurement classes derive from. It obtains the
 * DUT driver during UserAssemble, forwards cal-array reads, writes and storage to that driver, and
 * judges measured values against limits from the datapoint service, reporting them to the status
 * and pause services. Most of the remaining helpers drive the instrument, either by sending
 * command strings through WriteDevice/ReadDevice or by writing named hardware latches. Two
 * file-loaded lookups are kept as shared state: the receiver attenuation arrays that ReadAIFATT
 * loads for iGetAIFATT, and the transmit status tables that readTxStatusTableDataToArray loads for
 * getTxStatusFromTable, SetAmplitude and SetAmplitudeCannon2_0. Each loader must run before its
 * consumer, and UserAssemble must have run before any helper that touches Dut.
 */
using Agilent.CalTest.Common.BaseTypes;
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.CalTest.ModuleCommon;
using Agilent.CalTest.Common.CommonTypes;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.TMDeveloper.ComponentModel;
using System.IO;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
   /// <summary>
   /// OperationNumber depends on a CalTestAlgorithmAttribute on the concrete subclass. Without one,
   /// mCalTestAttribute stays null and reading OperationNumber throws a NullReferenceException.
   /// </summary>
   public abstract class M9430xSelfTestBase : TmrMeasurementModule
	{
        public const double MINRFCALFREQMHZ = 3.0;
        public const double STARTHETBANDMHZ = 5.0;
        public const double MWLOWHIGHBANDCROSSMHZ = 3200.0;

		/// <summary>
		/// Set by either constructor from the runtime type's attributes; null when no
		/// CalTestAlgorithmAttribute is found.
		/// </summary>
		private CalTestAlgorithmAttribute mCalTestAttribute = null;

        /// <summary>
        /// Also assigned explicitly in UserAssemble. Every Dut-based helper in this class needs
        /// UserAssemble to have run first; before that Dut is null and the first call throws.
        /// </summary>
        [ResourceAttribute(ResourceKind.Dut, "DUT")]
        protected IM9430xDutDriver mDut;

        protected CommonTypes.DiagnosticFlagsEnum mInteractiveFlag;

        /// <summary>
        /// Backing fields for the service properties below, resolved on first read rather than at
        /// construction.
        /// </summary>
        private IConfigurationService mConfigurationService;
        private IStatusService mStatusService;
        private IDatapointService mM9430xDatapointService;
        public bool rebootFlag = false;//Flag reboot
        /// <summary>
        /// Only the exact string "P1.0" selects the older attenuation columns in ReadAIFATT; any
        /// other value, including null, selects the P1.5 columns.
        /// </summary>
        protected string boardversion = "P1.5";//By default P1.5
        /*For ARB*/
        protected string sARBFilePath;
        protected string sARBFileName;
       /*For output atten*/ 
        protected double[] dFreq_AIF ;
        protected double[] dPort1_ATT_AIF;
        protected double[] dPort3_ATT_AIF;

        /// <summary>
        /// The member names are what SetTxChannel(string) parses, so strings passed in must match
        /// them exactly, including case. NA parses, but no case handles it, so it writes no latch.
        /// </summary>
        protected enum Cannon20TxChannel
        {
            HiPower,
            Att,
            Thru,
            NA
        };
        /// <summary>
        /// One row of a transmit status table: the frequency in MHz where the row starts, six
        /// attenuations in dB, two integer switch flags, and the DAC scaling that
        /// setFeldSparScaling turns into a latch value.
        /// </summary>
        protected struct ChannelStatus
        {
            public double dFreq;
            public double dATT1;
            public double dATT2;
            public double dATT3;
            public double dATT4;
            public double dATT5;
            public double dATT6;
            public int iAmp7;
            public int iAmp9;
            public double dDACScaling;
        };
        /// <summary>
        /// Maps each status table name from the catalog file to its rows in file order. It is
        /// filled by readTxStatusTableDataToArray and read by getTxStatusFromTable, which treats
        /// the rows as ascending in frequency.
        /// </summary>
        protected Dictionary<string, List<ChannelStatus>> mStatusTable = new Dictionary<string, List<ChannelStatus>>();

		public M9430xSelfTestBase(System.ComponentModel.IContainer container)
			: base(container)
		{
			// Passing true also searches base classes for the attribute; when several are found,
			// only the first one returned is kept.
			object[] attributes = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
			if (attributes.Length > 0)
			{
				this.mCalTestAttribute = (CalTestAlgorithmAttribute)attributes[0];
			}
		}

        /// <summary>
        /// Alternate Constructor
        /// </summary>
        public M9430xSelfTestBase()
        {
            // Same lookup as the container constructor, so both construction paths give
            // OperationNumber the same source.
            object[] attributes = this.GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (attributes.Length > 0)
            {
                this.mCalTestAttribute = (CalTestAlgorithmAttribute)attributes[0];
            }
        }

        /// <summary>
        /// Get the DUT driver object
        /// </summary>
        internal IM9430xDutDriver Dut
        {
            get { return mDut; }
        }


		/// <summary>
		/// Read straight from the cached attribute, so its value is fixed by the class declaration
		/// rather than by configuration.
		/// </summary>
		public override int OperationNumber
		{
			get
			{
				return mCalTestAttribute.OperationNumber;
			}
		}


		#region BaseModule Overrides

        protected IConfigurationService ConfigurationService
        {
            get
            {
                // The result is cached only when GetService returns a non-null service; a null
                // result leaves the field null and the lookup repeats on the next read.
                // StatusService and M9430xDatapointService follow the same pattern.
                if (mConfigurationService == null)
                    mConfigurationService = (IConfigurationService)GetService(typeof(IConfigurationService));
                return mConfigurationService;
            }
        }

		protected IStatusService StatusService
		{
			get
			{
				if (mStatusService == null)
					mStatusService = (IStatusService)GetService(typeof(IStatusService));
				return mStatusService;
			}
		}

		/// <summary>
		/// Supplies the limits used by every comparison, result and pause helper below.
		/// </summary>
		protected IDatapointService M9430xDatapointService
		{
			get
			{
				if (mM9430xDatapointService == null)
					mM9430xDatapointService = (IDatapointService)GetService(typeof(IDatapointService));
				return mM9430xDatapointService;
			}
		}

        /// <summary>
        /// This is called before UserSetup() and before any tests are run.
        /// </summary>
        protected override void UserAssemble()
        {
            base.UserAssemble();

            // The direct cast throws InvalidCastException if the submodule found is not an
            // IM9430xDutDriver. A null result passes the cast and only fails on first use of Dut.
            this.mDut = (IM9430xDutDriver)base.SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);
        }// UserAssemble()

        protected override void UserSetup()
        {
            base.UserSetup();
        }// UserSetup()

        /// <summary>
        /// NOTE: If the module being cleaned up quit before all of it's required resources were offered
        /// then this call will cause an exception to be thrown.
        /// </summary>
        protected override void UserCleanup()
        {
            // Sends an unlock for all latches through the DUT driver as the module finishes; it
            // relies on mDut having been assigned in UserAssemble.
            Dut.UnlockLatch("ALL");
        }// UserCleanup()

        #endregion




        /// <summary>
        /// Both indexed-result overrides forward their arguments to the base class unchanged.
        /// </summary>
        protected override void UpdateIndexedResult(string arrayName, int calArrayIndex, double value, string valueUnits, double uL, double lL)
        {
            base.UpdateIndexedResult(arrayName, calArrayIndex, value, valueUnits, uL, lL);
        }


        protected override void UpdateFrequencyIndexedResult(string arrayName, double frequency_MHz, double value, string valueUnits, double uL, double lL)
        {
            base.UpdateFrequencyIndexedResult(arrayName, frequency_MHz, value, valueUnits, uL, lL);
        }

        /// <summary>
        /// This function displays a message on the screen and waits
        /// for the operator to click the continue button or the
        /// abort button.
        /// </summary>
        /// <param name="message"></param>
        protected int DisplayMessage(string message)
        {
            // Starts at 0, the continue value, so that with no sequence service available the
            // caller proceeds without prompting.
            int retNum = 0; // continue

            ISequenceService mSequenceService = (ISequenceService)GetService(typeof(ISequenceService));
            // When the service exists, the method returns whatever PopupDialogBox reports for the
            // operator's choice between the two labelled buttons; the remaining four arguments are
            // passed as empty strings.
            if (mSequenceService != null)
                retNum = mSequenceService.PopupDialogBox(message, "Cont", "Abort", "", "", "");

            return retNum;
        }

        /// <summary>
        /// The cal-array overrides below let the base class's cal handling read, write, size and
        /// persist arrays by name through the DUT driver rather than holding them in this module.
        /// </summary>
        protected override void WriteCalArray(string calArrayName, List<double> array)
        {
            mDut.WriteCalArray(calArrayName, array);
        }

        protected override List<double> GetCalArray(string calArrayName)
        {
            return mDut.GetCalArray(calArrayName);
        }

        protected override void SetCalArraySize(string calArrayName, int size)
        {
            mDut.SetCalArraySize(calArrayName, size);
        }

        protected override int GetCalArraySize(string calArrayName)
        {
            return mDut.GetCalArraySize(calArrayName);
        }

        protected override void PersistCalArrays()
        {
            // Stores every cal array in one call, using the name ALL; ApplyCalArrays is paired
            // with this and refreshes the DUT object instead of writing latches.
            mDut.StoreCal("ALL");
        }

        protected override void ApplyCalArrays()
        {
            // We cannot apply cals to the cards after a cal array has
            // been persisted becuase you cannot change latches after
            // doing a Store Cal.  So, we just force the DUT object to
            // reinitialize so that the next time any I/O is done
            // with a cal array value, the cards will get updated
            // with the new cals.
            mDut.RefreshCals();
        }

        /// <summary>
        /// Bounds are inclusive at both ends: datum 5.0 with limits 5.0 to 6.0 passes, and 6.0001
        /// fails.
        /// </summary>
        protected bool CompareDatumToLimits(double datum, double lower, double upper, string conditionName)
        {
            bool retValue = true;

            // Written as negated comparisons, so a NaN datum or NaN limit makes the comparison
            // false and the result fails instead of passing.
            if (!(datum >= lower) || !(datum <= upper))
                retValue = false;

            return retValue;
        }

        /// <summary>
        /// Looks up limits with a one-entry condition map from conditionName to limIndex, then
        /// applies the inclusive range check of the overload above.
        /// </summary>
        protected bool CompareDatumToLimits(int limIndex, double datum, string conditionName)
        {
            double lowerLimit, upperLimit;

            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditions, out lowerLimit, out upperLimit);

            return CompareDatumToLimits(datum, lowerLimit, upperLimit, conditionName);
        }

        /// <summary>
        /// Treats the two values returned by GetLimits as a nominal value and a half-width, so the
        /// window is nominal plus or minus half-width times scaleFactor. Example: nominal 10, delta
        /// 2 and scaleFactor 1.5 give 7 to 13, so 13 passes and 13.1 fails. A negative scaleFactor
        /// swaps the bounds, and then every datum fails.
        /// </summary>
        protected bool CompareDatumToDeltaLimits(int limIndex, double datum, string conditionName, double scaleFactor)
        {
            bool retValue = true;

            double normLimit, deltaLimit, lowerLimit, upperLimit;
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditions, out normLimit, out deltaLimit);
            lowerLimit = normLimit - (deltaLimit * scaleFactor);
            upperLimit = normLimit + (deltaLimit * scaleFactor);

            retValue = CompareDatumToLimits(datum, lowerLimit, upperLimit, conditionName);

            return retValue;
        }

        /// <summary>
        /// Unlike CompareDatumToLimits, this records the outcome. It fetches the limits for
        /// conditionName at limIndex, marks the condition Passed only when the datum lies inside
        /// them inclusively, and reports datum and limits to the status service.
        /// </summary>
        protected void AddTestResult(int limIndex, double datum, string conditionName)
        {
            double lowerLimit, upperLimit;
            CalTestStatusEnum calTestStatus;

            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditions, out lowerLimit, out upperLimit);

            // A NaN datum makes both comparisons false, so it is reported as Failed.
            calTestStatus = ((datum >= lowerLimit) && (datum <= upperLimit)) ?
                CalTestStatusEnum.Passed : CalTestStatusEnum.Failed;

            // The status service takes the upper limit before the lower one, the reverse of the
            // order GetLimits returns them in.
            StatusService.UpdateConditionStatus(this,conditionName,datum,upperLimit,lowerLimit,calTestStatus);
        }

        /// <summary>
        /// Same reporting as AddTestResult, but the limits come from a nominal value and a delta
        /// widened by scaleFactor, as in CompareDatumToDeltaLimits. Nominal 0, delta 0.5 and
        /// scaleFactor 2 report limits of -1 to 1.
        /// </summary>
        protected void AddTestResult_DeltaLimits(int limIndex, double datum, string conditionName, double scaleFactor)
        {
            double normLimit, deltaLimit, lowerLimit, upperLimit;
            CalTestStatusEnum calTestStatus;

            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditions, out normLimit, out deltaLimit);

            lowerLimit = normLimit - (deltaLimit * scaleFactor);
            upperLimit = normLimit + (deltaLimit * scaleFactor);

            calTestStatus = ((datum >= lowerLimit) && (datum <= upperLimit)) ?
                CalTestStatusEnum.Passed : CalTestStatusEnum.Failed;

            StatusService.UpdateConditionStatus(this, conditionName, datum, upperLimit, lowerLimit, calTestStatus);
        }


        /// <summary>
        /// Publishes the datum and limits as the current TestCondition, lets the pause service act
        /// on it, then reads the repeat and abort flags back from that same object.
        /// </summary>
        protected void CheckFlagsAndPause(double datum, double lower, double upper, string conditionName, 
			out bool condRepeat, out bool testRepeat, out bool abortFlag)
        {
            // The ConditionResult must be assigned before PauseService.Check, because the three
            // flags are read from TestCondition after the check returns.
            TestCondition = new ConditionResult(conditionName, datum, lower, upper, true);

			try
			{
				PauseService.Check(this);

                condRepeat = TestCondition.RepeatCondition;
                testRepeat = TestCondition.RepeatTest;
                abortFlag = TestCondition.AbortFlag;
 			}
			catch
			{
				// Any exception from the pause check becomes an abort with no repeats, so a caller
				// looping on these flags stops instead of seeing the exception.
				condRepeat = false;
				testRepeat = false;
				abortFlag = true;
			}
        }

        /// <summary>
        /// Resolves the limits for conditionName at limIndex before delegating, so the pause check
        /// sees the same limits that AddTestResult would report.
        /// </summary>
        protected void CheckFlagsAndPause(int limIndex, double datum, string conditionName, 
			out bool condRepeat, out bool testRepeat, out bool abortFlag)
        {
            double lower, upper;

            string opName = this.OperationName;
            int opNum = this.OperationNumber;


            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this,conditions,out lower, out upper);

            this.CheckFlagsAndPause(datum, lower, upper, conditionName, out condRepeat, out testRepeat, out abortFlag);
        }

        /// <summary>
        /// Delta form of the pause check: the limits passed on are nominal plus or minus delta
        /// times scaleFactor, computed exactly as in AddTestResult_DeltaLimits.
        /// </summary>
        protected void CheckFlagsAndPauseDelta(int limIndex, double datum, string conditionName, double scaleFactor, 
			out bool condRepeat, out bool testRepeat, out bool abortFlag)
        {
            double normLimit, deltaLimit, lower, upper;

            string opName = this.OperationName;
            int opNum = this.OperationNumber;


            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add(conditionName, limIndex);
            M9430xDatapointService.GetLimits(this, conditions, out normLimit, out deltaLimit);

            lower = normLimit - (deltaLimit * scaleFactor);
            upper = normLimit + (deltaLimit * scaleFactor);

            this.CheckFlagsAndPause(datum, lower, upper, conditionName, out condRepeat, out testRepeat, out abortFlag);
        }

		 #region Generic CSV Helpers

		/// <summary>
		/// Writes the rows as comma-separated text. The header comes from the keys of the first
		/// row, and each row is then written by looking up those same keys, so all rows share one
		/// column order. Every line, header included, ends with a trailing comma, and values are
		/// written without quoting. An empty list throws at data[0], and a later row lacking one of
		/// the first row's keys throws KeyNotFoundException.
		/// </summary>
		public static void WriteGenericCsvDatapoints(List<Dictionary<string, string>> data, StreamWriter sw)
		{
			int columnCount = data[0].Count;
			string[] columnNames = new string[columnCount];
			int j = 0;

			//write the header
			foreach (KeyValuePair<string, string> pair in data[0])
			{
				columnNames[j] = pair.Key;
				j++;
			}
			j = 0;

			// write the names to the file
			for (j = 0; j < columnCount; j++)
				sw.Write("{0},", columnNames[j]);
			sw.WriteLine();

			int i = 0;

			// Example: a first row with keys Freq and Att and values 10 and 3 gives the lines
			// Freq,Att, and 10,3, in that order.
			foreach (Dictionary<string, string> row in data)
			{
				j = 0;

				for (j = 0; j < columnCount; j++)
					sw.Write("{0},", row[columnNames[j]]);
				sw.WriteLine();

				i++;
			}

			// Flushes but does not close sw, so the caller keeps ownership of the writer.
			sw.Flush();
		}

		#endregion

        /// <summary>
        /// Selects the BASIC instrument application with INST:SEL; the :SPECtrum and
        /// :CALCulate:SPECtrum helpers below do not select it themselves.
        /// </summary>
        protected void setIQAnalyzer()
        {
            Dut.WriteDevice("INST:SEL BASIC");
        }

        /// <summary>
        /// Recalls the user preset, then sends *OPC? and reads the reply. This blocks until the
        /// instrument reports the preset done and keeps the reply from being picked up by a later
        /// read.
        /// </summary>
        protected void PresetUser()
        {
            Dut.WriteDevice(":SYSTem:PRESet:USER");
            Dut.WriteDevice("*OPC?");
            Dut.ReadDevice();
        }

        //Get Input Atten from iPort, dFreq
        protected int iGetAIFATT(int iPort, double dFreq)
        {
            // Needs ReadAIFATT to have filled the arrays first. Frequencies outside the
            // first-to-last range throw; inside it, the row whose interval holds dFreq is chosen.
            // Example with rows at 10, 100 and 1000 MHz: 150 picks row 1, 1000 picks row 2, and 5
            // throws.
            int Att1 = 0;
            if (dFreq < dFreq_AIF[0])
                throw new Exception("Test freq is lower than the lowest freq in AIF ATT freq array!");
            if (dFreq > dFreq_AIF[dFreq_AIF.Length - 1])
                throw new Exception("Test freq is greater than the greatest freq in AIF ATT freq array!");
            for (int i = 0; i < dFreq_AIF.Length; i++)
            {
                // Assumes dFreq_AIF is sorted ascending. Each row covers the interval from its own
                // frequency up to, but not including, the next row's frequency; the last row covers
                // its own frequency.
                if (dFreq >= dFreq_AIF[i] && (i == dFreq_AIF.Length - 1 || dFreq < dFreq_AIF[i + 1]))
                {
                    // Ports 1 and 2 read the first attenuation column, and every other port number
                    // reads the second. The cast truncates toward zero and negatives become 0:
                    // 12.7 gives 12, and -3.2 gives 0.
                    if ((iPort == 1)||(iPort == 2))
                    { Att1 = (int)(dPort1_ATT_AIF[i])<0? 0:(int)(dPort1_ATT_AIF[i]); }
                    else
                    { Att1 = (int)(dPort3_ATT_AIF[i])<0? 0:(int)(dPort3_ATT_AIF[i]); }
                    break;
                }
            }
            return Att1;
        }

        /// <summary>
        /// Calculate AIF Atten base on freq and cal path
        /// </summary>
        protected void ReadAIFATT()
        {
            // Builds the path from the configured working directory. Each row comes back as a
            // dictionary keyed by column name.
            string path = this.ConfigurationService.WorkingDirectory + "\\csv\\RXAIFATT.xml";
            // Read the Tx Status Lookup data and copy it to an array
            List<Dictionary<string, string>> data = M9430xUtils.ReadGenericXMLDatapoints(path);
             
              
            // Both branches resize the three arrays to the row count and fill them in file order.
            // They differ only in which attenuation columns they read: the unprefixed ones for
            // exactly "P1.0", and the P1.5_ columns otherwise. A row missing the chosen column
            // throws KeyNotFoundException, and double.Parse follows the current culture.
            if( string.Equals(boardversion,"P1.0")){
                dFreq_AIF= new double[data.Count];
                dPort1_ATT_AIF= new double[data.Count];
                dPort3_ATT_AIF= new double[data.Count];
                int i = 0;
                foreach (Dictionary<string, string> row in data)
                {
                    dFreq_AIF[i] = double.Parse(row["Freq(MHz)"]);
                    dPort1_ATT_AIF[i] = double.Parse(row["Port1-AIF ATT(dB)"]);
                    dPort3_ATT_AIF[i] = double.Parse(row["Port3-AIF ATT(dB)"]);
                    i++;
                }
            }
            else{
                dFreq_AIF= new double[data.Count];
                dPort1_ATT_AIF= new double[data.Count];
                dPort3_ATT_AIF= new double[data.Count];
                int i = 0;
                foreach (Dictionary<string, string> row in data)
                {
                    dFreq_AIF[i] = double.Parse(row["Freq(MHz)"]);
                    dPort1_ATT_AIF[i] = double.Parse(row["P1.5_Port1-AIF ATT(dB)"]);
                    dPort3_ATT_AIF[i] = double.Parse(row["P1.5_Port3-AIF ATT(dB)"]);
                    i++;
                }            
            }
             

           
        }

        
        /// <summary>
        /// Chooses the latch scheme by board version string. Exactly "P1.0" writes the value
        /// straight to ATT9; any other string goes through the ATT9/ATT11 split in setDCAifAtt_P15.
        /// </summary>
        protected void setDCAtten_Allversion(int iValue,string iBoardversion)
        {
            if (string.Equals(iBoardversion, "P1.0"))
            {
                setDC_AIF_Atten(iValue);
            }
            else
            {
                setDCAifAtt_P15(iValue);
            }
        }
        /// <summary>
        /// Read counterpart of setDCAtten_Allversion with the same version test, so reading back
        /// after a set on the same version returns the value actually programmed: on P1.0 a set of
        /// 7 reads 7, otherwise it reads 8.
        /// </summary>
        protected int readDCAtten_Allversion( string iBoardversion)
        {
            int result;
            if (string.Equals(iBoardversion, "P1.0"))
            {
                result=readDC_AIF_Atten();
            }
            else
            {
                result=readDCAifAtt_P15();
            }

            return result;
        }

        /// <summary>
        /// The latch value is cast to int, dropping any fraction.
        /// </summary>
        protected int readDC_AIF_Atten()
        {
            return (int)Dut.ReadLatch("Receiver RfAtten-ATT9");
        }

        /// <summary>
        /// Puts the receiver into a fixed state: front-end gain on manual at state 0, an AIF
        /// attenuation chosen by port and model, scale factor 3162, and RF correction plus every
        /// listed correction latch turned off.
        /// </summary>
        protected void setReceiverToReferenceState( int iReceivePort)
        {
            this.setReceiverFEGainMode("MANUAL");
            this.setReceiverFEGainState(0);
            // Ports 1 and 2 get 24 unless the DUT reports the one model number singled out here,
            // which always gets 16; every other port gets 16.
            int data=24;
            if (Dut.ModelNumber!="M9431A")
            {
                if ((iReceivePort == 1)||(iReceivePort == 2))       
                {data= 24;}
                else        
                { data = 16; }
            }
            else
                 data= 16;
               
            // Always uses the P1.5 split, whatever boardversion holds: 24 becomes ATT9 8 and ATT11
            // 8, and 16 becomes ATT9 6 and ATT11 5.
            this.setDCAifAtt_P15(data);
            // Scale factor should be 3162
            //Rf correction should be turned off
            this.setReceiverScaleFactor(3162);
            this.RfCorrection(0);
            // Each correction latch below is written with 0. Together with RfCorrection(0) and
            // setReceiverLONulling(0), this leaves every correction named in this method disabled.
            Dut.WriteLatch("Receiver UseStepCalCorrection", 0);
            setReceiverLONulling(0);
            Dut.WriteLatch("Receiver RfAtten-_2LoNullingEnable", 0);
            Dut.WriteLatch("Receiver UseVcoTuningCorrection", 0);
            Dut.WriteLatch("Receiver UseRfTriggerCorrection", 0);
            Dut.WriteLatch("Receiver UseIfSlopeCorrection", 0);
            Dut.WriteLatch("Receiver UseIfAttenCorrection", 0);
            Dut.WriteLatch("Receiver UseExtRfCorrection", 0);
            Dut.WriteLatch("Receiver UseTemperatureCorrection", 0);
        }

        /// <summary>
        /// Matches only the three listed spellings of each mode. Any other string, such as "AUTO "
        /// with a trailing space, sends nothing and leaves the mode unchanged.
        /// </summary>
        protected void setReceiverFEGainMode(string sFEGainMode)
        {
            if (sFEGainMode == "AUTO" || sFEGainMode == "Auto" || sFEGainMode == "auto")
                Dut.WriteDevice(":SERVice:POWer:FEND:GAIN:MODE Auto");
            else if (sFEGainMode == "MANUAL" || sFEGainMode == "Manual" || sFEGainMode == "manual")
                Dut.WriteDevice(":SERVice:POWer:FEND:GAIN:MODE Manual");
        }

        /// <summary>
        /// The state is appended to the command as a plain integer.
        /// </summary>
        protected void setReceiverFEGainState(int iFEGainState)
        {
            Dut.WriteDevice("SERVice:PRODuction:POWer:RF:FEND:GAIN " + Convert.ToString(iFEGainState));
        }

        /// <summary>
        /// The single-latch setters that follow write their argument unchanged to one named latch,
        /// with no range check.
        /// </summary>
        protected void setDC_AIF_Atten2(int iValue)
        {
            Dut.WriteLatch("Receiver RfAtten-ATT11", iValue);
        }

        protected void setRFIO_PreampOff()
        {
            Dut.WriteLatch("Receiver RfioControl-RecPreampEn", 0);
        }

        protected void setRFIO_Receiver_Atten(int iValue)
        {
            Dut.WriteLatch("Receiver RfioControl-RecRfAtten", iValue);
        }

        protected void setDC_PreampOff()
        {
            Dut.WriteLatch("Receiver RfAtten-PreampEnable", 2);
        }

        protected void setDC_Atten(int iValue)
        {
            Dut.WriteLatch("Receiver RfAtten-RfInputAtt1", iValue);
        }

        protected void setDC_AIF_Atten(int iValue)
        {
            Dut.WriteLatch("Receiver RfAtten-ATT9", iValue);
        }

        /// <summary>
        /// Splits a requested AIF attenuation between ATT9 and ATT11. readDCAifAtt_P15 counts ATT11
        /// double, and in every branch ATT9 + 2 x ATT11 equals the even value used. Each range
        /// holds one latch at a fixed setting and gives the rest to the other.
        /// </summary>
        protected void setDCAifAtt_P15(int iValue)
        {
            // Rounds up to the next even number before splitting: 7 becomes 8, 8 stays 8, and -3
            // becomes -2.
            int actualValue = Convert.ToInt32(Math.Ceiling(iValue / 2.0) * 2);
            if (actualValue < 10)
            {
                // Below 10, everything goes to ATT11 in half-steps: 8 gives ATT9 0 and ATT11 4.
                setDC_AIF_Atten(0);
                setDC_AIF_Atten2(Convert.ToInt32(actualValue /2 ));
            }
            else if (actualValue >= 10 && actualValue < 20)
            {
                // From 10 to 18, ATT11 is held at 5 and ATT9 takes the remainder: 16 gives ATT9 6
                // and ATT11 5.
                setDC_AIF_Atten(Convert.ToInt32(actualValue) - 10);
                setDC_AIF_Atten2(5);
            }
            else if (actualValue >= 20 && actualValue < 26)
            {
                // For 20, 22 and 24, ATT9 is held at 8: 22 gives ATT11 7.
                setDC_AIF_Atten(8);
                setDC_AIF_Atten2(Convert.ToInt32((actualValue - 8) / 2));
            }
            else if (actualValue == 26)
            {
                // 26 gives ATT9 10 and ATT11 8.
                setDC_AIF_Atten(10);
                setDC_AIF_Atten2(Convert.ToInt32((actualValue - 10) / 2));
            }
            else if (actualValue > 26 && actualValue <= 32)
            {
                // From 28 to 32, ATT9 is held at 12: 32 gives ATT11 10.
                setDC_AIF_Atten(12);
                setDC_AIF_Atten2(Convert.ToInt32((actualValue - 12) / 2));
            }
            else
            {
                // Above 32 both latches grow together, ATT9 taking the step that ATT11's halving
                // drops; 34 gives ATT9=14 and ATT11=(20+1)/2=10, 36 gives ATT9=14 and ATT11=11.
                int iAtt11 = Convert.ToInt32((20 + Convert.ToInt32((actualValue - 32) / 2)) / 2);
                setDC_AIF_Atten(actualValue - 2 * iAtt11);
                setDC_AIF_Atten2(iAtt11);
            }
        }

        /// <summary>
        /// Inverse of setDCAifAtt_P15: ATT9 plus twice ATT11. Setting 15 and reading back returns
        /// 16, because the setter rounded up to even.
        /// </summary>
        protected int readDCAifAtt_P15()
        {
            int iAtt9 = (int)Dut.ReadLatch("Receiver RfAtten-ATT9");
            int iAtt11 = (int)Dut.ReadLatch("Receiver RfAtten-ATT11");
            return iAtt9 + iAtt11 * 2;
        }

        protected void setReceiverScaleFactor(int iScaleFactor)
        {
            Dut.WriteLatch("Receiver ScaleFactorLatch", iScaleFactor);
        }

        protected void RfCorrection(int turn)
        {
            Dut.WriteLatch("Receiver UseRfCorrection", turn);
        }

        protected void setReceiverLONulling(int iEnable)
        {
            Dut.WriteLatch("Receiver UseLoNullingCorrection", iEnable);
        }

        /// <summary>
        /// Routes the transmit output with command strings. Ports 1 and 2 go through RFOUT and then
        /// select RFIO4 or RFIO3 on the HALF path; ports 3 and 4 select RFIO2 and RFIO1 directly.
        /// Any other port number sends nothing.
        /// </summary>
        protected void setTransmitPort(int iPort)
        {
            switch (iPort)
            {
                case 1:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:OUTP RFOUT");
                    Dut.WriteDevice("SENS:HALF:PORT:OUTP RFIO4");
                    break;
                case 2:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:OUTP RFOUT");
                    Dut.WriteDevice("SENS:HALF:PORT:OUTP RFIO3");
                    break;
                case 3:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:OUTP RFIO2");
                    break;
                case 4:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:OUTP RFIO1");
                    break;
            }
        }

        /// <summary>
        /// Property-based counterpart of setTransmitPort that sets the driver's RfPathSettingTx.
        /// Ports 3 and 4 use bare digits for the one model number compared against, and RFIO names
        /// for every other model. Unknown ports leave the setting unchanged.
        /// </summary>
        protected void setTxPort(int iPort)
        {
            switch (iPort)
            {
                case 1:
                    Dut.RfPathSettingTx = "1";
                    break;
                case 2:
                    Dut.RfPathSettingTx = "2";
                    break;
                case 3:
                    if (Dut.ModelNumber == "M9431A")
                        Dut.RfPathSettingTx = "3";
                    else
                        Dut.RfPathSettingTx = "RFIO3";
                    break;
                case 4:
                    if (Dut.ModelNumber == "M9431A")
                        Dut.RfPathSettingTx = "4";
                    else
                        Dut.RfPathSettingTx = "RFIO4";
                    break;
            }
        }

        /// <summary>
        /// Port numbering for setTxPortCannon2_0 runs downward: 4 is RFOut, 3 is RFHD and 2 is
        /// RFFD. Port 1 has no transmit setting and throws; any other number is ignored.
        /// </summary>
        protected void setTxPortCannon2_0(int iPort)
        {
            switch (iPort)
            {
                case 4:
                    Dut.RfPathSettingTx = "RFOut";
                    break;
                case 3:
                    Dut.RfPathSettingTx = "RFHD";
                    break;
                case 2:
                    Dut.RfPathSettingTx = "RFFD";
                    break;
                case 1:
                    throw new Exception("No such port setting for Cannnon2.0, please check xml settings");
            }
        }

        /// <summary>
        /// Reverses the port numbering: 4 to 1, 3 to 2, 2 to 3 and 1 to 4. Any other input returns
        /// the default of 1.
        /// </summary>
        protected int TransferTxPort(int iPort)
        {
            int iCannonPort = 1; //Tx RFIO4
            switch (iPort)
            {
                case 4:
                    iCannonPort = 1;
                    break;
                case 3:
                    iCannonPort = 2;
                    break;
                case 2:
                    iCannonPort = 3;
                    break;
                case 1:
                    iCannonPort = 4;
                    break;
            }
            return iCannonPort;
        }

        /// <summary>
        /// Receive-side mirror of setTransmitPort, selecting the same port names on the INP
        /// commands.
        /// </summary>
        protected void setReceivePort(int iPort)
        {
            switch (iPort)
            {
                case 1:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:INP RF");
                    Dut.WriteDevice("SENS:HALF:PORT:INP RFIO4");
                    break;
                case 2:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:INP RF");
                    Dut.WriteDevice("SENS:HALF:PORT:INP RFIO3");
                    break;
                case 3:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:INP RFIO2");
                    break;
                case 4:
                    Dut.WriteDevice("SENS:FEED:RF:PORT:INP RFIO1");
                    break;
            }
        }

        /// <summary>
        /// Receive-side mirror of setTxPort, with the same model-dependent naming for ports 3 and
        /// 4.
        /// </summary>
        protected void setRxPort(int iPort)
        {
            switch (iPort)
            {
                case 1:
                    Dut.RfPathSettingRx = "1";
                    break;
                case 2:
                    Dut.RfPathSettingRx = "2";
                    break;
                case 3:
                    if (Dut.ModelNumber == "M9431A")
                        Dut.RfPathSettingRx = "3";
                    else
                        Dut.RfPathSettingRx = "RFIO3";
                    break;
                case 4:
                    if (Dut.ModelNumber == "M9431A")
                        Dut.RfPathSettingRx = "4";
                    else
                        Dut.RfPathSettingRx = "RFIO4";
                    break;
            }
        }

        /// <summary>
        /// Receive numbering differs from setTxPortCannon2_0: 1 is RFIN, 2 is RFFD and 3 is RFHD.
        /// Port 4 has no receive setting and throws.
        /// </summary>
        protected void setRxPortCannon2_0(int iPort)
        {
            switch (iPort)
            {
                case 1:
                    Dut.RfPathSettingRx = "RFIN";
                    break;
                case 2:
                    Dut.RfPathSettingRx = "RFFD";
                    break;
                case 3:
                    Dut.RfPathSettingRx = "RFHD";
                    break;
                case 4:
                    throw new Exception("No such port setting for Cannnon2.0, please check xml settings");
            }
        }

        /// <summary>
        /// The log units dBm, dBmV and dBuV are sent with their own suffix. mV and V are converted
        /// to volts, and mW and W to watts, before sending, so 500 mV goes out as 0.5 V. Any other
        /// unit string sends the bare number. The number is formatted by string concatenation, so
        /// it follows the current culture.
        /// </summary>
        protected void setIQAnalyzerReferenceLevel(double dValue, string sUnits)
        {
            this.setDisplayUnits(sUnits);

            // Determine if the valus is a relative unit
            if (sUnits == "dBm")
                Dut.WriteDevice(":DISP:SPEC:VIEW:WIND:TRAC:Y:RLEV " + dValue + " DBM");
            else if (sUnits == "dBmV")
                Dut.WriteDevice(":DISP:SPEC:VIEW:WIND:TRAC:Y:RLEV " + dValue + " DBMV");
            else if (sUnits == "dBuV")
                Dut.WriteDevice(":DISP:SPEC:VIEW:WIND:TRAC:Y:RLEV " + dValue + " DBUV");
            else if ((sUnits == "mV") || (sUnits == "V"))
                Dut.WriteDevice(":DISP:SPEC:VIEW:WIND:TRAC:Y:RLEV " + this.convertToBaseUnits(dValue, sUnits) + " V");
            else if((sUnits == "mW") || (sUnits == "W"))
                Dut.WriteDevice(":DISP:SPEC:VIEW:WIND:TRAC:Y:RLEV " + this.convertToBaseUnits(dValue, sUnits) + " W");
            else // Assume it is in base units (V^2)
                Dut.WriteDevice(":DISP:SPEC:VIEW:WIND:TRAC:Y:RLEV " + dValue);
        }

        /// <summary>
        /// Converts to hertz and then to megahertz: 500 kHz becomes 500000 Hz and is sent as 0.5
        /// MHZ.
        /// </summary>
        protected void setIQAnalyzerSpan(double dValue, string sUnits)
        {
            // Always set in megahertz
            Dut.WriteDevice(":SPECtrum:FREQuency:SPAN " + (1E-6 * convertToBaseUnits(dValue, sUnits)) + " MHZ");
        }

        /// <summary>
        /// Sent in hertz: 30 kHz goes out as 30000 HZ.
        /// </summary>
        protected void setIQAnalyzerResBandwidth(double dValue, string sUnits)
        {
            Dut.WriteDevice(":SPECtrum:BANDwidth " + convertToBaseUnits(dValue, sUnits) + " HZ");
        }

        protected void setIQAnalyzerAverageOn(bool bAverageOn)
        {
            Dut.WriteDevice(string.Format(":SPECtrum:AVERage {0}", bAverageOn ? "ON" : "OFF"));
        }

        protected void setIQAnalyzerAverageNum(int iNum)
        {
            Dut.WriteDevice(string.Format(":SPECtrum:AVERage:COUNt {0}", iNum));
        }

        /// <summary>
        /// The marker helpers point the marker at a trace, move it to the highest or next-highest
        /// peak, or change its mode; the two read helpers below then query its position.
        /// </summary>
        protected void setIQAnalyzerMarkerTraceToSpectrum()
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:TRACe SPECtrum");
        }

        protected void setIQAnalyzerMarkerTraceToSpectrumAverage()
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:TRACe ASPectrum");
        }

        protected void setIQAnalyzerMarkerToPeak()
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:MAXimum");
        }

        protected void setIQAnalyzerMarkerToNextPeak()
        {
            Dut.WriteDevice("CALC:SPEC:MARK:MAX:NEXT");
        }

        protected void setIQAnalyzerMarkerON()
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:MODE POSition");
        }

        protected void setIQAnalyzerMarkerOFF()
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:MODE OFF");
        }

        protected void setIQAnalyzerMarkerDelta()
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:MODE DELTa");
        }

        protected double readIQAnalyzerMarkerAmplitude(string sUnits)
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:Y?");
            // This result comes back as base units.

            double dValue = Convert.ToDouble(Dut.ReadDevice());

            // transform to the appropriate units.
            double dFinalResult = this.convertFromBaseUnits(dValue, sUnits);

            return dFinalResult;
        }

        /// <summary>
        /// Same query-then-read pairing for the X position; passing "MHz" turns a reply of 1.5E9
        /// into 1500.
        /// </summary>
        protected double readIQAnalyzerMarkerFrequency(string sUnits)
        {
            Dut.WriteDevice(":CALCulate:SPECtrum:MARKer:X?");
            // This result comes back as base units.
            double dFinalResult = this.convertFromBaseUnits(Convert.ToDouble(Dut.ReadDevice()), sUnits);

            return dFinalResult;
        }

        /// <summary>
        /// Finds the largest trace point outside a window around the trace centre and returns its
        /// level and its offset. trace.Length / span gives points per unit of span, and devation
        /// units on each side of the centre are skipped.
        /// </summary>
        protected double[] ReadTraceToGetSpur(double span, double devation)
        {
            double[] spur = new double[2];
            Dut.WriteDevice(":read:spec7?");
            string result = Dut.ReadDevice();
            string[] trace;
            trace = result.Split(',');
            // A reply with fewer than 10 comma-separated values is treated as a failed read.
            if (trace.Length < 10)
            {
                throw new Exception("trace data read back error");
            }
            int limPt;
            // Example: 1001 points, span 10 and devation 1 give limPt 100. The centre index is
            // 500, so indices 400 to 600 are skipped.
            limPt = (int)(trace.Length / span * devation);

            // Because the search starts at -200, only points above -200 can be picked; if none
            // are, the result stays -200 at offset 0.
            spur[0] = -200;
            spur[1] = 0.0;
            for (int j = 0; j < trace.Length; j++)
            {
                if (Math.Abs(j - trace.Length / 2) <= limPt)
                {
                    //not need to check symmetric_axis +/limPt;
                }
                else
                {
                    if (Convert.ToDouble(trace[j]) > spur[0])
                    {
                        spur[0] = Convert.ToDouble(trace[j]);
                        // Offset from the centre in span units. In the example above, index 900
                        // gives 400 / 1001 x 10, about 4.0.
                        spur[1] = (double)(j - trace.Length / 2) / trace.Length * span;
                    }
                }
            }
            return spur;
        }

        /// <summary>
        /// Picks the scale from the first character of sUnits only, so case matters: M is mega and
        /// m is milli. A base-unit value is divided by the prefix, so 2.5E9 with "GHz" gives 2.5,
        /// and 0.002 with "mV" gives 2. An empty string throws IndexOutOfRangeException.
        /// </summary>
        protected double convertFromBaseUnits(double dBaseValue, string sUnits)
        {
            double dValue = dBaseValue;

            switch (sUnits[0])
            {
                case 'K':
                case 'k':
                    dValue = dBaseValue * 1E-3;
                    break;
                case 'M':
                    dValue = dBaseValue * 1E-6;
                    break;
                case 'G':
                    dValue = dBaseValue * 1E-9;
                    break;
                case 'P':
                    dValue = dBaseValue * 1E-15;
                    break;
                case 'E':
                    dValue = dBaseValue * 1E-18;
                    break;
                case 'T':
                    dValue = dBaseValue * 1E-12;
                    break;
                // Three unit words starting with m are told apart here: mho is left unscaled, min
                // divides seconds by 60, and anything else is milli.
                case 'm':
                    if (sUnits == "mho")
                    {
                        // Nothing to do here, but this is to prevent the last default case from executing.
                    }
                    else if (sUnits == "min")
                        dValue = dBaseValue / 60;
                    else
                        dValue = dBaseValue * 1E3;
                    break;
                case 'u':
                    dValue = dBaseValue * 1E+6;
                    break;
                case 'n':
                    dValue = dBaseValue * 1E+9;
                    break;
                case 'p':
                    dValue = dBaseValue * 1E+12;
                    break;
                case 'f':
                    dValue = dBaseValue * 1E+15;
                    break;
                // amp is left unscaled; any other unit starting with a is treated as atto.
                case 'a':
                    if (sUnits == "amp"){
						// Nothing to do here, but this is to prevent the last default case from executing.
                    }
					else
						dValue = dBaseValue * 1E+18;
                    break;
                // For d and h, only the exact words day and hr convert. Other units starting with
                // those letters, such as dBm, pass through unscaled, as do units with no listed
                // prefix such as Hz, V or W.
                case 'd':
                    if (sUnits == "day")
                        dValue = dBaseValue / 60 / 60 / 24;
                    break;
                case 'h':
                    if (sUnits == "hr")
                        dValue = dBaseValue / 60 / 60;
                    break;
                default:
                    break;
            }

            return dValue;
        }

        /// <summary>
        /// Inverse of convertFromBaseUnits, multiplying where that method divides: 10 with "kHz"
        /// gives 10000, and 2 with "min" gives 120. The same first-character rules and pass-through
        /// cases apply.
        /// </summary>
        protected double convertToBaseUnits(double dValue, string sUnits)
        {
            double dBaseValue = dValue;

            switch (sUnits[0])
            {
                case 'K':
                case 'k':
                    dBaseValue = dValue * 1E+3;
                    break;
                case 'M':
                    dBaseValue = dValue * 1E+6;
                    break;
                case 'G':
                    dBaseValue = dValue * 1E+9;
                    break;
                case 'P':
                    dBaseValue = dValue * 1E+15;
                    break;
                case 'E':
                    dBaseValue = dValue * 1E+18;
                    break;
                case 'T':
                    dBaseValue = dValue * 1E+12;
                    break;
                case 'm':
                    if (sUnits == "mho")
                    {
                        // Nothing to do here, but this is to prevent the last default case from executing.
                    }
                    else if (sUnits == "min")
                        dBaseValue = dValue * 60;
                    else
                        dBaseValue = dValue * 1E-3;
                    break;
                case 'u':
                    dBaseValue = dValue * 1E-6;
                    break;
                case 'n':
                    dBaseValue = dValue * 1E-9;
                    break;
                case 'p':
                    dBaseValue = dValue * 1E-12;
                    break;
                case 'f':
                    dBaseValue = dValue * 1E-15;
                    break;
                case 'a':
                    if (sUnits == "amp")
                    {
                        // Nothing to do here, but this is to prevent the last default case from executing.
                    }
                    else
                        dBaseValue = dValue * 1E-18;
                    break;
                case 'd':
                    if (sUnits == "day")
                        dBaseValue = dValue * 60 * 60 * 24;
                    break;
                case 'h':
                    if (sUnits == "hr")
                        dBaseValue = dValue * 60 * 60;
                    break;
                default:
                    break;
            }

            return dBaseValue;
        }

        protected void setDisplayUnits(string sUnits)
        {
        }

        /// <summary>
        /// Sends OUTP ON, then waits on *OPC? and reads the reply so it does not linger for a later
        /// ReadDevice; setOutputOFF does the same for OFF.
        /// </summary>
        protected void setOutputON()
        {
            Dut.WriteDevice("OUTP ON");
            Dut.WriteDevice("*OPC?");
            Dut.ReadDevice();
        }

        protected void setOutputOFF()
        {
            Dut.WriteDevice("OUTP OFF");
            Dut.WriteDevice("*OPC?");
            Dut.ReadDevice();
        }

        /// <summary>
        /// TxStatus machinary
        /// </summary>
        protected void readTxStatusTableDataToArray()
        {
            // Read the Tx Status Lookup data and copy it to an array
            string path = this.ConfigurationService.WorkingDirectory + "\\csv\\TXStatusTableCatalog.xml";
            // The catalog file lists one status table name per row. Each named table is then
            // loaded from its own XML file in the same csv folder.
            List<Dictionary<string, string>> data = M9430xUtils.ReadGenericXMLDatapoints(path);

            // Create an array of status tables from the catalog.xml file                        
            string[] tableList = new string[data.Count];

            int i = 0;
            foreach (Dictionary<string, string> row in data)
            {
                tableList[i] = row["Status Table Name"];
                i++;
            }

            // clear the old setting
            mStatusTable.Clear();

            // Now for each table, read in the data from the xml file            
            for (int j = 0; j < tableList.Length; j++)
            {
                // mStatusTable is cleared before this loop, so a reload replaces every table. A
                // name listed twice in the catalog still makes the second Add throw
                // ArgumentException.
                path = this.ConfigurationService.WorkingDirectory + "\\csv\\" + tableList[j] + ".xml";
                data = M9430xUtils.ReadGenericXMLDatapoints(path);

                List<ChannelStatus> channelStatus = new List<ChannelStatus>();
                foreach (Dictionary<string, string> row in data)
                {
                    ChannelStatus cs = new ChannelStatus();

                    // Every row must have all ten columns. A missing column throws
                    // KeyNotFoundException and a malformed number throws FormatException, leaving
                    // mStatusTable only partly filled.
                    double dFreq = double.Parse(row["Freq(MHz)"]);
                    double dATT1 = double.Parse(row["ATT1(dB)"]);
                    double dATT2 = double.Parse(row["ATT2(dB)"]);
                    double dATT3 = double.Parse(row["ATT3(dB)"]);
                    double dATT4 = double.Parse(row["ATT4(dB)"]);
                    double dATT5 = double.Parse(row["ATT5(dB)"]);
                    double dATT6 = double.Parse(row["ATT6(dB)"]);
                    // The two switch flags are parsed as integers, so text such as true fails to
                    // parse.
                    int iAmp7 = int.Parse(row["AMP7(bool)"]);
                    int iAmp9 = int.Parse(row["AMP9(bool)"]);
                    double dDACScaling = double.Parse(row["DAC Scaling"]);
                    cs.dFreq = dFreq;
                    cs.dATT1 = dATT1;
                    cs.dATT2 = dATT2;
                    cs.dATT3 = dATT3;
                    cs.dATT4 = dATT4;
                    cs.dATT5 = dATT5;
                    cs.dATT6 = dATT6;
                    cs.iAmp7 = iAmp7;
                    cs.iAmp9 = iAmp9;
                    cs.dDACScaling = dDACScaling;
                    channelStatus.Add(cs);
                }
                mStatusTable.Add(tableList[j], channelStatus);
            }
        }

        /// <summary>
        /// Get Tx Status from Table
        /// </summary>
        /// <param name="sChannel"></param>
        /// <param name="dFreq"></param>
        /// <param name="dATT1"></param>
        /// <param name="dATT2"></param>
        /// <param name="dATT3"></param>
        /// <param name="dATT4"></param>
        /// <param name="dATT5"></param>
        /// <param name="dATT6"></param>
        /// <param name="iAmp7"></param>
        /// <param name="iAmp9"></param>
        /// <param name="dDACScaling"></param>
        protected void getTxStatusFromTable(string sChannel, double dFreq, out double dATT1, out double dATT2, out double dATT3, out double dATT4, out double dATT5, out double dATT6, out int iAmp7, out int iAmp9, out double dDACScaling)
        {
            // Step lookup with no interpolation: each row applies from its own frequency up to the
            // next row's. Frequencies at or above the last row use the last row, and those below
            // the first use the first. Example with rows at 100, 500 and 1000 MHz: 300 uses row
            // 100, 500 uses row 500, and 2000 uses row 1000. An unknown sChannel throws
            // KeyNotFoundException, and an empty table throws ArgumentOutOfRangeException.
            dATT1 = mStatusTable[sChannel][0].dATT1;
            dATT2 = mStatusTable[sChannel][0].dATT2;
            dATT3 = mStatusTable[sChannel][0].dATT3;
            dATT4 = mStatusTable[sChannel][0].dATT4;
            dATT5 = mStatusTable[sChannel][0].dATT5;
            dATT6 = mStatusTable[sChannel][0].dATT6;
            iAmp7 = mStatusTable[sChannel][0].iAmp7;
            iAmp9 = mStatusTable[sChannel][0].iAmp9;
            dDACScaling = mStatusTable[sChannel][0].dDACScaling;

            int rowCount = mStatusTable[sChannel].Count;

            if (dFreq >= mStatusTable[sChannel][rowCount - 1].dFreq)
            {
                dATT1 = mStatusTable[sChannel][rowCount - 1].dATT1;
                dATT2 = mStatusTable[sChannel][rowCount - 1].dATT2;
                dATT3 = mStatusTable[sChannel][rowCount - 1].dATT3;
                dATT4 = mStatusTable[sChannel][rowCount - 1].dATT4;
                dATT5 = mStatusTable[sChannel][rowCount - 1].dATT5;
                dATT6 = mStatusTable[sChannel][rowCount - 1].dATT6;
                iAmp7 = mStatusTable[sChannel][rowCount - 1].iAmp7;
                iAmp9 = mStatusTable[sChannel][rowCount - 1].iAmp9;
                dDACScaling = mStatusTable[sChannel][rowCount - 1].dDACScaling;
            }
            else if (dFreq < mStatusTable[sChannel][0].dFreq)
            {
                dATT1 = mStatusTable[sChannel][0].dATT1;
                dATT2 = mStatusTable[sChannel][0].dATT2;
                dATT3 = mStatusTable[sChannel][0].dATT3;
                dATT4 = mStatusTable[sChannel][0].dATT4;
                dATT5 = mStatusTable[sChannel][0].dATT5;
                dATT6 = mStatusTable[sChannel][0].dATT6;
                iAmp7 = mStatusTable[sChannel][0].iAmp7;
                iAmp9 = mStatusTable[sChannel][0].iAmp9;
                dDACScaling = mStatusTable[sChannel][0].dDACScaling;
            }
            else
            {
                // Scans for the bracketing pair of rows. If no pair brackets dFreq, the first-row
                // values set above are kept.
                for (int i = 1; i < rowCount; i++)
                {
                    if (dFreq >= mStatusTable[sChannel][i - 1].dFreq && dFreq < mStatusTable[sChannel][i].dFreq)
                    {
                        dATT1 = mStatusTable[sChannel][i - 1].dATT1;
                        dATT2 = mStatusTable[sChannel][i - 1].dATT2;
                        dATT3 = mStatusTable[sChannel][i - 1].dATT3;
                        dATT4 = mStatusTable[sChannel][i - 1].dATT4;
                        dATT5 = mStatusTable[sChannel][i - 1].dATT5;
                        dATT6 = mStatusTable[sChannel][i - 1].dATT6;
                        iAmp7 = mStatusTable[sChannel][i - 1].iAmp7;
                        iAmp9 = mStatusTable[sChannel][i - 1].iAmp9;
                        dDACScaling = mStatusTable[sChannel][i - 1].dDACScaling;
                        break;
                    }
                }
            }
        }

        // Set SRC channel to correct attenuators
        protected void setAmplitudeByTable(string sChannel, double dATT1, double dATT2, double dATT3, double dATT4, double dATT5, double dATT6, int iAmp7, int iAmp9)
        {
            // Each dB value becomes a latch code by dividing by that attenuator's step and
            // truncating. 3.7 dB on ATT1 gives 7, which is 3.5 dB, and ATT3 moves only in 30 dB
            // steps, so 29 dB gives 0.
            const double ATTR1_ATT_STEP = 0.5;
            const double ATTR2_ATT_STEP = 0.5;
            const double ATTR3_ATT_STEP = 30.0;
            const double ATTR4_ATT_STEP = 2.0;
            const double ATTR5_ATT_STEP = 1.0;
            const double ATTR6_ATT_STEP = 1.0;

            // Set Rx RF ATT
            Dut.WriteLatch("Source RfAtten-ATT1", (int)(dATT1 / ATTR1_ATT_STEP));
            Dut.WriteLatch("Source RfAtten-ATT2", (int)(dATT2 / ATTR2_ATT_STEP));
            Dut.WriteLatch("Source RfAtten-ATT3", (int)(dATT3 / ATTR3_ATT_STEP));
            Dut.WriteLatch("Source RfAtten-ATT4", (int)(dATT4 / ATTR4_ATT_STEP));
            Dut.WriteLatch("Source RfioControl-ATT5", (int)(dATT5 / ATTR5_ATT_STEP));
            Dut.WriteLatch("Source RfioControl-ATT6", (int)(dATT6 / ATTR6_ATT_STEP));
            // OperationComplete is called after each group of latch writes, separating the
            // attenuators, the output switches and the RFIO enables.
            Dut.OperationComplete();
            

            // Set Tx Transmit Path
            // Only use Transmit Amplification
            int iTxControlSW17;
            int iTxControlSW18;
            int iTxControlSW19;
            int iTxControlSW20;

            // iAmp7 equal to 1 clears SW17 and sets SW18 to SW20; any other value, including 0 or
            // -1, does the opposite.
            if (iAmp7 == 1)
            {
                iTxControlSW17 = 0;
                iTxControlSW18 = 1;
                iTxControlSW19 = 1;
                iTxControlSW20 = 1;
            }
            else
            {
                iTxControlSW17 = 1;
                iTxControlSW18 = 0;
                iTxControlSW19 = 0;
                iTxControlSW20 = 0;
            }

            Dut.WriteLatch("Source RfControl-OutputChannel_SW17", iTxControlSW17);
            Dut.WriteLatch("Source RfControl-OutputChannel_SW18", iTxControlSW18);
            Dut.WriteLatch("Source RfControl-OutputChannel_SW19", iTxControlSW19);
            Dut.WriteLatch("Source RfControl-OutputChannel_SW20", iTxControlSW20);
            Dut.OperationComplete();

            // iAmp9 equal to 1 enables the high-power path and disables the low-power one; any
            // other value does the reverse. The receiver pin enable of the same RFIO is cleared in
            // both cases.
            if (iAmp9 == 1)
            {
                // The channel name is matched by substring, with RFIO1 tested first. A name
                // containing neither leaves these latches untouched.
                if(sChannel.Contains("RFIO1"))
                {
                    Dut.WriteLatch("Source RfioControl-SrcRfio1HiPwrEn", 1);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1LoPwrEn", 0);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio1PinEn", 0);
                }
                else if(sChannel.Contains("RFIO2"))
                {
                    Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 1);
                    Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 0);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 0);
                }
            }
            else
            {
                if (sChannel.Contains("RFIO1"))
                {
                    Dut.WriteLatch("Source RfioControl-SrcRfio1HiPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1LoPwrEn", 1);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio1PinEn", 0);
                }
                else if (sChannel.Contains("RFIO2"))
                {
                    Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 1);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 0);
                }
            }
            Dut.OperationComplete();
        }


        /// <summary>
        /// Enum.Parse is case-sensitive and throws ArgumentException for a name not in
        /// Cannon20TxChannel. Each branch sets exactly one of the three RFIO1 source enables and
        /// clears the receiver pin enable.
        /// </summary>
        protected void SetTxChannel(string TxChannel)
        {
            switch ((Cannon20TxChannel)Enum.Parse(typeof(Cannon20TxChannel), TxChannel))
            {
                case Cannon20TxChannel.HiPower:
                    Dut.WriteLatch("Source RfioControl-SrcRfio1HiPwrEn", 1);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1LoPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1ThruEn", 0);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio1PinEn", 0);
                    break;
                case Cannon20TxChannel.Att:
                    Dut.WriteLatch("Source RfioControl-SrcRfio1HiPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1LoPwrEn", 1);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1ThruEn", 0);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio1PinEn", 0);
                    break;
                case Cannon20TxChannel.Thru:
                    Dut.WriteLatch("Source RfioControl-SrcRfio1HiPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1LoPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio1ThruEn", 1);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio1PinEn", 0);
                    break;
            }
        }
        /// <summary>
        /// Two-way counterpart for the RFIO2 latches: Amp selects high power and Att selects low
        /// power. Any other string, including Thru, writes nothing.
        /// </summary>
        protected void SetHDChannel(string HDChannel)
        {
            switch (HDChannel)
            {
                case "Amp":
                    Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 1);
                    Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 0);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 0);
                    break;
                case "Att":
                    Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 1);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 0);
                    break;
            }
        }

        /// <summary>
        /// Dispatches on the port name. RFIO4 drives the RFIO1 latches through
        /// SetTxChannel(string), and RFIO3 drives the RFIO2 latches through SetHDChannel; any other
        /// port writes nothing.
        /// </summary>
        protected void SetTxChannel(string RFIOport, string sChannel)
        {
            if (RFIOport == "RFIO4")
            {
                SetTxChannel(sChannel);
            }
            else if (RFIOport == "RFIO3")
            {
                SetHDChannel(sChannel);
            }
            else
            {
                //RFIO setting changed in source setting 
            }
        }

        // Set SRC channel to correct attenuators
        protected void setAmplitudeByTableTxChannelAdd(string sChannel, double dATT1, double dATT2, double dATT3, double dATT4, double dATT5, double dATT6, int iAmp7, int iAmp9)
        {
            // Same attenuator and SW17 to SW20 programming as setAmplitudeByTable. Only the RFIO
            // handling at the end differs, and there iAmp9 has three meanings.
            const double ATTR1_ATT_STEP = 0.5;
            const double ATTR2_ATT_STEP = 0.5;
            const double ATTR3_ATT_STEP = 30.0;
            const double ATTR4_ATT_STEP = 2.0;
            const double ATTR5_ATT_STEP = 1.0;
            const double ATTR6_ATT_STEP = 1.0;

            // Set Rx RF ATT
            Dut.WriteLatch("Source RfAtten-ATT1", (int)(dATT1 / ATTR1_ATT_STEP));
            Dut.WriteLatch("Source RfAtten-ATT2", (int)(dATT2 / ATTR2_ATT_STEP));
            Dut.WriteLatch("Source RfAtten-ATT3", (int)(dATT3 / ATTR3_ATT_STEP));
            Dut.WriteLatch("Source RfAtten-ATT4", (int)(dATT4 / ATTR4_ATT_STEP));
            #region ATT5 ATT6 Not used on Cannon2.0
            Dut.WriteLatch("Source RfioControl-ATT5", (int)(dATT5 / ATTR5_ATT_STEP));
            Dut.WriteLatch("Source RfioControl-ATT6", (int)(dATT6 / ATTR6_ATT_STEP));
            #endregion
            Dut.OperationComplete();


            // Set Tx Transmit Path
            // Only use Transmit Amplification
            int iTxControlSW17;
            int iTxControlSW18;
            int iTxControlSW19;
            int iTxControlSW20;

            if (iAmp7 == 1)
            {
                iTxControlSW17 = 0;
                iTxControlSW18 = 1;
                iTxControlSW19 = 1;
                iTxControlSW20 = 1;
            }
            else
            {
                iTxControlSW17 = 1;
                iTxControlSW18 = 0;
                iTxControlSW19 = 0;
                iTxControlSW20 = 0;
            }
            Dut.WriteLatch("Source RfControl-OutputChannel_SW17", iTxControlSW17);
            Dut.WriteLatch("Source RfControl-OutputChannel_SW18", iTxControlSW18);
            Dut.WriteLatch("Source RfControl-OutputChannel_SW19", iTxControlSW19);
            Dut.WriteLatch("Source RfControl-OutputChannel_SW20", iTxControlSW20);
            Dut.OperationComplete();
            
            //Added to select next channel
            //1: Hi power(default)
            //0: Att
            //-1 thru
            if (iAmp9 == 1)
            {
                // With iAmp9 at 1, RFIO1 goes to HiPower through SetTxChannel, and RFIO2 is set to
                // high power directly.
                if (sChannel.Contains("RFIO1"))
                {
                    SetTxChannel("HiPower");
                }
                else if (sChannel.Contains("RFIO2"))
                {
                    Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 1);
                    Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 0);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 0);
                }
            }
            else if (iAmp9 == 0)
            {
                // With iAmp9 at 0, both RFIO paths switch to their low-power setting.
                if (sChannel.Contains("RFIO1"))
                {
                    SetTxChannel("Att");
                }
                else if (sChannel.Contains("RFIO2"))
                {
                    Dut.WriteLatch("Source RfioControl-SrcRfio2HiPwrEn", 0);
                    Dut.WriteLatch("Source RfioControl-SrcRfio2LoPwrEn", 1);
                    Dut.WriteLatch("Receiver RfioControl-RecRfio2PinEn", 0);
                }
            }
            else
            {
                // Any other iAmp9, such as -1, selects Thru for RFIO1. This branch writes nothing
                // for an RFIO2 channel, so its latches keep their previous state.
                if (sChannel.Contains("RFIO1"))
                {
                    SetTxChannel("Thru");
                }
            }
            Dut.OperationComplete();
             
        }

        // Set SRC output amplitude via status table lookup
        protected void SetAmplitude(string sChannel, double dFreq)
        {
            // Looks up the table row for sChannel at dFreq, programs the attenuators and switches
            // from it, then writes its DAC scaling. readTxStatusTableDataToArray must have loaded
            // the tables first.
            double dATT1, dATT2, dATT3, dATT4, dATT5, dATT6;
            int iAmp7, iAmp9;
            double dDACScaling;
            this.getTxStatusFromTable(sChannel, dFreq, out dATT1, out dATT2, out dATT3, out dATT4, out dATT5, out dATT6, out iAmp7, out iAmp9, out dDACScaling);
            this.setAmplitudeByTable(sChannel, dATT1, dATT2, dATT3, dATT4, dATT5, dATT6, iAmp7, iAmp9);
            this.setFeldSparScaling(dDACScaling);
        }


        /// <summary>
        /// Same three steps as SetAmplitude, but using the three-way iAmp9 handling of
        /// setAmplitudeByTableTxChannelAdd.
        /// </summary>
        protected void SetAmplitudeCannon2_0(string sChannel, double dFreq)
        {
            double dATT1, dATT2, dATT3, dATT4, dATT5, dATT6;
            int iAmp7, iAmp9;
            double dDACScaling;
            this.getTxStatusFromTable(sChannel, dFreq, out dATT1, out dATT2, out dATT3, out dATT4, out dATT5, out dATT6, out iAmp7, out iAmp9, out dDACScaling);
            this.setAmplitudeByTableTxChannelAdd(sChannel, dATT1, dATT2, dATT3, dATT4, dATT5, dATT6, iAmp7, iAmp9);
            this.setFeldSparScaling(dDACScaling);
        }

        /// <summary>
        /// Selects the latch by name with SERV:LATC:SEL, then writes it with SERV:LATC:VAL. The two
        /// commands must stay in this order because the value goes to the selected latch. Example:
        /// a scaling of 1.5 sends -1500, and 0.0004 truncates to 0.
        /// </summary>
        protected void setFeldSparScaling(double dDACScaling)
        {
            string lswr = string.Format("SERV:LATC:SEL '{0}'", "Source IQDriveLevel_nmdB");
            Dut.WriteDevice(lswr);
            lswr = string.Format("SERV:LATC:VAL {0}", (int)(-1000 * dDACScaling)); // convert to dB (coediff dB), with sign flip fron attn to gain
            Dut.WriteDevice(lswr);
        }

        // We need to specify a valid newly created file path that will take the
        // place of the TX status calibrations
        protected void playARB(string sFilePath, string sFileName)
        {
            // The directory is set before the waveform name, with OperationComplete after each
            // step, and playback and modulation are switched on only after the waveform is chosen.
            string cmd = string.Format(":SOURce:RADio:ARB:DEFault:DIRectory '{0}'", sFilePath);
            Dut.WriteDevice(cmd);
            Dut.OperationComplete();

            cmd = string.Format(":SOURce:RADio:ARB:WAVeform '{0}'", sFileName);
            Dut.WriteDevice(cmd);
            Dut.OperationComplete();

            Dut.WriteDevice(":SOURce:RADio:ARB ON");
            Dut.OperationComplete();
            Dut.WriteDevice(":OUTPut:MODulation ON");
            Dut.OperationComplete();
        }

        /// <summary>
        /// The delete runs only after playback and modulation are switched off; only the delete is
        /// followed by OperationComplete.
        /// </summary>
        protected void deleteARBMem()
        {
            // make sure RF is off first
            Dut.WriteDevice(":SOURce:RADio:ARB OFF");
            Dut.WriteDevice(":OUTPut:MODulation OFF");

            
            Dut.WriteDevice(":SOURce:RADio:ARB:DELete:ALL");
            Dut.OperationComplete();
        }


        /// <summary>
        /// The rate is sent as a bare number with no unit suffix, formatted with the current
        /// culture.
        /// </summary>
        protected void setARBsamplerate(double dARBSampleRate)
        {
            string cmd = string.Format("Source:RADio:ARB:SCLock:RATE {0}", dARBSampleRate);
            Dut.WriteDevice(cmd);
        }

    }
}
