namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	public class HardwareLineResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private HardwareLineEnum		m_enHardwareOutput	= HardwareLineEnum.High;

		public HardwareLineEnum HardwareOutput
		{
			get
			{
				return(m_enHardwareOutput);
			}
			set
			{
				m_enHardwareOutput = value;
			}
		}



		public HardwareLineResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs, ITextLogger objLogger)
			: base(objLoggerResponseEventArgs, objLogger)
		{
		}

		#region Implementation of ILoggerResponseEventArgs
		/// <summary>
		/// The output state is taken from the reply's first value: exactly "High" gives High, and
		/// any other value, including a different case such as "high", gives Low.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			bool blnReturn = true;
			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			if(objResponse.Parameters[0] == "High")
			{
				this.HardwareOutput = HardwareLineEnum.High;
			}
			else
			{
				this.HardwareOutput = HardwareLineEnum.Low;
			}
			
			return(blnReturn);
		}

		/// <summary>
		/// Clearing restores High, which matches the field's initial value.
		/// </summary>
		void ILoggerResponseEventArgs.Clear()
		{
			this.HardwareOutput = HardwareLineEnum.High;
		}
		#endregion
	}
}
