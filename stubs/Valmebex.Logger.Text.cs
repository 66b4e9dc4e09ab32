// Stand-in for the maker's logger framework, text part (Valmebex.Logger.Text): text replies "&TAG,v1,v2",
// their args, exceptions and command builder, and the text logger with its logger information command.
using System;
using System.Globalization;
using Valmebex.Logger.SMS;

namespace Valmebex.Logger.Text
{
	public interface ITextLogger { }

	/// <summary>Text logger commands; the values are shared with the WMR logger's command flags.</summary>
	[Flags]
	public enum TextLoggerCommandFlags : ulong
	{
		LoggerInformation = 0x00000001,
		LoggerDateTime = 0x00000002,
		HardwareLineToggle = 0x00010000,
		GSMTimeSync = 0x00040000,
		ForceTestMessage = 0x00080000,
		ReadOperatingParams = 0x00100000,
		DownloadData = 0x00200000,
		ReadFlowIndexA = 0x00400000,
		ReadFlowIndexB = 0x00800000,
		ClearLoggedData = 0x01000000,
		BatteryFailVolts = 0x02000000,
		MessageTransmitTime = 0x04000000,
		ChannelConfigurationDigital = 0x08000000,
		DigitalEventTrigger = 0x20000000,
		Alarm = 0x80000000
	}

	/// <summary>A text reply: Command is its tag without the response prefix, Parameters its comma-separated values.</summary>
	public class TextLoggerResponseEventArgs : LoggerResponseEventArgs
	{
		public TextLoggerResponseEventArgs(string a_strCommand, string[] a_arParameters, string a_strTextResponse, string a_strSiteDesc)
		{
			Command = a_strCommand;
			Parameters = a_arParameters;
			TextResponse = a_strTextResponse;
			SiteDesc = a_strSiteDesc;
		}

		public TextLoggerResponseEventArgs(TextLoggerResponseEventArgs a_objResponse)
			: this(a_objResponse.Command, a_objResponse.Parameters, a_objResponse.TextResponse, a_objResponse.SiteDesc)
		{
		}

		public TextLoggerResponseEventArgs(TextLoggerResponseEventArgs a_objResponse, ITextLogger a_objLogger)
			: this(a_objResponse)
		{
		}

		public string Command { get; private set; }
		public string[] Parameters { get; private set; }
		public string TextResponse { get; private set; }
		public string SiteDesc { get; private set; }
	}

	public class TextLoggerResponse : LoggerResponse
	{
		/// <param name="a_strResponseTag">The reply's tag with the response prefix, e.g. "&FIA".</param>
		public TextLoggerResponse(string a_strResponseTag, Enum a_enFlag, string a_strDescription, Type a_typResponseArgs)
			: base(a_enFlag, a_strDescription, a_typResponseArgs)
		{
			ResponseTag = a_strResponseTag;
		}

		public string ResponseTag { get; private set; }

		public TextLoggerResponseEventArgs LastResponseEventArgs { get { return LastArgs as TextLoggerResponseEventArgs; } }
	}

	public class TextLoggerException : Exception
	{
		public TextLoggerException(string a_strSiteDesc, string a_strMessage, string a_strTextResponse)
			: base(a_strMessage)
		{
			SiteDesc = a_strSiteDesc;
			TextResponse = a_strTextResponse;
		}

		public TextLoggerException(string a_strMessage) : base(a_strMessage) { }

		public string SiteDesc { get; private set; }
		public string TextResponse { get; private set; }
	}

	/// <summary>An error reply of the logger ("ERR:nn").</summary>
	public class TextLoggerResponseException : Exception
	{
		public TextLoggerResponseException(string a_strMessage, Exception a_objInner) : base(a_strMessage, a_objInner) { }

		public static string GetLoggerErrorDescription(LoggerResponseError a_enError)
		{
			switch (a_enError)
			{
				case LoggerResponseError.InvalidDate:
					return "Invalid date";
				default:
					return "Logger error " + (int)a_enError;
			}
		}
	}

	public class TextLoggerCommandBuilder : LoggerCommandBuilder
	{
		public string ConvertToString(bool a_blnValue) { return a_blnValue ? "1" : "0"; }

		public string ConvertToString(int a_intValue) { return a_intValue.ToString(CultureInfo.InvariantCulture); }

		/// <summary>Formats a time of day; "hh" and "HH" both give the 24-hour clock.</summary>
		public string ConvertToString(TimeSpan a_tsValue, string a_strFormat)
		{
			return DateTime.MinValue.Add(a_tsValue).ToString(a_strFormat.Replace("hh", "HH"), CultureInfo.InvariantCulture);
		}

		public static string ArrayToHexString(byte[] a_arBytes)
		{
			return BitConverter.ToString(a_arBytes).Replace("-", "");
		}
	}

	public class LoggerInformationResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		public LoggerInformationResponseEventArgs(TextLoggerResponseEventArgs a_objResponse) : base(a_objResponse) { }

		public string SerialNumber { get; private set; }
		public double SoftwareVersion { get; private set; }
		public double HardwareVersion { get; private set; }

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs a_objResponse, Logger a_objLogger)
		{
			TextLoggerResponseEventArgs objResponse = (TextLoggerResponseEventArgs)a_objResponse;
			if (objResponse.Parameters.Length < 3)
			{
				throw new TextLoggerException(objResponse.SiteDesc, "Incorrect logger information reply", objResponse.TextResponse);
			}
			SerialNumber = objResponse.Parameters[0];
			SoftwareVersion = TextLogger.EnglishDoubleParse(objResponse.Parameters[1], false);
			HardwareVersion = TextLogger.EnglishDoubleParse(objResponse.Parameters[2], false);
			return true;
		}

		void ILoggerResponseEventArgs.Clear()
		{
			SerialNumber = "";
			SoftwareVersion = HardwareVersion = 0;
		}
	}

	/// <summary>A logger that talks in text commands; reads the logger information when it connects.</summary>
	public class TextLogger : Logger
	{
		protected TextLogger(CommsType a_enCommsType, bool a_blnConnectSMS)
			: base(a_enCommsType, a_blnConnectSMS)
		{
			string strPrefix = ((ILogger)this).LoggerResponsePrefix;
			AddResponse(new TextLoggerResponse(strPrefix + "INFO", TextLoggerCommandFlags.LoggerInformation,
				"Logger Information", typeof(LoggerInformationResponseEventArgs)));
			AddResponse(new TextLoggerResponse(strPrefix + "CLK", TextLoggerCommandFlags.LoggerDateTime,
				"Logger Date Time", typeof(TextLoggerResponseEventArgs)));
		}

		/// <summary>Parses a number written with a decimal point whatever the culture.</summary>
		public static double EnglishDoubleParse(string a_strValue, bool a_blnAllowThousands)
		{
			NumberStyles enStyles = NumberStyles.Float | (a_blnAllowThousands ? NumberStyles.AllowThousands : NumberStyles.None);
			return double.Parse(a_strValue, enStyles, CultureInfo.InvariantCulture);
		}

		public override bool Connect(System.Windows.Forms.Form a_objForm, string a_strPort)
		{
			if (!base.Connect(a_objForm, a_strPort))
			{
				return false;
			}
			LoggerInformationResponseEventArgs objInformation;
			GetLoggerInformation(out objInformation);
			if (objInformation == null)
			{
				Disconnect();
				return false;
			}
			return true;
		}

		protected TextLoggerResponse GetTextResponse(TextLoggerCommandFlags a_enFlag)
		{
			return m_objResponses[a_enFlag] as TextLoggerResponse;
		}

		protected bool SendCommand(string a_strCommand, TextLoggerCommandFlags a_enCommandToWaitFor)
		{
			return SendCommand(a_strCommand, "", a_enCommandToWaitFor, true);
		}

		public void GetLoggerInformation(out LoggerInformationResponseEventArgs a_objInformation)
		{
			a_objInformation = null;
			if (SendCommand("INFO", "TX: Reading logger information", TextLoggerCommandFlags.LoggerInformation, true))
			{
				a_objInformation = GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs;
			}
		}

		public bool SetLoggerDateTime(DateTime a_dtNow)
		{
			return SendCommand("CLK" + a_dtNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture),
				"TX: Setting logger date and time", TextLoggerCommandFlags.LoggerDateTime, true);
		}
	}
}
