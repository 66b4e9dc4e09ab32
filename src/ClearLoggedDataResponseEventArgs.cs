namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	/// <summary>
	/// Reply to the clear logged data command (&amp;CLD); no values are kept.
	/// </summary>
	public class ClearLoggedDataResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		public ClearLoggedDataResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			: base(objLoggerResponseEventArgs)
		{
		}

		#region Implementation of ILoggerResponseEventArgs
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Valmebex.Logger.Logger objLogger)
		{
			return(true);
		}

		void ILoggerResponseEventArgs.Clear()
		{
		}
		#endregion
	}
}
