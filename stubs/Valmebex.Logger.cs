// Stand-in for the maker's logger framework (Valmebex.Logger): the logger base class with its response table,
// the serial/SMS transport, command sending and reply waiting, and the shared logger types.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Valmebex.Logger.SMS;
using Valmebex.Logger.Text;
using Valmebex.SerialComms;

namespace Valmebex.Logger
{
	public enum CommsType { Serial = 0, Remote, Internet, GSMSMS }

	public enum LoggerCommandFlags : ulong { }

	/// <summary>EE memory addresses of the alarm details (16 bytes for each text).</summary>
	public enum LoggerEEMemoryLocations
	{
		CableCutAlarmTrigger = 0x100,
		CableCutAlarmText = 0x101,
		DoorAlarmText = 0x111,
		CommissionModeAlarmText = 0x121
	}

	/// <summary>Error numbers of "ERR:nn" replies.</summary>
	public enum LoggerResponseError { InvalidDate = 20 }

	public class LoggerException : Exception
	{
		public LoggerException(string a_strMessage) : base(a_strMessage) { }
	}

	public class LoggerDataNotYetRetrievedException : LoggerException
	{
		public LoggerDataNotYetRetrievedException() : base("The data has not been read from the logger yet.") { }
	}

	public class LoggerCommandBuilder { }

	public class LoggerResponseEventArgs : EventArgs
	{
		public LoggerResponseEventArgs() { }

		/// <summary>Args of a binary report: the message bytes.</summary>
		public LoggerResponseEventArgs(byte[] a_arMessage) { Message = a_arMessage; }

		public byte[] Message { get; private set; }
	}

	public interface ILoggerResponseEventArgs
	{
		bool ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger);
		void Clear();
	}

	/// <summary>What the framework asks of a concrete logger.</summary>
	public interface ILogger
	{
		string SiteDesc { get; }
		LoggerResponse[] LoggerResponses { get; }
		LoggerCommandBuilder CreateCommandBuilder();
		string LoggerTransmitPrefix { get; }
		string LoggerResponsePrefix { get; }
		string LoggerResponseErrorPrefix { get; }
	}

	/// <summary>
	/// One kind of reply: creates its args from the reply through the args type's constructor, parses them, keeps
	/// them as the last args, raises its handler and wakes whoever waits for it.
	/// </summary>
	public class LoggerResponse
	{
		private readonly object m_objSync = new object();
		private int m_intReplies;
		private int m_intWaitFrom;
		private Exception m_objError;

		protected LoggerResponse(Enum a_enFlag, string a_strDescription, Type a_typResponseArgs)
		{
			Flag = Convert.ToUInt64(a_enFlag);
			Description = a_strDescription;
			ResponseArgsType = a_typResponseArgs;
		}

		public ulong Flag { get; private set; }
		public string Description { get; private set; }
		public Type ResponseArgsType { get; private set; }
		public Delegate OnLoggerResponseReceivedHandler { get; set; }
		protected internal LoggerResponseEventArgs LastArgs { get; set; }

		internal void Handle(Logger a_objLogger, LoggerResponseEventArgs a_objRaw)
		{
			LoggerResponseEventArgs objArgs;
			try
			{
				objArgs = CreateArgs(a_objLogger, a_objRaw);
				ILoggerResponseEventArgs objParser = objArgs as ILoggerResponseEventArgs;
				if (objParser != null)
				{
					objParser.Clear();
					objParser.ParseResponse(a_objRaw, a_objLogger);
				}
			}
			catch (Exception e)
			{
				Fail(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return;
			}
			LastArgs = objArgs;
			try
			{
				if (OnLoggerResponseReceivedHandler != null)
				{
					OnLoggerResponseReceivedHandler.DynamicInvoke(a_objLogger, objArgs);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("{0} handler failed: {1}", Description, e.InnerException ?? e);
			}
			lock (m_objSync)
			{
				m_intReplies++;
				Monitor.PulseAll(m_objSync);
			}
		}

		private LoggerResponseEventArgs CreateArgs(Logger a_objLogger, LoggerResponseEventArgs a_objRaw)
		{
			foreach (ConstructorInfo objCtor in ResponseArgsType.GetConstructors())
			{
				ParameterInfo[] arParams = objCtor.GetParameters();
				if (arParams.Length == 0 || !arParams[0].ParameterType.IsInstanceOfType(a_objRaw))
				{
					continue;
				}
				if (arParams.Length == 1)
				{
					return (LoggerResponseEventArgs)objCtor.Invoke(new object[] { a_objRaw });
				}
				if (arParams.Length == 2 && arParams[1].ParameterType.IsInstanceOfType(a_objLogger))
				{
					return (LoggerResponseEventArgs)objCtor.Invoke(new object[] { a_objRaw, a_objLogger });
				}
			}
			throw new LoggerException(Description + ": no constructor of " + ResponseArgsType.Name + " takes the reply");
		}

		internal void Fail(Exception a_objError)
		{
			lock (m_objSync)
			{
				m_objError = a_objError;
				Monitor.PulseAll(m_objSync);
			}
		}

		internal void BeginWait()
		{
			lock (m_objSync)
			{
				m_intWaitFrom = m_intReplies;
				m_objError = null;
			}
		}

		/// <summary>True when a reply came since BeginWait; throws the error of an error or unparsable reply.</summary>
		internal bool EndWait(TimeSpan a_tsTimeout)
		{
			DateTime dtEnd = DateTime.UtcNow + a_tsTimeout;
			lock (m_objSync)
			{
				while (m_intReplies == m_intWaitFrom && m_objError == null)
				{
					TimeSpan tsLeft = dtEnd - DateTime.UtcNow;
					if (tsLeft <= TimeSpan.Zero)
					{
						return false;
					}
					Monitor.Wait(m_objSync, tsLeft);
				}
				if (m_objError != null)
				{
					Exception objError = m_objError;
					m_objError = null;
					throw objError;
				}
				return true;
			}
		}
	}

	/// <summary>The responses of a logger, looked up by the numeric value of their command flag.</summary>
	public class LoggerResponseCollection
	{
		private readonly Dictionary<ulong, LoggerResponse> m_objResponses = new Dictionary<ulong, LoggerResponse>();

		public LoggerResponse this[Enum a_enFlag]
		{
			get
			{
				LoggerResponse objResponse;
				m_objResponses.TryGetValue(Convert.ToUInt64(a_enFlag), out objResponse);
				return objResponse;
			}
		}

		internal void Add(LoggerResponse a_objResponse) { m_objResponses[a_objResponse.Flag] = a_objResponse; }

		internal IEnumerable<LoggerResponse> All { get { return m_objResponses.Values; } }
	}

	/// <summary>
	/// Logger base: registers the responses of the concrete logger, sends commands on the serial line or by SMS and
	/// waits for their replies, and dispatches incoming replies to their responses.
	/// </summary>
	public class Logger
	{
		protected LoggerResponseCollection m_objResponses = new LoggerResponseCollection();
		protected LoggerCommandBuilder m_objLoggerCommandBuilder;
		private readonly object m_objSendLock = new object();
		private LoggerResponse m_objAwaited;

		protected Logger(CommsType a_enCommsType, bool a_blnConnectSMS)
		{
			CommsType = a_enCommsType;
			SerialPort = new SerialPort();
			SerialPort.StringReceived += ProcessText;
			HardwareInactivityTimeout = TimeSpan.FromSeconds(25);
			ILogger objLogger = this as ILogger;
			if (objLogger != null)
			{
				m_objLoggerCommandBuilder = objLogger.CreateCommandBuilder();
				foreach (LoggerResponse objResponse in objLogger.LoggerResponses)
				{
					m_objResponses.Add(objResponse);
				}
			}
			if (a_blnConnectSMS)
			{
				SmsGateway.Listen(this);
			}
		}

		public CommsType CommsType { get; private set; }
		public SerialPort SerialPort { get; private set; }
		protected TimeSpan HardwareInactivityTimeout { get; set; }
		public virtual string SMSListenerDescription { get { return GetType().Name; } }

		protected void AddResponse(LoggerResponse a_objResponse) { m_objResponses.Add(a_objResponse); }

		/// <summary>Opens the serial port; the text logger then reads the logger information.</summary>
		public virtual bool Connect(Form a_objForm, string a_strPort)
		{
			SerialPort.Settings.Port = a_strPort;
			return SerialPort.Open();
		}

		public void Disconnect() { SerialPort.Close(); }

		/// <summary>
		/// Sends a command and waits up to HardwareInactivityTimeout for the reply registered under the flag (no wait
		/// for a flag without a response, nor on Internet comms). An ERR:nn reply or an unparsable reply throws.
		/// With a_blnClearLastResponse the last args of that response are dropped before sending.
		/// </summary>
		protected bool SendCommand(string a_strCommand, string a_strDescription, Enum a_enCommandToWaitFor, bool a_blnClearLastResponse)
		{
			LoggerResponse objResponse = m_objResponses[a_enCommandToWaitFor];
			lock (m_objSendLock)
			{
				if (objResponse != null)
				{
					if (a_blnClearLastResponse)
					{
						objResponse.LastArgs = null;
					}
					objResponse.BeginWait();
					m_objAwaited = objResponse;
				}
				try
				{
					if (!Transmit(a_strCommand))
					{
						return false;
					}
					if (objResponse == null || CommsType == CommsType.Internet)
					{
						return true;
					}
					return objResponse.EndWait(HardwareInactivityTimeout);
				}
				finally
				{
					m_objAwaited = null;
				}
			}
		}

		/// <summary>Waits for the next reply registered under the flag.</summary>
		protected bool WaitForCommand(Enum a_enCommandFlag, bool a_blnClearLastResponse)
		{
			LoggerResponse objResponse = m_objResponses[a_enCommandFlag];
			if (objResponse == null)
			{
				return false;
			}
			if (a_blnClearLastResponse)
			{
				objResponse.LastArgs = null;
			}
			objResponse.BeginWait();
			return objResponse.EndWait(HardwareInactivityTimeout);
		}

		private bool Transmit(string a_strCommand)
		{
			string strText = ((ILogger)this).LoggerTransmitPrefix + a_strCommand;
			if (CommsType == CommsType.Serial)
			{
				return SerialPort.Write(strText + "\r");
			}
			SmsGateway.SendToDevice(strText);
			return true;
		}

		protected virtual string GetReglularExpressionFromLogger()
		{
			return "^" + Regex.Escape(((ILogger)this).LoggerResponsePrefix);
		}

		protected virtual bool IsBinaryMessage(byte[] a_arMessage) { return false; }

		internal void ReceiveSms(byte[] a_arMessage)
		{
			try
			{
				if (IsBinaryMessage(a_arMessage))
				{
					foreach (LoggerResponse objResponse in m_objResponses.All)
					{
						BinaryReportResponse objBinary = objResponse as BinaryReportResponse;
						if (objBinary != null && objBinary.Match(a_arMessage))
						{
							objBinary.Handle(this, new LoggerResponseEventArgs(a_arMessage));
							return;
						}
					}
					return;
				}
				string strText = Encoding.ASCII.GetString(a_arMessage);
				if (strText.StartsWith(((ILogger)this).LoggerResponseErrorPrefix)
					|| Regex.IsMatch(strText, GetReglularExpressionFromLogger()))
				{
					ProcessText(strText);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("SMS not handled: " + e);
			}
		}

		/// <summary>Handles one reply line: an error reply fails the awaited command; a text reply goes to the
		/// response whose tag it starts with.</summary>
		private void ProcessText(string a_strLine)
		{
			ILogger objLogger = (ILogger)this;
			string strLine = a_strLine.Trim('\r', '\n', '\0');
			if (strLine.StartsWith(objLogger.LoggerResponseErrorPrefix))
			{
				int intError;
				int.TryParse(strLine.Substring(objLogger.LoggerResponseErrorPrefix.Length), out intError);
				LoggerResponse objAwaited = m_objAwaited;
				if (objAwaited != null)
				{
					objAwaited.Fail(new TextLoggerResponseException(strLine + " "
						+ TextLoggerResponseException.GetLoggerErrorDescription((LoggerResponseError)intError), null));
				}
				return;
			}
			int intComma = strLine.IndexOf(',');
			string strTag = intComma < 0 ? strLine : strLine.Substring(0, intComma);
			foreach (LoggerResponse objResponse in m_objResponses.All)
			{
				TextLoggerResponse objText = objResponse as TextLoggerResponse;
				if (objText != null && objText.ResponseTag == strTag)
				{
					string[] arParameters = intComma < 0 ? new string[0] : strLine.Substring(intComma + 1).Split(',');
					objText.Handle(this, new TextLoggerResponseEventArgs(strTag.Substring(objLogger.LoggerResponsePrefix.Length),
						arParameters, strLine, objLogger.SiteDesc));
					return;
				}
			}
		}
	}
}
