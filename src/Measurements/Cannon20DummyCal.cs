/*
 * Queries the device identity with the standard *IDN? command, logs the reply, and reports Pass if
 * the write and read succeed or Fail if anything in them throws. Setup only defers to the base
 * class and cleanup does nothing, so the device is left as the query leaves it.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Timers;
using Agilent;
using Agilent.TMFramework;
using Agilent.TMFramework.ModuleServices;
using Agilent.TMFramework.MeasurementServices;
using Agilent.TMFramework.ComponentModel;
using Agilent.TMFramework.SubModuleServices;
using Agilent.TMFramework.AbortExceptions;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.DutDrivers.MBO;
using Agilent.TMDeveloper.ComponentModel;
using Agilent.CalTest.ModuleCommon;

using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Gondor.Base;

namespace Agilent.CalTest.Modules.M9430xSelfTest.Measurements
{
    /// <summary>
    /// Dummy Cal Test to be used for testing and validation phase of
    /// development.
    /// It simply logs the identification string of the device.
    /// </summary>
    [CalTestAlgorithm(2401,
                    "Dummy SelfTest",
                     OperationTypeEnum.Execution,
                    OperationRecoverTypeEnum.ResumeCurrentTest)]
    [DesignerCategory("Code")]
    public class Cannon20DummyCal : Cannon20M9430xSelfTestBase
    {

        /// <summary>
        /// These back the three User Defined properties below. The defaults give a full run and a
        /// range of 10 to 3000 MHz.
        /// </summary>
        bool mFullSelfTest = true;
        double mStartFreq_Mhz = 10;
        double mStopFreq_Mhz = 3000;
        /// <summary>
        /// Browsable and in the User Defined category, so the value can be set from the property
        /// grid.
        /// </summary>
        [DescriptionAttribute("Perform full SelfTest")]
        [BrowsableAttribute(true)]
        [Category("User Defined")]
        public bool FullSelfTest
        {
            get
            {
                return mFullSelfTest;
            }
            set
            {
                mFullSelfTest = value;
            }
        }

        [DescriptionAttribute("Start frequency in MHz if not performing full SelfTest")]
        [BrowsableAttribute(true)]
        [Category("User Defined")]
        public double StartFreq_MHz
        {
            get
            {
                return mStartFreq_Mhz;
            }
            set
            {
                mStartFreq_Mhz = value;
            }
        }

        [DescriptionAttribute("Stop frequency in MHz if not performing full SelfTest")]
        [BrowsableAttribute(true)]
        [Category("User Defined")]
        public double StopFreq_MHz
        {
            get
            {
                return mStopFreq_Mhz;
            }
            set
            {
                mStopFreq_Mhz = value;
            }
        }
        public Cannon20DummyCal(IContainer container)
            : base(container)
        {
        }

        public Cannon20DummyCal()
            : base()
        {
        }

        protected override void UserAssemble()
        {
            base.UserAssemble();
        }
        protected override void UserSetup()
        {
            base.UserSetup();
        }
        /// <summary>
        /// Empty, and unlike the other overrides it does not call the base implementation.
        /// </summary>
        protected override void UserCleanup()
        {

        }
        public override PrimaryOutcome UserRun(object[] vars)
        {
            // Finished is only a starting value; the try or catch below replaces it with Pass or
            // Fail.
            Status = PrimaryOutcome.Finished;
            // The write must come before the read, because ReadDevice returns the reply to the
            // *idn? query just sent.
            try
            {
                mDut.WriteDevice("*idn?");
                string retstring = mDut.ReadDevice();
                String senttxt = "IDN string returned " + retstring;
                LoggingUtils.WriteTextBasedOnVerbosity(LogVerbosityEnum.CoarseSteps, senttxt);
                Status = PrimaryOutcome.Pass;
            }
            catch
            {
                // Any exception from the write, the read or the logging lands here and becomes
                // Fail instead of propagating. The exception itself is not logged.
                Status = PrimaryOutcome.Fail;
            };

            return Status;
        }

    }
}
