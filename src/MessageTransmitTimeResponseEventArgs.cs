/*
 * Holds three text fields, Time, Period and Day, copied without conversion from a message transmit
 * time reply. ParseResponse fills them and Clear empties them.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	public class MessageTransmitTimeResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private string		m_strTime						= "";
		private string		m_strPeriod						= "";
		private string		m_strDay						= "";


		public MessageTransmitTimeResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}

		public string Time
		{
			get
			{
				return(m_strTime);
			}
			set
			{
				m_strTime = value;
			}
		}

		public string Period
		{
			get
			{
				return(m_strPeriod);
			}
			set
			{
				m_strPeriod = value;
			}
		}

		public string Day
		{
			get
			{
				return(m_strDay);
			}
			set
			{
				m_strDay = value;
			}
		}

		#region Implementation of ILoggerResponseEventArgs
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			// Only the time is required; period and day are read when present. A one-parameter
			// reply therefore leaves Period and Day with whatever they held before, which is empty
			// after Clear or construction. An empty reply throws TextLoggerException with the site
			// and the raw text.
			if (objResponse.Parameters.Length > 0)
			{
				this.Time = objResponse.Parameters[0];
				if (objResponse.Parameters.Length > 1)
				{
					this.Period = objResponse.Parameters[1];

					if (objResponse.Parameters.Length > 2)
					{
						this.Day = objResponse.Parameters[2];
					}

				}
			}
			else
			{
				throw new TextLoggerException(objResponse.SiteDesc, 
					WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
			}
			
			return (blnReturn);
		}

		void ILoggerResponseEventArgs.Clear()
		{
			this.Period = this.Day = this.Time = "";
		}
		#endregion
	}
}
