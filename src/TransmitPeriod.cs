using System;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Message transmit period of a WMR logger.
	/// </summary>
	public class TransmitPeriod
	{
		/// <summary>
		/// Unit of the transmit interval; the value is the device's period code.
		/// </summary>
		public enum MessageTransmitTimePeriod
		{
			Hours	= 0,
			Daily	= 1,
			Monthly	= 2
		}
	}
}
