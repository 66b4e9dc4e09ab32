using System;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Sensor type of a WMR logger, as reported in the channel configuration.
	/// </summary>
	public class WmrSensorType
	{
		public enum SensorEnum
		{
			/// <summary>
			/// Digital inputs only: no flow channel to download.
			/// </summary>
			Digital	= 0,
			/// <summary>
			/// Flow on both channels; channel B is logged as a virtual site.
			/// </summary>
			Both	= 12
		}
	}
}
