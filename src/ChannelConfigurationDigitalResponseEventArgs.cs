/*
 * Decodes the digital channel configuration reply into twelve typed values. The constructor hands
 * the received reply to the base class; ParseResponse reads the Parameters of its argument by
 * position and converts each with the invariant culture into an int, bool or float, or keeps the
 * window as text, while Clear returns every value to its field default. Parsing writes only the
 * values present in the reply, so a caller that reuses an instance should call Clear first to
 * avoid mixing two replies.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using System.Globalization;
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	/// <summary>
	/// Digital channel configuration (&amp;CCD), read in reply order: flow total units, SMS report
	/// flag, minimum flow rate window, report type, flow rate units, sensor type, then PIR,
	/// flash fire and FRM for channels A and B.
	/// </summary>
	public class ChannelConfigurationDigitalResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		/// <summary>
		/// Channel values come in A and B pairs; PIR is a float here, while XiLogWMRChannelConfig
		/// keeps PIR as a double.
		/// </summary>
		private int			m_intFlowTotalUnits			= 0;
		private bool		m_blnSMSReportFlag			= false;
		private string		m_strMinFlowRateWindow		= "";
		private int			m_intReportType				= 0;
		private int			m_intFlowRateUnits			= 0;
		private int			m_intSensorType				= 0;
		private float		m_fltPIR_A					= 0;
		private float		m_fltPIR_B					= 0;
		private int			m_intFlashFire_A			= 0;
		private int			m_intFlashFire_B			= 0;
		private int			m_intFRM_A					= 0;
		private int			m_intFRM_B					= 0;


		public ChannelConfigurationDigitalResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}


		public int FlowTotalUnits
		{
			get
			{
				return(m_intFlowTotalUnits);
			}
			set
			{
				m_intFlowTotalUnits = value;
			}
		}

		public bool SMSReportFlag
		{
			get
			{
				return(m_blnSMSReportFlag);
			}
			set
			{
				m_blnSMSReportFlag = value;
			}
		}

		/// <summary>
		/// The window as sent by the device (HH:mm).
		/// </summary>
		public string MinFlowRateWindow
		{
			get
			{
				return(m_strMinFlowRateWindow);
			}
			set
			{
				m_strMinFlowRateWindow = value;
			}
		}

		public int ReportType
		{
			get
			{
				return(m_intReportType);
			}
			set
			{
				m_intReportType = value;
			}
		}

		public int FlowRateUnits
		{
			get
			{
				return(m_intFlowRateUnits);
			}
			set
			{
				m_intFlowRateUnits = value;
			}
		}

		public int SensorType
		{
			get
			{
				return(m_intSensorType);
			}
			set
			{
				m_intSensorType = value;
			}
		}

		public float PIR_A
		{
			get
			{
				return(m_fltPIR_A);
			}
			set
			{
				m_fltPIR_A = value;
			}
		}

		public float PIR_B
		{
			get
			{
				return(m_fltPIR_B);
			}
			set
			{
				m_fltPIR_B = value;
			}
		}

		public int FlashFire_A
		{
			get
			{
				return(m_intFlashFire_A);
			}
			set
			{
				m_intFlashFire_A = value;
			}
		}

		public int FlashFire_B
		{
			get
			{
				return(m_intFlashFire_B);
			}
			set
			{
				m_intFlashFire_B = value;
			}
		}

		public int FRM_A
		{
			get
			{
				return(m_intFRM_A);
			}
			set
			{
				m_intFRM_A = value;
			}
		}

		public int FRM_B
		{
			get
			{
				return(m_intFRM_B);
			}
			set
			{
				m_intFRM_B = value;
			}
		}

		#region Implementation of ILoggerResponseEventArgs
		/// <summary>
		/// Fields are filled in reply order and parsing stops at the first missing parameter; only
		/// an empty reply throws. Non-numeric values throw a FormatException.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			int index = 0;
			// An argument that is not a TextLoggerResponseEventArgs makes objResponse null, so
			// reading Parameters throws a NullReferenceException.
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			string[] arParameters = objResponse.Parameters;

			if (arParameters.Length <= index)
			{
				throw new TextLoggerException(objResponse.SiteDesc, 
					WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
			}
			// Every integer goes through Convert.ToInt32 with the invariant culture: "4" gives 4,
			// "-1" gives -1, and a number outside the Int32 range throws an OverflowException.
			this.FlowTotalUnits = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			// From here on a missing parameter ends parsing with true and leaves that value and
			// all later ones unchanged; for example a reply of six parameters fills values up to
			// SensorType and keeps the earlier PIR, flash fire and FRM values.
			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			// Any non-zero flag is true.
			this.SMSReportFlag = Convert.ToBoolean(Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture));

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			// The window is copied without checking its format, so a malformed time such as "6:3"
			// is stored as it is.
			this.MinFlowRateWindow = arParameters[index++];

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.ReportType = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.FlowRateUnits = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.SensorType = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			// PIR values are read as floats with the invariant culture, so the decimal separator
			// must be a point: "0.25" gives 0.25.
			this.PIR_A = Convert.ToSingle(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.PIR_B = Convert.ToSingle(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.FlashFire_A = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.FlashFire_B = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.FRM_A = Convert.ToInt32(arParameters[index++], CultureInfo.InvariantCulture);

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			// FRM_B is the twelfth and last value read; index is not advanced and any extra
			// parameters are ignored.
			this.FRM_B = Convert.ToInt32(arParameters[index], CultureInfo.InvariantCulture);

			return(blnReturn);
		}

		/// <summary>
		/// Resets every value to zero, false or empty.
		/// </summary>
		void ILoggerResponseEventArgs.Clear()
		{
			// The chained assignments give the four ints the same zero; together with the lines
			// below this matches the field initialisers, so a cleared instance holds the same
			// values as a new one.
			this.FlowTotalUnits = this.ReportType = this.FlowRateUnits = this.SensorType = 0;
			this.FlashFire_A = this.FlashFire_B = this.FRM_A = this.FRM_B = 0;
			this.PIR_A = this.PIR_B = 0;
			this.SMSReportFlag = false;
			this.MinFlowRateWindow = "";
		}
		#endregion
	}
}
