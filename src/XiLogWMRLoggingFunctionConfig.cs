using System;
using PrimeWorks.CommonData;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// One logging function of a WMR channel: what is logged, in which units and how often.
	/// </summary>
	public class XiLogWMRLoggingFunctionConfig
	{
		#region Class variables
		private ReadingsType			m_objReadingsType			= null;
		private DataUnitsType			m_objDataUnits				= null;
		private TimeSpan				m_tsDataInterval			= TimeSpan.Zero;
		#endregion

		public XiLogWMRLoggingFunctionConfig(XiLogWMRChannelConfig a_objChannel)
		{
		}

		#region Properties
		public ReadingsType ReadingsType
		{
			get
			{
				return(m_objReadingsType);
			}
			set
			{
				m_objReadingsType = value;
			}
		}

		public DataUnitsType DataUnits
		{
			get
			{
				return(m_objDataUnits);
			}
			set
			{
				m_objDataUnits = value;
			}
		}

		/// <summary>
		/// Time between two logged values.
		/// </summary>
		public TimeSpan DataInterval
		{
			get
			{
				return(m_tsDataInterval);
			}
			set
			{
				m_tsDataInterval = value;
			}
		}
		#endregion
	}
}
