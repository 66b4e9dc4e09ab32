/*
 * Holds the trigger settings for two channels, A and B, each with a high threshold, a low
 * threshold and an on/off flag for each, as read from a text logger reply. ParseResponse fills the
 * eight properties from the reply's parameters in a fixed order. Clear sets them back to zero and
 * false so the object can take the next reply.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using System.Globalization;
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	public class DigitalEventTriggerResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private float				m_fltHighThresholdA			= 0;
		private bool				m_blnHighAEnabled			= false;
		private float				m_fltLowThresholdA			= 0;
		private bool				m_blnLowAEnabled			= false;
		private float				m_fltHighThresholdB			= 0;
		private bool				m_blnHighBEnabled			= false;
		private float				m_fltLowThresholdB			= 0;
		private bool				m_blnLowBEnabled			= false;

		public DigitalEventTriggerResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}

		public float HighThresholdA
		{
			get
			{
				return(m_fltHighThresholdA);
			}
			set
			{
				m_fltHighThresholdA = value;
			}
		}

		public bool HighAEnabled
		{
			get
			{
				return(m_blnHighAEnabled);
			}
			set
			{
				m_blnHighAEnabled = value;
			}
		}

		public float LowThresholdA
		{
			get
			{
				return(m_fltLowThresholdA);
			}
			set
			{
				m_fltLowThresholdA = value;
			}
		}

		public bool LowAEnabled
		{
			get
			{
				return(m_blnLowAEnabled);
			}
			set
			{
				m_blnLowAEnabled = value;
			}
		}

		public float HighThresholdB
		{
			get
			{
				return(m_fltHighThresholdB);
			}
			set
			{
				m_fltHighThresholdB = value;
			}
		}

		public bool HighBEnabled
		{
			get
			{
				return(m_blnHighBEnabled);
			}
			set
			{
				m_blnHighBEnabled = value;
			}
		}

		public float LowThresholdB
		{
			get
			{
				return(m_fltLowThresholdB);
			}
			set
			{
				m_fltLowThresholdB = value;
			}
		}

		public bool LowBEnabled
		{
			get
			{
				return(m_blnLowBEnabled);
			}
			set
			{
				m_blnLowBEnabled = value;
			}
		}

		#region Implementation of ILoggerResponseEventArgs
		/// <summary>
		/// Parameters are read in the order high A, its flag, low A, its flag, high B, its flag,
		/// low B, its flag. Each step runs only when the one before it exists, so a short reply
		/// fills the leading properties and leaves the rest as they were. For example, three
		/// parameters set HighThresholdA, HighAEnabled and LowThresholdA and stop. The method
		/// returns true whenever it does not throw, whether or not all eight values came.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(Valmebex.Logger.LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			// An empty parameter list is the only case treated as a bad format; it raises
			// TextLoggerException with the site and the raw reply text.
			if (objResponse.Parameters.Length > 0)
			{
				// Thresholds arrive with a decimal point, whatever the machine's culture.
				this.HighThresholdA = Convert.ToSingle(objResponse.Parameters[0], CultureInfo.InvariantCulture);

				if (objResponse.Parameters.Length > 1)
				{
					// Flags come as integers: "0" gives false and any other integer, such as "1"
					// or "2", gives true; a non-numeric value throws from Convert.ToInt32.
					this.HighAEnabled = Convert.ToBoolean(Convert.ToInt32(objResponse.Parameters[1]));
					
					if (objResponse.Parameters.Length > 2)
					{
						this.LowThresholdA = Convert.ToSingle(objResponse.Parameters[2], CultureInfo.InvariantCulture);

						if (objResponse.Parameters.Length > 3)
						{
							this.LowAEnabled = Convert.ToBoolean(Convert.ToInt32(objResponse.Parameters[3]));

							if (objResponse.Parameters.Length > 4)
							{
								this.HighThresholdB = Convert.ToSingle(objResponse.Parameters[4], CultureInfo.InvariantCulture);

								if (objResponse.Parameters.Length > 5)
								{
									this.HighBEnabled = Convert.ToBoolean(Convert.ToInt32(objResponse.Parameters[5]));

									if (objResponse.Parameters.Length > 6)
									{
										this.LowThresholdB = Convert.ToSingle(objResponse.Parameters[6], CultureInfo.InvariantCulture);

										if (objResponse.Parameters.Length > 7)
										{
											this.LowBEnabled = Convert.ToBoolean(Convert.ToInt32(objResponse.Parameters[7]));
											
											return blnReturn;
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

			return blnReturn;
		}

		void ILoggerResponseEventArgs.Clear()
		{
			// The chained assignments set all four thresholds to zero and, on the next line, all
			// four flags to false, matching the field defaults.
			this.LowThresholdB = this.LowThresholdA = this.HighThresholdA = this.HighThresholdB = 0;
			this.LowBEnabled = this.LowAEnabled = this.HighAEnabled = this.HighBEnabled = false;
		}
		#endregion
	}
}
