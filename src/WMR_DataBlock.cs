using System;
using System.Collections;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// One logged day of a WMR channel: its header values (as sent by the logger) and the
	/// average flows of that day.
	/// </summary>
	public class WMR_DataBlock
	{
		#region Class variables
		private string			m_strEndTime				= "";
		private DateTime		m_dtEndDate					= DateTime.MinValue;
		private string			m_strMeterIndex				= "";
		private string			m_strDailyFlowTotal			= "";
		private string			m_strMinimumFlow			= "";
		private string			m_strAbsoluteMinimum		= "";
		private ArrayList		m_arAverageFlows			= new ArrayList();
		#endregion

		public WMR_DataBlock()
		{
		}

		#region Properties
		/// <summary>
		/// Time of the day's last reading, e.g. "00:00".
		/// </summary>
		public string EndTime
		{
			get
			{
				return(m_strEndTime);
			}
			set
			{
				m_strEndTime = value;
			}
		}

		/// <summary>
		/// Date of the day's last reading.
		/// </summary>
		public DateTime EndDate
		{
			get
			{
				return(m_dtEndDate);
			}
			set
			{
				m_dtEndDate = value;
			}
		}

		/// <summary>
		/// Meter index (total volume) at EndDate.
		/// </summary>
		public string MeterIndex
		{
			get
			{
				return(m_strMeterIndex);
			}
			set
			{
				m_strMeterIndex = value;
			}
		}

		public string DailyFlowTotal
		{
			get
			{
				return(m_strDailyFlowTotal);
			}
			set
			{
				m_strDailyFlowTotal = value;
			}
		}

		public string MinimumFlow
		{
			get
			{
				return(m_strMinimumFlow);
			}
			set
			{
				m_strMinimumFlow = value;
			}
		}

		public string AbsoluteMinimum
		{
			get
			{
				return(m_strAbsoluteMinimum);
			}
			set
			{
				m_strAbsoluteMinimum = value;
			}
		}

		/// <summary>
		/// ArrayList of the day's average flows (double).
		/// </summary>
		public ArrayList AverageFlows
		{
			get
			{
				return(m_arAverageFlows);
			}
			set
			{
				m_arAverageFlows = value;
			}
		}
		#endregion
	}
}
