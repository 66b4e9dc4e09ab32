// The host application's part, in short: it creates the WMR logger on a serial port and the data manager with the
// host and database stand-ins, downloads the logged flows of a date range, programs a new config and reads it back.
using System;
using System.Linq;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using WmrStandIns;

namespace WmrExample
{
	class ExamplePlugIn : IPlugBI { }

	static class Program
	{
		static int Main(string[] args)
		{
			var objLogger = new WmrLogger(CommsType.Serial, false);
			objLogger.SerialPort.Settings.Port = args.Length > 0 ? args[0] : "/dev/ttyS0";
			var objHost = new HostStandIn();
			var objManager = new WmrDataManager(new ExamplePlugIn(), objHost, new DataBase());

			XiLogWMRLoggerConfig objConfig = null;
			WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
			objConfig.SiteName = "Reservoir Road";
			objConfig.MeterNumberA = "RR-0042";
			objConfig.HostNumber = "+441632960001";
			objConfig.AlarmNumber = "+441632960002";
			objConfig.SensorType = 1;
			objConfig.FlowRateUnits = 1;
			objConfig.FlowTotalUnits = 4;
			objConfig.MessageTransmitTime = new DateTime(2000, 1, 1, 6, 30, 0);
			objConfig.Period = 1;
			objConfig.Day = 1;
			objConfig.MessageReceiveTime = new DateTime(2000, 1, 1, 18, 0, 0);
			objConfig.EnableSMSReceipt = true;
			objConfig.HighAlarmA = 45;
			objConfig.EnableHighAlarmA = true;
			((XiLogWMRChannelConfig)objConfig.Channels[0]).MeterFlowIndex = 18333;

			// Programming clears the logger's memory, so the logged days are downloaded first. The logger labels a
			// day's records with the following day: 01/03 to 02/03 brings the flows of those two days.
			objManager.ReadBackWMRLocal(null, objLogger, false, new DateTime(2024, 3, 1), new DateTime(2024, 3, 2));
			objManager.ProgramWmr(null, objLogger, ref objConfig, 0);
			XiLogWMRLoggerConfig objRead = objManager.ReadWMRConfig(null, objLogger, true);

			Console.WriteLine("Logger {0}, software {1}, hardware {2}", objRead.SerialNumber, objRead.SoftwareVersion, objRead.HardwareVersion);
			Console.WriteLine("Site {0}, meter {1}, host {2}, alarm number {3}", objRead.SiteName, objRead.MeterNumberA, objRead.HostNumber, objRead.AlarmNumber);
			Console.WriteLine("Sensor type {0}, flow units {1}, total units {2}, flow index A {3}", objRead.SensorType, objRead.FlowRateUnits,
				objRead.FlowTotalUnits, ((XiLogWMRChannelConfig)objRead.Channels[0]).MeterFlowIndex);
			Console.WriteLine("Transmit {0:HH:mm} period {1} day {2}, receive {3:HH:mm} (SMS receipt {4}), high alarm A {5} ({6})",
				objRead.MessageTransmitTime, objRead.Period, objRead.Day, objRead.MessageReceiveTime, objRead.EnableSMSReceipt,
				objRead.HighAlarmA, objRead.EnableHighAlarmA ? "on" : "off");

			Console.WriteLine("The host received:");
			foreach (var objFunction in objHost.SavedFor("WMR Site"))
			{
				Console.WriteLine("  {0} {1} of {2} in {3}: {4} readings from {5:dd/MM/yy HH:mm} to {6:dd/MM/yy HH:mm}, {7}",
					objFunction.Name, objFunction.ReadingsType, objFunction.SiteName, objFunction.DataUnits, objFunction.Readings.Count,
					objFunction.Readings.Keys.First(), objFunction.Readings.Keys.Last(),
					objFunction.Readings.Count > 2 ? "sum " + objFunction.Readings.Values.Sum() : "value " + objFunction.Readings.Values.Last());
			}
			return 0;
		}
	}
}
