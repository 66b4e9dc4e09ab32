/*
 * Reads a flow index reply, storing which channel it came from and the total volume it reports.
 * The reply's command picks the channel, FIA for 0 and FIB for 1, and its first parameter becomes
 * the total.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	/// <summary>
	/// Flow index response - FIA or FIB
	/// </summary>
	public class FlowIndexResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private long			m_lngTotalVolume =0;
		private int				m_intChannel	 =0;	// 0 = FIA, 1 = FIB

		public long TotalVolume
		{
			get
			{
				return(m_lngTotalVolume);
			}
			set
			{
				m_lngTotalVolume = value;
			}
		}

		public int Channel
		{
			get
			{
				return(m_intChannel);
			}
			set
			{
				m_intChannel = value;
			}
		}


		/// <summary>
		/// ctor
		/// </summary>
		public FlowIndexResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}

		#region Implementation of ILoggerResponseEventArgs
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
		
			// A command other than FIA or FIB matches no case, so neither property changes and
			// true is still returned.
			switch(objResponse.Command)
			{
				case "FIA":
					if (objResponse.Parameters.Length > 0)
					{
						this.Channel = 0;
						// Convert.ToInt64 throws on a non-integer or on a value outside the long
						// range, for example a decimal such as "12.5".
						this.TotalVolume = Convert.ToInt64(objResponse.Parameters[0]);
					}
					else
					{
						throw new TextLoggerException(objResponse.SiteDesc, 
							WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
					}
					break;
					
				case "FIB":
					if (objResponse.Parameters.Length > 0)
					{
						this.Channel = 1;
						this.TotalVolume = Convert.ToInt64(objResponse.Parameters[0]);
					}
					else
					{
						throw new TextLoggerException(objResponse.SiteDesc, 
							WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
					}
					break;

			}

			return(blnReturn);
		}
		
		void ILoggerResponseEventArgs.Clear()
		{
			// Only TotalVolume is reset; Channel keeps the value from the last parsed reply.
			this.TotalVolume = 0;
		}
		#endregion

	}
}
