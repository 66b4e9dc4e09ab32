/*
 * Wraps an unsolicited battery fail voltage reply: the constructor passes the received reply to
 * the base class, ParseResponse accepts every reply as parsed without reading any parameter, and
 * Clear has nothing to reset.
 */
namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.Text;

	/// <summary>
	/// Unsolicited battery fail voltage reply (&amp;BFV); no values are kept.
	/// </summary>
	public class BatteryFailVoltsResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		public BatteryFailVoltsResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs)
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
