// Stand-in for the maker's logger framework, SMS part (Valmebex.Logger.SMS), and for the SMS network: SmsGateway
// carries what an SMS-connected logger sends to the attached device stand-in and hands the device's messages back
// to every logger that listens for SMS.
using System;
using System.Collections.Generic;

namespace Valmebex.Logger.SMS
{
	public class SMSLogger
	{
		/// <summary>Command flags of SMS loggers; they share their numeric values with the text logger flags.</summary>
		public enum SMSLoggerCommandFlags : ulong { }
	}

	/// <summary>A binary SMS report, matched by its bytes rather than by a text prefix.</summary>
	public class BinaryReportResponse : LoggerResponse
	{
		public enum MessageTypeEnum { Unknown }

		public BinaryReportResponse(MessageTypeEnum a_enMessageType, SMSLogger.SMSLoggerCommandFlags a_enFlag,
			string a_strDescription, Type a_typResponseArgs)
			: base(a_enFlag, a_strDescription, a_typResponseArgs)
		{
			MessageType = a_enMessageType;
		}

		public MessageTypeEnum MessageType { get; set; }

		public LoggerResponseEventArgs LastResponseEventArgs { get { return LastArgs; } }

		public virtual bool Match(byte[] a_arMessage) { return false; }
	}

	/// <summary>The SMS network between the loggers of this process and the device stand-in.</summary>
	public static class SmsGateway
	{
		private static readonly List<Logger> s_objListeners = new List<Logger>();

		/// <summary>Raised with each text an SMS-connected logger sends, e.g. "#FIA".</summary>
		public static event Action<string> MessageToDevice;

		internal static void Listen(Logger a_objLogger)
		{
			lock (s_objListeners) { s_objListeners.Add(a_objLogger); }
		}

		internal static void SendToDevice(string a_strText)
		{
			Action<string> objDevice = MessageToDevice;
			if (objDevice != null)
			{
				objDevice(a_strText);
			}
		}

		/// <summary>Delivers a message from the device (text replies as ASCII) to every listening logger.</summary>
		public static void SendFromDevice(byte[] a_arMessage)
		{
			Logger[] arListeners;
			lock (s_objListeners) { arListeners = s_objListeners.ToArray(); }
			foreach (Logger objLogger in arListeners)
			{
				objLogger.ReceiveSms(a_arMessage);
			}
		}
	}
}
