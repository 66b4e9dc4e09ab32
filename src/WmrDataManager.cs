/*
 * Moves configuration and logged flow data between a WmrLogger device and the host application's
 * storage. ProgramWmr writes a XiLogWMRLoggerConfig to the logger, command by command with a check
 * on each over a serial link, or through ProgramWmrRemote for other comms types. ReadWMRConfig
 * builds such a config by querying a serially connected logger; ReadBackWMRLocal calls it, saves
 * the result, reconnects and downloads channel A and B data day by day. Downloaded or
 * SMS-delivered values become LoggingFunction objects, which go either to a remote database server
 * or to the plug-in host as a savevirtualloggeddata command. Progress is reported by raising
 * ProgressBarUpdate, and m_blnFinished is cleared when a long operation starts and set again when
 * it ends.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using PrimeWorks.PlugIn;
using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;
using PrimeWorks.DataBaseLibrary;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB.MessageFormat;


namespace Valmebex.Logger.XiLog.Wmr
{
    /// <summary>
    /// Instances hold the plug-in and host references and one of two storage back ends. The static
    /// members (SaveSMSLoggedData, CreateLogData, SaveMeterIndexTotal, SaveDailyMinimumValues,
    /// CreatWMRLoggerConfig) work without an instance and take the plug-in and host as arguments
    /// instead.
    /// </summary>
    public class WmrDataManager
    {
        #region Constants and Fields

        /// <summary>
        /// CreatWMRLoggerConfig copies this into LoggerDescription. It is a public static field
        /// rather than a constant, so any code can reassign it and change what new configs carry.
        /// </summary>
        public static string WMR_ID = "XiLog.WMR";
        /// <summary>
        /// CreatWMRLoggerConfig copies this into LoggerFamily. Both fields hold the same text, so a
        /// freshly created config has equal family and description.
        /// </summary>
        public static string WMR_NAME = "XiLog.WMR";

        /// <summary>
        /// Shared by every instance and by the static methods for localized progress texts, channel
        /// names and error messages. Each key used here, such as srFailedToSend or srFlowA, is
        /// looked up in the WmrLogger.Language resources of the executing assembly, and
        /// ResourceManager.GetString gives null for a key that is not there.
        /// </summary>
        private static ResourceManager resourceManager
            = new ResourceManager("WmrLogger.Language",
                                  Assembly.GetExecutingAssembly());

        /// <summary>
        /// Plug-in identity passed as the source of every PlugCmd this instance sends to the host.
        /// </summary>
        private IPlugBI m_objSourcePlugIn;
        /// <summary>
        /// Host that executes the savevirtualloggeddata commands; logged data goes through it
        /// whenever m_IRemoteDatabase is null.
        /// </summary>
        private IHostBI m_objHost;
        /// <summary>
        /// Set by the constructor when the database object is a DataBase; SaveConfig then stores
        /// configs locally through it.
        /// </summary>
        private DataBase m_xmlDatabase;
        /// <summary>
        /// Set only when the database object is an IRemoteDatabaseServer and not a DataBase. When
        /// set, SaveConfig and SaveLoggingFunction send to the server instead.
        /// </summary>
        private IRemoteDatabaseServer m_IRemoteDatabase;
        /// <summary>
        /// Starts true, meaning no operation is running. ProgramWmr and ReadWMRConfig clear it and
        /// set it back in their finally blocks. ReadWMRConfig sets it back only when asked to read
        /// the config alone, so for ReadBackWMRLocal it is that method's own finally block that
        /// ends the longer operation.
        /// </summary>
        private bool m_blnFinished = true;

        #endregion Constants and Fields

        #region Constructors

        /// <summary>
        /// Chooses the storage back end from the runtime type of a_objDatabase. A DataBase is
        /// tested first and the method returns at once, so an object implementing both types is
        /// used only as a DataBase. An object of neither type, or null, leaves both fields null;
        /// SaveConfig then returns false and logged data goes through the host.
        /// </summary>
        public WmrDataManager(IPlugBI a_objSourcePlugIn, IHostBI a_objHostBI, object a_objDatabase)
        {
            m_objSourcePlugIn = a_objSourcePlugIn;
            m_objHost = a_objHostBI;
            if (a_objDatabase is DataBase)
            {
                m_xmlDatabase = (DataBase)a_objDatabase;
                return;
            }
            if (a_objDatabase is IRemoteDatabaseServer)
            {
                m_IRemoteDatabase = (IRemoteDatabaseServer)a_objDatabase;
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Handler signature for progress notices. The args carry an enProgressType and a string
        /// payload, which for numeric steps is the number written as text.
        /// </summary>
        public delegate void ProgressBarUpdateEventHandler(object sender,
                                                           ProgressBarUpdateEventArgs e);

        /// <summary>
        /// Raised synchronously on the thread running the operation, through the five private
        /// helpers below. With no subscriber, every helper does nothing.
        /// </summary>
        public event ProgressBarUpdateEventHandler ProgressBarUpdate;

        #endregion Events

        #region Properties

        /// <summary>
        /// Lets callers read or overwrite m_blnFinished. Writing it does not stop a running
        /// operation; it only changes what later reads return.
        /// </summary>
        public bool ProgressFinished
        {
            get
            {
                return m_blnFinished;
            }
            set
            {
                m_blnFinished = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Asks the subscriber to advance the bar by one step; the payload is always the text 1.
        /// </summary>
        private void IncrementBar()
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this,
                                  new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_PERFORMSTEP,
                                                                 "1"));
            }
        }

        /// <summary>
        /// Sends an absolute position as text. ReadBackWMRLocal uses it to show how many days were
        /// read once a download loop ends.
        /// </summary>
        private void SetValue(int a_intValue)
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this,
                                  new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_SETVALUE,
                                                                 a_intValue.ToString()));
            }
        }

        /// <summary>
        /// Sets the bar's maximum. Callers set it before stepping: 15 in ProgramWmr, 21 in
        /// ReadWMRConfig, and 30 or the day count plus 2 in ReadBackWMRLocal.
        /// </summary>
        private void SetMaximum(int a_intMax)
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this,
                                  new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_SETMAX,
                                                                 a_intMax.ToString()));
            }
        }

        /// <summary>
        /// Replaces the status text; an empty string is sent to blank it when an operation
        /// finishes.
        /// </summary>
        private void SetText(string a_strText)
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this,
                                  new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_SETTEXT,
                                                                 a_strText));
            }
        }

        /// <summary>
        /// Sends a clear request with an empty payload. ProgramWmr always calls it in its finally
        /// block; ReadWMRConfig calls it only when reading the config alone.
        /// </summary>
        private void Clear()
        {
            if (ProgressBarUpdate != null)
            {
                ProgressBarUpdate(this,
                                  new ProgressBarUpdateEventArgs(enProgressType.PROGRESS_CLEAR,
                                                                 ""));
            }
        }

        /// <summary>
        /// Copies the identity strings reported by the connected logger into the config, so the
        /// config records the unit actually programmed. Only properties of the object are set; the
        /// reference itself is never replaced.
        /// </summary>
        private void SetConfigLoggerInformation(ref XiLogWMRLoggerConfig a_objWmrLoggerConfig,
                                                string a_strSerialNumber,
                                                string a_strSoftVer,
                                                string a_HardVer,
                                                string a_strLoggerDesc,
                                                string a_strFamilyName)
        {
            a_objWmrLoggerConfig.SerialNumber = a_strSerialNumber;
            a_objWmrLoggerConfig.SoftwareVersion = a_strSoftVer;
            a_objWmrLoggerConfig.HardwareVersion = a_HardVer;
            a_objWmrLoggerConfig.LoggerDescription = a_strLoggerDesc;
            a_objWmrLoggerConfig.LoggerFamily = a_strFamilyName;
        }

        /// <summary>
        /// Programs a logger reached over a non-serial link. Each setter is handed the whole
        /// config, and none of their results are tested here. Unlike ProgramWmrLocal, this path
        /// sends no alarm details, no logged data clear, no commissioning mode and no clock
        /// setting. It advances the bar 11 times, which with ProgramWmr's own step makes 12 of the
        /// maximum 15.
        /// </summary>
        private void ProgramWmrRemote(WmrLogger a_objWmrLogger, XiLogWMRLoggerConfig a_objWmrLoggerConfig)
        {
            IncrementBar();
            SetText(resourceManager.GetString("srSendingSetup"));
            // Passes true where the serial path passes false for the same call; what the flag
            // selects is decided inside WmrLogger.
            a_objWmrLogger.SetBasicOperatingParameters(a_objWmrLoggerConfig, true);

            IncrementBar();
            SetText(resourceManager.GetString("srSendingCCD"));
            a_objWmrLogger.SetChannelConfigurationDigital(a_objWmrLoggerConfig, false);

            // This step sends nothing. At the same point in ProgramWmrLocal's order, the step
            // clears the logged data.
            IncrementBar();

            IncrementBar();
            SetText(resourceManager.GetString("srSendingMTT"));
            a_objWmrLogger.SetMessageTransmitTime(a_objWmrLoggerConfig);

            IncrementBar();
            SetText(resourceManager.GetString("srSendingMRT"));
            // SMS receipt is enabled only when the link itself is GSM SMS. The config's
            // EnableSMSReceipt, which the serial path sends, is not consulted here.
            a_objWmrLogger.SetMessageReceiveTime(a_objWmrLoggerConfig,
                                                 (a_objWmrLogger.CommsType == CommsType.GSMSMS));

            IncrementBar();
            SetText(resourceManager.GetString("srSendingETD"));
            a_objWmrLogger.SetDigitalEventTriggers(a_objWmrLoggerConfig, true);

            IncrementBar();
            SetText(resourceManager.GetString("srSendingFlowIndex"));
            // Channels are addressed by the letters A and B. Each flow index is a separate send
            // with its own bar step.
            a_objWmrLogger.SetFlowIndex("A",
                                        a_objWmrLoggerConfig,
                                        true);
            IncrementBar();
            a_objWmrLogger.SetFlowIndex("B",
                                        a_objWmrLoggerConfig,
                                        true);
            // Three bar steps with no command, leaving the bar at 12 of 15 before ProgramWmr's
            // finally block resets it.
            IncrementBar();
            IncrementBar();
            IncrementBar();
        }

        /// <summary>
        /// Programs a serially connected logger step by step. It throws srFailedToSend as soon as
        /// any tested setter returns false, so no later setting is sent once one fails. The order
        /// is: alarm details when applicable, identity copy, setup, digital channel config, logged
        /// data clear, transmit time, receive time, event triggers, flow index A then B,
        /// commissioning mode, and last the logger clock. a_intGMToffset is used only for GSM time
        /// sync.
        /// </summary>
        private void ProgramWmrLocal(WmrLogger a_objWmrLogger, XiLogWMRLoggerConfig a_objWmrLoggerConfig, int a_intGMToffset)
        {
            IncrementBar();
            // Alarm details are sent only to loggers reporting version 2.11 or later, and only
            // when the config marks the alarm value as changed. Otherwise the reset wait below is
            // skipped entirely.
            if (a_objWmrLoggerConfig.IsVersion2_11orGreater() &&
                a_objWmrLoggerConfig.ChangeAlarmValue)
            {
                SetText(resourceManager.GetString("srSendingAlarmDetails"));
                // The second text replaces the first at once, so only the waiting message is
                // visible while the alarm details are sent.
                SetText(resourceManager.GetString("srWaitingForResetLogger"));
                int intWaitTime;
                // The logger returns through intWaitTime the number of seconds to wait before
                // asking it again. A false return aborts programming before any other setting is
                // sent.
                if (a_objWmrLogger.SetAlarmDetailsParameters(a_objWmrLoggerConfig, out intWaitTime) == false)
                {
                    throw new Exception(resourceManager.GetString("srFailedToSend"));
                }

                // Polling starts only after this limit. Example: with a wait time of 30 seconds,
                // no GetLoggerInformation call is made for 30 seconds; until then the loop only
                // re-checks the clock.
                DateTime dtWaitLimit = DateTime.Now.AddSeconds(intWaitTime);
                LoggerInformationResponseEventArgs objLoggerDetails; 
                bool blnGotLoggerDetails = false;
                int intRetryCount = 0;
                // Ends when logger information comes back, or after 10 null answers received after
                // the wait limit. Passes made before the limit are not counted.
                while(!blnGotLoggerDetails && intRetryCount < 10)
                {
                    if(DateTime.Now > dtWaitLimit)
                    {
                        a_objWmrLogger.GetLoggerInformation(out objLoggerDetails);
                        if(objLoggerDetails != null)
                        {
                            blnGotLoggerDetails = true;
                        }
                        else
                        {
                            ++intRetryCount;                        
                        }
                    }
                }
                // Ten null answers in a row count as a failed alarm send.
                if (blnGotLoggerDetails == false)
                {
                    throw new Exception(resourceManager.GetString("srFailedToSend"));
                }
            }

            // The identity comes from the logger connection, not from the config being sent.
            // Programming a different unit therefore updates these fields in the caller's config
            // object.
            SetConfigLoggerInformation(ref a_objWmrLoggerConfig,
                                       a_objWmrLogger.SerialNumber,
                                       a_objWmrLogger.SoftwareVersion,
                                       a_objWmrLogger.HardwareVersion,
                                       a_objWmrLogger.LoggerDescription,
                                       a_objWmrLogger.LoggerFamilyName);

            IncrementBar();
            SetText(resourceManager.GetString("srSendingSetup"));
            // false selects the serial variant of the setup send; the remote path passes true.
            if (a_objWmrLogger.SetBasicOperatingParameters(a_objWmrLoggerConfig,
                                                           false) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            SetText(resourceManager.GetString("srSendingCCD"));
            if (a_objWmrLogger.SetChannelConfigurationDigital(a_objWmrLoggerConfig,
                                                              false) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            // Stored data is cleared after the channel config and before the transmit schedule.
            // The return value of this call is not tested.
            a_objWmrLogger.ClearLoggedData();

            IncrementBar();
            SetText(resourceManager.GetString("srSendingMTT"));
            // Period is cast to TransmitPeriod.MessageTransmitTimePeriod, so the stored integer
            // must be a value of that enum. Day is sent as ReadWMRConfig stored it from the
            // logger's intTransTime.
            if (a_objWmrLogger.SetMessageTransmitTime(a_objWmrLoggerConfig.MessageTransmitTime,
                                                      (TransmitPeriod.MessageTransmitTimePeriod)a_objWmrLoggerConfig.Period,
                                                      a_objWmrLoggerConfig.Day) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            SetText(resourceManager.GetString("srSendingMRT"));
            // Only the hour and minute of the stored DateTime are used; ReadWMRConfig puts these
            // times on the first of January of year 3000. Example: a stored 06:45 gives a span of
            // 6 hours 45 minutes, with seconds forced to zero.
            TimeSpan MessageReceiveTime = new TimeSpan(0,
                                                       a_objWmrLoggerConfig.MessageReceiveTime.Hour,
                                                       a_objWmrLoggerConfig.MessageReceiveTime.Minute,
                                                       0,
                                                       0);
            if (a_objWmrLogger.SetMessageReceiveTime(MessageReceiveTime,
                                                     a_objWmrLoggerConfig.EnableSMSReceipt) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            SetText(resourceManager.GetString("srSendingETD"));
            if (a_objWmrLogger.SetDigitalEventTriggers(a_objWmrLoggerConfig,
                                                       false) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            SetText(resourceManager.GetString("srSendingFlowIndex"));
            if (a_objWmrLogger.SetFlowIndex("A",
                                            a_objWmrLoggerConfig,
                                            false) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            if (a_objWmrLogger.SetFlowIndex("B",
                                            a_objWmrLoggerConfig,
                                            false) == false)
            {
                throw new Exception(resourceManager.GetString("srFailedToSend"));
            }

            IncrementBar();
            SetText(resourceManager.GetString("srSendingLoggerTime"));
            // Commissioning mode is set to the config value before the clock step. The GSM sync
            // branch below may switch it on and then off again around the sync.
            a_objWmrLogger.SetCommissioningMode(a_objWmrLoggerConfig.CommissioningModeOn);

            IncrementBar();
            // With GSM sync requested, the clock is first set from the PC, the logger is given
            // time, and then automatic sync is enabled. Without it, the PC time is written once in
            // the else branch.
            if (a_objWmrLoggerConfig.SyncGSM == true)
            {
                // When the config wants commissioning off, it is forced on for the sync and
                // switched back off after it.
                if (a_objWmrLoggerConfig.CommissioningModeOn == false)
                {
                    a_objWmrLogger.SetCommissioningMode(true);
                }
                a_objWmrLogger.SetLoggerDateTime(DateTime.Now);
                // 100 sleeps of 100 ms hold the thread for about 10 seconds after the clock is set
                // and before sync is enabled.
                for (int intWait = 0; intWait < 100; intWait++)
                {
                    Thread.Sleep(100);
                }
                // The second argument is true here and false in the fallback. If this call returns
                // false, no wait or fallback happens, and the logger keeps the PC time set just
                // above.
                if (a_objWmrLogger.SetAutoTimeDateSynchronisation(a_objWmrLoggerConfig.SyncGSM,
                                                                  true,
                                                                  a_intGMToffset))
                {
                    SetText(resourceManager.GetString("srWaitingForDT"));
                    // On failure, automatic sync is switched off and the PC time is written again,
                    // so the clock is still set from the PC.
                    if (a_objWmrLogger.WaitForDateTime())
                    {
                        SetText(resourceManager.GetString("srGSMSyncComplete"));
                    }
                    else
                    {
                        SetText(resourceManager.GetString("srGSMSyncFailed"));
                        a_objWmrLogger.SetAutoTimeDateSynchronisation(false,
                                                                      false,
                                                                      a_intGMToffset);
                        a_objWmrLogger.SetLoggerDateTime(DateTime.Now);
                    }
                }
                // Restores the mode the config asks for; when the config wants commissioning on,
                // it stays on.
                if (a_objWmrLoggerConfig.CommissioningModeOn == false)
                {
                    a_objWmrLogger.SetCommissioningMode(false);
                }
            }
            else
            {
                a_objWmrLogger.SetLoggerDateTime(DateTime.Now);
            }
 
            // Twelfth step of this method; with ProgramWmr's first step the bar reaches 13 of 15.
            IncrementBar();
        }

        /// <summary>
        /// Reads the logger's config and saves it with virtualSite true. It then reconnects on the
        /// same serial port and downloads flow data, saving each day as 15 minute flows, a meter
        /// index total and a daily minimum flow. With a_blnReadAll, it walks back from today until
        /// the logger stops answering; otherwise it reads only the given day range. The return
        /// value is SaveConfig's result, not a count of downloaded days, and it is false when no
        /// config could be read. The logger is disconnected in every case.
        /// </summary>
        public bool ReadBackWMRLocal(Form a_this,
                                     WmrLogger a_objWmrLogger,
                                     bool a_blnReadAll,
                                     DateTime a_dtStartDate,
                                     DateTime a_dtEndDate)
        {
            bool blnDownloadOK = false;
            try
            {
                ArrayList arChannelA;
                ArrayList arChannelB;

                // ReadWMRConfig connects, reads and disconnects. Passing false leaves
                // m_blnFinished cleared and the bar uncleared, so this method keeps both until its
                // finally block. It returns null for non-serial comms.
                XiLogWMRLoggerConfig WmrConfig = ReadWMRConfig(a_this,
                                                               a_objWmrLogger,
                                                               false);
                if (WmrConfig != null)
                {
                    blnDownloadOK = SaveConfig(WmrConfig, true);
                    // A new connection is needed because ReadWMRConfig disconnected in its finally
                    // block. No form is passed here, unlike in ProgramWmr and ReadWMRConfig.
                    if (a_objWmrLogger.Connect(null, a_objWmrLogger.SerialPort.Settings.Port))
                    {
                        // intCount holds the number of days read on the current channel and is
                        // reset before channel B.
                        int intCount = 0;
                        DateTime dateFrom = DateTime.Now;
                        DateTime dateTo = DateTime.Now;
                        // Channel A is read for every sensor type except Digital, and channel B
                        // only for Both. A Digital logger gets its config saved and no data read.
                        WmrSensorType.SensorEnum sensorType = (WmrSensorType.SensorEnum)WmrConfig.SensorType;
                        if (a_blnReadAll == true)
                        {
                            DateTime dateChannelA = DateTime.Now;
                            DateTime dateChannelB = dateChannelA;

                            #region Download All
                            if (sensorType != WmrSensorType.SensorEnum.Digital)
                            {
                                try
                                {
                                    // When reading everything, the total day count is unknown, so
                                    // the bar gets 30 steps and simply advances once per day read.
                                    SetValue(1);
                                    SetMaximum(30);
                                    SetText(resourceManager.GetString("srReadingChannelA"));
                                    IncrementBar();
                                    bool isDownLoadingA = true;
                                    // This loop never ends normally: a false return throws, and
                                    // any exception leaves the loop. The catch below treats a
                                    // message containing ERR:20 as the end of stored data rather
                                    // than a failure.
                                    while (isDownLoadingA)
                                    {
                                        // The same date is passed as start and end, so each call
                                        // fetches a single day's blocks into arChannelA.
                                        isDownLoadingA = a_objWmrLogger.DownloadFloatingPointData("A",
                                                                                                  dateChannelA,
                                                                                                  dateChannelA,
                                                                                                  out arChannelA);
                                        if (isDownLoadingA)
                                        {
                                            IncrementBar();
                                            Thread.Sleep(100);
                                            intCount++;
                                            // Each day is saved as soon as it arrives, in three
                                            // forms: 15 minute flows, the meter index and the
                                            // daily minimum, all labelled with SiteName for
                                            // channel A.
                                            SaveLoggedData("A", 
                                                           arChannelA,
                                                           (DataUnitsEnum)WmrConfig.FlowRateUnits, 
                                                           WmrConfig.SiteName,
                                                           WmrConfig.SiteName);
                                            SaveMeterIndexTotal("A", 
                                                                arChannelA, 
                                                                (DataUnitsEnum)WmrConfig.FlowTotalUnits, 
                                                                WmrConfig.SiteName,
                                                                WmrConfig.SiteName,
                                                                this.m_objSourcePlugIn,
                                                                this.m_objHost);
                                            SaveDailyMinimumValues("A",
                                                                    arChannelA,
                                                                    (DataUnitsEnum)WmrConfig.FlowRateUnits,
                                                                    WmrConfig.SiteName,
                                                                    WmrConfig.SiteName,
                                                                    this.m_objSourcePlugIn,
                                                                    this.m_objHost);
                                            // Moves back one day. The first call reads today, the
                                            // next yesterday, and so on until the logger refuses.
                                            dateChannelA = dateChannelA.AddDays(-1);
                                        }
                                        else
                                        {
                                            throw new TextLoggerException(String.Format("{0} {1}",
                                                                                        "Download failed for ",
                                                                                        dateChannelA.ToString(
                                                                                            "dd/MM/yy")));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // On the end marker, the bar is set to the number of days
                                    // read; if not even one day came back, the user is told there
                                    // is no logged data. Any other message is rethrown wrapped as
                                    // a TextLoggerResponseException, and the outer catch rethrows
                                    // it again.
                                    if (ex.Message.IndexOf("ERR:20") >= 0)
                                    {
                                        SetValue(intCount);

                                        if (intCount == 0)
                                        {
                                            ModelessMessageBox.Show(resourceManager.GetString("srNoLoggedData"));
                                        }
                                    }
                                    else
                                    {
                                        throw new TextLoggerResponseException(ex.Message, ex);
                                    }
                                }
                                // Channel B repeats the walk from the same starting day as channel
                                // A, because dateChannelB still holds the start value taken before
                                // channel A moved.
                                if (sensorType == WmrSensorType.SensorEnum.Both)
                                {
                                    try
                                    {
                                        intCount = 0;
                                        dateChannelA = dateChannelB;
                                        SetValue(1);
                                        SetMaximum(30);
                                        SetText(resourceManager.GetString("srReadingChannelB"));
                                        bool isDownLoadingB = true;
                                        while (isDownLoadingB)
                                        {
                                            isDownLoadingB = a_objWmrLogger.DownloadFloatingPointData("B",
                                                                                                      dateChannelB,
                                                                                                      dateChannelB,
                                                                                                      out arChannelB);
                                            if (isDownLoadingB)
                                            {
                                                IncrementBar();
                                                Thread.Sleep(100);
                                                intCount++;
                                                // Channel B data is labelled with VirtualSiteName
                                                // but stored under the main SiteName, which is
                                                // passed as strMainSite.
                                                SaveLoggedData("B",
                                                               arChannelB, (DataUnitsEnum)WmrConfig.FlowRateUnits, 
                                                               WmrConfig.VirtualSiteName,
                                                               WmrConfig.SiteName);
                                                SaveMeterIndexTotal("B", 
                                                                    arChannelB, 
                                                                    (DataUnitsEnum)WmrConfig.FlowTotalUnits, 
                                                                    WmrConfig.VirtualSiteName,
                                                                    WmrConfig.SiteName,
                                                                     this.m_objSourcePlugIn,
                                                                    this.m_objHost);
                                                SaveDailyMinimumValues("B", 
                                                                       arChannelB, 
                                                                       (DataUnitsEnum)WmrConfig.FlowRateUnits,
                                                                       WmrConfig.VirtualSiteName,
                                                                       WmrConfig.SiteName,
                                                                       this.m_objSourcePlugIn,
                                                                      this.m_objHost);

                                                dateChannelB = dateChannelB.AddDays(-1);
                                            }
                                            else
                                            {
                                                throw new TextLoggerException(String.Format("{0} {1}",
                                                                                            "Download failed for ",
                                                                                            dateChannelB.ToString(
                                                                                                "dd/MM/yy")));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex.Message.IndexOf("ERR:20") >= 0)
                                        {
                                            SetValue(intCount);
                                            // For zero days, channel B shows the exception's own
                                            // message rather than srNoLoggedData.
                                            if (intCount == 0)
                                            {
                                                ModelessMessageBox.Show(ex.Message);
                                            }
                                        }
                                        else
                                        {
                                            throw new TextLoggerResponseException(ex.Message, ex);
                                        }
                                    }
                                }
                                // intCount is channel B's count when B was read, and channel A's
                                // count otherwise.
                                SetValue(intCount);
                                SetText("");
                            }
                            #endregion Download All
                        }
                        else
                        {
                            #region Download Individual
                            intCount = 0;
                            // Both ends of the range are shifted forward one day before reading.
                            // Example: a start of day D and an end of day D+2 give dateFrom D+1
                            // and dateTo D+3, intDays 2 and a bar maximum of 4. Three one-day
                            // downloads follow, for D+1, D+2 and D+3.
                            dateFrom = a_dtStartDate.AddDays(+1);
                            dateTo = a_dtEndDate.AddDays(+1);
                            DateTime dateChannelA = dateFrom;
                            // Days counts whole days only, so a later time of day on the start
                            // input can make it one less. The bar maximum is built from it, while
                            // the loops compare calendar dates. An end before the start gives a
                            // negative value, and neither loop runs.
                            int intDays = (dateTo - dateFrom).Days;

                            if (sensorType != WmrSensorType.SensorEnum.Digital)
                            {
                                try
                                {
                                    SetValue(0);
                                    SetMaximum(intDays + 2);
                                    IncrementBar();
                                    SetText(resourceManager.GetString("srReadingChannelA"));
                                    // Both channels compare by date only, so a time of day in the
                                    // dates does not change whether the last day is read.
                                    while (dateChannelA.Date <= dateTo.Date)
                                    {
                                        bool downloadA = a_objWmrLogger.DownloadFloatingPointData("A",
                                                                                                  dateChannelA,
                                                                                                  dateChannelA,
                                                                                                  out arChannelA);
                                        // A false return throws. Through the catch below, this
                                        // abandons the rest of the range for this channel.
                                        if (downloadA)
                                        {
                                            IncrementBar();
                                            SaveLoggedData("A",
                                                            arChannelA,
                                                            (DataUnitsEnum)WmrConfig.FlowRateUnits,
                                                            WmrConfig.SiteName,
                                                            WmrConfig.SiteName);
                                            SaveMeterIndexTotal("A", 
                                                                arChannelA, 
                                                                (DataUnitsEnum)WmrConfig.FlowTotalUnits, 
                                                                WmrConfig.SiteName,
                                                                WmrConfig.SiteName,
                                                                this.m_objSourcePlugIn,
                                                                this.m_objHost);
                                            SaveDailyMinimumValues("A",
                                                                    arChannelA,
                                                                    (DataUnitsEnum)WmrConfig.FlowRateUnits,
                                                                    WmrConfig.SiteName,
                                                                    WmrConfig.SiteName,
                                                                    this.m_objSourcePlugIn,
                                                                    this.m_objHost);
                                            intCount++;
                                        }
                                        else
                                        {
                                            throw new TextLoggerException(String.Format("{0} {1}",
                                                                                        "Download failed for ",
                                                                                        dateChannelA.ToString(
                                                                                            "dd/MM/yy")));
                                        }
                                        dateChannelA = dateChannelA.AddDays(+1);
                                    }
                                    IncrementBar();
                                    Thread.Sleep(100);
                                }
                                catch (Exception ex)
                                {
                                    // Only an exception whose message contains the logger's
                                    // invalid-date description is absorbed; this channel then ends
                                    // with the days read so far. Any other error is rethrown.
                                    if (ex.Message.IndexOf(TextLoggerResponseException
                                                               .GetLoggerErrorDescription(
                                                                   LoggerResponseError.InvalidDate)) >= 0)
                                    {
                                        SetValue(intCount);
                                        if (intCount == 0)
                                        {
                                            ModelessMessageBox.Show(ex.Message);
                                        }
                                    }
                                    else
                                    {
                                        throw new TextLoggerResponseException(ex.Message, ex);
                                    }
                                }
                                // Channel B reads the same range from dateFrom, with its own count
                                // and a reset bar.
                                if (sensorType == WmrSensorType.SensorEnum.Both)
                                {
                                    try
                                    {
                                        intCount = 0;
                                        DateTime dateChannelB = dateFrom;
                                        SetValue(0);
                                        SetMaximum(intDays + 2);
                                        IncrementBar();
                                        SetText(resourceManager.GetString("srReadingChannelB"));
                                        while (dateChannelB.Date <= dateTo.Date)
                                        {
                                            bool downloadB = a_objWmrLogger.DownloadFloatingPointData("B",
                                                                                                      dateChannelB,
                                                                                                      dateChannelB,
                                                                                                      out arChannelB);
                                            if (downloadB)
                                            {
                                                IncrementBar();
                                                SaveLoggedData("B",
                                                               arChannelB,
                                                               (DataUnitsEnum)WmrConfig.FlowRateUnits, 
                                                               WmrConfig.VirtualSiteName,
                                                               WmrConfig.SiteName);
                                                SaveMeterIndexTotal("B", 
                                                                    arChannelB, 
                                                                    (DataUnitsEnum)WmrConfig.FlowTotalUnits, 
                                                                    WmrConfig.VirtualSiteName,
                                                                    WmrConfig.SiteName,
                                                                    this.m_objSourcePlugIn,
                                                                    this.m_objHost);
                                                SaveDailyMinimumValues("B",
                                                                      arChannelB,
                                                                      (DataUnitsEnum)WmrConfig.FlowRateUnits,
                                                                      WmrConfig.VirtualSiteName,
                                                                      WmrConfig.SiteName,
                                                                      this.m_objSourcePlugIn,
                                                                      this.m_objHost);
                                                intCount++;
                                            }
                                            else
                                            {
                                                throw new TextLoggerException(String.Format("{0} {1}",
                                                                                            "Download failed for ",
                                                                                            dateChannelB.ToString(
                                                                                                "dd/MM/yy")));
                                            }
                                            dateChannelB = dateChannelB.AddDays(+1);
                                        }
                                        IncrementBar();
                                        Thread.Sleep(100);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (ex.Message.IndexOf(TextLoggerResponseException
                                                                   .GetLoggerErrorDescription(
                                                                       LoggerResponseError.InvalidDate)) >= 0)
                                        {
                                            SetValue(intCount);
                                            if (intCount == 0)
                                            {
                                                ModelessMessageBox.Show(ex.Message);
                                            }
                                        }
                                        else
                                        {
                                            throw new TextLoggerResponseException(ex.Message,
                                                                                  ex);
                                        }
                                    }
                                }
                            }

                            #endregion Download Individual
                        }

                        // Resets the bar once either download mode has finished; the finally block
                        // resets it again.
                        SetValue(0);

                    } // connect

                }

            }
            catch (Exception ex)
            {
                // The exception is rethrown after the finally block has disconnected the logger.
                blnDownloadOK = false;
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, including when ReadWMRConfig returned null or
                // the reconnect failed.
                a_objWmrLogger.Disconnect();
                Thread.Sleep(100);
                m_blnFinished = true;
                SetValue(0);
            }
            return blnDownloadOK;
        }


        /// <summary>
        /// Stores a config in whichever back end the constructor chose and returns that back end's
        /// result, or false when there is none. virtualSite is passed only to the local DataBase;
        /// the remote path sends the config's XML document instead.
        /// </summary>
        private bool SaveConfig(XiLogWMRLoggerConfig WmrLoggerConfig, bool virtualSite)
        {
            if (m_xmlDatabase != null)
            {
                // Looks up an existing LoggerConfig object by site name, passing null and false
                // for the other two arguments.
                PWObject pwFoundObject = m_xmlDatabase.Manager.FindObject(WmrLoggerConfig.SiteName,
                                                                          ObjectType.LoggerConfig,
                                                                          null,
                                                                          false);
                if (pwFoundObject != null)
                {
                    XiLogWMRLoggerConfig tempConfig 
                        = (XiLogWMRLoggerConfig)m_xmlDatabase.GetConfigData(pwFoundObject,
                                                                            typeof(XiLogWMRLoggerConfig));
                    if (tempConfig != null)
                    {
                        // ReadWMRConfig sets PhoneNumber to an empty string, so the number already
                        // stored for the site is copied over before saving. A site with no stored
                        // config keeps the empty value.
                        WmrLoggerConfig.PhoneNumber = tempConfig.PhoneNumber;

                    }
                }
                return m_xmlDatabase.SetConfigData(WmrLoggerConfig, virtualSite);
            }

            if (m_IRemoteDatabase != null)
            {
                XmlDocument logConfigDoc = WmrLoggerConfig.CreateXmlDoc();
                return m_IRemoteDatabase.SaveSite(logConfigDoc);
            }

            return false;
        }
        
    /// <summary>
    /// Asks the logger for an immediate transmission with no channel or date and returns its result
    /// directly.
    /// </summary>
    public bool ReabackWmrImmediate( WmrLogger a_objWmrLogger)
    {
        return a_objWmrLogger.RequestImmediateTransmission();
    }

    /// <summary>
    /// Requests one immediate transmission per day from a_dtStart to a_dtEnd inclusive, comparing
    /// dates only. It stops at the first refused request and returns true when at least one request
    /// succeeded. Example: a start and end two days apart send three requests if all succeed; a
    /// start after the end sends none and returns false.
    /// </summary>
    public bool ReabackWmrRemote(WmrLogger a_objWmrLogger, string a_strChannel, DateTime a_dtStart, DateTime a_dtEnd)
    {
        bool blnOK = false;
        DateTime date = a_dtStart;
        while (date.Date <= a_dtEnd.Date)
        {
            // A new LanguageConversion is made for each day. Its DateTimeFormat supplies the
            // separator that replaces the slash in the dd/MM/yy pattern, in place of the current
            // culture's separator.
            LanguageConversion languageConversion = new LanguageConversion();
            if (!a_objWmrLogger.RequestImmediateTransmission(a_strChannel,
                                                  date.ToString("dd/MM/yy", languageConversion.DateTimeFormat)))
            {
                break;
            }
            date = date.AddDays(1);
            blnOK = true;
        }
        return blnOK;
    }

    /// <summary>
    /// Entry point for writing a config to a logger. A serial logger is connected with the given
    /// form and programmed by ProgramWmrLocal; any other comms type is treated as reachable and
    /// programmed by ProgramWmrRemote. The bar maximum of 15 covers this method's own step plus the
    /// steps each path takes.
    /// </summary>
    public bool ProgramWmr(Form a_this,
                               WmrLogger a_objWmrLogger,
                               ref XiLogWMRLoggerConfig a_objWmrLoggerConfig,
                               int a_intGMToffset)
        {
            // Cleared before anything else, so the flag reads false for the whole operation, the
            // connect included.
            m_blnFinished = false;
            bool blnSentOK = false;
            try
            {
                SetMaximum(15);
                SetValue(0);
                SetText(resourceManager.GetString("srConnecting"));

                // Only a serial link needs an explicit connection; for other comms types the send
                // is assumed possible.
                if (a_objWmrLogger.CommsType == CommsType.Serial)
                {
                    blnSentOK = a_objWmrLogger.Connect(a_this,
                                                       a_objWmrLogger.SerialPort.Settings.Port);
                }
                else
                {
                    blnSentOK = true;
                }

                if (blnSentOK)
                {
                    IncrementBar();
                    SetText(resourceManager.GetString("srCalcCommandsToSend"));

                    if (a_objWmrLogger.CommsType == CommsType.Serial)
                    {
                        ProgramWmrLocal(a_objWmrLogger, a_objWmrLoggerConfig, a_intGMToffset);
                    }
                    else
                    {
                        ProgramWmrRemote(a_objWmrLogger, a_objWmrLoggerConfig);
                    }
                }
                else
                {
                    // A failed serial connect is reported as an exception, so every normal return
                    // carries true.
                    throw new Exception(resourceManager.GetString("srConnectionFailed"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Only a serial connection was opened, so only that one is closed. The bar is then
                // cleared and m_blnFinished set after a short pause, whether programming succeeded
                // or threw.
                if (a_objWmrLogger.CommsType == CommsType.Serial)
                {
                    a_objWmrLogger.Disconnect();
                }

                Clear();
                SetText("");
                Thread.Sleep(100);
                m_blnFinished = true;
                SetValue(0);
            }

            return blnSentOK;
        }

        /// <summary>
        /// Builds a fresh config from a serially connected logger, one query at a time, on a bar of
        /// 21 steps. For any other comms type nothing is queried, null is returned and
        /// m_blnFinished stays false. a_blnOnlyReadConfig true means this call is the whole
        /// operation, so the finally block also marks it finished and clears the bar.
        /// </summary>
        public XiLogWMRLoggerConfig ReadWMRConfig(Form a_this,
                                                  WmrLogger a_objWmrLogger,
                                                  bool a_blnOnlyReadConfig)
        {
            m_blnFinished = false;
            if (a_objWmrLogger.CommsType == CommsType.Serial)
            {
                try
                {
                    string strWaitTime = "";
                    int intGMTOffset = 0;

                    SetMaximum(21);
                    SetValue(0);

                    SetText("Connecting...");
                    int intTransTime;
                    int intPeriod;

                    XiLogWMRLoggerConfig objWmrConfig = null;

                    // Starts from a new config holding two default channels, which the Channels[0]
                    // and Channels[1] casts below rely on.
                    WmrDataManager.CreatWMRLoggerConfig(ref objWmrConfig);
                    IncrementBar();
                    if (a_objWmrLogger.Connect(a_this, a_objWmrLogger.SerialPort.Settings.Port))
                    {
                        SetText(resourceManager.GetString("srReadConfig"));
                        IncrementBar();
                        // Identity values are read from the connection object before any command
                        // query is made.
                        objWmrConfig.HardwareVersion = a_objWmrLogger.HardwareVersion;
                        objWmrConfig.SoftwareVersion = a_objWmrLogger.SoftwareVersion;
                        objWmrConfig.SerialNumber = a_objWmrLogger.SerialNumber;
                        objWmrConfig.LoggerDescription = a_objWmrLogger.LoggerDescription;
                        objWmrConfig.LoggerFamily = a_objWmrLogger.LoggerFamilyName;
                        IncrementBar();

                        string strSiteName, strMeterA, strVirtualSite, strMeterB, strHostNumber;
                        // Site name, meter numbers, virtual site name and host number come back in
                        // one call. The sixth output is stored as AlarmNumber below.
                        a_objWmrLogger.GetBasicOperatingParameters(out strSiteName,
                                                                   out strMeterA,
                                                                   out strVirtualSite,
                                                                   out strMeterB,
                                                                   out strHostNumber,
                                                                   out strWaitTime,
                                                                   out intGMTOffset);
                        IncrementBar();
                        objWmrConfig.HostNumber = strHostNumber;
                        objWmrConfig.AlarmNumber = strWaitTime;
                        // The phone number is blanked here; SaveConfig copies back the one already
                        // stored for the site.
                        objWmrConfig.PhoneNumber = "";

                        IncrementBar();
                        ChannelConfigurationDigitalResponseEventArgs objCCDValues;
                        a_objWmrLogger.GetChannelConfigurationDigital(out objCCDValues);


                        IncrementBar();
                        objWmrConfig.FlowTotalUnits = objCCDValues.FlowTotalUnits;
                        objWmrConfig.SMSReportFlag = objCCDValues.SMSReportFlag;
                        // The window text is parsed by Convert.ToDateTime with the current culture
                        // and throws if it is not a date.
                        objWmrConfig.MinFlowRateWindow = Convert.ToDateTime(objCCDValues.MinFlowRateWindow);
                        objWmrConfig.ReportType = objCCDValues.ReportType;
                        objWmrConfig.FlowRateUnits = objCCDValues.FlowRateUnits;
                        objWmrConfig.SensorType = objCCDValues.SensorType;
                        IncrementBar();
                        objWmrConfig.SiteName = strSiteName;
                        objWmrConfig.MeterNumberA = strMeterA;
                        objWmrConfig.VirtualSiteName = strVirtualSite;
                        // Sensor type Both marks a logger with a second, virtual site for channel B.
                        objWmrConfig.HasVirtualSite = ((WmrSensorType.SensorEnum)objCCDValues.SensorType == WmrSensorType.SensorEnum.Both);
                        objWmrConfig.MeterNumberB = strMeterB;
                        // Two bar steps are taken together before the per-channel values are
                        // copied into the two channel configs.
                        IncrementBar();
                        IncrementBar();

                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[0]).PIR = objCCDValues.PIR_A;
                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[1]).PIR = objCCDValues.PIR_B;
                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[0]).FlashFire = objCCDValues.FlashFire_A;
                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[1]).FlashFire = objCCDValues.FlashFire_B;
                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[0]).FRM = objCCDValues.FRM_A;
                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[1]).FRM = objCCDValues.FRM_B;

                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[0]).MeterFlowIndex = a_objWmrLogger.GetFlowIndex("A");
                        ((XiLogWMRChannelConfig)objWmrConfig.Channels[1]).MeterFlowIndex = a_objWmrLogger.GetFlowIndex("B");

                        IncrementBar();
                        TimeSpan tsTime;
                        bool blnSMSResp;
                        a_objWmrLogger.GetMessageReceiveTime(out tsTime, out blnSMSResp);
                        IncrementBar();
                        // Only the hour and minute are kept, placed on the first of January of
                        // year 3000; ProgramWmrLocal reads back only Hour and Minute when sending.
                        // Seconds from the logger are dropped.
                        objWmrConfig.MessageReceiveTime = new DateTime(3000,
                                                                       1,
                                                                       1,
                                                                       tsTime.Hours,
                                                                       tsTime.Minutes,
                                                                       0,
                                                                       0);
                        objWmrConfig.EnableSMSReceipt = blnSMSResp;
                        IncrementBar();
                        // tsTime is reused for the transmit time, and intPeriod and intTransTime
                        // become the config's Period and Day.
                        a_objWmrLogger.GetMessageTransmitTime(out tsTime, out intPeriod, out intTransTime);
                        IncrementBar();
                        objWmrConfig.MessageTransmitTime = new DateTime(3000,
                                                                        1,
                                                                        1,
                                                                        tsTime.Hours,
                                                                        tsTime.Minutes,
                                                                        0,
                                                                        0);
                        objWmrConfig.Period = intPeriod;
                        objWmrConfig.Day = intTransTime;
                        IncrementBar();
                        DigitalEventTriggerResponseEventArgs objEventTriggers;
                        a_objWmrLogger.GetDigitalEventTriggers(out objEventTriggers);
                        IncrementBar();

                        // Thresholds and enable flags are taken for both channels, whatever the
                        // sensor type.
                        objWmrConfig.HighAlarmA = objEventTriggers.HighThresholdA;
                        objWmrConfig.LowAlarmA = objEventTriggers.LowThresholdA;
                        objWmrConfig.HighAlarmB = objEventTriggers.HighThresholdB;
                        objWmrConfig.LowAlarmB = objEventTriggers.LowThresholdB;

                        objWmrConfig.EnableHighAlarmA = objEventTriggers.HighAEnabled;
                        objWmrConfig.EnableLowAlarmA = objEventTriggers.LowAEnabled;
                        objWmrConfig.EnableHighAlarmB = objEventTriggers.HighBEnabled;
                        objWmrConfig.EnableLowAlarmB = objEventTriggers.LowBEnabled;
                        IncrementBar();

                        objWmrConfig.CommissioningModeOn = a_objWmrLogger.GetCommissioningMode();
                        IncrementBar();
                        // GMTOffset is taken from the auto time sync reply.
                        GSMTimeSyncResponseEventArgs gsmTimeSync = a_objWmrLogger.GetAutoTimeSync();
                        objWmrConfig.SyncGSM = gsmTimeSync.GSMSync;
                        objWmrConfig.GMTOffset = gsmTimeSync.Offset;

                        // Each channel gets three logging function configs, for flow, daily and
                        // meter index, appended to its LoggingFunctions list. The local arrays are
                        // not kept after this.
                        XiLogWMRLoggingFunctionConfig[] objLoggingFunctionA
                            = new XiLogWMRLoggingFunctionConfig[3];
                        PopulateLoggingFunctionConfiguration(objLoggingFunctionA,
                                                             (XiLogWMRChannelConfig)objWmrConfig.Channels[0], objWmrConfig);
                        IncrementBar();

                        XiLogWMRLoggingFunctionConfig[] objLoggingFunctionB
                            = new XiLogWMRLoggingFunctionConfig[3];
                        PopulateLoggingFunctionConfiguration(objLoggingFunctionB,
                                                             (XiLogWMRChannelConfig)objWmrConfig.Channels[1], objWmrConfig);
                        IncrementBar();

                        // Alarm details are read only for version 2.11 or later, the same test
                        // ProgramWmrLocal applies before sending them.
                        if (objWmrConfig.IsVersion2_11orGreater())
                        {
                            a_objWmrLogger.GetAlarmDetails(ref objWmrConfig);
                            IncrementBar();
                        }

                        return objWmrConfig;
                    }

                    else
                    {
                        throw new LoggerException(resourceManager.GetString("srConnectionFailed"));
                    }

                }
                catch (Exception objException)
                {
                    // A thread abort is re-raised as an ordinary Exception. Its message is the
                    // abort's ExceptionState when that is a string, and null otherwise.
                    ThreadAbortException localException = objException as ThreadAbortException;
                    if (localException != null)
                    {
                        throw new Exception(localException.ExceptionState as string,
                                            objException);
                    }

                    // Other errors are rethrown as a plain Exception with the same message. The
                    // caught exception itself is not attached; only its InnerException is carried
                    // over.
                    throw new Exception(objException.Message,
                                        objException.InnerException);
                }
                finally
                {
                    // Disconnects whether reading succeeded or threw, including after the return
                    // above.
                    a_objWmrLogger.Disconnect();
                    if (a_blnOnlyReadConfig)
                    {
                        m_blnFinished = true;
                        Clear();
                    }
                }
            }

            // Reached only for non-serial comms.
            return null;
        }

        /// <summary>
        /// Fills the array with new logging function configs for one channel and appends each to
        /// that channel's LoggingFunctions, so calling twice for the same channel doubles its list.
        /// Index 0 is 15 minute flow in flow-rate units, index 1 is daily flow in flow-rate units,
        /// and index 2 is a daily meter index in flow-total units. Elements past index 2 are
        /// created and added with none of these set.
        /// </summary>
        public void PopulateLoggingFunctionConfiguration(XiLogWMRLoggingFunctionConfig[] a_objWMRLoggingFunctionConfig,
                                                          XiLogWMRChannelConfig a_objWMRChannelConfig,
                                                          XiLogWMRLoggerConfig a_objWMRConfig)
        {
            for (int index = 0; index < a_objWMRLoggingFunctionConfig.Length; index++)
            {
                a_objWMRLoggingFunctionConfig[index] = new XiLogWMRLoggingFunctionConfig(a_objWMRChannelConfig);
                a_objWMRChannelConfig.LoggingFunctions.Add(a_objWMRLoggingFunctionConfig[index]);
                switch (index)
                {
                    case 0:
                        a_objWMRLoggingFunctionConfig[index].ReadingsType = new ReadingsType(ReadingsTypeEnum.Flow);
                        a_objWMRLoggingFunctionConfig[index].DataUnits = new DataUnitsType((DataUnitsEnum)a_objWMRConfig.FlowRateUnits);
                        a_objWMRLoggingFunctionConfig[index].DataInterval = new TimeSpan(0, 15, 0);
                        break;
                    case 1:
                        a_objWMRLoggingFunctionConfig[index].ReadingsType = new ReadingsType(ReadingsTypeEnum.Daily);
                        a_objWMRLoggingFunctionConfig[index].DataUnits = new DataUnitsType((DataUnitsEnum)a_objWMRConfig.FlowRateUnits);
                        a_objWMRLoggingFunctionConfig[index].DataInterval = new TimeSpan(1, 0, 0, 0);
                        break;
                    case 2:
                        a_objWMRLoggingFunctionConfig[index].ReadingsType = new ReadingsType(ReadingsTypeEnum.MeterIndex);
                        a_objWMRLoggingFunctionConfig[index].DataUnits = new DataUnitsType((DataUnitsEnum)a_objWMRConfig.FlowTotalUnits);
                        a_objWMRLoggingFunctionConfig[index].DataInterval = new TimeSpan(1, 0, 0, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Counts the setter messages ProgramWmrRemote will send, one for each group that
        /// XiLogWmrPropertyChecker finds among the modified property names, at most seven. When
        /// neither the logger config nor either channel is dirty, it returns 0 without checking.
        /// Example: if only SendMessageTransmitTime and channel B's SendFlowIndex report true, the
        /// count is 2.
        /// </summary>
        public int CheckRemoteMessagesToSend(XiLogWMRLoggerConfig a_objWmrLoggerConfig)
        {
            #region Check for messages to send

            int intNumToSend = 0;
            // Channels[0] and Channels[1] must exist, as CreatWMRLoggerConfig adds them.
            if (a_objWmrLoggerConfig.IsDirty ||
                ((XiLogWMRChannelConfig)(a_objWmrLoggerConfig.Channels[0])).IsDirty ||
                ((XiLogWMRChannelConfig)(a_objWmrLoggerConfig.Channels[1])).IsDirty)
            {
                string[] arLoggerModifiedProperties = a_objWmrLoggerConfig.GetModifiedProperties();
                string[] arChannelAModifiedProperties = ((XiLogWMRChannelConfig)(a_objWmrLoggerConfig.Channels[0])).GetModifiedProperties();
                string[] arChannelBModifiedProperties = ((XiLogWMRChannelConfig)(a_objWmrLoggerConfig.Channels[1])).GetModifiedProperties();
                if (XiLogWmrPropertyChecker.SendBasicOperatingParameters(arLoggerModifiedProperties))
                    intNumToSend++;
                if (XiLogWmrPropertyChecker.SendChannelConfigurationDigital(arLoggerModifiedProperties,
                                                                 arChannelAModifiedProperties,
                                                                 arChannelBModifiedProperties))
                    intNumToSend++;
                if (XiLogWmrPropertyChecker.SendMessageTransmitTime(arLoggerModifiedProperties))
                    intNumToSend++;
                if (XiLogWmrPropertyChecker.SendMessageReceiveTime(arLoggerModifiedProperties))
                    intNumToSend++;
                if (XiLogWmrPropertyChecker.SendEventTriggerDigital(arLoggerModifiedProperties))
                    intNumToSend++;
                // Flow index is checked per channel, to match the separate A and B sends in
                // ProgramWmrRemote.
                if (XiLogWmrPropertyChecker.SendFlowIndex(arChannelAModifiedProperties))
                    intNumToSend++;
                if (XiLogWmrPropertyChecker.SendFlowIndex(arChannelBModifiedProperties))
                    intNumToSend++;
            }
            return intNumToSend;
            #endregion Check for messages to send
        }

        /// <summary>
        /// Turns one channel's downloaded day into a 15 minute flow LoggingFunction and saves it.
        /// Each block's start is its EndDate moved back by (n−1)×15 minutes, where n is the first
        /// block's AverageFlows count. Example: 96 values give 95×15 = 1425 minutes, so a block
        /// ending at 23:45 starts at 00:00. An empty list throws at the first index. It returns
        /// true whenever it returns.
        /// </summary>
        private bool SaveLoggedData(string a_strChannel,
                                    ArrayList a_objLoggedData,
                                    DataUnitsEnum eDataUnits,
                                    string strSiteName,
                                    string strMainSite)
        {
            LoggingFunction objLoggingFunction = new LoggingFunction();
            objLoggingFunction.ReadingsType = ReadingsTypeEnum.Flow;
            // The (days, hours, minutes, seconds, ms) TimeSpan constructor carries minutes above
            // 59 into hours.
            TimeSpan tsOffset = new TimeSpan(0,
                                             0,
                                             (((WMR_DataBlock)a_objLoggedData[0]).AverageFlows.Count - 1) * 15,
                                             0,
                                             0);
            objLoggingFunction.DataInterval = new TimeSpan(0,
                                                           0,
                                                           15,
                                                           0,
                                                           0);
            objLoggingFunction.DataUnits = eDataUnits;
            // Marked virtual and named by channel: A gets srFlowA, and any other letter gets
            // srFlowB.
            objLoggingFunction.Type = LoggingFunctionEnum.VirtualFunction;

            // strSiteName labels the data, which for channel B is the virtual site; strMainSite
            // decides where it is stored.
            objLoggingFunction.SiteName = strSiteName;
            if (a_strChannel == "A")
            {
                objLoggingFunction.Name = resourceManager.GetString("srFlowA");
            }
            else
            {
                objLoggingFunction.Name = resourceManager.GetString("srFlowB");
            }

            foreach (WMR_DataBlock dataBlock in a_objLoggedData)
            {
                DateTime dateToUse = dataBlock.EndDate.Subtract(tsOffset);
                objLoggingFunction.AddLoggedDataBlock(dateToUse, dataBlock.AverageFlows, objLoggingFunction.DataUnits);
            }
            SaveLoggingFunction(strMainSite, objLoggingFunction);
            return true;
        }

        /// <summary>
        /// Sends to the remote server when one was given. Otherwise it packs the function and then
        /// the main site into a savevirtualloggeddata command for the host.
        /// </summary>
        private void SaveLoggingFunction(string strMainSite, LoggingFunction objLoggingFunction)
        {
            if (m_IRemoteDatabase != null)
            {
                m_IRemoteDatabase.SaveLogData(strMainSite, objLoggingFunction);
                return;
            }

            ArrayList arParameters = new ArrayList();
            arParameters.Add(objLoggingFunction);
            arParameters.Add(strMainSite);
            PlugCmd objPlugCmd = new PlugCmd(this.m_objSourcePlugIn,
                                             "",
                                             "savevirtualloggeddata",
                                             arParameters);
            this.m_objHost.Execute(objPlugCmd);
        }

        /// <summary>
        /// Saves the 15 minute and daily SMS record data to the database.
        /// </summary>
        /// <param name="a_intChannel">Channel, 0 for 'A', 1 for 'B'.</param>
        /// <param name="a_strSiteName">Site name used to label the data.</param>
        /// <param name="StartTime">Time of the first data block.</param>
        /// <param name="enFlowUnits">Flow units to use when labelling the data</param>
        /// <param name="enTotalUnits">Total Flow units to use when labelling the data</param>
        /// <param name="enMessageFormat">Message format of data.</param>
        /// <param name="ardValues">15 minute flow or daily flow values depending on the message format.</param>
        public static bool SaveSMSLoggedData(int a_intChannel,
                                             string a_strSiteName,
                                             string strMainSite,
                                             DateTime StartTime,
                                             DataUnitsEnum enFlowUnits,
                                             DataUnitsEnum enTotalUnits,
                                             MessageFormatEnum enMessageFormat,
                                             double[] ardValues,
                                             IPlugBI a_objIPlugBI,
                                             IHostBI a_objIHostBI,
                                             float a_fltFlowTotal)
        {

            // CreateLogData appends the flow total block to arTotalFlows, so this list holds
            // exactly one element when SaveMeterIndexTotal runs.
            ArrayList arTotalFlows = new ArrayList();
            LoggingFunction loggingFunction = CreateLogData(a_intChannel,
                                                            a_strSiteName,
                                                            strMainSite,
                                                            StartTime,
                                                            enFlowUnits,
                                                            enTotalUnits,
                                                            enMessageFormat,
                                                            ardValues,
                                                            a_fltFlowTotal,
                                                            ref arTotalFlows);

            // Channel 0 maps to A; any other number, not only 1, maps to B.
            if (a_intChannel == 0)
            {
                SaveMeterIndexTotal("A",
                                    arTotalFlows,
                                    enTotalUnits,
                                    a_strSiteName,
                                    strMainSite,
                                    a_objIPlugBI,
                                    a_objIHostBI);
            }
            else
            {
                SaveMeterIndexTotal("B",
                                    arTotalFlows,
                                    enTotalUnits,
                                    a_strSiteName,
                                    strMainSite,
                                    a_objIPlugBI,
                                    a_objIHostBI);
            }

            // The meter index is saved first and the flow data second. Both go through the host,
            // since this static method takes the host as an argument.
            ArrayList arParameters = new ArrayList();
            arParameters.Add(loggingFunction);
            arParameters.Add(strMainSite);
            PlugCmd objPlugCmd = new PlugCmd(a_objIPlugBI,
                                             "",
                                             "savevirtualloggeddata",
                                             arParameters);
            a_objIHostBI.Execute(objPlugCmd);

            return true;
        }

        /// <summary>
        /// Builds the meter index function for a list of total blocks without saving it, mapping
        /// channel 0 to A and every other number to B.
        /// </summary>
        public static LoggingFunction GetMeterLogData(int a_intChannel,
                                                      ArrayList arTotalFlows,
                                                      string a_strSiteName,
                                                      DataUnitsEnum enTotalUnits)
        {
            if (a_intChannel == 0)
            {
                return GetMeterIndexTotal("A",
                                          arTotalFlows,
                                          enTotalUnits,
                                          a_strSiteName);
            }
            return GetMeterIndexTotal("B",
                                      arTotalFlows,
                                      enTotalUnits,
                                      a_strSiteName);
        }

        /// <summary>
        /// Builds the flow function for one SMS message and appends one meter index block holding
        /// a_fltFlowTotal to arTotalFlows. The message format chooses the readings type, interval
        /// and units, and also the block's EndDate, which GetMeterIndexTotal later turns into the
        /// total's date. ardValues go in as one block starting at StartTime.
        /// </summary>
        public static LoggingFunction CreateLogData(int a_intChannel,
                                                    string a_strSiteName,
                                                    string strMainSite,
                                                    DateTime StartTime,
                                                    DataUnitsEnum enFlowUnits,
                                                    DataUnitsEnum enTotalUnits,
                                                    MessageFormatEnum enMessageFormat,
                                                     double[] ardValues,
                                                     float a_fltFlowTotal,
                                                     ref ArrayList arTotalFlows)
        {

            LoggingFunction loggingFunction = new LoggingFunction();

            WMR_DataBlock objFlowTotalBlock = new WMR_DataBlock();
            // G8 keeps at most eight significant digits, and the invariant culture writes a dot,
            // which GetMeterIndexTotal parses back with the same culture. Example: 123456789
            // becomes 1.2345679E+08.
            objFlowTotalBlock.MeterIndex = a_fltFlowTotal.ToString("G8", CultureInfo.InvariantCulture);

            arTotalFlows.Add(objFlowTotalBlock);

            switch (enMessageFormat)
            {
                case MessageFormatEnum.Format1:
                case MessageFormatEnum.Format2:
                    loggingFunction.ReadingsType = ReadingsTypeEnum.Flow;
                    loggingFunction.DataInterval = new TimeSpan(0,
                                                                0,
                                                                15,
                                                                0,
                                                                0);
                    loggingFunction.DataUnits = enFlowUnits;
                    // For 15 minute formats the total is dated one day after StartTime.
                    // GetMeterIndexTotal takes midnight of that day and steps back one day, so the
                    // total lands at midnight of StartTime's own day.
                    objFlowTotalBlock.EndDate = StartTime.AddDays(+1);
                    //EndDate is incremented to include the first day
                    break;

                case MessageFormatEnum.Format3:
                case MessageFormatEnum.Format4:
                    loggingFunction.ReadingsType = ReadingsTypeEnum.Daily;
                    loggingFunction.DataInterval = new TimeSpan(1,
                                                                0,
                                                                0,
                                                                0,
                                                                0);
                    loggingFunction.DataUnits = enFlowUnits;
                    // For daily formats the offset is 32 days. After GetMeterIndexTotal steps back
                    // one day, the total is dated at midnight 31 days after StartTime.
                    objFlowTotalBlock.EndDate = StartTime.AddDays(+32);
                    //EndDate is incremented to exclude the first day
                    break;

                case MessageFormatEnum.Format5:
                    // Format5 is the only case that labels the values with total units rather than
                    // flow-rate units.
                    loggingFunction.ReadingsType = ReadingsTypeEnum.DailyVolume;
                    loggingFunction.DataInterval = new TimeSpan(1,
                                                                0,
                                                                0,
                                                                0,
                                                                0);
                    objFlowTotalBlock.EndDate = StartTime.AddDays(+32);
                    loggingFunction.DataUnits = enTotalUnits;
                    //EndDate is incremented to exclude the first day
                    break;
            }
            // Any other format value leaves readings type, interval, units and the block's EndDate
            // unset.
            loggingFunction.Type = LoggingFunctionEnum.VirtualFunction;

            loggingFunction.SiteName = a_strSiteName;
            loggingFunction.AddLoggedDataBlock(StartTime,
                                               ardValues,
                                               loggingFunction.DataUnits);

            if (a_intChannel == 0)
            {
                loggingFunction.Name = resourceManager.GetString("srFlowA");
            }
            else
            {
                loggingFunction.Name = resourceManager.GetString("srFlowB");
            }
            return loggingFunction;
        }

        /// <summary>
        /// Builds the meter index function with GetMeterIndexTotal, always sends it to the host as
        /// a savevirtualloggeddata command, and returns true. Exceptions from building or executing
        /// reach the caller.
        /// </summary>
        public static bool SaveMeterIndexTotal(string a_strChannel,
                                               ArrayList a_objLoggedData,
                                               DataUnitsEnum eDataUnits,
                                               string a_strSiteName,
                                               string strMainSite,
                                                IPlugBI a_objIPlugBI,
                                                IHostBI a_objIHostBI)
        {
            LoggingFunction totalLoggingFunction = GetMeterIndexTotal(a_strChannel, a_objLoggedData, eDataUnits, a_strSiteName);
            ArrayList arParameters = new ArrayList();
            arParameters.Add(totalLoggingFunction);
            arParameters.Add(strMainSite);
            PlugCmd objPlugCmd = new PlugCmd(a_objIPlugBI,
                                             "",
                                             "savevirtualloggeddata",
                                             arParameters);
            a_objIHostBI.Execute(objPlugCmd);

            return true;
        }

        /// <summary>
        /// Makes a daily MeterIndex function with one value per block. Each value is dated at
        /// midnight of the block's EndDate minus one day, so a block ending at any time on day D is
        /// recorded for day D−1. MeterIndex is parsed with the invariant culture, and text that is
        /// not a number throws.
        /// </summary>
        private static LoggingFunction GetMeterIndexTotal(string a_strChannel, ArrayList a_objLoggedData, DataUnitsEnum eDataUnits, string a_strSiteName)
        {
            LoggingFunction totalLoggingFunction = new LoggingFunction();
            totalLoggingFunction.ReadingsType = ReadingsTypeEnum.MeterIndex;
            totalLoggingFunction.DataInterval = new TimeSpan(1,
                                                             0,
                                                             0,
                                                             0,
                                                             0);
            totalLoggingFunction.DataUnits = eDataUnits;
            totalLoggingFunction.SiteName = a_strSiteName;
            totalLoggingFunction.Type = LoggingFunctionEnum.VirtualFunction;

            if (a_strChannel == "A")
            {
                totalLoggingFunction.Name = resourceManager.GetString("srFlowA");
            }
            else
            {
                totalLoggingFunction.Name = resourceManager.GetString("srFlowB");
            }

            foreach (WMR_DataBlock dataBlock in a_objLoggedData)
            {
                ArrayList arFlowRates = new ArrayList();
                DateTime dateStart = new DateTime(dataBlock.EndDate.Year,
                                                  dataBlock.EndDate.Month,
                                                  dataBlock.EndDate.Day,
                                                  0,
                                                  0,
                                                  0);

                dateStart = dateStart.AddDays(-1);
                arFlowRates.Add(Convert.ToDouble(dataBlock.MeterIndex, CultureInfo.InvariantCulture));
                totalLoggingFunction.AddLoggedDataBlock(dateStart, arFlowRates, totalLoggingFunction.DataUnits);
            }
            return totalLoggingFunction;
        }

        /// <summary>
        /// Uses the same dating rule as GetMeterIndexTotal but stores each block's MinimumFlow as a
        /// Daily reading. Any exception, from parsing through the host call, is swallowed and shows
        /// only as a false return.
        /// </summary>
        public static bool SaveDailyMinimumValues(string a_strChannel,
                                                  ArrayList a_objLoggedData,
                                                  DataUnitsEnum eDataUnits,
                                                  string a_strSiteName,
                                                  string strMainSite,
                                                  IPlugBI a_objIPlugBI,
                                                  IHostBI a_objIHostBI)
        {
            bool blnReturn = false;
            try
            {
                LoggingFunction dailyMinFlowLoggingFunction = new LoggingFunction();
                dailyMinFlowLoggingFunction.ReadingsType = ReadingsTypeEnum.Daily;
                dailyMinFlowLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0, 0);
                dailyMinFlowLoggingFunction.DataUnits = eDataUnits;
                dailyMinFlowLoggingFunction.SiteName = a_strSiteName;
                dailyMinFlowLoggingFunction.Type = LoggingFunctionEnum.VirtualFunction;
                if (a_strChannel == "A")
                {
                    dailyMinFlowLoggingFunction.Name = resourceManager.GetString("srFlowA");
                }
                else
                {
                    dailyMinFlowLoggingFunction.Name = resourceManager.GetString("srFlowB");
                }

                foreach (WMR_DataBlock dataBlock in a_objLoggedData)
                {
                    ArrayList arFlowRates = new ArrayList();
                    DateTime dateStart = new DateTime(dataBlock.EndDate.Year,
                                                      dataBlock.EndDate.Month,
                                                      dataBlock.EndDate.Day,
                                                      0,
                                                      0,
                                                      0);
                    dateStart = dateStart.AddDays(-1);

                    // MinimumFlow text is parsed with the invariant culture, so it must use a dot
                    // as decimal separator.
                    double dblMinFlow = Convert.ToDouble(dataBlock.MinimumFlow, CultureInfo.InvariantCulture);
                    arFlowRates.Add(dblMinFlow); //line of data for today
                    dailyMinFlowLoggingFunction.AddLoggedDataBlock(dateStart,
                                                                   arFlowRates,
                                                                   dailyMinFlowLoggingFunction.DataUnits);
                }

                ArrayList arParameters = new ArrayList();
                arParameters.Add(dailyMinFlowLoggingFunction);
                arParameters.Add(strMainSite);
                PlugCmd objPlugCmd = new PlugCmd(a_objIPlugBI,
                                                 "",
                                                 "savevirtualloggeddata",
                                                 arParameters);
                a_objIHostBI.Execute(objPlugCmd);
                blnReturn = true;
            }
            catch { }
            return blnReturn;
        }

        /// <summary>
        /// Shortcut for creating a whole new config with its two default channels.
        /// </summary>
        public static void CreatWMRLoggerConfig(ref XiLogWMRLoggerConfig a_objWmrConfig)
        {
            CreatWMRLoggerConfig(ref a_objWmrConfig, false);
        }
        
        /// <summary>
        /// With a_blnUpdateChannelsOnly false, the reference is replaced by a new config whose
        /// channel list is emptied and whose family and description come from the static names.
        /// With true, the existing object is kept and two more channels are appended without
        /// clearing, so a config that already has two channels ends up with four.
        /// </summary>
        public static void CreatWMRLoggerConfig(ref XiLogWMRLoggerConfig a_objWmrConfig, bool a_blnUpdateChannelsOnly)
        {
            if (!a_blnUpdateChannelsOnly)
            {
                a_objWmrConfig = new XiLogWMRLoggerConfig();

                a_objWmrConfig.LoggerFamily = WMR_NAME;
                a_objWmrConfig.LoggerDescription = WMR_ID;
                a_objWmrConfig.Channels.Clear();
            }
            XiLogWMRChannelConfig Chan1 = new XiLogWMRChannelConfig(a_objWmrConfig);
            XiLogWMRChannelConfig Chan2 = new XiLogWMRChannelConfig(a_objWmrConfig);
            Chan1.Description = resourceManager.GetString("srDigital1a");
            Chan2.Description = resourceManager.GetString("srDigital1b");
            // Both channels are physical functions, with IDs for indexes 0 and 1. Code above reads
            // them as Channels[0] for A and Channels[1] for B.
            Chan1.LoggingFunction = LoggingFunctionEnum.PhysicalFunction;
            Chan2.LoggingFunction = Chan1.LoggingFunction;
            Chan1.ID = ChannelConfig.IndexToID(0);
            Chan2.ID = ChannelConfig.IndexToID(1);
            a_objWmrConfig.Channels.Add(Chan1);
            a_objWmrConfig.Channels.Add(Chan2);
        }
        #endregion Methods
    }
}
