// Stand-in for the maker's serial library (Valmebex.SerialComms): opens the port named in its settings as a tty
// device path (a real port or a socat pty), writes text and hands on incoming text framed at its terminator.
// Mono's System.IO.Ports cannot open a pty, so the device path is opened with FileStreams: a reader on its own
// thread and a separate writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Valmebex.SerialComms
{
	public enum BaudRate { bps9600 = 9600, bps19200 = 19200, bps38400 = 38400 }
	public enum Parity { None, Odd, Even }
	public enum StopBits { One, Two }
	public enum FlowControl { None, Hardware }

	public class SerialPortSettings
	{
		public string Port { get; set; } = "";
		public BaudRate BaudRate { get; set; } = BaudRate.bps38400;
		public Parity Parity { get; set; }
		public int DataBits { get; set; } = 8;
		public StopBits StopBits { get; set; }
		public FlowControl FlowControl { get; set; }
	}

	public class SerialPort
	{
		/// <summary>
		/// One reader per device path for the life of the process: a thread blocked in a read cannot be woken by
		/// closing its stream, so a port that is closed and opened again keeps the same reader.
		/// </summary>
		private static readonly Dictionary<string, PortReader> s_objReaders = new Dictionary<string, PortReader>();
		private readonly StringBuilder m_objIncoming = new StringBuilder();
		private FileStream m_objWriter;

		public SerialPortSettings Settings { get; } = new SerialPortSettings();
		public int SendDelay { get; set; }
		public int ReceiveDelay { get; set; }
		public string IncomingStringTerminator { get; set; } = "\r";

		/// <summary>Raised on the reader thread with each incoming string, without its terminator.</summary>
		public event Action<string> StringReceived;

		public void SetUpConnection(BaudRate a_enBaudRate, Parity a_enParity, int a_intDataBits, StopBits a_enStopBits, FlowControl a_enFlowControl)
		{
			Settings.BaudRate = a_enBaudRate;
			Settings.Parity = a_enParity;
			Settings.DataBits = a_intDataBits;
			Settings.StopBits = a_enStopBits;
			Settings.FlowControl = a_enFlowControl;
		}

		public bool Open()
		{
			Close();
			try
			{
				PortReader objReader;
				lock (s_objReaders)
				{
					if (!s_objReaders.TryGetValue(Settings.Port, out objReader) || !objReader.Alive)
					{
						objReader = new PortReader(Settings.Port);
						s_objReaders[Settings.Port] = objReader;
					}
				}
				m_objWriter = new FileStream(Settings.Port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
				lock (m_objIncoming) { m_objIncoming.Length = 0; }
				objReader.Port = this;
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
			{
				Close();
				return false;
			}
		}

		public void Close()
		{
			lock (s_objReaders)
			{
				foreach (PortReader objReader in s_objReaders.Values)
				{
					if (objReader.Port == this)
					{
						objReader.Port = null;
					}
				}
			}
			if (m_objWriter != null)
			{
				m_objWriter.Dispose();
				m_objWriter = null;
			}
		}

		public bool Write(string a_strText)
		{
			FileStream objWriter = m_objWriter;
			if (objWriter == null)
			{
				return false;
			}
			byte[] arBytes = Encoding.ASCII.GetBytes(a_strText);
			try
			{
				objWriter.Write(arBytes, 0, arBytes.Length);
				objWriter.Flush();
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		private void Receive(byte[] a_arBytes, int a_intCount)
		{
			List<string> objStrings = new List<string>();
			lock (m_objIncoming)
			{
				m_objIncoming.Append(Encoding.ASCII.GetString(a_arBytes, 0, a_intCount));
				string strAll = m_objIncoming.ToString();
				int intEnd;
				while ((intEnd = strAll.IndexOf(IncomingStringTerminator, StringComparison.Ordinal)) >= 0)
				{
					objStrings.Add(strAll.Substring(0, intEnd).Replace("\n", ""));
					strAll = strAll.Substring(intEnd + IncomingStringTerminator.Length);
				}
				m_objIncoming.Length = 0;
				m_objIncoming.Append(strAll);
			}
			foreach (string strReceived in objStrings)
			{
				try
				{
					StringReceived?.Invoke(strReceived);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Incoming string not handled: " + e);
				}
			}
		}

		private class PortReader
		{
			private readonly FileStream m_objStream;

			public PortReader(string a_strPath)
			{
				m_objStream = new FileStream(a_strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
				Alive = true;
				new Thread(Run) { IsBackground = true, Name = "serial reader " + a_strPath }.Start();
			}

			public volatile SerialPort Port;
			public volatile bool Alive;

			private void Run()
			{
				byte[] arBuffer = new byte[512];
				try
				{
					int intCount;
					while ((intCount = m_objStream.Read(arBuffer, 0, arBuffer.Length)) > 0)
					{
						SerialPort objPort = Port;
						if (objPort != null)
						{
							objPort.Receive(arBuffer, intCount);
						}
					}
				}
				catch (IOException)
				{
				}
				finally
				{
					Alive = false;
					m_objStream.Dispose();
				}
			}
		}
	}
}
