namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using System.Globalization;
	using Valmebex.Logger;
	using Valmebex.Logger.Text;
	using Valmebex.Logger.XiLog.Wmr.DB;

	/// <summary>
	/// Builds the WMR command strings, without the transmit prefix and terminator.
	/// </summary>
	public class WmrLoggerCommandBuilder : TextLoggerCommandBuilder
	{
		private const string	SEPARATOR		= ",";

		/// <summary>
		/// ctor
		/// </summary>
		public WmrLoggerCommandBuilder(WmrLogger a_objWmrLogger)
		{
		}

		#region ClearLoggedData
		public string SetClearLoggedData()
		{
			return("CLD");
		}
		#endregion

		#region RequestImmediateTransmission
		/// <summary>
		/// Immediate transmission of the latest day of channel A.
		/// </summary>
		public string SetRequestImmediateTransmission()
		{
			return("CTVA");
		}

		/// <summary>
		/// Channel "A" with a date ("dd/MM/yy") gives CRD&lt;yyMMdd&gt;; otherwise CTV&lt;channel&gt;.
		/// </summary>
		public string SetRequestImmediateTransmission(string a_strChannel, string a_strRequestDate)
		{
			string strChannel = (a_strChannel == null) ? "" : a_strChannel.ToUpper(CultureInfo.InvariantCulture);

			if (strChannel == "A" && a_strRequestDate != null && a_strRequestDate.Length > 0)
			{
				DateTime dtRequestDate = DateTime.ParseExact(a_strRequestDate, "dd/MM/yy", CultureInfo.InvariantCulture);
				return("CRD" + dtRequestDate.ToString("yyMMdd", CultureInfo.InvariantCulture));
			}
			return("CTV" + strChannel);
		}
		#endregion

		#region AutoTimeDateSynch
		/// <summary>
		/// CTD + now (yyMMddHHmmss) + offset in quarter hours + enable flag + sync now flag + chk,
		/// where chk (two hex digits) makes the sum of the characters after "CTD" 0 modulo 256.
		/// </summary>
		public string SetAutoTimeDateSynch(bool a_blnSynchEnable, string a_strGSMOffsetQuarterHours, bool a_blnSyncNow)
		{
			string strBody = DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture)
				+ a_strGSMOffsetQuarterHours
				+ ConvertToString(a_blnSynchEnable)
				+ ConvertToString(a_blnSyncNow);

			int intSum = 0;
			foreach (char chr in strBody)
			{
				intSum += chr;
			}
			int intCheck = (256 - (intSum % 256)) % 256;

			return("CTD" + strBody + intCheck.ToString("X2", CultureInfo.InvariantCulture));
		}

		public string GetAutoTimeDateSynch()
		{
			return("TSYNC");
		}
		#endregion

		#region BasicOperatingParameters
		/// <summary>
		/// Returns "" when a_blnCheckValues is set and none of the basic parameters was modified.
		/// </summary>
		public string SetReadBasicOperatingParams(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			if (a_blnCheckValues &&
				!XiLogWmrPropertyChecker.SendBasicOperatingParameters(a_objWmrLoggerConfig.GetModifiedProperties()))
			{
				return("");
			}

			return("SETUP" + a_objWmrLoggerConfig.SiteName
				+ SEPARATOR + a_objWmrLoggerConfig.MeterNumberA
				+ SEPARATOR + a_objWmrLoggerConfig.VirtualSiteName
				+ SEPARATOR + a_objWmrLoggerConfig.MeterNumberB
				+ SEPARATOR + a_objWmrLoggerConfig.HostNumber
				+ SEPARATOR + a_objWmrLoggerConfig.AlarmNumber);
		}

		public string QueryBasicOperatingParamatersCommand()
		{
			return("SETUP");
		}
		#endregion

		#region ChannelConfigurationDigital
		/// <summary>
		/// Returns "" when a_blnCheckValues is set and neither the logger nor its two channels had a
		/// modified channel configuration value.
		/// </summary>
		public string SetChannelConfigurationDigital(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			XiLogWMRChannelConfig objChannelA = (XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[0];
			XiLogWMRChannelConfig objChannelB = (XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[1];

			if (a_blnCheckValues &&
				!XiLogWmrPropertyChecker.SendChannelConfigurationDigital(a_objWmrLoggerConfig.GetModifiedProperties(),
					objChannelA.GetModifiedProperties(), objChannelB.GetModifiedProperties()))
			{
				return("");
			}

			TimeSpan tsMinFlowRateWindow = new TimeSpan(a_objWmrLoggerConfig.MinFlowRateWindow.Hour,
				a_objWmrLoggerConfig.MinFlowRateWindow.Minute, 0);

			return("CCD" + ConvertToString(a_objWmrLoggerConfig.FlowTotalUnits)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.SMSReportFlag)
				+ SEPARATOR + ConvertToString(tsMinFlowRateWindow, "HH:mm")
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.ReportType)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.FlowRateUnits)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.SensorType)
				+ SEPARATOR + objChannelA.PIR.ToString(CultureInfo.InvariantCulture)
				+ SEPARATOR + objChannelB.PIR.ToString(CultureInfo.InvariantCulture)
				+ SEPARATOR + ConvertToString(objChannelA.FlashFire)
				+ SEPARATOR + ConvertToString(objChannelB.FlashFire)
				+ SEPARATOR + ConvertToString(objChannelA.FRM)
				+ SEPARATOR + ConvertToString(objChannelB.FRM));
		}

		public string QueryChannelConfigurationDigital()
		{
			return("CCD");
		}
		#endregion

		#region DigitalEventTrigger
		/// <summary>
		/// Returns "" when a_blnCheckValues is set and no alarm value or flag was modified.
		/// </summary>
		public string SetDigitalEventTriggerCommand(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			if (a_blnCheckValues &&
				!XiLogWmrPropertyChecker.SendEventTriggerDigital(a_objWmrLoggerConfig.GetModifiedProperties()))
			{
				return("");
			}

			return("ETD" + a_objWmrLoggerConfig.HighAlarmA.ToString(CultureInfo.InvariantCulture)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.EnableHighAlarmA)
				+ SEPARATOR + a_objWmrLoggerConfig.LowAlarmA.ToString(CultureInfo.InvariantCulture)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.EnableLowAlarmA)
				+ SEPARATOR + a_objWmrLoggerConfig.HighAlarmB.ToString(CultureInfo.InvariantCulture)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.EnableHighAlarmB)
				+ SEPARATOR + a_objWmrLoggerConfig.LowAlarmB.ToString(CultureInfo.InvariantCulture)
				+ SEPARATOR + ConvertToString(a_objWmrLoggerConfig.EnableLowAlarmB));
		}

		public string QueryDigitalEventTriggerCommand()
		{
			return("ETD");
		}
		#endregion

		#region DirectModem
		/// <summary>
		/// The text is sent unchanged.
		/// </summary>
		public string SetDirectModemCommand(string a_strCommand)
		{
			return(a_strCommand);
		}
		#endregion

		#region FlowIndex
		/// <summary>
		/// Returns "" when a_blnCheckValues is set and channel A's flow index was not modified.
		/// </summary>
		public string SetReadFlowIndexA(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			return(SetReadFlowIndex("FIA", (XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[0], a_blnCheckValues));
		}

		/// <summary>
		/// Returns "" when a_blnCheckValues is set and channel B's flow index was not modified.
		/// </summary>
		public string SetReadFlowIndexB(XiLogWMRLoggerConfig a_objWmrLoggerConfig, bool a_blnCheckValues)
		{
			return(SetReadFlowIndex("FIB", (XiLogWMRChannelConfig)a_objWmrLoggerConfig.Channels[1], a_blnCheckValues));
		}

		private string SetReadFlowIndex(string a_strCommand, XiLogWMRChannelConfig a_objChannelConfig, bool a_blnCheckValues)
		{
			if (a_blnCheckValues &&
				!XiLogWmrPropertyChecker.SendFlowIndex(a_objChannelConfig.GetModifiedProperties()))
			{
				return("");
			}

			return(a_strCommand + a_objChannelConfig.MeterFlowIndex.ToString(CultureInfo.InvariantCulture));
		}

		public string QueryFlowIndexACommand()
		{
			return("FIA");
		}

		public string QueryFlowIndexBCommand()
		{
			return("FIB");
		}
		#endregion

		#region MessageReceiveTime
		/// <summary>
		/// An empty value leaves that setting unchanged.
		/// </summary>
		public string SetMessageReceiveTimeCommand(string a_strTime, string a_strEnable)
		{
			return("MRT" + a_strTime + SEPARATOR + a_strEnable);
		}
		#endregion

		#region MessageTransmitTime
		/// <summary>
		/// An empty value leaves that setting unchanged.
		/// </summary>
		public string SetMessageTransmitTimeCommand(string a_strTime, string a_strPeriod, string a_strDateInMonth)
		{
			return("MTT" + a_strTime + SEPARATOR + a_strPeriod + SEPARATOR + a_strDateInMonth);
		}

		public string SetMessageTransmitTimeCommand(TimeSpan a_tsTime, TransmitPeriod.MessageTransmitTimePeriod a_enPeriod, int a_intStartDate)
		{
			return(SetMessageTransmitTimeCommand(ConvertToString(a_tsTime, "HH:mm"),
				ConvertToString((int)a_enPeriod),
				ConvertToString(a_intStartDate)));
		}

		public string QueryMessageTransmitTimeCommand()
		{
			return("MTT");
		}
		#endregion

		#region HardwareLine
		public string SetHardwareLineToggle(string a_strPort, int a_intBit)
		{
			return("TOGGLE" + a_strPort + SEPARATOR + ConvertToString(a_intBit));
		}
		#endregion

		#region DownloadData
		/// <summary>
		/// Dates are sent as dd/MM/yy.
		/// </summary>
		public string SetDownloadData(string a_strChannel, DateTime a_dtStart, DateTime a_dtEnd)
		{
			return("DDF" + a_strChannel
				+ SEPARATOR + a_dtStart.ToString("dd/MM/yy", CultureInfo.InvariantCulture)
				+ SEPARATOR + a_dtEnd.ToString("dd/MM/yy", CultureInfo.InvariantCulture));
		}
		#endregion

		#region TestMessage
		public string QueryTestMessageCommand()
		{
			return("TEST");
		}
		#endregion
	}
}
