/*
 * Parses a download reply into a channel index and a list of per-day data blocks. ParseResponse
 * walks the parameters once, building a WMR_DataBlock for each header and adding the flow averages
 * that follow it. The bStart and OneDayDataBlock fields hold that state between loop passes, and
 * Clear resets them.
 */
using System;
using System.Collections;
using System.Globalization;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.Wmr
{

	public class DownloadDataResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		public string ChannelIndex
		{
			get
			{
				return(m_strChannelIndex);
			}
			set
			{
				m_strChannelIndex = value;
			}
		}

		/// <summary>
		/// ArrayList of WMR_DataBlock
		/// </summary>
		public ArrayList DataBlock
		{
			get
			{
				return(m_arDataBlock);
			}
			set
			{
				m_arDataBlock = value;
			}
		}

		private string						m_strChannelIndex				= "";
		private ArrayList					m_arDataBlock					= null;
		WMR_DataBlock						OneDayDataBlock					= new WMR_DataBlock();
		/// <summary>
		/// True when the next parameter starts a block header.
		/// </summary>
		bool								bStart							= true;

		public DownloadDataResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}

		#region Implementation of ILoggerResponseEventArgs
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnRet = false;
			
			m_arDataBlock = new ArrayList();

			try
			{
				TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

				if (objResponse.Parameters.Length > 0)
				{
					this.ChannelIndex = objResponse.Parameters[0];

					if (objResponse.Parameters.Length > 1)
					{
						// A header is six values: end time, end date as day/month/two-digit year,
						// meter index, daily total, minimum flow and absolute minimum, after which
						// i sits on the first average. The block closes when the next parameter
						// contains a colon, which is read as the next end time, or at the end of
						// the list. For example, ["1","08:00",date,a,b,c,d,"1.5","2.5","09:00"...]
						// gives channel "1" and a block with averages 1.5 and 2.5.
						for(int i=1; i < objResponse.Parameters.Length; i++)
						{
							if(bStart)
							{
								OneDayDataBlock = new WMR_DataBlock();
								OneDayDataBlock.EndTime			= objResponse.Parameters[i++];
								OneDayDataBlock.EndDate		= DateTime.ParseExact(objResponse.Parameters[i++], "dd/MM/yy", CultureInfo.InvariantCulture);
								OneDayDataBlock.MeterIndex		= objResponse.Parameters[i++];
								OneDayDataBlock.DailyFlowTotal	= objResponse.Parameters[i++];
								OneDayDataBlock.MinimumFlow		= objResponse.Parameters[i++];
								OneDayDataBlock.AbsoluteMinimum	= objResponse.Parameters[i++];
								bStart = false;
							}
							// True is returned only when a flow average sits at parameter index
							// 100; otherwise the result is false.
							if(i == 100) 
							{
								Console.WriteLine("***100th Index Value***");
								blnRet = true;
							}
							OneDayDataBlock.AverageFlows.Add(
								TextLogger.EnglishDoubleParse( objResponse.Parameters[i], false));

							if(i+1 < objResponse.Parameters.Length)
							{
								if(objResponse.Parameters[i+1].IndexOf(":")>-1)
								{
									bStart = true;
									m_arDataBlock.Add(OneDayDataBlock);
								}
							}
							else
							{
								bStart = true;
								m_arDataBlock.Add(OneDayDataBlock);
							}
						}
					}
				}
				else
				{
					throw new Exception(WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"));
				}
				
			}
			catch(Exception objError)
			{
				// Every failure, including the empty-reply format error, is rethrown wrapped in
				// this exception.
				throw new Exception(WmrLogger.resourceManager.GetString("srErrorReadingData"), objError);
			}

			return(blnRet);
		}
		
		void ILoggerResponseEventArgs.Clear()
		{
			m_strChannelIndex = "";
			OneDayDataBlock = null;
			m_arDataBlock = null;
			bStart = true;
		}

		#endregion
	}
}
