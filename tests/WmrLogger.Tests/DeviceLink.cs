using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using WmrStandIns;
using Xunit;

// The tests share the SMS gateway and the message box hook, which are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WmrDriver.Tests
{
	/// <summary>A socat pty pair with the device stand-in serving its device end.</summary>
	sealed class DeviceLink : IDisposable
	{
		private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "wmr-" + Guid.NewGuid().ToString("N"));
		private readonly Process m_objSocat;

		public DeviceLink(bool a_blnServe = true)
		{
			Directory.CreateDirectory(m_strFolder);
			HostPath = Path.Combine(m_strFolder, "wmr-host");
			DevicePath = Path.Combine(m_strFolder, "wmr-device");
			m_objSocat = Process.Start(new ProcessStartInfo("socat",
				$"pty,raw,echo=0,link={HostPath} pty,raw,echo=0,link={DevicePath}") { UseShellExecute = false });
			for (int i = 0; i < 100 && !(File.Exists(HostPath) && File.Exists(DevicePath)); i++)
			{
				Thread.Sleep(50);
			}
			if (a_blnServe)
			{
				Device.Serve(DevicePath);
			}
		}

		public WmrDevice Device { get; } = new WmrDevice();
		public string HostPath { get; }
		public string DevicePath { get; }

		/// <summary>A serial logger connected to the device.</summary>
		public WmrLogger Connect()
		{
			var objLogger = new WmrLogger(CommsType.Serial, false);
			Assert.True(objLogger.Connect(null, HostPath));
			return objLogger;
		}

		/// <summary>The commands the device received after the first a_intSkip.</summary>
		public string[] CommandsSince(int a_intSkip) { return Device.ReceivedCommands.Skip(a_intSkip).ToArray(); }

		public void Dispose()
		{
			Device.Dispose();
			try { m_objSocat.Kill(); m_objSocat.WaitForExit(2000); } catch (InvalidOperationException) { }
			try { Directory.Delete(m_strFolder, true); } catch (IOException) { }
		}
	}

	/// <summary>Runs a test, and the threads it starts, under a culture that writes decimals with a comma.</summary>
	sealed class CommaCulture : IDisposable
	{
		private readonly CultureInfo m_objCulture = CultureInfo.CurrentCulture;

		public CommaCulture()
		{
			CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
		}

		public void Dispose()
		{
			CultureInfo.CurrentCulture = m_objCulture;
			CultureInfo.DefaultThreadCurrentCulture = null;
		}
	}

	/// <summary>A logger that waits one second for a reply instead of 25.</summary>
	class QuickLogger : WmrLogger
	{
		public QuickLogger(CommsType a_enCommsType) : base(a_enCommsType, true)
		{
			HardwareInactivityTimeout = TimeSpan.FromSeconds(1);
		}
	}

	static class Configs
	{
		/// <summary>A new config, as the host makes it, with settings for every group.</summary>
		public static XiLogWMRLoggerConfig Full()
		{
			XiLogWMRLoggerConfig objConfig = null;
			WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
			objConfig.SiteName = "Main Street";
			objConfig.MeterNumberA = "M-100";
			objConfig.VirtualSiteName = "Main Street B";
			objConfig.MeterNumberB = "M-200";
			objConfig.HostNumber = "+441234567890";
			objConfig.AlarmNumber = "+449876543210";
			objConfig.FlowTotalUnits = 4;
			objConfig.FlowRateUnits = 1;
			objConfig.SMSReportFlag = true;
			objConfig.MinFlowRateWindow = new DateTime(2000, 1, 1, 2, 30, 0);
			objConfig.ReportType = 3;
			objConfig.SensorType = 12;
			objConfig.HighAlarmA = 12.5f;
			objConfig.EnableHighAlarmA = true;
			objConfig.LowAlarmB = 0.5f;
			objConfig.EnableLowAlarmB = true;
			objConfig.MessageTransmitTime = new DateTime(2000, 1, 1, 14, 45, 0);
			objConfig.Period = 1;
			objConfig.Day = 3;
			objConfig.MessageReceiveTime = new DateTime(2000, 1, 1, 21, 15, 0);
			objConfig.EnableSMSReceipt = true;
			var objChannelA = (XiLogWMRChannelConfig)objConfig.Channels[0];
			var objChannelB = (XiLogWMRChannelConfig)objConfig.Channels[1];
			objChannelA.PIR = 1.5; objChannelA.FlashFire = 2; objChannelA.FRM = 3; objChannelA.MeterFlowIndex = 123456;
			objChannelB.PIR = 2.5; objChannelB.FlashFire = 4; objChannelB.FRM = 5; objChannelB.MeterFlowIndex = 654321;
			return objConfig;
		}

		/// <summary>96 fifteen-minute flows of a day.</summary>
		public static double[] Flows(int a_intSeed)
		{
			return Enumerable.Range(0, 96).Select(i => (double)((i * 7 + a_intSeed) % 500)).ToArray();
		}
	}
}
