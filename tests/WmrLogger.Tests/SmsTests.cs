using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PrimeWorks.CommonData;
using Valmebex.Logger;
using Valmebex.Logger.XiLog.Wmr;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Logger.XiLog.Wmr.DB.MessageFormat;
using WmrStandIns;
using Xunit;

namespace WmrDriver.Tests
{
	/// <summary>Remote comms by SMS to the device stand-in, and the 10-bit binary report.</summary>
	public class SmsTests
	{
		/// <summary>
		/// AttachSms subscribes the device to SmsGateway.MessageToDevice and starts its sender
		/// thread; disposing the device undoes both.
		/// </summary>
		private static WmrDevice SmsDevice()
		{
			var objDevice = new WmrDevice();
			objDevice.AttachSms();
			return objDevice;
		}

		/// <summary>
		/// Polls up to 250 times, 20 ms apart, so about five seconds; on timeout it returns
		/// silently and the asserts that follow report the failure.
		/// </summary>
		private static void WaitFor(Func<bool> a_objCondition)
		{
			for (int i = 0; i < 250 && !a_objCondition(); i++)
			{
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void ReportReceivedBySmsIsDecodedAndSavedToTheHost()
		{
			using (WmrDevice objDevice = SmsDevice())
			{
				DateTime dtDay = new DateTime(2024, 3, 5);
				// Flows(4) gives whole numbers from 0 to 499, inside the report's 10-bit range of
				// 0 to 1023, so BuildReport's rounding and clamping keep them exact; for example,
				// Flows(4)[95] = (95 * 7 + 4) % 500 = 169.
				objDevice.AddLoggedDay("A", dtDay, 1234.5, 96, 2, 1, Configs.Flows(4));
				var objLogger = new WmrLogger(CommsType.Remote);
				var objHost = new HostStandIn();
				_10BitWMRMessageResponseEventArgs objReport = null;
				objLogger._10BitWMRMessageResponseReceived += (s, e) =>
				{
					WmrDataManager.SaveSMSLoggedData(e.Channel, "Main Street", "Main Street", e.StartTime, DataUnitsEnum.LitresPerSecond,
						DataUnitsEnum.CubicMetres, e.MessageFormat, e.Values, new PlugIn(), objHost, e.FlowTotal);
					objReport = e;
				};

				Assert.True(new WmrDataManager(new PlugIn(), objHost, null).ReabackWmrRemote(objLogger, "A", dtDay, dtDay));
				WaitFor(() => objReport != null);

				// StartTime is 4 March because BuildReport writes d.Date.AddDays(-1), and 1234.5f
				// survives because the report holds the meter index as a 4-byte float, in which
				// 1234.5 is exact.
				Assert.Equal(new object[] { MessageFormatEnum.Format1, 0, dtDay.AddDays(-1), 1234.5f },
					new object[] { objReport.MessageFormat, objReport.Channel, objReport.StartTime, objReport.FlowTotal });
				Assert.Equal(Configs.Flows(4), objReport.Values);
				LoggingFunction objFlows = objHost.SavedFor("Main Street").Single(f => f.ReadingsType == ReadingsTypeEnum.Flow);
				// The 96th flow sits at 4 March plus 95 × 15 minutes, so at 23:45.
				Assert.Equal(Configs.Flows(4)[95], objFlows.Readings[dtDay.AddDays(-1).AddMinutes(15 * 95)]);
				Assert.Equal(1234.5, objHost.SavedFor("Main Street").Single(f => f.ReadingsType == ReadingsTypeEnum.MeterIndex).Readings[dtDay.AddDays(-1)]);
			}
		}

		[Fact]
		public void ImmediateAndPerDayReadbackRequestsGoBySms()
		{
			using (WmrDevice objDevice = SmsDevice())
			{
				var objLogger = new WmrLogger(CommsType.Remote);
				var objManager = new WmrDataManager(new PlugIn(), new HostStandIn(), null);

				Assert.True(objManager.ReabackWmrImmediate(objLogger));
				Assert.True(objManager.ReabackWmrRemote(objLogger, "A", new DateTime(2024, 2, 28), new DateTime(2024, 3, 1)));
				Assert.True(objManager.ReabackWmrRemote(objLogger, "B", new DateTime(2024, 3, 1), new DateTime(2024, 3, 1)));
				// No days are logged, so the device sends no reports and only records the five
				// commands.
				WaitFor(() => objDevice.ReceivedCommands.Count == 5);
				Assert.Equal(new[] { "CTVA", "CRD240228", "CRD240229", "CRD240301", "CTVB" }, objDevice.ReceivedCommands);
			}
		}

		[Fact]
		public void ProgramWmrRemoteSendsOnlyTheChangedGroups()
		{
			using (WmrDevice objDevice = SmsDevice())
			{
				var objManager = new WmrDataManager(new PlugIn(), new HostStandIn(), null);
				XiLogWMRLoggerConfig objConfig = null;
				WmrDataManager.CreatWMRLoggerConfig(ref objConfig);
				objConfig.HostNumber = "+441111";
				objConfig.MessageReceiveTime = new DateTime(2000, 1, 1, 7, 30, 0);
				((XiLogWMRChannelConfig)objConfig.Channels[1]).MeterFlowIndex = 42;
				Assert.Equal(3, objManager.CheckRemoteMessagesToSend(objConfig));

				var objLogger = new WmrLogger(CommsType.Remote);
				Assert.True(objManager.ProgramWmr(null, objLogger, ref objConfig, 0));

				Assert.Equal(new[] { "SETUP", "CCD", "MRT", "FIB" }, objDevice.ReceivedCommands.Select(c => new string(c.TakeWhile(char.IsUpper).ToArray())));
				// The second field is empty; the device's settings handler keeps its current value
				// for any empty field.
				Assert.Equal("MRT07:30,", objDevice.ReceivedCommands[2]);
				Assert.Equal(42, objLogger.GetFlowIndex("B"));
				Assert.Equal("+441111", objLogger.HostNumber);
			}
		}

		[Fact]
		public void RemoteThrowsWithoutReplyInternetDoesNotWaitAndGsmSmsSendsNothing()
		{
			var objRemote = new QuickLogger(CommsType.Remote);
			// No device is attached yet, so no reply comes within QuickLogger's one-second wait,
			// and a plain Exception carrying the resource text is expected.
			var objError = Assert.Throws<Exception>(() => objRemote.ClearLoggedData());
			Assert.Equal(WmrLogger.resourceManager.GetString("srErrorSendingRemoteMessage"), objError.Message);

			var objWatch = Stopwatch.StartNew();
			Assert.True(new QuickLogger(CommsType.Internet).ClearLoggedData());
			// 900 ms is below the one-second reply timeout, so this shows that Internet does not
			// wait for a reply.
			Assert.True(objWatch.ElapsedMilliseconds < 900);

			using (WmrDevice objDevice = SmsDevice())
			{
				Assert.False(new WmrLogger(CommsType.GSMSMS).ClearLoggedData());
				Assert.Empty(objDevice.ReceivedCommands);
			}
		}
	}
}
