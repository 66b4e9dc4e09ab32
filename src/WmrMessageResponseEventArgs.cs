/*
 * Holds the nine values of a WMR message reply as strings: pulse counts, flow indexes and flow
 * rates for channels A and B, battery voltage, signal strength and site name. ParseResponse copies
 * them in that order from the reply's parameters without conversion, and Clear resets all nine to
 * empty.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	public class WmrMessageResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private string		m_strPulseCountA			= "";
		private string		m_strPulseCountB			= "";
		private string		m_strFlowIndexA				= "";
		private string		m_strFlowIndexB				= "";
		private string		m_strFlowRateA				= "";
		private string		m_strFlowRateB				= "";
		private string		m_strBatteryVoltage			= "";
		private string		m_strSignalStrength			= "";
		private string		m_strSiteName				= "";


		public WmrMessageResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}


		public string PulseCountA
		{
			get
			{
				return(m_strPulseCountA);
			}
			set
			{
				m_strPulseCountA = value;
			}
		}

		public string PulseCountB
		{
			get
			{
				return(m_strPulseCountB);
			}
			set
			{
				m_strPulseCountB = value;
			}
		}

		public string FlowIndexA
		{
			get
			{
				return(m_strFlowIndexA);
			}
			set
			{
				m_strFlowIndexA = value;
			}
		}

		public string FlowIndexB
		{
			get
			{
				return(m_strFlowIndexB);
			}
			set
			{
				m_strFlowIndexB = value;
			}
		}

		public string FlowRateA
		{
			get
			{
				return(m_strFlowRateA);
			}
			set
			{
				m_strFlowRateA = value;
			}
		}

		public string FlowRateB
		{
			get
			{
				return(m_strFlowRateB);
			}
			set
			{
				m_strFlowRateB = value;
			}
		}

		public string BatteryVoltage
		{
			get
			{
				return(m_strBatteryVoltage);
			}
			set
			{
				m_strBatteryVoltage = value;
			}
		}

		public string SignalStrength
		{
			get
			{
				return(m_strSignalStrength);
			}
			set
			{
				m_strSignalStrength = value;
			}
		}

		public string SiteName
		{
			get
			{
				return(m_strSiteName);
			}
			set
			{
				m_strSiteName = value;
			}
		}



		#region Implementation of ILoggerResponseEventArgs
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			// index moves forward one parameter per field, so each nested check asks whether the
			// next field is present.
			int index = 0;
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			// Only an empty reply is an error. A shorter reply stops at the first missing
			// parameter and leaves later fields unchanged. For example, four parameters set
			// PulseCountA, PulseCountB, FlowIndexA and FlowIndexB, while the rates, voltage,
			// signal and site name keep their previous values. Parameters past the ninth are
			// ignored.
			if (objResponse.Parameters.Length > index)
			{
				this.PulseCountA = objResponse.Parameters[index++];
				if (objResponse.Parameters.Length > index)
				{
					this.PulseCountB = objResponse.Parameters[index++];
					if (objResponse.Parameters.Length > index)
					{
						this.FlowIndexA = objResponse.Parameters[index++];
						if (objResponse.Parameters.Length > index)
						{
							this.FlowIndexB = objResponse.Parameters[index++];
							if (objResponse.Parameters.Length > index)
							{
								this.FlowRateA = objResponse.Parameters[index++];
								if (objResponse.Parameters.Length > index)
								{
									this.FlowRateB = objResponse.Parameters[index++];
									if (objResponse.Parameters.Length > index)
									{
										this.BatteryVoltage = objResponse.Parameters[index++];
										if (objResponse.Parameters.Length > index)
										{
											this.SignalStrength = objResponse.Parameters[index++];
											if (objResponse.Parameters.Length > index)
											{
												// The site name is the ninth field, at index 8;
												// index is not advanced because nothing is read
												// after it.
												this.SiteName = objResponse.Parameters[index];													
												
												return(blnReturn);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				throw new TextLoggerException(objResponse.SiteDesc, 
					WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
			}
			// Reached for any reply with one to eight parameters; the result is true on every path
			// that does not throw.
			return(blnReturn);
		}

		void ILoggerResponseEventArgs.Clear()
		{
			// The chain assigns empty text to all nine properties, the same as the field defaults.
			this.FlowRateB =this.FlowRateA = this.FlowIndexB = this.FlowIndexA = this.PulseCountB = this.PulseCountA 
				= this.SiteName = this.SignalStrength = this.BatteryVoltage = "";
		}
		#endregion
	}
}
