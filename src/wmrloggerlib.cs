/*
 * Defines shared types: an event-argument class for progress-bar updates, delegate signatures that
 * each pair a sender with its own response argument type, and small enums for hardware lines,
 * ports, process results and progress actions. A progress update couples an enProgressType value,
 * which selects the action, with one string payload. That string is used for every progress type;
 * nothing here converts it to a number.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	#region ProgressBarUpdateEventArgs
	public class ProgressBarUpdateEventArgs : System.EventArgs	
	{
		private enProgressType m_enProgressType;
			   
		public enProgressType ProgressType
		{
			get{ return m_enProgressType;}
		}

		/// <summary>
		/// The empty-string initializer never lasts, because the only constructor overwrites it,
		/// and passing null leaves ProgressValue null.
		/// </summary>
		private string m_strProgString = "";
	
		public string ProgressValue
		{
			get{return m_strProgString;}
		}

		/// <summary>
		/// Both values are set only here, since the properties have no setters, so an instance
		/// cannot change after it is created.
		/// </summary>
		public ProgressBarUpdateEventArgs(enProgressType a_enProgressType,
			string a_strProgString)
		{
			m_enProgressType = a_enProgressType;
			m_strProgString = a_strProgString;
		}
	}
	#endregion
}

namespace Valmebex.Logger.XiLog.Wmr
{	
	#region AlarmResponseReceivedHandler
	/// <summary>
	/// Each handler delegate below has the same sender-plus-argument shape; only the argument type
	/// differs between them.
	/// </summary>
	public delegate void AlarmResponseReceivedHandler(
		object sender, AlarmResponseEventArgs e);
	#endregion

	#region BasicOperatingParametersResponseReceivedHandler
	public delegate void BasicOperatingParametersResponseReceivedHandler(
		object sender, BasicOperatingParametersResponseEventArgs e);
	#endregion

	#region BatteryFailVoltsResponseReceivedHandler
	public delegate void BatteryFailVoltsResponseReceivedHandler(
		object sender, BatteryFailVoltsResponseEventArgs e);
	#endregion
	
	#region ChannelConfigurationDigitalResponseReceivedHandler
	public delegate void ChannelConfigurationDigitalResponseReceivedHandler(
		object sender, ChannelConfigurationDigitalResponseEventArgs e);
	#endregion

	#region ClearLoggedDataResponseReceivedHandler
	public delegate void ClearLoggedDataResponseReceivedHandler(
		object sender, ClearLoggedDataResponseEventArgs e);
	#endregion

	#region DigitalEventTriggerResponseReceivedHandler
	public delegate void DigitalEventTriggerResponseReceivedHandler(
		object sender, DigitalEventTriggerResponseEventArgs e);
	#endregion

	#region DownloadDataResponseReceivedHandler
	public delegate void DownloadDataResponseReceivedHandler(
		object sender, DownloadDataResponseEventArgs e);
	#endregion 

	#region FlowIndexResponseReceivedHandler
	public delegate void FlowIndexResponseReceivedHandler(
		object sender, FlowIndexResponseEventArgs e);
	#endregion	

	#region GSMTimeSyncResponseReceivedHandler
	public delegate void GSMTimeSyncResponseReceivedHandler(
		object sender, GSMTimeSyncResponseEventArgs e);
	#endregion
	
	#region HardwareLineEnum
	public enum HardwareLineEnum
	{
		High,
		Low
	}
	#endregion

	#region HardwareLineResponseReceivedHandler
	public delegate void HardwareLineResponseReceivedHandler(
		object sender, HardwareLineResponseEventArgs e);
	#endregion
	
	#region HardwarePortEnum
	public enum HardwarePortEnum
	{
		A, B, C, D, E
	}
	#endregion

	#region MessageTransmitTimeResponseReceivedHandler
	public delegate void MessageTransmitTimeResponseReceivedHandler(
		object sender, MessageTransmitTimeResponseEventArgs e);
	#endregion
		
	#region WMRProcessResponse
	/// <summary>
	/// The explicit numbers keep ConnectionFailed at 0, so a default or zeroed value reads as a
	/// failure, not a success.
	/// </summary>
	public enum WMRProcessResponse
	{
		ConnectionFailed = 0,
		Success = 1
	}
	#endregion

	#region WmrMessageResponseReceivedEventHandler
	public delegate void WmrMessageResponseReceivedEventHandler(
		object sender, WmrMessageResponseEventArgs e);
	#endregion

	#region _10BitWMRMessageResponseReceivedHandler
	public delegate void _10BitWMRMessageResponseReceivedHandler(
		object sender, _10BitWMRMessageResponseEventArgs e);
	#endregion

	#region enProgressType
	/// <summary>
	/// to indicate type of progress of the main form progress bar.
	/// </summary>
	public enum enProgressType
	{
		/// <summary>
		/// Because it is 0, PROGRESS_SETTEXT is the value that an unassigned enProgressType field
		/// holds.
		/// </summary>
		PROGRESS_SETTEXT	= 0,
		PROGRESS_SETVALUE = 1,
		PROGRESS_SETMAX = 2,
		PROGRESS_PERFORMSTEP = 3,
		PROGRESS_CLEAR = 4
	}
	#endregion
}
