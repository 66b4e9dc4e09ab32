/*
 * Recognises binary WMR report messages by turning the buffer into a hex string and matching it
 * against a fixed pattern.
 */
using System;
using System.Text.RegularExpressions;


namespace Valmebex.Logger.XiLog.Wmr
{
	using Valmebex.Logger;
	using Valmebex.Logger.SMS;
	using Valmebex.Logger.Text;

	public class WmrBinaryReportResponse : BinaryReportResponse
	{
		/// <summary>
		/// The pattern needs the text to start with 0 followed by a digit from 1 to 5, then exactly
		/// 278 more characters, so 280 characters in all.
		/// </summary>
		private static string	m_strWmrBinaryExpression = @"(^0[1-5].{278}$)";
		/// <summary>
		/// GetWmrPrefixExpression returns this unchanged; its {0} is not filled in within this
		/// class.
		/// </summary>
		private static string	m_strWmrPrefixExpression = @"(^{0})";

		/// <summary>
		/// ctor
		/// </summary>
		public WmrBinaryReportResponse(MessageTypeEnum eMessageType, SMSLogger.SMSLoggerCommandFlags eCommandFlag, 
			string strResponseDescription, Type typResponseArgs)
			: base(eMessageType, eCommandFlag, strResponseDescription, typResponseArgs)
		{
			this.MessageType = eMessageType;
		}

		public override bool Match(byte[] arBuffer)
		{
			return(WmrBinaryReportResponse.Is10BitWMRReportMessage(arBuffer));
		}

		public static bool Is10BitWMRReportMessage(byte[] arMessage)
		{
			return (Regex.IsMatch(
				TextLoggerCommandBuilder.ArrayToHexString(arMessage),
				m_strWmrBinaryExpression));
		}

		public static string GetWmrBinaryExpression()
		{
			return(m_strWmrBinaryExpression);
		}

		public static string GetWmrPrefixExpression()
		{
			return(m_strWmrPrefixExpression);
		}
	}
}
