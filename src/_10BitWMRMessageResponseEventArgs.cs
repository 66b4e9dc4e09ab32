namespace Valmebex.Logger.XiLog.Wmr
{
	using System;
	using Valmebex.Logger;
	using Valmebex.Logger.XiLog.Wmr.DB.MessageFormat;

	/// <summary>
	/// The 140 byte binary report sent by SMS: message format, channel, start time, flow total
	/// and the 10-bit values packed most significant bit first.
	/// </summary>
	public class _10BitWMRMessageResponseEventArgs : LoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private const int			MESSAGE_LENGTH				= 140;
		private const int			FLOW_TOTAL_OFFSET			= 7;
		private const int			VALUES_OFFSET				= 11;
		private const int			VALUE_BITS					= 10;

		private MessageFormatEnum	m_enMessageFormat			= 0;
		private int					m_intChannel				= 0;	// 0 = A, 1 = B
		private DateTime			m_dtStartTime				= DateTime.MinValue;
		private float				m_fltFlowTotal				= 0;
		private double[]			m_ardValues					= new double[0];


		public _10BitWMRMessageResponseEventArgs( LoggerResponseEventArgs objLoggerResponseEventArgs)
			: base()
		{
		}


		public MessageFormatEnum MessageFormat
		{
			get
			{
				return(m_enMessageFormat);
			}
			set
			{
				m_enMessageFormat = value;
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
		/// Time of the first value.
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return(m_dtStartTime);
			}
			set
			{
				m_dtStartTime = value;
			}
		}

		/// <summary>
		/// The meter index sent with the report.
		/// </summary>
		public float FlowTotal
		{
			get
			{
				return(m_fltFlowTotal);
			}
			set
			{
				m_fltFlowTotal = value;
			}
		}

		/// <summary>
		/// 96 fifteen minute flows (formats 1-2) or 32 daily values (formats 3-5).
		/// </summary>
		public double[] Values
		{
			get
			{
				return(m_ardValues);
			}
			set
			{
				m_ardValues = value;
			}
		}


		#region Implementation of ILoggerResponseEventArgs
		/// <summary>
		/// A message that is not 140 bytes, has a format outside 1-5 or an invalid start time throws.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			byte[] arMessage = objLoggerResponseEventArgs.Message;

			if (arMessage == null || arMessage.Length != MESSAGE_LENGTH || arMessage[0] < 1 || arMessage[0] > 5)
			{
				throw new Exception(WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"));
			}

			this.MessageFormat = (MessageFormatEnum)arMessage[0];
			this.Channel = arMessage[1];

			try
			{
				this.StartTime = new DateTime(2000 + arMessage[2], arMessage[3], arMessage[4], arMessage[5], arMessage[6], 0);
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new Exception(WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"));
			}

			// The total is a little-endian float; reverse it on a big-endian machine.
			byte[] arFlowTotal = new byte[4];
			Array.Copy(arMessage, FLOW_TOTAL_OFFSET, arFlowTotal, 0, 4);
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(arFlowTotal);
			}
			this.FlowTotal = BitConverter.ToSingle(arFlowTotal, 0);

			int intValueCount = (this.MessageFormat <= MessageFormatEnum.Format2) ? 96 : 32;
			double[] ardValues = new double[intValueCount];
			int intBit = VALUES_OFFSET * 8;

			for (int i = 0; i < intValueCount; i++)
			{
				int intValue = 0;
				for (int j = 0; j < VALUE_BITS; j++, intBit++)
				{
					intValue = (intValue << 1) | ((arMessage[intBit >> 3] >> (7 - (intBit & 7))) & 1);
				}
				ardValues[i] = intValue;
			}
			this.Values = ardValues;

			return(true);
		}

		/// <summary>
		/// Resets every field; the format becomes 0 (no format).
		/// </summary>
		void ILoggerResponseEventArgs.Clear()
		{
			this.MessageFormat = 0;
			this.Channel = 0;
			this.StartTime = DateTime.MinValue;
			this.FlowTotal = 0;
			this.Values = new double[0];
		}
		#endregion
	}
}
