/*
 * Wraps an unsolicited alarm reply from the logger: the constructor hands the received reply to
 * the base class, ParseResponse reports every reply as parsed without reading it, and Clear has
 * nothing to reset.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	/// <summary>
	/// Unsolicited alarm reply (&amp;ALARM); no values are kept.
	/// </summary>
	public class AlarmResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		public AlarmResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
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
