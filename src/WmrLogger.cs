using System;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.Data;
using System.Windows.Forms;


using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;

using Valmebex.SerialComms;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.SMS;
using Valmebex.Logger.XiLog;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Utilities;



namespace Valmebex.Logger.XiLog.Wmr
{
	#region summary information.
	/// <summary>
	/// WmrLogger class.
	/// </summary>
	/// <remarks>
	/// This class extends the <c>XiLogBaseLogger</c> object to specialise handling functionality specific to WMR device control.
	/// </remarks>
	#endregion

	public class WmrLogger : XiLogBaseLogger, ILogger, ITextLogger
	{
		private CommsType m_enCommsType;

		public event AlarmResponseReceivedHandler AlarmResponseReceived
		{
			// Add and remove change the handler stored on the response object, so subscribers live
			// as long as that response entry.
			add { GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.Alarm).OnLoggerResponseReceivedHandler, value); }
		}


		#region WmrCommandFlags enumeration.
		/// <summary>
		/// Commands possible.
		/// </summary>
		[FlagsAttribute]
		public enum WmrCommandFlags : ulong
		{
			/// <summary>
			/// Toggle Hardware Line.
			/// </summary>
			HardwareLineToggle			= 0x00010000,
			/// <summary>
			/// Direct modem.
			/// </summary>
			DirectModem					= 0x00020000,
			/// <summary>
			/// GSM Time Sync.
			/// </summary>
			GSMTimeSync					= 0x00040000,
			/// <summary>
			/// Force Test Message.
			/// </summary>
			ForceTestMessage			= 0x00080000,
			/// <summary>
			/// Read Operating Params.
			/// </summary>
			ReadOperatingParams			= 0x00100000,
			/// <summary>
			/// Download Floating Point Data.
			/// </summary>
			DownloadData				= 0x00200000,
			/// <summary>
			/// Read Flow Index A.
			/// </summary>
			ReadFlowIndexA				= 0x00400000,
			ReadFlowIndexB				= 0x00800000,
			/// <summary>
			/// Clear Logged Data.
			/// </summary>
			ClearLoggedData				= 0x01000000,
			/// <summary>
			/// Battery Fail Volts.
			/// </summary>
			BatteryFailVolts			= 0x02000000,
			/// <summary>
			/// Message Transmit Time.
			/// </summary>
			MessageTransmitTime			= 0x04000000,
			ChannelConfigurationDigital = 0x08000000,
			/// <summary>
			/// Request immediate transmit.
			/// </summary>
			RequestImmediateTransmission= 0x10000000,
			/// <summary>
			/// Digital event trigger.
			/// </summary>
			DigitalEventTrigger			= 0x20000000,

			_10BitWMRBinaryMessage		= 0x40000000,
			/// <summary>
			/// Alarm received.
			/// </summary>
			Alarm						= 0x80000000,
		}
		#endregion

		#region Event : HardwareLineResponseReceived.
		#region summary information.
		/// <summary>
		/// HardwareLineResponseReceived delegate event.
		/// </summary>
		#endregion

		public event HardwareLineResponseReceivedHandler HardwareLineResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.HardwareLineToggle).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : TestMessageResponseReceived.
		#region summary information.
		/// <summary>
		/// TestMessageResponseReceived delegate event.
		/// </summary>
		#endregion

		public event WmrMessageResponseReceivedEventHandler TestMessageResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ForceTestMessage).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : BasicOperatingParametersResponseReceived.
		#region summary information.
		/// <summary>
		/// BasicOperatingParametersResponseReceived delegate event.
		/// </summary>
		#endregion

		public event BasicOperatingParametersResponseReceivedHandler BasicOperatingParametersResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ReadOperatingParams).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : DownloadDataResponseReceived.
		#region summary information.
		/// <summary>
		/// DownloadDataResponseReceived delegate event.
		/// </summary>
		#endregion

		public event DownloadDataResponseReceivedHandler DownloadDataResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.DownloadData).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : FlowIndexResponseReceived.
		#region summary information.
		/// <summary>
		/// FlowIndexResponseReceived delegate event.
		/// </summary>
		#endregion

		public event FlowIndexResponseReceivedHandler FlowIndexResponseReceived
		{
			// Handlers are attached only to the ReadFlowIndexA response. Flow Index B responses do
			// not raise this event.
			add { GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : BatteryFailVoltsResponseReceived.
		#region summary information.
		/// <summary>
		/// BatteryFailVoltsResponseReceived delegate event.
		/// </summary>
		#endregion

		public event BatteryFailVoltsResponseReceivedHandler BatteryFailVoltsResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.BatteryFailVolts).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : MessageTransmitTimeResponseReceived.
		#region summary information.
		/// <summary>
		/// MessageTransmitTimeResponseReceived delegate event.
		/// </summary>
		#endregion

		public event MessageTransmitTimeResponseReceivedHandler MessageTransmitTimeResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.MessageTransmitTime).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : ChannelConfigurationDigitalResponseReceived.
		#region summary information.
		/// <summary>
		/// ChannelConfigurationDigitalResponseReceived delegate event.
		/// </summary>
		#endregion

		public event ChannelConfigurationDigitalResponseReceivedHandler ChannelConfigurationDigitalResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : DigitalEventTriggerResponseReceived.
		#region summary information.
		/// <summary>
		/// DigitalEventTriggerResponseReceived delegate event.
		/// </summary>
		#endregion

		public event DigitalEventTriggerResponseReceivedHandler DigitalEventTriggerResponseReceived
		{
			add { GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler = Delegate.Combine(GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler, value); }
			remove { GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler = Delegate.Remove(GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Event : _10BitWMRMessageResponseReceived.
		#region summary information.
		/// <summary>
		/// _10BitWMRMessageResponseReceived delegate event.
		/// </summary>
		#endregion

		public event _10BitWMRMessageResponseReceivedHandler _10BitWMRMessageResponseReceived
		{
			// Indexes the response table directly: the binary report response is not a
			// TextLoggerResponse, so GetWmrResponse would give null for it.
			add { m_objResponses[WmrCommandFlags._10BitWMRBinaryMessage].OnLoggerResponseReceivedHandler = Delegate.Combine(m_objResponses[WmrCommandFlags._10BitWMRBinaryMessage].OnLoggerResponseReceivedHandler, value); }
			remove { m_objResponses[WmrCommandFlags._10BitWMRBinaryMessage].OnLoggerResponseReceivedHandler = Delegate.Remove(m_objResponses[WmrCommandFlags._10BitWMRBinaryMessage].OnLoggerResponseReceivedHandler, value); }
		}
		#endregion

		#region Windows default constructor.

		/// <summary>
		/// Defaults to also connecting SMS.
		/// </summary>
		public WmrLogger(CommsType a_enCommsType)
			: this(a_enCommsType, true)
		{
		}

		public WmrLogger(CommsType a_enCommsType, bool a_blnConnectSMS)
			: base(a_enCommsType, a_blnConnectSMS)
		{			
			m_enCommsType = a_enCommsType;
			// The builder is created here (the base also creates one through CreateCommandBuilder).
			// GetLoggerCommandBuilder casts this field.
			m_objLoggerCommandBuilder = new WmrLoggerCommandBuilder(this);

			if (m_enCommsType == CommsType.Serial)
			{
				// Serial-only link settings: a 25 second inactivity timeout, no send delay, and a
				// receive delay of 15. Incoming strings end at a carriage return, char 13.
				HardwareInactivityTimeout = TimeSpan.FromSeconds(25);
				SerialPort.SendDelay = 0;
				SerialPort.ReceiveDelay = 15;
				SerialPort.IncomingStringTerminator = string.Format("{0}", (char)13);

				// 38400 baud, 8 data bits, no parity, one stop bit and no flow control. The device
				// side must match these.
				SerialPort.SetUpConnection(BaudRate.bps38400, Parity.None, 8, Valmebex.SerialComms.StopBits.One, SerialComms.FlowControl.None);
			}
		}

		/// <summary>
		/// Goes straight to the base serial constructor. It does not run the comms type, builder or
		/// serial port setup of the two-argument constructor.
		/// </summary>
		public WmrLogger()
			: base(CommsType.Serial)
		{
		}
		#endregion

		#region ILogger Members

		#region ILogger.SiteDescription
		string ILogger.SiteDesc
		{
			get
			{
				// Returns "" when no site description response, or no args for it, has been
				// stored.
				TextLoggerResponse loggerResponse = GetXiLogBaseResponse(XiLogBaseCommandFlags.SiteDescription);
				if (loggerResponse == null || loggerResponse.LastResponseEventArgs == null)
				{
					return "";
				}
				return loggerResponse.LastResponseEventArgs.SiteDesc;
			}
		}
		#endregion
		
		#region LoggerResponse[] LoggerResponses
		public LoggerResponse[] LoggerResponses
		{
			get
			{
				// A new array is built on each read, so changes made to the returned objects are
				// not kept between reads. Each text response is matched by "&" followed by its
				// tag, for example "&FIA".
				LoggerResponse[] objResponses = {
					new TextLoggerResponse(LoggerResponsePrefix + "TOGGLE",
					TextLoggerCommandFlags.HardwareLineToggle,
					"Toggle Hardware Line",
					typeof(HardwareLineResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "TEST",
					TextLoggerCommandFlags.ForceTestMessage,
					"Force Test Message",
					typeof(WmrMessageResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "SETUP",
					TextLoggerCommandFlags.ReadOperatingParams,
					"Read Operating Params",
					typeof(BasicOperatingParametersResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "DDF",
					TextLoggerCommandFlags.DownloadData,
				    "Download Floating-point data",
					typeof(DownloadDataResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "FIA",
					TextLoggerCommandFlags.ReadFlowIndexA,
					"Flow Index A",
					typeof(FlowIndexResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "FIB",
					TextLoggerCommandFlags.ReadFlowIndexB,
					"Flow Index B",
					typeof(FlowIndexResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "BFV",
					TextLoggerCommandFlags.BatteryFailVolts,
					"Battery Fail Voltage",
					typeof(BatteryFailVoltsResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "MTT",
					TextLoggerCommandFlags.MessageTransmitTime,
					"Message Transmit Time",
					typeof(MessageTransmitTimeResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "CCD",
					TextLoggerCommandFlags.ChannelConfigurationDigital,
					"Channel Configuration Digital",
					typeof(ChannelConfigurationDigitalResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "ETD",
					TextLoggerCommandFlags.DigitalEventTrigger,
					"Digital Event Trigger",
					typeof(DigitalEventTriggerResponseEventArgs)),
				
					new TextLoggerResponse(LoggerResponsePrefix + "TSYNC",
					TextLoggerCommandFlags.GSMTimeSync,
					"GSM Time Sync",
					typeof(GSMTimeSyncResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "CLD",
					TextLoggerCommandFlags.ClearLoggedData,
					"Clear Logged Data",
					typeof(ClearLoggedDataResponseEventArgs)),

					new TextLoggerResponse(LoggerResponsePrefix + "ALARM",
					TextLoggerCommandFlags.Alarm,
					"Alarm Received",
					typeof(AlarmResponseEventArgs)),

					new WmrBinaryReportResponse(BinaryReportResponse.MessageTypeEnum.Unknown,
					(SMSLogger.SMSLoggerCommandFlags)WmrCommandFlags._10BitWMRBinaryMessage, 
					"10 bit WMR report message", 
					typeof(_10BitWMRMessageResponseEventArgs))
				};

				return objResponses;
			}
		}
		#endregion

		#region CreateCommandBuilder()
		public LoggerCommandBuilder CreateCommandBuilder()
		{
			return new WmrLoggerCommandBuilder(this);
		}
		#endregion
		
		#region LoggerDescription
		public string LoggerDescription
		{
			get
			{
				return "WaterMeterReader";
			}
		}
		#endregion

		#region LoggerFamilyName
		public string LoggerFamilyName
		{
			get
			{
				return "XiLog.WMR";
			}
		}
		#endregion

		#region LoggerTransmitPrefix
		public string LoggerTransmitPrefix
		{
			get
			{
				string prefix = "#";
				// Serial commands are sent with a newline before the "#". The other comms types
				// send a bare "#".
				if (m_enCommsType == CommsType.Serial)
				{
					prefix = "\n" + prefix;
				}
				return prefix;
			}
		}
		#endregion

		#region LoggerResponsePrefix
		public string LoggerResponsePrefix
		{
			get
			{
				return "&";
			}
		}
		#endregion

		#region LoggerResponseErrorPrefix
		public string LoggerResponseErrorPrefix
		{
			get
			{
				return "ERR:";
			}
		}
		#endregion

		#region GetEEDesc
		public string GetEEDesc(LoggerEEMemoryLocations eEEMemoryLocation)
		{
			// Gives an empty description for every EE location.
			return "";
		}
		#endregion

		#endregion

		#region SMSListenerDescription
		public override string SMSListenerDescription
		{
			get
			{
				return "XiLog.WMR";
			}
		}
		#endregion

		#region Serial number
		public String SerialNumber
		{
			get
			{
				String str = "";
				//Grab the latest response only
				if(GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
				{
					str = (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs 
						as LoggerInformationResponseEventArgs).SerialNumber;
				}
				else if(CommsType == CommsType.Serial)
				{
					throw new LoggerDataNotYetRetrievedException();
				}
				return str;
			}
		}
		#endregion

		#region Software Version
		public String SoftwareVersion
		{
			get
			{
				string str = "";
				//Grab the latest response only
				if(GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
				{
					// The version is formatted with two decimals, for example 1.5 becomes "1.50".
					str = (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs
						as LoggerInformationResponseEventArgs).SoftwareVersion.ToString("F2");
				}
				else if(CommsType == CommsType.Serial)
				{
					throw new LoggerDataNotYetRetrievedException();
				}
				return str;
			}
		}
		#endregion

		#region Hardware Version
		public String HardwareVersion
		{
			get
			{
				string str = "";
				//Grab the latest response only
				if(GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs != null)
				{
					// The version is formatted with two decimals, for example 2 becomes "2.00".
					str = (GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs
						as LoggerInformationResponseEventArgs).HardwareVersion.ToString("F2");
				}
				else if(CommsType == CommsType.Serial)
				{
					throw new LoggerDataNotYetRetrievedException();
				}
				return str;
			}
		}
		#endregion
		#region Host number
		public string HostNumber
		{
			get
			{
				string str = "";
				//Grab the latest response only
				if( GetTextResponse(TextLoggerCommandFlags.ReadOperatingParams).LastResponseEventArgs != null )
				{
					str = (GetTextResponse(TextLoggerCommandFlags.ReadOperatingParams).LastResponseEventArgs as BasicOperatingParametersResponseEventArgs).HostNumber;
				}
				else if (CommsType == CommsType.Serial)
				{
					throw new LoggerDataNotYetRetrievedException();
				}
				return str;
			}
		}
		#endregion

		#region Alarm number
		public string AlarmNumber
		{
			get
			{
				string str = "";
				//Grab the latest response only
				if( GetTextResponse(TextLoggerCommandFlags.ReadOperatingParams).LastResponseEventArgs != null )
				{
					str = (GetTextResponse(TextLoggerCommandFlags.ReadOperatingParams).LastResponseEventArgs as BasicOperatingParametersResponseEventArgs).MobileNumber;
				}
				else if (CommsType == CommsType.Serial)
				{
					throw new LoggerDataNotYetRetrievedException();
				}
				return str;
			}
		}
		#endregion

		#region SetCommsType
		public void SetCommsType(CommsType a_enCommsType)
		{
			// Only non-serial types are applied. A request for Serial leaves the current type
			// unchanged, and serial port settings are not set up here.
			if (a_enCommsType != CommsType.Serial)
			{
				m_enCommsType = a_enCommsType;
			}
		}
		#endregion

		#region GetReglularExpressionFromLogger
		protected override string GetReglularExpressionFromLogger()
		{
			// The pattern matches either a WMR text response, with the "&" prefix put into the
			// prefix expression, or a binary report.
			string strWmrPrefixExpression = string.Format(WmrBinaryReportResponse.GetWmrPrefixExpression(), LoggerResponsePrefix);

			return string.Format("{0}|{1}",
				strWmrPrefixExpression,
				WmrBinaryReportResponse.GetWmrBinaryExpression());
		}
		#endregion

		#region IsBinaryMessage
		protected override bool IsBinaryMessage(byte[] arMessage)
		{
			// Binary detection rests entirely on WmrBinaryReportResponse.Is10BitWMRReportMessage.
			return WmrBinaryReportResponse.Is10BitWMRReportMessage(arMessage);
		}
		#endregion

		#region GetLoggerCommandBuilder()
		private WmrLoggerCommandBuilder GetLoggerCommandBuilder()
		{
			return m_objLoggerCommandBuilder as WmrLoggerCommandBuilder;
		}
		#endregion

		
		#region WaitForCommand methods.
		#region GetWmrResponse
		#region summary information.
		/// <summary>
		/// Gets the response object associated with a command.
		/// </summary>
		/// <returns>
		/// LoggerResponse object associated with command.
		/// </returns>
		#endregion

		protected TextLoggerResponse GetWmrResponse(WmrCommandFlags eFlag)
		{
			// Returns null when the stored response is not a TextLoggerResponse.
			return m_objResponses[eFlag] as TextLoggerResponse;
		}
		#endregion

		#region WaitForCommand
		#region summary information.
		///<summary>
		/// Method to wait for a particular command.
		///</summary>
		///<param name="a_enCommandFlag">Command to wait for.</param>
		///<returns>
		///Boolean : True = Command received; False = Timeout.
		///</returns>
		#endregion

		protected bool WaitForCommand(WmrCommandFlags a_enCommandFlag)
		{
			// Passes false as the second argument to the base wait.
			return WaitForCommand(a_enCommandFlag, false);
		}
		#endregion

		#region SendCommand
		#region summary information.
		///<summary>
		/// Method to Send commands to the Logger.
		///</summary>
		///<param name="a_strCommand">
		///A string representing the request.
		///</param>
		///<param name="a_strDescription">
		///A description of the actual request.
		///</param>
		///<param name="a_enCommandToWaitFor">Command to wait for.</param> 
		///<returns>Boolean : True = Command received; False = Timeout.</returns>
		#endregion

		protected bool SendCommand(string a_strCommand, 
			string a_strDescription, 
			WmrCommandFlags a_enCommandToWaitFor)
		{
			bool blnDidReceiveCommand = false;

			// Serial gets up to three tries and a retry/cancel prompt. Remote gets one try and
			// throws on failure. Internet never waits. Any other comms type returns false without
			// sending.
			switch( m_enCommsType )
			{
				case CommsType.Serial:
					const int MAX_tries = 3;

					// Each pass sends the command and waits. The loop stops at the first pass
					// whose wait succeeds.
					for( int j = 0; j < MAX_tries; j++ )
					{
						// DownloadData is the only command sent with false as the fourth argument.
						// Every other command, and every other comms type, passes true.
						if (a_enCommandToWaitFor == WmrCommandFlags.DownloadData)
						{
							if (SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, false))
							{
								blnDidReceiveCommand = true;
							}
						}
						else
						{
							if (SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true))
							{
								blnDidReceiveCommand = true;
							}
						}

						// The prompt appears only after the third failed try. It does not appear
						// after each single failure.
						if( j == MAX_tries - 1 && !blnDidReceiveCommand )
						{
							// Unsuccessful, issue retry/cancel prompt
							if(ModelessMessageBox.Show(resourceManager.GetString("srNoReplyMessage"),
								resourceManager.GetString("srRetry"),
								MessageBoxButtons.RetryCancel,
								MessageBoxIcon.Exclamation) == DialogResult.Retry)
							{
								// Setting j to -1 makes the loop's j++ bring it back to 0, so
								// Retry gives three more full tries. The prompt can repeat without
								// limit until the device answers or the user cancels.
								j = -1;
							}
							else
							{
								// Cancel ends the operation with an exception rather than a false
								// return. Callers that only check the bool never see a cancelled
								// serial command.
								throw new Exception(resourceManager.GetString("srOperationCancelled"));
							}
						}

						if( blnDidReceiveCommand )
						{
							break;
						}
					}
					break;

				// Unlike serial, a remote failure throws at once, with no retry and no prompt.
				case CommsType.Remote:
					// Wait for command response
					if( SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true) )
					{
						blnDidReceiveCommand = true;
					}
					else
					{
						throw new Exception(resourceManager.GetString("srErrorSendingRemoteMessage"));
					}

					break;

				// Always reports success whatever the send returns. The response may arrive much
				// later, so the caller gets no device data from this call.
				case CommsType.Internet:
					// Don't wait for response because logger takes 24 hours to respond
					SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true);
					blnDidReceiveCommand = true;
					break;
			}
			return blnDidReceiveCommand;
		}
		#endregion
		#endregion

		#region ClearLoggedData
		#region summary information.
		///<summary>
		/// Command to Clear the logger memory.
		///</summary>
		#endregion

		public bool ClearLoggedData()
		{
			// Clears the logger memory through the shared send path, so on serial it may prompt to
			// retry or throw when cancelled.
			return SendCommand(GetLoggerCommandBuilder().SetClearLoggedData(),
				"TX: Clearing logged data from device",
				WmrCommandFlags.ClearLoggedData);
		}
		#endregion

		#region RequestImmediateTransmission
		#region summary information.
		///<summary>
		/// Method to request immediate transmission.
		///</summary>
		///<param name="a_strChannel">Flow Index A or Flow Index B, "A" or "B" respectively</param>
		///<param name="a_strRequestDate">
		///For Flow Index A only - required date for volume reading
		///in #CRD format (yymmdd + 1 for midnight + 1 for midday) i.e. "#CRD080915+1+2"
		///</param>
		///<returns>
		///Boolean : True = Command received; False = Timeout.
		///</returns>
		///<remarks>
		///<p>
		/// There are two forms of request immediate transmission 
		/// Volume - format <i>#CTV<c>&lt;channel&gt;</c></i> where <c>&lt;channel&gt;</c> is "A" or "B".
		/// Note that the immediate transmit volume request is for FlowIndex A only.
		/// </p>
		/// <p>
		/// For example : <i>#CTVA</i> - request immediate transmission of current flow index A Low and High volumes.
		/// </p>
		/// <p>
		/// Needs to be specified that we are talking FlowIndex A only.
		/// </p>
		/// Date - format <i>#CRD<c>&lt;yymmdd[+1][+2]&gt;</c></i>, where +1 is optional and is +2 midday
		/// is added to the result. Note: without the +1 or +2, midday is assumed.
		/// PPP Layer plugin will always send the date in this format.
		/// For example : <i>#CRD05081000</i> - request for a volume reading for midnight on the 8th of May 2005,
		/// given that the request is sent before midnight on 8th May 2005 and after midnight 
		/// on the 8th May 2005 the command would be invalid as midnight has passed and the date 
		/// given does not relate to the logged data.
		/// <p>
		/// If a_strChannel is "A" - the request to transmit immediately (#CTVA) is done.
		/// If a_strRequestDate is empty then - the request transmitted is #CTVA.
		/// If a_strRequestDate is NOT empty then - the request transmitted is #CRD&lt;limit date&gt;
		/// If a_strChannel is "B" then a_strRequestDate is ignored (as mentioned ONLY TransmitVolume for Data Channel A is handled)
		/// so the request transmitted is #CTVB.
		/// </p>
		///</remarks>
		#endregion

		public bool RequestImmediateTransmission(string a_strChannel, string a_strRequestDate)
		{
			// Channel and date handling is in the builder. This only sends the result and waits
			// for the RequestImmediateTransmission response.
			return SendCommand(GetLoggerCommandBuilder().SetRequestImmediateTransmission(a_strChannel, a_strRequestDate),
				"TX: Requesting Immediate Transmission of Message",
				WmrCommandFlags.RequestImmediateTransmission);
		}

		public bool RequestImmediateTransmission()
		{
			return SendCommand(GetLoggerCommandBuilder().SetRequestImmediateTransmission(),
				"TX: Requesting Immediate Transmission of Message",
				WmrCommandFlags.RequestImmediateTransmission);
		}
		#endregion
		
		#region SetAutoTimeSynchronisation
		#region summary information.
		///<summary>
		/// Method to Set up automatic GSM time synchronisation.
		///</summary>
		///<param name="a_blnSyncNow">
		///Boolean to indicate whether a synchronisation signal is to be sent immediately.
		///</param>
		///<returns>
		///Boolean: True = Synchronisation signal was sent.
		///</returns>
		///<remarks>
		///The general form of the message is dependent upon the state of the logger - 
		///is the logger is not currently taking GSM Time Synchs, then to turn on the
		///Synch the format will be:
		///The format of the command is:- #CTDyymmddhhmmssafesnichk where yymmdd is the date 
		///(year, month, day), hhmmss is the time (hours, minutes, seconds), a is the GSM 
		///offset (the GSM system time actually transmitted is adjusted by adding this number
		///of quarter hours to the supplied time), f is a data flow flag (if set all outgoing
		///message will be all zeros), s is the synchronisation flag (if this digit is set, the
		///date and time sent in the command are synchronised and the current date and time are
		///sent in the response) and chk is an error detection byte that is chosen to make the
		///modulo 256 sum of the date and time digits have the same value in every digit position. 
		///All digits are expressed in hexadecimal CCITT IA5 ASCII form except for chk which is 
		///expressed as a two-byte hexadecimal number.
		///</p>
		///<p>
		///If the logger is currently taking Synchs, the commands to turn on, turn off, and synchronise
		///after Synchs have been turned on, the messages need not have 14 digits. The number of
		///digits should be 14+n, where n is 8, 6, or 4 and denote that there are n digits left out
		///of the generalised message above. These messages are:
		///#CTDyymmddhhmm01chk - turn on Synchs
		///#CTDyymmddhh000000chk - turn off Synchs
		///#CTDyymmddhhmmss00chk - instigate a Synch
		///</p>
		///<p>
		/// These are valid messages only if the logger is currently synchronizing.
		/// These commands do not take any response from the logger.
		///</p>
		///<p> NOTE: use of year greater than 20 is invalid!.</p>
		///<p>
		/// E.g. #CTD280422150001FC <br/>
		/// 
		/// 28th April 2001 Time 22:15:00 (10:15:00pm), offset of 1 quarter, false data off, do sync today,
		/// check sum FC
		/// </p>
		#endregion

		public bool SetAutoTimeDateSynchronisation(bool a_blnSyncNow)
		{
			// Sends with synchronisation disabled and an offset of -1 hour, which is scaled to -4
			// quarter hours below.
			return SetAutoTimeDateSynchronisation(a_blnSyncNow, false, -1);
		}
		#endregion
			
		#region SetAutoTimeSynchronisation
		#region summary information.
		///<summary>
		/// Method to Set up automatic GSM time synchronisation.
		///</summary>
		///<param name="a_blnSynchEnable">
		///Boolean to indicate whether to turn on or off time synchronisation.
		///</param>
		///<param name="a_intGSMOffset">
		///Integer to indicate the GSM Offset in Hours.
		///</param> 
		///<returns>
		///Boolean: True = Command received; False = Timeout.
		///</returns>
		///<remarks>
		///The general form of the message is dependent upon the state of the logger - 
		///is the logger is not currently taking GSM Time Synchs, then to turn on the
		///Synch the format will be:
		///The format of the command is:- #CTDyymmddhhmmssafesnichk where yymmdd is the date 
		///(year, month, day), hhmmss is the time (hours, minutes, seconds), a is the GSM 
		///offset (the GSM system time actually transmitted is adjusted by adding this number
		///of quarter hours to the supplied time), f is a data flow flag (if set all outgoing
		///message will be all zeros), s is the synchronisation flag (if this digit is set, the
		///date and time sent in the command are synchronised and the current date and time are
		///sent in the response) and chk is an error detection byte that is chosen to make the
		///modulo 256 sum of the date and time digits have the same value in every digit position. 
		///All digits are expressed in hexadecimal CCITT IA5 ASCII form except for chk which is 
		///expressed as a two-byte hexadecimal number.
		///</p>
		///<p>
		///If the logger is currently taking Synchs, the commands to turn on, turn off, and synchronise
		///after Synchs have been turned on, the messages need not have 14 digits. The number of
		///digits should be 14+n, where n is 8, 6, or 4 and denote that there are n digits left out
		///of the generalised message above. These messages are:
		///#CTDyymmddhhmm01chk - turn on Synchs
		///#CTDyymmddhh000000chk - turn off Synchs
		///#CTDyymmddhhmmss00chk - instigate a Synch
		///</p>
		///<p>
		/// These are valid messages only if the logger is currently synchronizing.
		/// These commands do not take any response from the logger.
		///</p>
		///<p> NOTE: use of year greater than 20 is invalid!.</p>
		///<p>
		/// E.g. #CTD280422150001FC <br/>
		/// 
		/// 28th April 2001 Time 22:15:00 (10:15:00pm), offset of 1 quarter, false data off, do sync today,
		/// check sum FC
		/// </p>
		#endregion

		public bool SetAutoTimeDateSynchronisation(bool a_blnSynchEnable,
			int a_intGSMOffset)
		{
			// Always asks for an immediate sync while applying the enable flag and offset.
			return SetAutoTimeDateSynchronisation(true,
				a_blnSynchEnable,
				a_intGSMOffset);
		}
		#endregion

		#region SetAutoTimeSynchronisation
		#region summary information.
		///<summary>
		/// Method to Set up automatic GSM time synchronisation.
		///</summary>
		///<param name="a_blnSyncNow">
		///Boolean to indicate whether a synchronisation signal is to be sent immediately.
		///</param>
		///<param name="a_blnSynchEnable">
		///Boolean to indicate whether to turn on or off time synchronisation.
		///</param>
		///<param name="a_intGSMOffsetHours">
		///Integer to indicate the GSM Offset in Hours.
		///</param> 
		///<returns>
		///Boolean : True = Command received; False = Timeout.
		///</returns>
		///<remarks>
		///The general form of the message is dependent upon the state of the logger - 
		///is the logger is not currently taking GSM Time Synchs, then to turn on the
		///Synch the format will be:
		///The format of the command is:- #CTDyymmddhhmmssafesnichk where yymmdd is the date 
		///(year, month, day), hhmmss is the time (hours, minutes, seconds), a is the GSM 
		///offset (the GSM system time actually transmitted is adjusted by adding this number
		///of quarter hours to the supplied time), f is a data flow flag (if set all outgoing
		///message will be all zeros), s is the synchronisation flag (if this digit is set, the
		///date and time sent in the command are synchronised and the current date and time are
		///sent in the response) and chk is an error detection byte that is chosen to make the
		///modulo 256 sum of the date and time digits have the same value in every digit position. 
		///All digits are expressed in hexadecimal CCITT IA5 ASCII form except for chk which is 
		///expressed as a two-byte hexadecimal number.
		///</p>
		///<p>
		///If the logger is currently taking Synchs, the commands to turn on, turn off, and synchronise
		///after Synchs have been turned on, the messages need not have 14 digits. The number of
		///digits should be 14+n, where n is 8, 6, or 4 and denote that there are n digits left out
		///of the generalised message above. These messages are:
		///#CTDyymmddhhmm01chk - turn on Synchs
		///#CTDyymmddhh000000chk - turn off Synchs
		///#CTDyymmddhhmmss00chk - instigate a Synch
		///</p>
		///<p>
		/// These are valid messages only if the logger is currently synchronizing.
		/// These commands do not take any response from the logger.
		///</p>
		///<p> NOTE: use of year greater than 20 is invalid!.</p>
		///<p>
		/// E.g. #CTD280422150001FC <br/>
		/// 
		/// 28th April 2001 Time 22:15:00 (10:15:00pm), offset of 1 quarter, false data off, do sync today,
		/// check sum FC
		/// </p>
		#endregion

		public bool SetAutoTimeDateSynchronisation(bool a_blnSyncNow,
			bool a_blnSynchEnable,
			int a_intGSMOffsetHours)
		{
			// The builder expects quarter hours, so hours are multiplied by 4. For example, 2
			// hours becomes 8. The -1 passed by the single-argument overload becomes -4.
			a_intGSMOffsetHours = a_intGSMOffsetHours*4; //GSM Offset must be in quarter hours !!

			return SendCommand(GetLoggerCommandBuilder().SetAutoTimeDateSynch(a_blnSynchEnable, a_intGSMOffsetHours.ToString(), a_blnSyncNow),
				"TX: Setting Auto Time and Date Synchronisation",
				WmrCommandFlags.GSMTimeSync);
		}
		#endregion

		#region SetBasicOperatingParameters
		#region summary information.
		///<summary>
		/// Method to set the basic operating parameters of the logger.
		///</summary>
		///<param name="a_objWmrLoggerConfig">
		/// Configuration object with logger data values to set.
		///</param> 
		///<returns>
		///Boolean : True = Command received; False = Timeout.
		///</returns>
		#endregion

		public bool SetBasicOperatingParameters(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			string strCommand = GetLoggerCommandBuilder().SetReadBasicOperatingParams(a_objWmrLoggerConfig, a_blnCheckValues);

			// An empty string from the builder means no command is sent and false is returned. The
			// device is not contacted.
			if( strCommand.Length <= 0 )
			{
				return false;
			}

			return SendCommand(strCommand,
				"TX: Setting Basic Operating Parameters",
				WmrCommandFlags.ReadOperatingParams);
		}
		#endregion

		#region SetChannelConfigurationDigital
		#region summary information.
		///<summary>
		///Method to set up the Channel Digital Configuration.
		///</summary>
		///<param name="a_objWmrLoggerConfig">
		///Configuration object with logger data values to set.
		///</param> 
		///<returns>
		///Boolean
		///</returns>
		#endregion

		public bool SetChannelConfigurationDigital(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			string strCommand = GetLoggerCommandBuilder().SetChannelConfigurationDigital(a_objWmrLoggerConfig, a_blnCheckValues);

			// Same rule as for the basic parameters: an empty command returns false without
			// sending.
			if( strCommand.Length <= 0 )
			{
				return false;
			}

			return SendCommand(strCommand, 
				"TX: Channel Config Digital",
				WmrCommandFlags.ChannelConfigurationDigital);
		}
		#endregion

		#region SetDigitalEventTriggers
		#region summary information.
		///<summary>
		///Method to set up the Digital Event Trigger.
		///</summary>
		///<param name="a_objWmrLoggerConfig">
		///Configuration object with logger data values to set.
		///</param> 
		///<returns>Boolean</returns>
		#endregion

		public bool SetDigitalEventTriggers(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			// The builder is called twice, once to test for an empty result and once to send. Both
			// calls must give the same string for the checked command to be the one sent.
			if (GetLoggerCommandBuilder().SetDigitalEventTriggerCommand(a_objWmrLoggerConfig, a_blnCheckValues).Length <= 0)
			{
				return false;
			}

			return SendCommand(GetLoggerCommandBuilder().SetDigitalEventTriggerCommand(a_objWmrLoggerConfig, a_blnCheckValues),
				"TX: Digital Event Trigger",
				WmrCommandFlags.DigitalEventTrigger);
		}
		#endregion

		#region SetDirectModem
		#region summary information.
		///<summary>
		///Method to send a direct modem command.
		///</summary>
		///<param name="a_strCommand">
		///String of characters - Direct modem are any string of characters
		///terminated by a carriage return followed by a space.
		///</param> 
		///<returns>Boolean</returns>
		#endregion

		public bool SetDirectModem(string a_strCommand)
		{
			// The text goes through the builder before sending.
			return SendCommand(GetLoggerCommandBuilder().SetDirectModemCommand(a_strCommand), "TX: Sending direct modem command", WmrCommandFlags.DirectModem);
		}
		#endregion

		#region SetFlowIndex
		#region summary information.
		///<summary>
		///Method to set up the Flow Index.
		///</summary>
		///<param name="a_strChannelIndex">"A" or "B".</param>
		///<param name="a_objWmrLoggerConfig">
		///Configuration object with logger data values to set.
		///</param> 
		///<returns>Boolean</returns>
		#endregion

		public bool SetFlowIndex(string a_strChannelIndex, XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			bool blnSetFlowIndex = false;
			string strCommand = "";

			// Upper-casing means "a" and "b" are accepted. Any other channel returns false without
			// sending. A null channel throws.
			switch( a_strChannelIndex.ToUpper() )
			{
				case "A":
					strCommand = GetLoggerCommandBuilder().SetReadFlowIndexA(a_objWmrLoggerConfig, a_blnCheckValues);

					// An empty command for channel A returns false without sending.
					if( strCommand.Length <= 0 )
					{
						return false;
					}

					if( !SendCommand(strCommand,
						"TX: Setting Flow Index A",
						WmrCommandFlags.ReadFlowIndexA) )
					{
						return false;
					}
					blnSetFlowIndex = true;
					break;

				case "B":
					strCommand = GetLoggerCommandBuilder().SetReadFlowIndexB(a_objWmrLoggerConfig, a_blnCheckValues);

					// An empty command for channel B returns false without sending.
					if( strCommand.Length <= 0 )
					{
						return false;
					}

					if( !SendCommand(strCommand,
						"TX: Setting Flow Index B",
						WmrCommandFlags.ReadFlowIndexB) )
					{
						return false;
					}
					blnSetFlowIndex = true;
					break;
			}

			return blnSetFlowIndex;
		}
		#endregion

		#region SetMessageReceiveTime
		public override bool SetMessageReceiveTime(TimeSpan tsReceiveTime, bool bEnabled)
		{
			return base.SetMessageReceiveTime(tsReceiveTime, bEnabled);
		}

		#region summary information.
		///<summary>
		///Method to set up the Message Receive Time.
		///For Internet connections {InternetLoggerOffset}^^&gt;SMS&lt;Message&lt;Time&gt;.
		///These are processed in the ConfigureMessageReceiveTime method which is modified
		///to cope with an internet connection. Originally it took an sms number as parameter 
		///and waited until the time to connect.
		///</summary>
		///<param name="a_objWmrLoggerConfig">
		///Configuration object with logger data values to set.
		///</param> 
		///<param name="a_boolInternetSMS">If this is an InternetSMS connection and therefor no wait</param>
		///<returns>
		///Boolean - True = Command received; False = Timeout.
		///</returns>
		#endregion

		public bool SetMessageReceiveTime(XiLogWMRLoggerConfig a_objWmrLoggerConfig,
			bool a_boolInternetSMS)
		{
			bool blnDoneSend = false;
			string strTime = "";
			string strMessageEnableReceiveTime = "";
			// Built only from the hour and minute of the config's MessageReceiveTime. Days,
			// seconds and milliseconds are zero.
			TimeSpan tsMessageReceiveTime = new TimeSpan(0, a_objWmrLoggerConfig.MessageReceiveTime.Hour, a_objWmrLoggerConfig.MessageReceiveTime.Minute, 0, 0);

			//Cycle through the modified properties only, i.e. if MessageReceiveTime and/or EnableSMSReceipt
			// was modified send command, otherwise don't.
			foreach (string strModifiedProperty in a_objWmrLoggerConfig.GetModifiedProperties())
			{
				switch (strModifiedProperty.ToLower())
				{
					case "enablesmsreceipt":
						strMessageEnableReceiveTime = GetLoggerCommandBuilder().ConvertToString(a_objWmrLoggerConfig.EnableSMSReceipt);
						blnDoneSend = true;
						break;

					case "messagereceivetime": //more interested in if the value HAS changed
						strTime = GetLoggerCommandBuilder().ConvertToString(tsMessageReceiveTime, "hh:mm");
						blnDoneSend = true;
						break;
				}
			}

			if(blnDoneSend)
			{
				// For an internet SMS connection the send result is ignored and true is returned.
				// Otherwise the send result is returned.
				if(!a_boolInternetSMS)
				{
					return SendCommand(GetLoggerCommandBuilder().SetMessageReceiveTimeCommand(strTime, strMessageEnableReceiveTime), "TX: Set Message Receive Time", XiLogBaseCommandFlags.MessageReceiveTime);
				}
				else
				{
					SendCommand(GetLoggerCommandBuilder().SetMessageReceiveTimeCommand(strTime, strMessageEnableReceiveTime), "TX: Set Message Receive Time", XiLogBaseCommandFlags.MessageReceiveTime);
					return true;
				}
			}
			return false;
		}
		#endregion

		#region SetMessageTransmitTime
		#region summary information.
		///<summary>
		///Method to set up the Message Transmit Time.
		///</summary>
		///<param name="a_objWmrLoggerConfig">
		///Configuration object with logger data values to set.
		///</param> 
		///<returns>Boolean</returns>
		#endregion

		public bool SetMessageTransmitTime(XiLogWMRLoggerConfig a_objWmrLoggerConfig)
		{
			bool blnSetMessageTransmitTime = false;
			string strTime = "";
			string strPeriod = "";
			string strDateInMonth = "";
			TimeSpan tsMessageTransmitTime = new TimeSpan(0, a_objWmrLoggerConfig.MessageTransmitTime.Hour, a_objWmrLoggerConfig.MessageTransmitTime.Minute ,0 ,0);
			

			// Only modified time, period and day properties are sent. With none of them modified,
			// nothing is sent and false is returned.
			foreach (string strModifiedProperty in a_objWmrLoggerConfig.GetModifiedProperties())
			{
				switch (strModifiedProperty.ToLower())
				{
					case "messagetransmittime":
						strTime = GetLoggerCommandBuilder().ConvertToString(tsMessageTransmitTime, "HH:mm");
						blnSetMessageTransmitTime = true;
						break;

					case "period":
						strPeriod = GetLoggerCommandBuilder().ConvertToString(a_objWmrLoggerConfig.Period);
						blnSetMessageTransmitTime = true;
						break;

					case "day":
						strDateInMonth = GetLoggerCommandBuilder().ConvertToString(a_objWmrLoggerConfig.Day);
						blnSetMessageTransmitTime = true;
						break;
				}
			}

			if (blnSetMessageTransmitTime)
			{
				// Unmodified parts are passed as empty strings.
				string strCommand = GetLoggerCommandBuilder().SetMessageTransmitTimeCommand(strTime, strPeriod, strDateInMonth);
				return SendCommand(strCommand, "TX: Set Message Transmit Time", WmrCommandFlags.MessageTransmitTime);
			}
			return false;
		}

		#region summary information.
		///<summary>
		///Method to set up the Message Transmit Time.
		///</summary>
		///<param name="a_dtTime">
		/// HH:mm Time that transmission is to start.
		///</param> 
		///<param name="a_enPeriod">
		///enum : Hours, Daily or Monthly.
		///</param> 
		/// <param name="a_intStartDate">
		/// 1..7 if a_enPeriod = hours, 1..31 if a_enPeriod = daily, 1..7 if a_enPeriod = monthly.
		/// If hourly transmit then =
		///	1 for transmit every 1 hours
		///	2 for transmit every 2 hours
		///	4 for transmit every 4 hours
		///	8 for transmit every 8 hours
		///	12 for transmit every 12 hours
		///If daily transmit then =
		///	1 for transmit every day
		///	3 for transmit every 3 days
		///	5 for transmit every 5 days
		///	10 for transmit every 10 days
		///if monthly transmit then =
		///	1 for transmit every month
		///	2 for transmit every 2 months
		///	3 for transmit every 3 months
		///	6 for transmit every 6 months.
		/// </param>
		/// <returns>Boolean</returns>
		#endregion
		public bool SetMessageTransmitTime(DateTime a_dtTime,
			TransmitPeriod.MessageTransmitTimePeriod a_enPeriod,
			int a_intStartDate)
		{
			// strip out the date and seconds - only HH:mm needed.
			// no need to concern ourselves about the date/seconds part of the date time.
			TimeSpan tsMessageTransmitTime = new TimeSpan(0, a_dtTime.Hour, a_dtTime.Minute, 0, 0);
			// Only the hour and minute of a_dtTime reach the command.
			return SendCommand(GetLoggerCommandBuilder().SetMessageTransmitTimeCommand(tsMessageTransmitTime, a_enPeriod, a_intStartDate),
				"TX: Set Message Transmit Time",
				WmrCommandFlags.MessageTransmitTime);
		}
		#endregion

		#region SetToggleHardwareLine
		#region summary information.
		///<summary>
		/// Toggle the Hardware line a number of times.
		///</summary>
		///<param name="a_enHardwarePort">Enum representing the Port to be toggled. - A0/A1</param>
		///<param name="a_intBit">
		///Integer - 0 does nothing (turn port off first)
		///			1 switch on the port,
		///			3 switch on the port for 1.5 seconds,
		///			6 switch on the port for 3.0 seconds,
		///			and so on, in 0.5 second steps.
		///</param>
		///<returns>
		///Boolean : True = Command received; False = Timeout.
		///</returns>
		#endregion

		public bool SetToggleHardwareLine(HardwarePortEnum a_enHardwarePort, int a_intBit)
		{
			// The port is sent by its enum name, for example "A0".
			return SendCommand(GetLoggerCommandBuilder().SetHardwareLineToggle(a_enHardwarePort.ToString(), a_intBit),
				"TX: Toggling Hardware Line",
				WmrCommandFlags.HardwareLineToggle);
		}
		#endregion

		#region WaitForDateTime
		#region summary information.
		///<summary>
		///Method to wait for the date and time response from the logger then sleeping to allow values to be
		/// taken and DB set up.
		///</summary>
		///<returns>
		///Boolean : True = Date/Time Received; False = Timeout.
		///</returns>
		#endregion

		public bool WaitForDateTime()
		{
			// Polls for up to 30 seconds with no pause between checks, so the wait keeps a thread
			// fully busy. The check is on the type of the last stored GSM time sync args. Args
			// already stored before the call satisfy it at once.
			const int SECONDS = 30;
			bool blnReceivedTime = false;
			DateTime end = DateTime.Now.AddSeconds(SECONDS);
			while( !blnReceivedTime && DateTime.Now < end )
			{
				// Grab the latest response only
				if( GetWmrResponse(WmrCommandFlags.GSMTimeSync).LastResponseEventArgs is GSMTimeSyncResponseEventArgs )
				{
					blnReceivedTime = true;
					// A short pause after the response, before returning, per the method summary,
					// to let the values be taken and the DB set up.
					System.Threading.Thread.Sleep(200);
					break;
				}
			}
			return blnReceivedTime;
		}
		#endregion

		#region GetFlowIndex
		#region summary information.
		///<summary>
		///Method to obtain the Flow Index totals.
		///</summary>
		///<param name="a_strChannelIndex">"A" or "B"/</param>
		///<returns>
		///Long
		///</returns>
		#endregion

		public long GetFlowIndex(string a_strChannelIndex)
		{
			long lngFlowIndex = 0;

			// The channel match here is case-sensitive, unlike SetFlowIndex, which upper-cases it
			// first. Any value other than "A" or "B" sends nothing and returns 0. Zero is also
			// returned when the device does not answer.
			switch( a_strChannelIndex )
			{
				case "A":
					if( SendCommand(GetLoggerCommandBuilder().QueryFlowIndexACommand(),
						"TX: Requesting Flow Index A",
						WmrCommandFlags.ReadFlowIndexA) )
					{
						// The cast assumes the stored args for this command are
						// FlowIndexResponseEventArgs. A null or differently typed value would
						// throw here.
						lngFlowIndex = ((FlowIndexResponseEventArgs)GetWmrResponse(WmrCommandFlags.ReadFlowIndexA).LastResponseEventArgs).TotalVolume;
					}
					break;

				case "B":
					if( SendCommand(GetLoggerCommandBuilder().QueryFlowIndexBCommand(),
						"TX: Requesting Flow Index B",
						WmrCommandFlags.ReadFlowIndexB) )
					{
						lngFlowIndex = ((FlowIndexResponseEventArgs)GetWmrResponse(WmrCommandFlags.ReadFlowIndexB).LastResponseEventArgs).TotalVolume;
					}
					break;
			}
			return lngFlowIndex;
		}
		#endregion

		#region DownloadFloatingPointData
		#region summary information.
		///<summary>
		///Method to download data between two data ranges.
		///</summary>
		///<param name="a_strChannelIndex">"A" or "B"</param>
		///<param name="a_objStartDate">A valid date</param>
		///<param name="a_objEndDate">A valid date</param>
		///<param name="a_DataBlock">
		/// Storage for flow values.
		///</param>
		///<returns>
		///Boolean : True = Command received; False = Timeout.
		///</returns>
		#endregion

		public bool DownloadFloatingPointData(string a_strChannelIndex, DateTime a_objStartDate, DateTime a_objEndDate, out ArrayList a_DataBlock)
		{
			// Assigned first so the out list is an empty list, not null, when the command fails or
			// throws.
			a_DataBlock = new ArrayList();

			try
			{
				if (SendCommand(GetLoggerCommandBuilder().SetDownloadData(a_strChannelIndex, a_objStartDate, a_objEndDate), "TX: Downloading floating point data", WmrCommandFlags.DownloadData))
				{
					// Replaces the empty list with the list held by the stored response args.
					a_DataBlock = ((DownloadDataResponseEventArgs)GetWmrResponse(WmrCommandFlags.DownloadData).LastResponseEventArgs).DataBlock;
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				// Only device errors whose message contains "ERR:20" are rewrapped as
				// TextLoggerResponseException. Every other exception is rethrown unchanged, stack
				// included.
				if (e.Message.IndexOf("ERR:20") >= 0)
				{
					throw new TextLoggerResponseException(e.Message, e);
				}
				else
				{
					throw;
				}
			}
		}
		#endregion

		#region QueryBasicOperatingParameters
		#region summary information.
		///<summary>
		///Method to retrieve the basic operating parameters from the device.
		///</summary>
		///<param name="a_objOperatingParametersEventArgs">
		///Response event args with Basic Operating Parameter details.
		///</param> 
		#endregion

		public void GetBasicOperatingParameters(out BasicOperatingParametersResponseEventArgs a_objOperatingParametersEventArgs)
		{
			if( SendCommand(GetLoggerCommandBuilder().QueryBasicOperatingParamatersCommand(),
				"TX: Requesting Basic Operating Parameters",
				WmrCommandFlags.ReadOperatingParams) )
			{
				// The "as" cast yields null if the stored args are of another type, so callers
				// must check for null even after success.
				a_objOperatingParametersEventArgs = GetWmrResponse(WmrCommandFlags.ReadOperatingParams).LastResponseEventArgs as BasicOperatingParametersResponseEventArgs;
			}
			else
			{
				a_objOperatingParametersEventArgs = null;
			}
		}

		#region summary information.
		///<summary>
		///Method to retrieve the basic operating parameters from the device.
		///</summary>
		///<param name="a_strSiteNameA">
		///Site Name A.
		///</param> 
		///<param name="a_strMeterNoA">
		///Meter Number A.
		///</param> 
		///<param name="a_strSiteNameB">
		///Site Name B.
		///</param> 
		///<param name="a_strMeterNoB">
		///Meter Number B.
		///</param> 
		///<param name="a_strHostNumber">
		///Host Number.
		///</param> 
		///<param name="a_strMobileNumber">
		///Mobile Number.
		///</param> 
		///<param name="a_intCredit">
		///Credit (unsure of definition).
		///</param> 
		#endregion

		public void GetBasicOperatingParameters(out string a_strSiteNameA,
			out string a_strMeterNoA,
			out string a_strSiteNameB,
			out string a_strMeterNoB,
			out string a_strHostNumber,
			out string a_strMobileNumber,
			out int a_intCredit)
		{
			BasicOperatingParametersResponseEventArgs args = null;

			GetBasicOperatingParameters(out args);

			// A null here means the command failed or gave args of another type. Every out value
			// then falls back to "" or 0, so a failed read looks like empty settings.
			if( args != null )
			{
				a_strSiteNameA = args.SiteNameA;
				a_strMeterNoA = args.MeterNumberA;
				a_strSiteNameB = args.SiteNameB;
				a_strMeterNoB = args.MeterNumberB;
				a_strHostNumber = args.HostNumber;
				a_strMobileNumber = args.MobileNumber;
				a_intCredit = args.Credit;
			}
			else
			{
				a_strSiteNameA = "";
				a_strMeterNoA = "";
				a_strSiteNameB = "";
				a_strMeterNoB = "";
				a_strHostNumber = "";
				a_strMobileNumber = "";
				a_intCredit = 0;
			}
		}
		#endregion

		#region QueryTestMessage
		#region summary information.
		///<summary>
		/// Method to retrieve the test message details.
		///</summary>
		///<returns>
		/// Test message details.
		///</returns>
		#endregion

		public WmrMessageResponseEventArgs GetTestMessageDetails()
		{
			WmrMessageResponseEventArgs eventArgsTestMessage = null;

			if( SendCommand(GetLoggerCommandBuilder().QueryTestMessageCommand(), "TX: Requesting Test Message", WmrCommandFlags.ForceTestMessage) )
			{
				// Null is returned when the send fails or the stored args are not
				// WmrMessageResponseEventArgs.
				eventArgsTestMessage = GetWmrResponse(WmrCommandFlags.ForceTestMessage).LastResponseEventArgs as WmrMessageResponseEventArgs;
			}
			return eventArgsTestMessage;
		}
		#endregion

		#region QueryChannelConfigurationDigital
		#region summary information.
		///<summary>
		/// Method to retrieve the Channel Configuration Digital Message details.
		///</summary>
		///<param name="a_objChannelConfigurationDigitalResponseEventArgs">
		/// Message event args with Channel Configuration details.
		///</param> 
		#endregion

		public void GetChannelConfigurationDigital(
			out ChannelConfigurationDigitalResponseEventArgs a_objChannelConfigurationDigitalResponseEventArgs)
		{
			if( SendCommand(GetLoggerCommandBuilder().QueryChannelConfigurationDigital(),
				"TX: Requesting Channel Confuration Digital Message",
				WmrCommandFlags.ChannelConfigurationDigital) )
			{
				// Null is given out when the send fails or the stored args have another type.
				a_objChannelConfigurationDigitalResponseEventArgs = GetWmrResponse(WmrCommandFlags.ChannelConfigurationDigital).LastResponseEventArgs as ChannelConfigurationDigitalResponseEventArgs;
			}
			else
			{
				a_objChannelConfigurationDigitalResponseEventArgs = null;
			}
		}
		#endregion

		#region QueryAutoTimeSync
		#region summary information.
		///<summary>
		/// Method to retrieve the logger GSM synchronization settings.
		///</summary>
		///<returns>
		/// GSM synchronization settings.
		///</returns>
		#endregion

		public GSMTimeSyncResponseEventArgs GetAutoTimeSync()
		{
			GSMTimeSyncResponseEventArgs eventArgTimeSync = null;
			if( SendCommand(GetLoggerCommandBuilder().GetAutoTimeDateSynch(),
				"TX: Getting Auto Time and Date Synchronisation",
				WmrCommandFlags.GSMTimeSync) )
			{
				// Null is returned when the send fails or the stored args have another type.
				eventArgTimeSync = GetWmrResponse(WmrCommandFlags.GSMTimeSync).LastResponseEventArgs as GSMTimeSyncResponseEventArgs;
			}
			return eventArgTimeSync;
		}
		#endregion

		#region QueryMessageTransmitTime
		#region summary information.
		///<summary>
		/// Method to retrieve the logger Message Transmit Time settings.
		///</summary>
		///<param name="tsTransmitTime">
		/// Transmit time.
		///</param>
		///<param name="intPeriod">
		/// Transmit Period.
		///</param>
		///<param name="intDay">
		/// Day of the week to transmit (0 for Daily Periods)
		///</param> 
		#endregion

		public void GetMessageTransmitTime(out TimeSpan tsTransmitTime, out int intPeriod, out int intDay)
		{
			MessageTransmitTimeResponseEventArgs eventArg;
			
			if (SendCommand(GetLoggerCommandBuilder().QueryMessageTransmitTimeCommand(), TextLoggerCommandFlags.MessageTransmitTime))
			{
				// A null from the "as" cast would throw at eventArg.Time.
				eventArg = GetWmrResponse(WmrCommandFlags.MessageTransmitTime).LastResponseEventArgs as MessageTransmitTimeResponseEventArgs;

				// Expects the time as "hours:minutes". A string without a colon would fail at
				// tsArray[1], and non-numeric parts throw in Convert.ToInt32.
				string[] tsArray = eventArg.Time.Split(':');

				tsTransmitTime = new TimeSpan(Convert.ToInt32(tsArray[0]), Convert.ToInt32(tsArray[1]), 0);
				intPeriod = Convert.ToInt32(eventArg.Period);
				intDay = Convert.ToInt32(eventArg.Day);
			}
			else
			{
				// TimeSpan.MaxValue marks that no transmit time was read, with period and day set
				// to 0.
				tsTransmitTime = TimeSpan.MaxValue;
				intPeriod = 0;
				intDay = 0;
			}
		}
		#endregion

		#region QueryDigitalEventTriggers
		#region summary information.
		///<summary>
		/// Method to retrieve the logger Digital Event Trigger settings.
		///</summary>
		///<param name="a_objEventTriggers">
		/// Event trigger received.
		///</param>
		#endregion

		public void GetDigitalEventTriggers(out DigitalEventTriggerResponseEventArgs a_objEventTriggers)
		{
			if( SendCommand(GetLoggerCommandBuilder().QueryDigitalEventTriggerCommand(),
				 TextLoggerCommandFlags.DigitalEventTrigger) )
			{
				// Null is given out when the send fails or the stored args have another type.
				a_objEventTriggers = GetWmrResponse(WmrCommandFlags.DigitalEventTrigger).LastResponseEventArgs as DigitalEventTriggerResponseEventArgs;
			}
			else
			{
				a_objEventTriggers = null;
			}
		}
		#endregion

		#region Alarm parameters
		internal bool SetAlarmDetailsParameters(XiLogWMRLoggerConfig a_objWmrLoggerConfig, out int secondsLeft)
		{
			// The &= operator does not short-circuit, so all four writes run even after one fails.
			// Done is true only if every write succeeded. Each text field is written with a length
			// of 16.
			bool Done = true;
			
			Done &= WriteEEByte(LoggerEEMemoryLocations.CableCutAlarmTrigger, a_objWmrLoggerConfig.CableCutAlarmTrigger);
			Done &= WriteEEString(LoggerEEMemoryLocations.CableCutAlarmText, 16, a_objWmrLoggerConfig.CableCutAlarmText);
			Done &= WriteEEString(LoggerEEMemoryLocations.DoorAlarmText, 16, a_objWmrLoggerConfig.DoorAlarmText);
			Done &= WriteEEString(LoggerEEMemoryLocations.CommissionModeAlarmText, 16, a_objWmrLoggerConfig.CommisionModeAlarmText);
			if(Done)
			{
				// The logger is reset only when every write succeeded. ResetLogger reports how
				// long is left through secondsLeft.
				ResetLogger(out secondsLeft);
				return Done;
			}

			// Without a reset the caller is told zero seconds remain.
			secondsLeft = 0;
			return Done;
		}

		internal void GetAlarmDetails(ref XiLogWMRLoggerConfig objWMRConfig)
		{
			// Reads the same four locations, and the same 16-character lengths, that
			// SetAlarmDetailsParameters writes, so values round-trip through the config object.
			objWMRConfig.CableCutAlarmTrigger = ReadEEByte(LoggerEEMemoryLocations.CableCutAlarmTrigger);
			objWMRConfig.CableCutAlarmText = ReadEEString(LoggerEEMemoryLocations.CableCutAlarmText, 16);
			objWMRConfig.DoorAlarmText = ReadEEString(LoggerEEMemoryLocations.DoorAlarmText, 16);
			objWMRConfig.CommisionModeAlarmText = ReadEEString(LoggerEEMemoryLocations.CommissionModeAlarmText, 16);
		}
		#endregion

		#region Class variables.
		/// <summary>
		/// A single shared resource manager supplies the retry, cancel and error texts for all
		/// instances.
		/// </summary>
		public static ResourceManager resourceManager = new ResourceManagerEx("WmrLogger.Language", Assembly.GetExecutingAssembly());
		#endregion
	}
}
