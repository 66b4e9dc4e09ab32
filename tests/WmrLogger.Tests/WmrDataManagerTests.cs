using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Logger.XiLog.Wmr.DB.MessageFormat;
using WmrStandIns;
using Xunit;

namespace WmrDriver.Tests
{
	/// <summary>The plug-in that hands itself to the data manager.</summary>
	class PlugIn : IPlugBI { }

	/// <summary>WmrDataManager's jobs with WmrLogger on the serial line and the host and database stand-ins.</summary>
	public class WmrDataManagerTests
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test, so every test starts with an
		/// empty host.
		/// </summary>
		private readonly HostStandIn m_objHost = new HostStandIn();

		/// <summary>
		/// Only sets the port path and does not connect, unlike DeviceLink.Connect; the manager
		/// gets the logger unconnected.
		/// </summary>
		private static WmrLogger SerialLogger(DeviceLink a_objLink)
		{
			var objLogger = new WmrLogger(CommsType.Serial, false);
			objLogger.SerialPort.Settings.Port = a_objLink.HostPath;
			return objLogger;
		}

		/// <summary>The config of Configs.Full with alarm details, for a logger known to run version 2.11.</summary>
		private static XiLogWMRLoggerConfig ConfigWithAlarmDetails()
		{
			XiLogWMRLoggerConfig objConfig = Configs.Full();
			objConfig.SoftwareVersion = "2.11";
			objConfig.CableCutAlarmTrigger = 2;
			objConfig.CableCutAlarmText = "Cable cut";
			objConfig.DoorAlarmText = "Door open";
			objConfig.CommisionModeAlarmText = "Commissioning";
			objConfig.CommissioningModeOn = true;
			return objConfig;
		}

		/// <summary>
		/// a_intIndex picks by save order among the functions with this site and type, for cases
		/// where more than one matches, as at Flow B below.
		/// </summary>
		private LoggingFunction Saved(string a_strMainSite, string a_strSite, ReadingsTypeEnum a_enType, int a_intIndex = 0)
		{
			return m_objHost.SavedFor(a_strMainSite).Where(f => f.SiteName == a_strSite && f.ReadingsType == a_enType).ElementAt(a_intIndex);
		}

		[Fact]
		public void ProgramWmrSendsEveryGroupInOrderWithProgress()
		{
			using (var objLink = new DeviceLink())
			{
				var objManager = new WmrDataManager(new PlugIn(), m_objHost, new DataBase());
				var objProgress = new List<ProgressBarUpdateEventArgs>();
				bool blnFinishedWhileBusy = true;
				// The flag stays true only if ProgressFinished was true at every event; the test
				// expects false, meaning at least one event came while the job was still running.
				objManager.ProgressBarUpdate += (s, e) => { objProgress.Add(e); blnFinishedWhileBusy &= objManager.ProgressFinished; };
				XiLogWMRLoggerConfig objConfig = ConfigWithAlarmDetails();

				Assert.True(objManager.ProgramWmr(null, SerialLogger(objLink), ref objConfig, 0));

				// Shortens each command to its first three characters, so INFO becomes INF and
				// SETUP becomes SET; Math.Min keeps commands shorter than three characters from
				// throwing.
				string[] arTags = objLink.Device.ReceivedCommands.Select(c => c.Substring(0, Math.Min(3, c.Length))).ToArray();
				Assert.Equal(new[] { "INF", "EEW", "EEW", "EEW", "EEW", "RST", "INF", "SET", "CCD", "CLD", "MTT", "MRT", "ETD", "FIA", "FIB", "COM", "CLK" }, arTags);
				// 14:45, 1 and 3 are Configs.Full's MessageTransmitTime, Period and Day.
				Assert.Contains("MTT14:45,1,3", objLink.Device.ReceivedCommands);
				// 21:15 is Configs.Full's MessageReceiveTime.
				Assert.Contains("MRT21:15,1", objLink.Device.ReceivedCommands);
				Assert.Equal("WMR0001", objConfig.SerialNumber);
				Assert.Equal("WaterMeterReader", objConfig.LoggerDescription);

				Assert.Equal(enProgressType.PROGRESS_SETMAX, objProgress[0].ProgressType);
				Assert.Equal("15", objProgress[0].ProgressValue);
				Assert.Contains(objProgress, e => e.ProgressType == enProgressType.PROGRESS_SETTEXT && e.ProgressValue == "Sending flow index...");
				// Thirteen steps are expected, although the maximum set first is 15.
				Assert.Equal(13, objProgress.Count(e => e.ProgressType == enProgressType.PROGRESS_PERFORMSTEP));
				Assert.Contains(objProgress, e => e.ProgressType == enProgressType.PROGRESS_CLEAR);
				Assert.False(blnFinishedWhileBusy);
				Assert.True(objManager.ProgressFinished);
			}
		}

		[Fact]
		public void ReadWmrConfigReadsBackWhatWasProgrammedButOnlyOnSerial()
		{
			using (var objLink = new DeviceLink())
			{
				var objManager = new WmrDataManager(new PlugIn(), m_objHost, new DataBase());
				XiLogWMRLoggerConfig objConfig = ConfigWithAlarmDetails();
				objConfig.SyncGSM = true;
				objConfig.CommissioningModeOn = false;
				WmrLogger objLogger = SerialLogger(objLink);
				// ProgramWmr's result is not asserted here; only the commands it sent are checked.
				objManager.ProgramWmr(null, objLogger, ref objConfig, 2);
				// Reverse, Take(5), Reverse gives the last five commands in the order they were
				// sent. Substring(0, 3) needs each of them to be at least three characters long.
				string[] arCommands = objLink.Device.ReceivedCommands.Reverse().Take(5).Reverse().Select(c => c.Substring(0, 3)).ToArray();
				Assert.Equal(new[] { "COM", "COM", "CLK", "CTD", "COM" }, arCommands);

				// The read-back goes to the same device, which keeps the programmed settings in
				// memory, so the expected values are the ones just sent.
				XiLogWMRLoggerConfig objRead = objManager.ReadWMRConfig(null, objLogger, true);

				Assert.Equal(new object[] { "Main Street", "M-100", "Main Street B", "M-200", "+441234567890", "+449876543210", "2.11" },
					new object[] { objRead.SiteName, objRead.MeterNumberA, objRead.VirtualSiteName, objRead.MeterNumberB, objRead.HostNumber, objRead.AlarmNumber, objRead.SoftwareVersion });
				Assert.Equal(new object[] { 4, 1, true, 3, 12, true },
					new object[] { objRead.FlowTotalUnits, objRead.FlowRateUnits, objRead.SMSReportFlag, objRead.ReportType, objRead.SensorType, objRead.HasVirtualSite });
				Assert.Equal(new TimeSpan(2, 30, 0), objRead.MinFlowRateWindow.TimeOfDay);
				var objChannelB = (XiLogWMRChannelConfig)objRead.Channels[1];
				// Assert.Equal on object arrays compares boxed values, which must match in type as
				// well as value, so the index is written as the long 654321L; (byte)2 further down
				// is written that way for the same reason.
				Assert.Equal(new object[] { 2.5, 4, 5, 654321L }, new object[] { objChannelB.PIR, objChannelB.FlashFire, objChannelB.FRM, objChannelB.MeterFlowIndex });
				Assert.Equal(new TimeSpan(21, 15, 0), objRead.MessageReceiveTime.TimeOfDay);
				Assert.True(objRead.EnableSMSReceipt);
				Assert.Equal(new TimeSpan(14, 45, 0), objRead.MessageTransmitTime.TimeOfDay);
				Assert.Equal(new[] { 1, 3 }, new[] { objRead.Period, objRead.Day });
				Assert.Equal(12.5f, objRead.HighAlarmA);
				Assert.True(objRead.EnableLowAlarmB);
				Assert.False(objRead.CommissioningModeOn);
				Assert.True(objRead.SyncGSM);
				Assert.Equal(8, objRead.GMTOffset);
				Assert.Equal(new object[] { (byte)2, "Cable cut", "Door open", "Commissioning" },
					new object[] { objRead.CableCutAlarmTrigger, objRead.CableCutAlarmText, objRead.DoorAlarmText, objRead.CommisionModeAlarmText });
				Assert.Equal(3, objChannelB.LoggingFunctions.Count);
				Assert.True(objManager.ProgressFinished);

				// For a Remote logger the manager is expected to return null instead of reading.
				Assert.Null(objManager.ReadWMRConfig(null, new WmrLogger(CommsType.Remote, false), true));
			}
		}

		[Fact]
		public void ReadBackAllSavesConfigKeepingThePhoneNumberAndBothChannelsData()
		{
			using (var objLink = new DeviceLink())
			{
				DateTime dtToday = DateTime.Today;
				foreach (int intDay in new[] { 0, 1 })
				{
					// Logs today and yesterday on both channels: A has meter indexes 5000 and
					// 4999, minimum flows 2 and 3 and flow seeds 0 and 1; B has 7000 and 6999,
					// minimums 4 and 5 and seeds 10 and 11.
					objLink.Device.AddLoggedDay("A", dtToday.AddDays(-intDay), 5000 - intDay, 96, 2 + intDay, 1, Configs.Flows(intDay));
					objLink.Device.AddLoggedDay("B", dtToday.AddDays(-intDay), 7000 - intDay, 48, 4 + intDay, 1, Configs.Flows(10 + intDay));
				}
				WmrLogger objLogger = objLink.Connect();
				objLogger.SetBasicOperatingParameters(Configs.Full(), false);
				objLogger.SetChannelConfigurationDigital(Configs.Full(), false);
				objLogger.Disconnect();
				var objDatabase = new DataBase();
				XiLogWMRLoggerConfig objStored = Configs.Full();
				// The stored config carries a phone number that nothing on the device holds; the
				// saved result must keep it (checked below).
				objStored.PhoneNumber = "+447700900123";
				objDatabase.SetConfigData(objStored, true);
				var objManager = new WmrDataManager(new PlugIn(), m_objHost, objDatabase);

				Assert.True(objManager.ReadBackWMRLocal(null, objLogger, true, dtToday, dtToday));

				var objSaved = (XiLogWMRLoggerConfig)objDatabase.GetConfigData(objDatabase.Manager.FindObject("Main Street", ObjectType.LoggerConfig, null, false), typeof(XiLogWMRLoggerConfig));
				Assert.Equal("+447700900123", objSaved.PhoneNumber);
				Assert.Equal("12", objSaved.SensorType.ToString());

				LoggingFunction objFlowsA = Saved("Main Street", "Main Street", ReadingsTypeEnum.Flow);
				Assert.Equal("Flow A", objFlowsA.Name);
				Assert.Equal(DataUnitsEnum.LitresPerSecond, objFlowsA.DataUnits);
				// The day logged as today is read back ending at today 00:00: its first flow,
				// Flows(0)[0] = 0, sits 95 × 15 minutes earlier, at yesterday 00:15.
				Assert.Equal(Configs.Flows(0)[0], objFlowsA.Readings[dtToday.AddMinutes(-15 * 95)]);
				Assert.Equal(Configs.Flows(0)[95], objFlowsA.Readings[dtToday]);
				LoggingFunction objFlowsB = Saved("Main Street", "Main Street B", ReadingsTypeEnum.Flow, 1);
				Assert.Equal("Flow B", objFlowsB.Name);
				// Flows(11)[95] = (665 + 11) % 500 = 176, taken from B's day logged as yesterday
				// and saved at yesterday 00:00.
				Assert.Equal(Configs.Flows(11)[95], objFlowsB.Readings[dtToday.AddDays(-1)]);
				LoggingFunction objTotalB = Saved("Main Street", "Main Street B", ReadingsTypeEnum.MeterIndex);
				Assert.Equal(DataUnitsEnum.CubicMetres, objTotalB.DataUnits);
				// B's day logged as today has meter index 7000 - 0 = 7000 and is saved at the day
				// before, yesterday.
				Assert.Equal(7000, objTotalB.Readings[dtToday.AddDays(-1)]);
				// A's day logged as yesterday has minimum flow 2 + 1 = 3 and is saved a day
				// earlier, at today minus two days.
				Assert.Equal(3, Saved("Main Street", "Main Street", ReadingsTypeEnum.Daily, 1).Readings[dtToday.AddDays(-2)]);
				Assert.Equal(12, m_objHost.SavedFor("Main Street").Count);
			}
		}

		[Fact]
		public void ReadBackOfARangeReadsChannelAOnlyUntilAnUnloggedDayToARemoteDatabase()
		{
			using (var objLink = new DeviceLink())
			{
				DateTime dtFirst = new DateTime(2024, 3, 5);
				foreach (int intDay in new[] { 0, 1 })
				{
					// Logs 5 and 6 March 2024 on both channels, so 7 March is the first day the
					// device has no data for.
					objLink.Device.AddLoggedDay("A", dtFirst.AddDays(intDay), 100 + intDay, 96, 2, 1, Configs.Flows(intDay));
					objLink.Device.AddLoggedDay("B", dtFirst.AddDays(intDay), 200 + intDay, 96, 2, 1, Configs.Flows(intDay));
				}
				WmrLogger objLogger = objLink.Connect();
				objLogger.SetBasicOperatingParameters(Configs.Full(), false);
				objLogger.Disconnect();
				var objRemote = new RemoteDatabaseStandIn();
				var objManager = new WmrDataManager(new PlugIn(), m_objHost, objRemote);
				var arMaximums = new List<string>();
				objManager.ProgressBarUpdate += (s, e) => { if (e.ProgressType == enProgressType.PROGRESS_SETMAX) arMaximums.Add(e.ProgressValue); };
				int intBoxes = 0;
				// The hook is static, so it is cleared in finally for the tests that follow; it
				// counts any message box shown and answers OK, and none are expected.
				ModelessMessageBox.Answer = (t, c) => { intBoxes++; return System.Windows.Forms.DialogResult.OK; };
				try
				{
					// The logger labels a day's records with the following day, so the range is asked a day later.
					Assert.True(objManager.ReadBackWMRLocal(null, objLogger, false, dtFirst.AddDays(-1), dtFirst.AddDays(5)));
				}
				finally
				{
					ModelessMessageBox.Answer = null;
				}

				Assert.Equal(0, intBoxes);
				// Six days from the first asked day to the last, plus two steps.
				Assert.Equal("8", arMaximums.Last());
				Assert.Equal("Main Street", objRemote.Sites.Single().SelectSingleNode("//SiteName").InnerText);
				// The last reading of each saved function falls on 5 and 6 March, one per logged
				// day.
				Assert.Equal(new[] { dtFirst, dtFirst.AddDays(1) }, objRemote.LogDataFor("Main Street").Select(f => f.Readings.Keys.Last()));
				Assert.DoesNotContain(m_objHost.SavedFor("Main Street"), f => f.SiteName == "Main Street B");
				// The device has no 7 March for A, so its Download returns ERR:20 for this
				// request; this is the unlogged day after which the read-back stops.
				Assert.Contains(objLink.Device.ReceivedCommands, c => c == "DDFA,07/03/24,07/03/24");
			}
		}

		[Fact]
		public void EachBlocksMeterIndexAndDailyMinimumAreSavedOnceAtTheDayBeforeItsEndDate()
		{
			// The values as the logger sends them, with a decimal point, read on a machine that writes a comma.
			using (new CommaCulture())
			{
				var arBlocks = new ArrayList();
				foreach (int intDay in new[] { 0, 1, 2 })
				{
					// End dates run 2, 3 and 4 September at 00:15; meter indexes 100.5, 110.5 and
					// 120.5 and minimums 1.5, 2.5 and 3.5 are written with a decimal point.
					arBlocks.Add(new WMR_DataBlock { EndDate = new DateTime(2025, 9, 2 + intDay, 0, 15, 0), MeterIndex = (100.5 + 10 * intDay).ToString(CultureInfo.InvariantCulture), MinimumFlow = (1.5 + intDay).ToString(CultureInfo.InvariantCulture) });
				}

				Assert.True(WmrDataManager.SaveMeterIndexTotal("A", arBlocks, DataUnitsEnum.CubicMetres, "Site", "Main", new PlugIn(), m_objHost));
				Assert.True(WmrDataManager.SaveDailyMinimumValues("B", arBlocks, DataUnitsEnum.LitresPerSecond, "Site", "Main", new PlugIn(), m_objHost));

				// Each value is saved at midnight of the day before its block's end date, for
				// example the 2 September block at 1 September. Reading 100.5 and not 1005 shows
				// the point was parsed in spite of the de-DE culture.
				DateTime[] arDays = { new DateTime(2025, 9, 1), new DateTime(2025, 9, 2), new DateTime(2025, 9, 3) };
				LoggingFunction objTotal = Saved("Main", "Site", ReadingsTypeEnum.MeterIndex);
				Assert.Equal(arDays, objTotal.Readings.Keys);
				Assert.Equal(new[] { 100.5, 110.5, 120.5 }, objTotal.Readings.Values);
				LoggingFunction objMinimum = Saved("Main", "Site", ReadingsTypeEnum.Daily);
				Assert.Equal(arDays, objMinimum.Readings.Keys);
				Assert.Equal(new[] { 1.5, 2.5, 3.5 }, objMinimum.Readings.Values);
			}
		}

		[Fact]
		public void SmsDataOfEachFormatIsMadeIntoLogDataAndSaved()
		{
			DateTime dtStart = new DateTime(2024, 3, 4);
			double[] arFlows = Configs.Flows(3);

			// Channel 1 maps to the name Flow B. The total 1234.5 is expected at dtStart itself,
			// and flow 95 at 4 March plus 95 × 15 minutes, 23:45.
			Assert.True(WmrDataManager.SaveSMSLoggedData(1, "Site B", "Main", dtStart, DataUnitsEnum.LitresPerSecond,
				DataUnitsEnum.CubicMetres, MessageFormatEnum.Format2, arFlows, new PlugIn(), m_objHost, 1234.5f));
			LoggingFunction objTotal = Saved("Main", "Site B", ReadingsTypeEnum.MeterIndex);
			Assert.Equal(new[] { 1234.5 }, objTotal.Readings.Values);
			Assert.Equal(dtStart, objTotal.Readings.Keys[0]);
			LoggingFunction objFlows = Saved("Main", "Site B", ReadingsTypeEnum.Flow);
			Assert.Equal("Flow B", objFlows.Name);
			Assert.Equal(arFlows[95], objFlows.Readings[dtStart.AddMinutes(15 * 95)]);

			var arTotals = new ArrayList();
			// Format3 with 32 values gives a Daily function at one-day intervals in flow-rate
			// units; arTotals is passed by ref and gathers a total block on each call.
			LoggingFunction objDaily = WmrDataManager.CreateLogData(0, "Site A", "Main", dtStart, DataUnitsEnum.LitresPerSecond,
				DataUnitsEnum.CubicMetres, MessageFormatEnum.Format3, new double[32], 10f, ref arTotals);
			Assert.Equal(new object[] { ReadingsTypeEnum.Daily, TimeSpan.FromDays(1), DataUnitsEnum.LitresPerSecond, 32 },
				new object[] { objDaily.ReadingsType, objDaily.DataInterval, objDaily.DataUnits, objDaily.Readings.Count });
			LoggingFunction objVolume = WmrDataManager.CreateLogData(0, "Site A", "Main", dtStart, DataUnitsEnum.LitresPerSecond,
				DataUnitsEnum.CubicMetres, MessageFormatEnum.Format5, new double[32], 10f, ref arTotals);
			Assert.Equal(new object[] { ReadingsTypeEnum.DailyVolume, DataUnitsEnum.CubicMetres }, new object[] { objVolume.ReadingsType, objVolume.DataUnits });
			// The second block in arTotals, from the Format5 call, ends 32 days after the start,
			// one day past its 32 daily values.
			Assert.Equal(dtStart.AddDays(32), ((WMR_DataBlock)arTotals[1]).EndDate);

			LoggingFunction objMeter = WmrDataManager.GetMeterLogData(1, arTotals, "Site B", DataUnitsEnum.CubicMetres);
			// The total 10f passed above is read back as the meter index at day 31, the day before
			// the block's end date; channel 1 again gives the name Flow B.
			Assert.Equal(new object[] { "Flow B", ReadingsTypeEnum.MeterIndex, 10.0 }, new object[] { objMeter.Name, objMeter.ReadingsType, objMeter.Readings[dtStart.AddDays(31)] });
		}

		[Fact]
		public void NewConfigsGetTwoDigitalChannelsAndChannelsOnlyAddsTwoMore()
		{
			XiLogWMRLoggerConfig objConfig = null;
			WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
			Assert.Equal("XiLog.WMR", objConfig.LoggerFamily);
			var objChannelA = (XiLogWMRChannelConfig)objConfig.Channels[0];
			Assert.Equal(new object[] { "1", "Digital 1A", LoggingFunctionEnum.PhysicalFunction },
				new object[] { objChannelA.ID, objChannelA.Description, objChannelA.LoggingFunction });
			Assert.Equal("2", ((XiLogWMRChannelConfig)objConfig.Channels[1]).ID);

			XiLogWMRLoggerConfig objSame = objConfig;
			// With true, the same config object is kept and two channels are added to the existing
			// two, making four.
			WmrDataManager.CreatWMRLoggerConfig(ref objConfig, true);
			Assert.Same(objSame, objConfig);
			Assert.Equal(4, objConfig.Channels.Count);

			objConfig.FlowRateUnits = (int)DataUnitsEnum.LitresPerSecond;
			objConfig.FlowTotalUnits = (int)DataUnitsEnum.CubicMetres;
			var arFunctions = new XiLogWMRLoggingFunctionConfig[3];
			// The array is filled with the same objects that are put on the channel, in order
			// Flow, Daily and MeterIndex; the meter index uses the total units and the other two
			// the flow-rate units.
			new WmrDataManager(new PlugIn(), m_objHost, null).PopulateLoggingFunctionConfiguration(arFunctions, objChannelA, objConfig);
			Assert.Equal(arFunctions, objChannelA.LoggingFunctions.Cast<XiLogWMRLoggingFunctionConfig>());
			Assert.Equal(new[] { ReadingsTypeEnum.Flow, ReadingsTypeEnum.Daily, ReadingsTypeEnum.MeterIndex }, arFunctions.Select(f => f.ReadingsType.Type).ToArray());
			Assert.Equal(new[] { TimeSpan.FromMinutes(15), TimeSpan.FromDays(1), TimeSpan.FromDays(1) }, arFunctions.Select(f => f.DataInterval));
			Assert.Equal(DataUnitsEnum.CubicMetres, arFunctions[2].DataUnits.Units);
		}
	}
}
