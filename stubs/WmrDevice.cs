// Stand-in for the WMR water-meter logger device: the serial side is served behind a pty (socat), the SMS side in-process through SmsGateway.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Valmebex.Logger.SMS;

namespace WmrStandIns
{
	/// <summary>A WMR device: settings in memory, logged days per channel, text replies and binary 10-bit reports.</summary>
	public class WmrDevice : IDisposable
	{
		#region Types and fields
		private class LoggedDay
		{
			public DateTime Date;
			public double MeterIndex, DailyFlowTotal, MinimumFlow, AbsoluteMinimum;
			public double[] Flows;
		}

		private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		// No tag is a prefix of another, so StartsWith finds the one meant.
		private static readonly string[] Tags = { "CLD", "CTV", "CRD", "CTD", "TSYNC", "SETUP", "CCD", "ETD", "FIA", "FIB",
			"MRT", "MTT", "TOGGLE", "DDF", "TEST", "INFO", "COM", "CLK", "EEW", "EER", "RST" };

		private readonly object m_lock = new object();
		private readonly List<string> m_received = new List<string>();
		private readonly Dictionary<string, SortedDictionary<DateTime, LoggedDay>> m_days = new Dictionary<string, SortedDictionary<DateTime, LoggedDay>>();
		private readonly Dictionary<string, string> m_ee = new Dictionary<string, string>();
		private readonly Dictionary<string, string[]> m_settings = new Dictionary<string, string[]>
		{
			{ "SETUP", new[] { "WMR Site", "", "", "", "", "", "10" } },	// siteA, meterA, siteB, meterB, host, mobile, credit
			{ "CCD", new[] { "0", "1", "00:00", "0", "0", "1", "1", "1", "0", "0", "0", "0" } },
			{ "ETD", new[] { "0", "0", "0", "0", "0", "0", "0", "0" } },
			{ "FIA", new[] { "0" } },
			{ "FIB", new[] { "0" } },
			{ "MRT", new[] { "00:00", "0" } },
			{ "MTT", new[] { "00:00", "1", "1" } },
			{ "TSYNC", new[] { "0", "0" } },
			{ "COM", new[] { "0" } },
		};
		private TimeSpan m_clockOffset = TimeSpan.Zero;	// device clock = DateTime.Now + offset
		private string m_toggle = "Low";

		private FileStream m_readStream, m_writeStream;
		private Thread m_reader;
		private volatile bool m_stopping;
		private BlockingCollection<byte[]> m_smsQueue;
		private Thread m_smsSender;
		#endregion

		#region Properties
		public string SerialNumber { get; set; } = "WMR0001";
		public string SoftwareVersion { get; set; } = "2.11";
		public string HardwareVersion { get; set; } = "1.00";
		public int ResetSeconds { get; set; } = 1;
		public string BatteryVolts { get; set; } = "3.60";
		public string SignalStrength { get; set; } = "20";
		public int PulseCountA { get; set; }
		public int PulseCountB { get; set; }

		/// <summary>A copy of every command received so far (no "#", "\n" or "\r").</summary>
		public IList<string> ReceivedCommands { get { lock (m_received) return new List<string>(m_received); } }
		#endregion

		#region Logged data
		public void AddLoggedDay(string channel, DateTime date, double meterIndex, double dailyFlowTotal, double minimumFlow, double absoluteMinimum, double[] flows)
		{
			lock (m_lock)
			{
				string key = channel.Trim().ToUpperInvariant();
				if (!m_days.TryGetValue(key, out var days))
					m_days[key] = days = new SortedDictionary<DateTime, LoggedDay>();
				days[date.Date] = new LoggedDay { Date = date.Date, MeterIndex = meterIndex, DailyFlowTotal = dailyFlowTotal,
					MinimumFlow = minimumFlow, AbsoluteMinimum = absoluteMinimum, Flows = (double[])(flows ?? new double[0]).Clone() };
			}
		}

		/// <summary>Reads lines "channel,dd/MM/yy,meterIndex,dailyFlowTotal,minimumFlow,absoluteMinimum,flow1,...".</summary>
		public void LoadData(string path)
		{
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				string[] f = line.Split(',').Select(s => s.Trim()).ToArray();
				if (f.Length < 6) throw new FormatException("Bad logged-day line: " + line);
				AddLoggedDay(f[0], DateTime.ParseExact(f[1], "dd/MM/yy", Inv), Num(f[2]), Num(f[3]), Num(f[4]), Num(f[5]),
					f.Skip(6).Where(s => s.Length > 0).Select(Num).ToArray());
			}
		}

		private static double Num(string s) { return double.Parse(s, NumberStyles.Float, Inv); }
		private static string Str(double d) { return d.ToString(Inv); }
		#endregion

		#region Commands
		/// <summary>Handles one command (no prefix or terminator); returns the reply line without "\r", or null.</summary>
		public string Handle(string command)
		{
			command = (command ?? "").Replace("\r", "").Replace("\n", "").TrimStart('#');
			lock (m_received) m_received.Add(command);
			string tag = Tags.FirstOrDefault(t => command.StartsWith(t, StringComparison.Ordinal));
			if (tag == null) return null;	// e.g. a direct modem text: only recorded
			string args = command.Substring(tag.Length);
			lock (m_lock)
			{
				switch (tag)
				{
					case "CLD": m_days.Clear(); return "&CLD";
					case "CTV": SendReport(args.StartsWith("B") ? "B" : "A", null); return null;
					case "CRD":
						DateTime day;
						if (args.Length >= 6 && DateTime.TryParseExact(args.Substring(0, 6), "yyMMdd", Inv, DateTimeStyles.None, out day))
							SendReport("A", day);
						return null;
					case "CTD": return TimeSync(args);
					case "DDF": return Download(args);
					case "TOGGLE":
						string[] t = args.Split(',');
						if (t.Length > 1 && int.TryParse(t[1], NumberStyles.Integer, Inv, out int bit)) m_toggle = bit > 0 ? "High" : "Low";
						return "&TOGGLE," + m_toggle;
					case "TEST":
						return Reply("TEST", PulseCountA.ToString(Inv), PulseCountB.ToString(Inv), m_settings["FIA"][0], m_settings["FIB"][0],
							FlowRate("A"), FlowRate("B"), BatteryVolts, SignalStrength, m_settings["SETUP"][0]);
					case "INFO": return Reply("INFO", SerialNumber, SoftwareVersion, HardwareVersion);
					case "CLK":
						if (args.Length > 0)
						{
							if (!DateTime.TryParseExact(args, "yyMMddHHmmss", Inv, DateTimeStyles.None, out DateTime clk)) return "ERR:20";
							m_clockOffset = clk - DateTime.Now;
						}
						return Reply("CLK", (DateTime.Now + m_clockOffset).ToString("yyMMddHHmmss", Inv));
					case "EEW":
					case "EER":
						int comma = args.IndexOf(',');
						string loc = comma < 0 ? args : args.Substring(0, comma), rest = comma < 0 ? "" : args.Substring(comma + 1);
						if (int.TryParse(loc, NumberStyles.Integer, Inv, out int n)) loc = n.ToString(Inv);
						if (tag == "EEW") m_ee[loc] = rest;
						m_ee.TryGetValue(loc, out string value);
						value = value ?? "";
						if (tag == "EER" && int.TryParse(rest, NumberStyles.Integer, Inv, out int len) && len >= 0 && len < value.Length)
							value = value.Substring(0, len);
						return Reply("EE", loc, value);
					case "RST": return Reply("RST", ResetSeconds.ToString(Inv));
					default:	// the settings: SETUP CCD ETD FIA FIB MRT MTT TSYNC COM
						string[] current = m_settings[tag];
						string[] given = args.Length == 0 ? new string[0] : args.Split(',');
						for (int i = 0; i < given.Length && i < current.Length; i++)
							if (given[i].Length > 0) current[i] = given[i];
						return Reply(tag, current);
				}
			}
		}

		private static string Reply(string tag, params string[] values)
		{
			return "&" + tag + string.Concat(values.Select(v => "," + v));
		}

		// CTD + yyMMddHHmmss + offset + e + s + chk (two hex digits making the character sum 0 mod 256).
		private string TimeSync(string body)
		{
			if (body.Length < 16) return "ERR:10";
			string data = body.Substring(0, body.Length - 2);
			int sum = data.Sum(c => (int)c);
			if (!int.TryParse(body.Substring(body.Length - 2), NumberStyles.AllowHexSpecifier, Inv, out int chk) || (sum + chk) % 256 != 0)
				return "ERR:10";
			if (!DateTime.TryParseExact(data.Substring(0, 12), "yyMMddHHmmss", Inv, DateTimeStyles.None, out DateTime time))
				return "ERR:20";
			string enable = data.Substring(data.Length - 2, 1), offset = data.Substring(12, data.Length - 14);
			if (data[data.Length - 1] == '1') m_clockOffset = time - DateTime.Now;
			m_settings["TSYNC"][0] = enable;
			m_settings["TSYNC"][1] = offset;
			return Reply("TSYNC", enable, offset);
		}

		// DDF + channel,start dd/MM/yy,end dd/MM/yy
		private string Download(string args)
		{
			string[] a = args.Split(',');
			if (a.Length < 3 || !DateTime.TryParseExact(a[1].Trim(), "dd/MM/yy", Inv, DateTimeStyles.None, out DateTime start)
				|| !DateTime.TryParseExact(a[2].Trim(), "dd/MM/yy", Inv, DateTimeStyles.None, out DateTime end))
				return "ERR:20";
			string channel = a[0].Trim().ToUpperInvariant();
			var days = Days(channel).Where(d => d.Date >= start && d.Date <= end).ToList();
			if (days.Count == 0) return "ERR:20";
			var sb = new StringBuilder("&DDF," + a[0].Trim());
			foreach (LoggedDay d in days)
			{
				sb.Append(",00:00,").Append(d.Date.ToString("dd/MM/yy", Inv)).Append(',').Append(Str(d.MeterIndex)).Append(',')
					.Append(Str(d.DailyFlowTotal)).Append(',').Append(Str(d.MinimumFlow)).Append(',').Append(Str(d.AbsoluteMinimum));
				foreach (double f in d.Flows) sb.Append(',').Append(Str(f));
			}
			return sb.ToString();
		}

		private IEnumerable<LoggedDay> Days(string channel)
		{
			return m_days.TryGetValue(channel, out var days) ? days.Values : Enumerable.Empty<LoggedDay>();
		}

		// The latest fifteen-minute flow of the channel's latest logged day.
		private string FlowRate(string channel)
		{
			LoggedDay last = Days(channel).LastOrDefault();
			return last != null && last.Flows.Length > 0 ? Str(last.Flows[last.Flows.Length - 1]) : "0";
		}
		#endregion

		#region Binary report
		// Sends the report of day (or of the channel's latest day when null) by SMS; nothing when there is no such day.
		private void SendReport(string channel, DateTime? day)
		{
			LoggedDay d = day.HasValue ? Days(channel).FirstOrDefault(x => x.Date == day.Value.Date) : Days(channel).LastOrDefault();
			if (d != null) QueueSms(BuildReport(channel == "B" ? 1 : 0, d));
		}

		private static byte[] BuildReport(int channel, LoggedDay d)
		{
			var msg = new byte[140];
			DateTime start = d.Date.AddDays(-1);
			msg[0] = 1;
			msg[1] = (byte)channel;
			msg[2] = (byte)(start.Year % 100); msg[3] = (byte)start.Month; msg[4] = (byte)start.Day; msg[5] = 0; msg[6] = 0;
			byte[] total = BitConverter.GetBytes((float)d.MeterIndex);
			if (!BitConverter.IsLittleEndian) Array.Reverse(total);
			Array.Copy(total, 0, msg, 7, 4);
			for (int i = 0; i < 96; i++)
			{
				int v = i < d.Flows.Length ? (int)Math.Max(0, Math.Min(1023, Math.Round(d.Flows[i], MidpointRounding.AwayFromZero))) : 0;
				for (int b = 0; b < 10; b++)
					if ((v & (1 << (9 - b))) != 0)
					{
						int bitPos = i * 10 + b;
						msg[11 + bitPos / 8] |= (byte)(0x80 >> (bitPos % 8));
					}
			}
			return msg;
		}
		#endregion

		#region Transports
		/// <summary>Serves the serial side on a tty path (a socat pty end).</summary>
		public void Serve(string devicePath)
		{
			m_readStream = new FileStream(devicePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
			m_writeStream = new FileStream(devicePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
			m_reader = new Thread(ReadLoop) { IsBackground = true, Name = "WMR serial reader" };
			m_reader.Start();
		}

		private void ReadLoop()
		{
			var frame = new StringBuilder();
			var buffer = new byte[256];
			try
			{
				int count;
				while (!m_stopping && (count = m_readStream.Read(buffer, 0, buffer.Length)) > 0)
					for (int i = 0; i < count; i++)
					{
						char c = (char)buffer[i];
						if (c == '\n') continue;
						if (c != '\r') { frame.Append(c); continue; }
						string text = frame.ToString();
						frame.Clear();
						if (!text.StartsWith("#")) continue;
						string reply = Handle(text.Substring(1));
						if (reply != null) WriteSerial(reply);
					}
			}
			catch (Exception e) when (m_stopping || e is ObjectDisposedException || e is IOException) { }
		}

		private void WriteSerial(string line)
		{
			FileStream s = m_writeStream;
			if (s == null) return;
			byte[] bytes = Encoding.ASCII.GetBytes(line + "\r");
			try { lock (s) { s.Write(bytes, 0, bytes.Length); s.Flush(); } }
			catch (Exception e) when (e is ObjectDisposedException || e is IOException) { }
		}

		/// <summary>Takes the commands loggers send by SMS and answers through the gateway, in order, from a worker thread.</summary>
		public void AttachSms()
		{
			if (m_smsQueue != null) return;
			m_smsQueue = new BlockingCollection<byte[]>();
			m_smsSender = new Thread(() =>
			{
				foreach (byte[] message in m_smsQueue.GetConsumingEnumerable())
					SmsGateway.SendFromDevice(message);
			}) { IsBackground = true, Name = "WMR SMS sender" };
			m_smsSender.Start();
			SmsGateway.MessageToDevice += OnSms;
		}

		private void OnSms(string text)
		{
			string reply = Handle(text);
			if (reply != null) QueueSms(Encoding.ASCII.GetBytes(reply));
		}

		private void QueueSms(byte[] message)
		{
			try { m_smsQueue?.Add(message); } catch (InvalidOperationException) { }	// completed: detached
		}

		public void SendAlarm(string text) { SendUnsolicited(Reply("ALARM", text)); }
		public void SendBatteryFail(string volts) { SendUnsolicited(Reply("BFV", volts)); }

		private void SendUnsolicited(string line)
		{
			WriteSerial(line);
			QueueSms(Encoding.ASCII.GetBytes(line));
		}

		public void Dispose()
		{
			m_stopping = true;
			if (m_smsQueue != null)
			{
				SmsGateway.MessageToDevice -= OnSms;
				m_smsQueue.CompleteAdding();
				m_smsSender.Join(2000);
			}
			FileStream r = m_readStream, w = m_writeStream;
			m_writeStream = null;
			w?.Dispose();
			r?.Dispose();
			// Closing does not wake a read blocked in the kernel; Mono's Abort interrupts it.
			if (m_reader != null && !m_reader.Join(100))
				try { m_reader.Abort(); m_reader.Join(1000); } catch (Exception) { }
		}
		#endregion

		/// <summary>WmrStandIns.exe &lt;device path&gt; [data file]</summary>
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: WmrStandIns.exe <device path> [data file]");
				return 1;
			}
			var device = new WmrDevice();
			if (args.Length > 1) device.LoadData(args[1]);
			device.Serve(args[0]);
			Console.WriteLine("WMR device stand-in serving " + args[0]);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
