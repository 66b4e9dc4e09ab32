// Stand-in for the maker's logger framework, XiLog part (Valmebex.Logger.XiLog): the base of the XiLog family of
// loggers with the commands the family shares (message receive time, commissioning mode, EE memory, reset).
using System;
using System.Globalization;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog
{
	/// <summary>XiLog base commands; below 0x00010000, apart from the WMR logger's own flags.</summary>
	[Flags]
	public enum XiLogBaseCommandFlags : ulong
	{
		SiteDescription = 0x00000010,
		MessageReceiveTime = 0x00000020,
		CommissioningMode = 0x00000040,
		EEMemory = 0x00000080,
		ResetLogger = 0x00000100
	}

	public class XiLogBaseLogger : TextLogger
	{
		public XiLogBaseLogger(CommsType a_enCommsType)
			: this(a_enCommsType, true)
		{
		}

		public XiLogBaseLogger(CommsType a_enCommsType, bool a_blnConnectSMS)
			: base(a_enCommsType, a_blnConnectSMS)
		{
			string strPrefix = ((ILogger)this).LoggerResponsePrefix;
			AddResponse(new TextLoggerResponse(strPrefix + "MRT", XiLogBaseCommandFlags.MessageReceiveTime, "Message Receive Time", typeof(TextLoggerResponseEventArgs)));
			AddResponse(new TextLoggerResponse(strPrefix + "COM", XiLogBaseCommandFlags.CommissioningMode, "Commissioning Mode", typeof(TextLoggerResponseEventArgs)));
			AddResponse(new TextLoggerResponse(strPrefix + "EE", XiLogBaseCommandFlags.EEMemory, "EE Memory", typeof(TextLoggerResponseEventArgs)));
			AddResponse(new TextLoggerResponse(strPrefix + "RST", XiLogBaseCommandFlags.ResetLogger, "Reset Logger", typeof(TextLoggerResponseEventArgs)));
		}

		protected TextLoggerResponse GetXiLogBaseResponse(XiLogBaseCommandFlags a_enFlag)
		{
			return m_objResponses[a_enFlag] as TextLoggerResponse;
		}

		protected bool SendCommand(string a_strCommand, string a_strDescription, XiLogBaseCommandFlags a_enCommandToWaitFor)
		{
			return SendCommand(a_strCommand, a_strDescription, a_enCommandToWaitFor, true);
		}

		/// <summary>The values of the last reply to a base command, or null when the logger did not answer.</summary>
		private string[] Query(string a_strCommand, string a_strDescription, XiLogBaseCommandFlags a_enFlag)
		{
			if (!SendCommand(a_strCommand, a_strDescription, a_enFlag))
			{
				return null;
			}
			TextLoggerResponseEventArgs objArgs = GetXiLogBaseResponse(a_enFlag).LastResponseEventArgs;
			return objArgs == null ? null : objArgs.Parameters;
		}

		public virtual bool SetMessageReceiveTime(TimeSpan a_tsReceiveTime, bool a_blnEnabled)
		{
			return SendCommand("MRT" + a_tsReceiveTime.ToString(@"hh\:mm") + "," + (a_blnEnabled ? "1" : "0"),
				"TX: Set Message Receive Time", XiLogBaseCommandFlags.MessageReceiveTime);
		}

		public void GetMessageReceiveTime(out TimeSpan a_tsReceiveTime, out bool a_blnEnabled)
		{
			string[] arValues = Query("MRT", "TX: Get Message Receive Time", XiLogBaseCommandFlags.MessageReceiveTime);
			a_tsReceiveTime = arValues != null && arValues.Length > 1 ? TimeSpan.Parse(arValues[0], CultureInfo.InvariantCulture) : TimeSpan.Zero;
			a_blnEnabled = arValues != null && arValues.Length > 1 && arValues[1] != "0";
		}

		public bool SetCommissioningMode(bool a_blnOn)
		{
			return SendCommand("COM" + (a_blnOn ? "1" : "0"), "TX: Set Commissioning Mode", XiLogBaseCommandFlags.CommissioningMode);
		}

		public bool GetCommissioningMode()
		{
			string[] arValues = Query("COM", "TX: Get Commissioning Mode", XiLogBaseCommandFlags.CommissioningMode);
			return arValues != null && arValues.Length > 0 && arValues[0] == "1";
		}

		protected bool WriteEEByte(LoggerEEMemoryLocations a_enLocation, byte a_bytValue)
		{
			return WriteEEString(a_enLocation, 3, a_bytValue.ToString(CultureInfo.InvariantCulture));
		}

		protected bool WriteEEString(LoggerEEMemoryLocations a_enLocation, int a_intLength, string a_strValue)
		{
			string strValue = a_strValue ?? "";
			if (strValue.Length > a_intLength)
			{
				strValue = strValue.Substring(0, a_intLength);
			}
			return SendCommand("EEW" + (int)a_enLocation + "," + strValue, "TX: Write EE memory", XiLogBaseCommandFlags.EEMemory);
		}

		protected byte ReadEEByte(LoggerEEMemoryLocations a_enLocation)
		{
			byte bytValue;
			byte.TryParse(ReadEEString(a_enLocation, 3), NumberStyles.Integer, CultureInfo.InvariantCulture, out bytValue);
			return bytValue;
		}

		protected string ReadEEString(LoggerEEMemoryLocations a_enLocation, int a_intLength)
		{
			string[] arValues = Query("EER" + (int)a_enLocation + "," + a_intLength, "TX: Read EE memory", XiLogBaseCommandFlags.EEMemory);
			return arValues == null || arValues.Length < 2 ? "" : string.Join(",", arValues, 1, arValues.Length - 1);
		}

		/// <summary>Resets the logger; a_intSecondsLeft is how long it takes to come back.</summary>
		protected bool ResetLogger(out int a_intSecondsLeft)
		{
			string[] arValues = Query("RST", "TX: Reset Logger", XiLogBaseCommandFlags.ResetLogger);
			a_intSecondsLeft = 0;
			return arValues != null && arValues.Length > 0
				&& int.TryParse(arValues[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out a_intSecondsLeft);
		}
	}
}
