/*
 * Holds the basic operating parameters decoded from a text reply. The constructor passes the
 * received reply to the base class; ParseResponse then copies its argument's Parameters array into
 * the seven properties by position, and Clear returns them to their field defaults, so calling
 * Clear before a parse gives empty values for any parameters a shorter reply leaves out.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using System.Globalization;
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	/// <summary>
	/// Basic operating parameters (&amp;SETUP), read in reply order: site A, meter A, site B,
	/// meter B, host number, mobile number and credit.
	/// </summary>
	public class BasicOperatingParametersResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		/// <summary>
		/// Defaults are empty strings and zero, never null, and Clear restores exactly these
		/// values.
		/// </summary>
		private string		m_strSiteNameA				= "";
		private string		m_strMeterNumberA			= "";
		private string		m_strSiteNameB				= "";
		private string		m_strMeterNumberB			= "";
		private string		m_strHostNumber				= "";
		private string		m_strMobileNumber			= "";
		private int			m_intCredit					= 0;


		public BasicOperatingParametersResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}


		public string SiteNameA
		{
			get
			{
				return(m_strSiteNameA);
			}
			set
			{
				m_strSiteNameA = value;
			}
		}

		public string MeterNumberA
		{
			get
			{
				return(m_strMeterNumberA);
			}
			set
			{
				m_strMeterNumberA = value;
			}
		}

		public string SiteNameB
		{
			get
			{
				return(m_strSiteNameB);
			}
			set
			{
				m_strSiteNameB = value;
			}
		}

		public string MeterNumberB
		{
			get
			{
				return(m_strMeterNumberB);
			}
			set
			{
				m_strMeterNumberB = value;
			}
		}

		public string HostNumber
		{
			get
			{
				return(m_strHostNumber);
			}
			set
			{
				m_strHostNumber = value;
			}
		}

		public string MobileNumber
		{
			get
			{
				return(m_strMobileNumber);
			}
			set
			{
				m_strMobileNumber = value;
			}
		}

		public int Credit
		{
			get
			{
				return(m_intCredit);
			}
			set
			{
				m_intCredit = value;
			}
		}


		#region Implementation of ILoggerResponseEventArgs
		/// <summary>
		/// Fields are filled in reply order and parsing stops at the first missing parameter; only
		/// an empty reply throws.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			// The result is true on every path that returns; a failed parse shows only as an
			// exception.
			bool blnReturn = true;
			int index = 0;
			// The parameters come from the argument, not from this object; an argument of another
			// type makes objResponse null and the next line throws a NullReferenceException.
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			string[] arParameters = objResponse.Parameters;

			if (arParameters.Length <= index)
			{
				throw new TextLoggerException(objResponse.SiteDesc, 
					WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
			}
			this.SiteNameA = arParameters[index++];

			// Each later check returns true without touching the remaining properties, so they
			// keep earlier values; for example a reply of three parameters sets SiteNameA,
			// MeterNumberA and SiteNameB and leaves MeterNumberB, HostNumber, MobileNumber and
			// Credit as they were.
			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.MeterNumberA = arParameters[index++];

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.SiteNameB = arParameters[index++];

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.MeterNumberB = arParameters[index++];

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.HostNumber = arParameters[index++];

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			this.MobileNumber = arParameters[index++];

			if (arParameters.Length <= index)
			{
				return(blnReturn);
			}
			// A non-numeric credit throws a FormatException.
			this.Credit = Convert.ToInt32(arParameters[index], CultureInfo.InvariantCulture);

			// Credit is the seventh and last value read, so any extra parameters are ignored; a
			// number beyond the Int32 range throws an OverflowException.
			return(blnReturn);
		}

		/// <summary>
		/// Resets the strings to empty and the credit to zero.
		/// </summary>
		void ILoggerResponseEventArgs.Clear()
		{
			this.SiteNameA = this.MeterNumberA = this.SiteNameB = this.MeterNumberB
				= this.HostNumber = this.MobileNumber = "";
			this.Credit = 0;
		}
		#endregion
	}
}
