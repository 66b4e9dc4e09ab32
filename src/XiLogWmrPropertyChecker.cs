using System;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Tells from the modified property names of a configuration which settings groups
	/// (commands) need to be sent to the logger.
	/// </summary>
	public class XiLogWmrPropertyChecker
	{
		#region Property groups
		private static readonly string[] s_arBasicOperatingParameters = new string[]
			{ "SiteName", "MeterNumberA", "VirtualSiteName", "MeterNumberB", "HostNumber", "AlarmNumber" };

		private static readonly string[] s_arChannelConfigurationDigital = new string[]
			{ "FlowTotalUnits", "SMSReportFlag", "MinFlowRateWindow", "ReportType", "FlowRateUnits", "SensorType" };

		private static readonly string[] s_arChannelDigital = new string[]
			{ "PIR", "FlashFire", "FRM" };

		private static readonly string[] s_arMessageTransmitTime = new string[]
			{ "MessageTransmitTime", "Period", "Day" };

		private static readonly string[] s_arMessageReceiveTime = new string[]
			{ "MessageReceiveTime", "EnableSMSReceipt" };

		private static readonly string[] s_arEventTriggerDigital = new string[]
			{ "HighAlarmA", "LowAlarmA", "HighAlarmB", "LowAlarmB",
			  "EnableHighAlarmA", "EnableLowAlarmA", "EnableHighAlarmB", "EnableLowAlarmB" };

		private static readonly string[] s_arFlowIndex = new string[]
			{ "MeterFlowIndex" };
		#endregion

		private XiLogWmrPropertyChecker()
		{
		}

		#region Methods
		/// <summary>
		/// True when a basic operating parameter (SETUP) was modified.
		/// </summary>
		public static bool SendBasicOperatingParameters(string[] a_arModifiedProperties)
		{
			return(ContainsAny(a_arModifiedProperties, s_arBasicOperatingParameters));
		}

		/// <summary>
		/// True when a channel configuration digital (CCD) value of the logger or of either
		/// channel was modified.
		/// </summary>
		public static bool SendChannelConfigurationDigital(string[] a_arModifiedProperties,
			string[] a_arModifiedPropertiesChannelA,
			string[] a_arModifiedPropertiesChannelB)
		{
			return(ContainsAny(a_arModifiedProperties, s_arChannelConfigurationDigital) ||
				ContainsAny(a_arModifiedPropertiesChannelA, s_arChannelDigital) ||
				ContainsAny(a_arModifiedPropertiesChannelB, s_arChannelDigital));
		}

		/// <summary>
		/// True when the message transmit time, period or day was modified.
		/// </summary>
		public static bool SendMessageTransmitTime(string[] a_arModifiedProperties)
		{
			return(ContainsAny(a_arModifiedProperties, s_arMessageTransmitTime));
		}

		/// <summary>
		/// True when the message receive time or its enable flag was modified.
		/// </summary>
		public static bool SendMessageReceiveTime(string[] a_arModifiedProperties)
		{
			return(ContainsAny(a_arModifiedProperties, s_arMessageReceiveTime));
		}

		/// <summary>
		/// True when a digital event trigger (ETD) value was modified.
		/// </summary>
		public static bool SendEventTriggerDigital(string[] a_arModifiedProperties)
		{
			return(ContainsAny(a_arModifiedProperties, s_arEventTriggerDigital));
		}

		/// <summary>
		/// True when a channel's meter flow index was modified.
		/// </summary>
		public static bool SendFlowIndex(string[] a_arModifiedProperties)
		{
			return(ContainsAny(a_arModifiedProperties, s_arFlowIndex));
		}

		/// <summary>
		/// True when one of a_arNames is in a_arModifiedProperties, ignoring case.
		/// </summary>
		private static bool ContainsAny(string[] a_arModifiedProperties, string[] a_arNames)
		{
			if(a_arModifiedProperties == null)
			{
				return(false);
			}
			foreach(string strModified in a_arModifiedProperties)
			{
				foreach(string strName in a_arNames)
				{
					if(string.Equals(strModified, strName, StringComparison.OrdinalIgnoreCase))
					{
						return(true);
					}
				}
			}
			return(false);
		}
		#endregion
	}
}
