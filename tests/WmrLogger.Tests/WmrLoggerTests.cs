/*
 * Exercises WmrLogger against a peer reached through DeviceLink's host path, where each test opens
 * a link in a using block, connects, runs one logger job and then checks three things: values read
 * back, events raised and the exact command strings the peer recorded in ReceivedCommands.
 * CommandsSince takes a count of commands taken before the step under test, so only that step's
 * traffic is compared. Retry and cancel behaviour is driven by the static
 * ModelessMessageBox.Answer hook, which is reset afterwards. The last test replaces the peer with
 * its own reply thread so it can send a reply with no values.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PrimeWorks.CommonLib;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Xunit;

namespace WmrDriver.Tests
{
	/// <summary>WmrLogger's jobs over the serial line to the device stand-in.</summary>
	public class WmrLoggerTests
	{
		[Fact]
		public void ConnectReadsIdentityWhichIsNotThereBefore()
		{
			using (var objLink = new DeviceLink())
			{
				var objLogger = new WmrLogger(CommsType.Serial, false);
				// Identity properties have no value until the INFO reply has been parsed, so
				// reading them before Connect throws rather than returning empty text.
				Assert.Throws<LoggerDataNotYetRetrievedException>(() => objLogger.SerialNumber);
				Assert.Throws<LoggerDataNotYetRetrievedException>(() => objLogger.HostNumber);

				Assert.True(objLogger.Connect(null, objLink.HostPath));
				Assert.Equal("WMR0001", objLogger.SerialNumber);
				Assert.Equal("2.11", objLogger.SoftwareVersion);
				Assert.Equal("1.00", objLogger.HardwareVersion);
				Assert.Equal("\n#", objLogger.LoggerTransmitPrefix);
				// Single() fails if Connect sent anything besides INFO, so the handshake is
				// exactly one command.
				Assert.Equal("INFO", objLink.Device.ReceivedCommands.Single());
				objLogger.Disconnect();
			}
		}

		[Fact]
		public void BasicOperatingParametersAreSetAndReadBack()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				BasicOperatingParametersResponseEventArgs objRaised = null;
				objLogger.BasicOperatingParametersResponseReceived += (s, e) => objRaised = e;

				Assert.True(objLogger.SetBasicOperatingParameters(Configs.Full(), false));
				Assert.Equal("Main Street", objRaised.SiteNameA);

				objLogger.GetBasicOperatingParameters(out string strSiteA, out string strMeterA, out string strSiteB,
					out string strMeterB, out string strHost, out string strMobile, out int intCredit);
				// Expected values follow the order of GetBasicOperatingParameters' out parameters,
				// so the mobile number is the sixth value and the credit is the seventh.
				Assert.Equal(new object[] { "Main Street", "M-100", "Main Street B", "M-200", "+441234567890", "+449876543210", 10 },
					new object[] { strSiteA, strMeterA, strSiteB, strMeterB, strHost, strMobile, intCredit });
				Assert.Equal("+441234567890", objLogger.HostNumber);
				// The mobile number written by the basic parameters is what AlarmNumber later
				// reports.
				Assert.Equal("+449876543210", objLogger.AlarmNumber);
			}
		}

		/// <summary>
		/// With the checked-values flag set and a freshly created config, every setter is expected
		/// to return false and send nothing. Changing one field, HostNumber, is enough to make the
		/// basic parameters send again.
		/// </summary>
		[Fact]
		public void ConfigSettingsWithCheckedValuesAreSentOnlyWhenModified()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				XiLogWMRLoggerConfig objConfig = null;
				WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
				// Counting here puts the INFO command from Connect outside CommandsSince.
				int intSent = objLink.Device.ReceivedCommands.Count;

				Assert.False(objLogger.SetBasicOperatingParameters(objConfig, true));
				Assert.False(objLogger.SetDigitalEventTriggers(objConfig, true));
				Assert.False(objLogger.SetFlowIndex("A", objConfig, true));
				Assert.False(objLogger.SetMessageTransmitTime(objConfig));
				Assert.False(objLogger.SetMessageReceiveTime(objConfig, false));
				Assert.Empty(objLink.CommandsSince(intSent));

				objConfig.HostNumber = "+440000";
				Assert.True(objLogger.SetBasicOperatingParameters(objConfig, true));
				Assert.Equal("+440000", objLogger.HostNumber);
			}
		}

		[Fact]
		public void ChannelConfigurationDigitalIsSetAndReadBack()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				ChannelConfigurationDigitalResponseEventArgs objRaised = null;
				objLogger.ChannelConfigurationDigitalResponseReceived += (s, e) => objRaised = e;

				Assert.True(objLogger.SetChannelConfigurationDigital(Configs.Full(), false));
				objLogger.GetChannelConfigurationDigital(out ChannelConfigurationDigitalResponseEventArgs objCCD);

				// The getter hands back the same args instance the event carried, not a copy.
				Assert.Same(objRaised, objCCD);
				Assert.Equal(new object[] { 4, true, "02:30", 3, 1, 12, 1.5f, 2.5f, 2, 4, 3, 5 },
					new object[] { objCCD.FlowTotalUnits, objCCD.SMSReportFlag, objCCD.MinFlowRateWindow, objCCD.ReportType,
						objCCD.FlowRateUnits, objCCD.SensorType, objCCD.PIR_A, objCCD.PIR_B, objCCD.FlashFire_A,
						objCCD.FlashFire_B, objCCD.FRM_A, objCCD.FRM_B });
			}
		}

		[Fact]
		public void DigitalEventTriggersAreSetAndReadBack()
		{
			// CommaCulture wraps the whole set-and-read, so the 12.5 and 0.5 thresholds are
			// checked under that culture.
			using (new CommaCulture())
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				int intRaised = 0;
				objLogger.DigitalEventTriggerResponseReceived += (s, e) => intRaised++;

				Assert.True(objLogger.SetDigitalEventTriggers(Configs.Full(), false));
				objLogger.GetDigitalEventTriggers(out DigitalEventTriggerResponseEventArgs objTriggers);

				// One set followed by one get is expected to raise exactly two trigger events.
				Assert.Equal(2, intRaised);
				Assert.Equal(12.5f, objTriggers.HighThresholdA);
				Assert.True(objTriggers.HighAEnabled);
				Assert.Equal(0.5f, objTriggers.LowThresholdB);
				Assert.True(objTriggers.LowBEnabled);
				Assert.False(objTriggers.LowAEnabled);
			}
		}

		[Fact]
		public void FlowIndexIsSetByEitherCaseAndReadByUpperCaseOnly()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				FlowIndexResponseEventArgs objRaised = null;
				objLogger.FlowIndexResponseReceived += (s, e) => objRaised = e;

				Assert.True(objLogger.SetFlowIndex("a", Configs.Full(), false));
				Assert.True(objLogger.SetFlowIndex("B", Configs.Full(), false));
				// Only channels A and B are accepted. Case does not matter when setting, but "C"
				// returns false.
				Assert.False(objLogger.SetFlowIndex("C", Configs.Full(), false));
				Assert.Equal(123456, objLogger.GetFlowIndex("A"));
				Assert.Equal(654321, objLogger.GetFlowIndex("B"));
				Assert.Equal(0, objRaised.Channel);

				// A lower-case channel on the get side returns 0 and sends no command, which the
				// empty CommandsSince proves.
				int intSent = objLink.Device.ReceivedCommands.Count;
				Assert.Equal(0, objLogger.GetFlowIndex("b"));
				Assert.Empty(objLink.CommandsSince(intSent));
			}
		}

		[Fact]
		public void MessageTransmitTimeIsSetWholeOrByModifiedParts()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				MessageTransmitTimeResponseEventArgs objRaised = null;
				objLogger.MessageTransmitTimeResponseReceived += (s, e) => objRaised = e;

				// The seconds are dropped: 14:45:59 is sent and echoed as "14:45".
				Assert.True(objLogger.SetMessageTransmitTime(new DateTime(2024, 3, 5, 14, 45, 59), TransmitPeriod.MessageTransmitTimePeriod.Daily, 3));
				Assert.Equal("14:45", objRaised.Time);

				XiLogWMRLoggerConfig objConfig = null;
				// The config only changes Day. Reading back 14:45 and Daily afterwards shows that
				// the earlier time and period survive this partial update.
				WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
				objConfig.Day = 5;
				Assert.True(objLogger.SetMessageTransmitTime(objConfig));

				objLogger.GetMessageTransmitTime(out TimeSpan tsTime, out int intPeriod, out int intDay);
				Assert.Equal(new TimeSpan(14, 45, 0), tsTime);
				Assert.Equal((int)TransmitPeriod.MessageTransmitTimePeriod.Daily, intPeriod);
				Assert.Equal(5, intDay);
			}
		}

		[Fact]
		public void MessageReceiveTimeIsSetFromTheConfigsReceiveTime()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				Assert.True(objLogger.SetMessageReceiveTime(Configs.Full(), false));
				objLogger.GetMessageReceiveTime(out TimeSpan tsTime, out bool blnEnabled);
				Assert.Equal(new TimeSpan(21, 15, 0), tsTime);
				Assert.True(blnEnabled);

				// The TimeSpan overload sets the time and the enabled flag together. Passing false
				// turns receiving off.
				Assert.True(objLogger.SetMessageReceiveTime(new TimeSpan(6, 5, 0), false));
				objLogger.GetMessageReceiveTime(out tsTime, out blnEnabled);
				Assert.Equal(new TimeSpan(6, 5, 0), tsTime);
				Assert.False(blnEnabled);
			}
		}

		[Fact]
		public void GsmTimeSyncSendsQuarterHoursAndIsReadBack()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				// The offset of 2 reads back as 8, which is 2 × 4 quarter hours.
				Assert.True(objLogger.SetAutoTimeDateSynchronisation(true, 2));
				Assert.True(objLogger.WaitForDateTime());
				GSMTimeSyncResponseEventArgs objSync = objLogger.GetAutoTimeSync();
				Assert.True(objSync.GSMSync);
				Assert.Equal(8, objSync.Offset);

				Assert.True(objLogger.SetAutoTimeDateSynchronisation(false));
				objSync = objLogger.GetAutoTimeSync();
				Assert.False(objSync.GSMSync);
				Assert.Equal(-4, objSync.Offset);
				// Reverse().Skip(1).First() picks the next-to-last command, which must be a CTD
				// command.
				Assert.StartsWith("CTD", objLink.Device.ReceivedCommands.Reverse().Skip(1).First());
			}
		}

		[Fact]
		public void ToggleHardwareLineRaisesTheLineState()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				HardwareLineResponseEventArgs objRaised = null;
				objLogger.HardwareLineResponseReceived += (s, e) => objRaised = e;

				// The event reports High for a non-zero count (3) and Low for 0.
				Assert.True(objLogger.SetToggleHardwareLine(HardwarePortEnum.B, 3));
				Assert.Equal(HardwareLineEnum.High, objRaised.HardwareOutput);
				Assert.True(objLogger.SetToggleHardwareLine(HardwarePortEnum.B, 0));
				Assert.Equal(HardwareLineEnum.Low, objRaised.HardwareOutput);
				Assert.Equal("TOGGLEB,0", objLink.Device.ReceivedCommands.Last());
			}
		}

		[Fact]
		public void TestMessageDetailsAreReadAndRaised()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				WmrMessageResponseEventArgs objRaised = null;
				objLogger.TestMessageResponseReceived += (s, e) => objRaised = e;
				// The flow index is set first so the test message's FlowIndexA can be compared
				// with 123456.
				objLogger.SetFlowIndex("A", Configs.Full(), false);

				WmrMessageResponseEventArgs objTest = objLogger.GetTestMessageDetails();
				Assert.Same(objRaised, objTest);
				Assert.Equal("123456", objTest.FlowIndexA);
				Assert.Equal("3.60", objTest.BatteryVoltage);
				Assert.Equal("WMR Site", objTest.SiteName);
			}
		}

		[Fact]
		public void DownloadGivesABlockPerDayAndAnUnloggedDayThrowsAndClearEmptiesTheLog()
		{
			using (var objLink = new DeviceLink())
			{
				DateTime dtDay = new DateTime(2024, 3, 5);
				// Two consecutive days are logged on channel A only. Channel B has nothing, which
				// the error case below relies on.
				objLink.Device.AddLoggedDay("A", dtDay, 1000, 96, 2, 1, Configs.Flows(1));
				objLink.Device.AddLoggedDay("A", dtDay.AddDays(1), 1096, 90, 3, 1.5, Configs.Flows(2));
				WmrLogger objLogger = objLink.Connect();
				int intRaised = 0;
				objLogger.DownloadDataResponseReceived += (s, e) => intRaised++;

				// A range of two days yields one block per day. The DownloadDataResponseReceived
				// event is expected only once for the whole download.
				Assert.True(objLogger.DownloadFloatingPointData("A", dtDay, dtDay.AddDays(1), out ArrayList arBlocks));
				Assert.Equal(2, arBlocks.Count);
				var objSecond = (WMR_DataBlock)arBlocks[1];
				Assert.Equal(dtDay.AddDays(1), objSecond.EndDate);
				Assert.Equal("1096", objSecond.MeterIndex);
				Assert.Equal("3", objSecond.MinimumFlow);
				Assert.Equal(Configs.Flows(2), objSecond.AverageFlows.Cast<double>());
				Assert.Equal(1, intRaised);

				// With no logged day on channel B, the error text must contain both the raw code
				// ERR:20 and the readable InvalidDate description.
				var objError = Assert.Throws<TextLoggerResponseException>(() => objLogger.DownloadFloatingPointData("B", dtDay, dtDay, out arBlocks));
				Assert.Contains("ERR:20", objError.Message);
				Assert.Contains(TextLoggerResponseException.GetLoggerErrorDescription(LoggerResponseError.InvalidDate), objError.Message);

				Assert.True(objLogger.ClearLoggedData());
				// After ClearLoggedData, the day that downloaded before now fails too.
				Assert.Throws<TextLoggerResponseException>(() => objLogger.DownloadFloatingPointData("A", dtDay, dtDay, out arBlocks));
			}

			// Args that failed on a bad flow value read the next reply whole once cleared.
			var objGood = new TextLoggerResponseEventArgs("DDF", new[] { "A", "00:00", "05/03/24", "1", "2", "3", "4", "5" }, "", "");
			// The two replies differ only in the last flow field, where "x" is not a number.
			var objBad = new TextLoggerResponseEventArgs("DDF", new[] { "A", "00:00", "05/03/24", "1", "2", "3", "4", "x" }, "", "");
			var objArgs = new DownloadDataResponseEventArgs(objGood);
			// Clear must reset the args after a failed parse. The next good reply then yields
			// exactly one block, with "05/03/24" read day-first as 5 March 2024.
			Assert.ThrowsAny<Exception>(() => ((ILoggerResponseEventArgs)objArgs).ParseResponse(objBad, null));
			((ILoggerResponseEventArgs)objArgs).Clear();
			((ILoggerResponseEventArgs)objArgs).ParseResponse(objGood, null);
			Assert.Equal(new DateTime(2024, 3, 5), ((WMR_DataBlock)Assert.Single(objArgs.DataBlock)).EndDate);
		}

		[Fact]
		public void ImmediateTransmissionAndDirectModemAreSentWithoutWaiting()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				// These four calls return without waiting for replies, so the test polls
				// afterwards for their commands to arrive.
				Assert.True(objLogger.RequestImmediateTransmission());
				Assert.True(objLogger.RequestImmediateTransmission("A", "05/03/24"));
				Assert.True(objLogger.RequestImmediateTransmission("B", "05/03/24"));
				Assert.True(objLogger.SetDirectModem("AT+CSQ"));
				// Polls up to 50 × 20 ms, about one second, until there are five commands: INFO
				// plus the four sent here.
				for (int i = 0; i < 50 && objLink.Device.ReceivedCommands.Count < 5; i++)
				{
					Thread.Sleep(20);
				}
				// Skipping one command drops INFO. Within the rest, the date 05/03/24 appears
				// reordered as 240305.
				Assert.Equal(new[] { "CTVA", "CRD240305", "CTVB", "AT+CSQ" }, objLink.CommandsSince(1));
			}
		}

		[Fact]
		public void UnsolicitedAlarmAndBatteryFailRaiseTheirEvents()
		{
			using (var objLink = new DeviceLink())
			{
				WmrLogger objLogger = objLink.Connect();
				var objAlarm = new ManualResetEventSlim();
				var objBattery = new ManualResetEventSlim();
				// Alarm and battery-fail messages arrive unprompted, so their events fire off the
				// test thread and are awaited on signals with a 5-second limit each.
				objLogger.AlarmResponseReceived += (s, e) => objAlarm.Set();
				objLogger.BatteryFailVoltsResponseReceived += (s, e) => objBattery.Set();

				objLink.Device.SendAlarm("Door open");
				objLink.Device.SendBatteryFail("3.10");
				Assert.True(objAlarm.Wait(5000));
				Assert.True(objBattery.Wait(5000));
			}
		}

		[Fact]
		public void SerialTriesThreeTimesThenAsksAndCancelThrows()
		{
			using (var objLink = new DeviceLink())
			{
				var objLogger = new QuickLogger(CommsType.Serial);
				Assert.True(objLogger.Connect(null, objLink.HostPath));
				// Disposing the peer breaks the line, so every later send fails.
				objLink.Device.Dispose();
				int intAsked = 0;
				// The first question is answered Retry and the second Cancel. intAsked counts how
				// often the user was asked.
				ModelessMessageBox.Answer = (strText, strCaption) => ++intAsked == 1 ? DialogResult.Retry : DialogResult.Cancel;
				try
				{
					// Cancel surfaces as a plain Exception carrying the srOperationCancelled text.
					// Two questions means the failing round ran again once after Retry.
					var objError = Assert.Throws<Exception>(() => objLogger.ClearLoggedData());
					Assert.Equal(WmrLogger.resourceManager.GetString("srOperationCancelled"), objError.Message);
					Assert.Equal(2, intAsked);
				}
				finally
				{
					// Answer is static and shared with other tests, so it is cleared even when an
					// assertion fails.
					ModelessMessageBox.Answer = null;
				}
			}
		}

		[Fact]
		public void SetCommsTypeKeepsSerialOtherwiseChangesPrefixAndRetryRule()
		{
			using (var objLink = new DeviceLink())
			{
				var objLogger = new QuickLogger(CommsType.Serial);
				Assert.True(objLogger.Connect(null, objLink.HostPath));
				// Setting Serial again keeps the "\n#" prefix from Connect. Remote switches the
				// prefix to "#".
				objLogger.SetCommsType(CommsType.Serial);
				Assert.Equal("\n#", objLogger.LoggerTransmitPrefix);

				objLogger.SetCommsType(CommsType.Remote);
				Assert.Equal("#", objLogger.LoggerTransmitPrefix);
				Assert.Equal(0, objLogger.GetFlowIndex("A"));
				// Once the peer is gone, a remote send fails with srErrorSendingRemoteMessage.
				objLink.Device.Dispose();
				var objError = Assert.Throws<Exception>(() => objLogger.GetFlowIndex("A"));
				Assert.Equal(WmrLogger.resourceManager.GetString("srErrorSendingRemoteMessage"), objError.Message);
			}
		}

		[Fact]
		public void AReplyWithoutValuesIsAnIncorrectCommandFormat()
		{
			// DeviceLink(false) leaves the device end to this test, which opens DevicePath with a
			// one-byte buffer so replies are written byte by byte.
			using (var objLink = new DeviceLink(false))
			using (var objDevice = new FileStream(objLink.DevicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
			{
				// The peer collects bytes up to each CR and trims the line. The prefixed "\n#INFO"
				// therefore matches "#INFO" and gets an identity reply, while every other line
				// gets "&FIA" with no values.
				var objPeer = new Thread(() =>
				{
					var objLine = new StringBuilder();
					int intByte;
					while ((intByte = objDevice.ReadByte()) >= 0)
					{
						if (intByte != '\r') { objLine.Append((char)intByte); continue; }
						byte[] arReply = Encoding.ASCII.GetBytes(objLine.ToString().Trim() == "#INFO" ? "&INFO,W1,2.00,1.00\r" : "&FIA\r");
						objDevice.Write(arReply, 0, arReply.Length);
						objDevice.Flush();
						objLine.Clear();
					}
				}) { IsBackground = true };
				objPeer.Start();

				WmrLogger objLogger = objLink.Connect();
				// A reply that names the command but carries no values is rejected as
				// srIncorrectCommandFormat, not read as a zero index.
				var objError = Assert.Throws<TextLoggerException>(() => objLogger.GetFlowIndex("A"));
				Assert.Equal(WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objError.Message);
			}
		}
	}
}
