using System;

namespace Valmebex.Logger.XiLog.Wmr.DB.MessageFormat
{
	/// <summary>
	/// Format of a 10 bit binary report (byte 0 of the report). Formats 1 and 2 carry a day of
	/// 15 minute flows, formats 3 to 5 carry 32 daily values.
	/// </summary>
	public enum MessageFormatEnum
	{
		Format1 = 1,
		Format2,
		Format3,
		Format4,
		Format5
	}
}
