/*
 * Holds a GSM sync flag and an integer offset parsed from a reply with at least two parameters.
 * The properties are read-only and change only through ParseResponse and Clear.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	public class GSMTimeSyncResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private bool				m_blnGSMSync				= false;
		private int					m_intOffset					= 0;


		public GSMTimeSyncResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}

		public bool GSMSync
		{
			get
			{
				return(m_blnGSMSync);
			}
		}

		public int Offset
		{
			get
			{
				return(m_intOffset);
			}
		}

		#region Implementation of ILoggerResponseEventArgs
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			// Fewer than two parameters is a format error. The first parameter is an integer flag
			// where any non-zero value gives true, and the second is the offset.
			if (objResponse.Parameters.Length > 1)
			{
				this.m_blnGSMSync = Convert.ToBoolean(Convert.ToInt32(Parameters[0]));
				this.m_intOffset = Convert.ToInt32(Parameters[1]);

				return(blnReturn);
			}
			else
			{
				throw new TextLoggerException(objResponse.SiteDesc, 
					WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
			}
		}

		void ILoggerResponseEventArgs.Clear()
		{
			m_blnGSMSync = false;
			m_intOffset = 0;
		}
		#endregion

	}
}
