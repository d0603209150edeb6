/*
 * Tests each pen command against one connected pen, whose first line gives serial P1, type 3,
 * address AA:BB:CC, battery 77 and versions HW2 and SW2. The constructor serves and connects
 * before every test, and Dispose closes the pen and stops the service, so the next test serves
 * again. Tests send commands and compare the answers taken from the fixture's queue in the order
 * they were sent.
 */
using System;
using Xunit;

namespace DrateRo.AP.Tests
{
    /// <summary>
    /// The commands of DigitalPenAP, each sent to a connected pen behind the licence check. Their
    /// answers come through the events on the caller's thread before the command returns.
    /// </summary>
    [Collection("pen")]
    public class PenCommandTests : IDisposable
    {
        private readonly PenFixture fx;
        private readonly Pen pen;

        public PenCommandTests(PenFixture fx)
        {
            this.fx = fx;
            fx.Serve();
            pen = fx.Connect("P1 3 AA:BB:CC 77 HW2 SW2");
        }

        public void Dispose()
        {
            pen.Dispose();
            fx.Ap.Stop();
        }

        [Fact]
        public void PenInfoTellsThePenAndTheMemoryItsWritingUses()
        {
            pen.Send("battery 64", "down", "9 1 2 3", "9 4 5 6", "up");
            // Drains the five events from the battery line and the stroke with its two
            // coordinates, so the next event taken is the info answer.
            fx.Take(5);
            fx.Ap.GetPenInfo("P1");
            // The battery shows the last reported 64 rather than 77, and the expected memory use
            // is 0 percent and 32 after two coordinate lines.
            Assert.Equal("info P1 3 AA:BB:CC 64 0 32 HW2 SW2", fx.Take(1)[0]);
        }

        [Fact]
        public void OutsideTransferModeZeroCoordinatesAreKeptForDownloadUntilCleared()
        {
            // Mode 1 keeps coordinates off the live stream: only down and up arrive as events,
            // while the three coordinates wait for GetPenData.
            fx.Ap.SetPenTransMode("P1", 1);
            pen.Send("down", "9 1 2 3", "9 4 5 6", "10 7 8 9", "up");
            Assert.Equal(new[] { "down P1 3", "up P1 3" }, fx.Take(2));
            fx.Ap.GetPenData("P1");
            Assert.Equal(new[] { "coordinate P1 3 9 1 2 3", "coordinate P1 3 9 4 5 6", "coordinate P1 3 10 7 8 9" }, fx.Take(3));
            fx.Ap.ClearPenMemory("P1");
            fx.Ap.GetPenData("P1");
            // No wait is needed because answers come before the command returns, and any
            // unexpected event is shown as the failure message.
            Assert.False(fx.Events.TryTake(out var more), more);
        }

        [Fact]
        public void RtcSetCountsOnInSeconds()
        {
            fx.Ap.SetPenRTC("P1", 1000);
            fx.Ap.GetPenRTC("P1");
            // Allows up to three seconds between setting 1000 and reading it back.
            Assert.Matches("^rtc P1 3 100[0-3]$", fx.Take(1)[0]);
        }

        [Fact]
        public void NameOfAtMost24BytesIsSetAndComesBackPadded()
        {
            fx.Ap.SetCurrentPenNameExpose("P1", "Desk pen");
            // 25 bytes is one over the limit, so the test expects FAULT and the earlier name to
            // stay.
            fx.Ap.SetCurrentPenNameExpose("P1", new string('n', 25));
            fx.Ap.GetCurrentPenNameExpose("P1");
            fx.Ap.SetCurrentPenNameExpose("P1", new string('m', 24));
            fx.Ap.GetCurrentPenNameExpose("P1");
            // The shorter name comes back filled with NUL characters to 24 bytes, while the
            // 24-byte name comes back unchanged.
            Assert.Equal(new[]
            {
                "set name P1 TSDPEN_SET_PEN_NAME_RES_SUCCESS", "set name P1 TSDPEN_SET_PEN_NAME_RES_FAULT",
                "name P1 TSDPEN_GET_PEN_NAME_RES_SUCCESS " + "Desk pen".PadRight(24, '\0'),
                "set name P1 TSDPEN_SET_PEN_NAME_RES_SUCCESS", "name P1 TSDPEN_GET_PEN_NAME_RES_SUCCESS " + new string('m', 24),
            }, fx.Take(5));
        }

        [Fact]
        public void LedsAreCheckedKeptAndShownWithTheTemporaryStateUntilDisabled()
        {
            // Types 1 and 5 are accepted, types 0 and 6 are refused with NSP_TYPE, and state 0 is
            // refused with NSP_STATE.
            foreach (var (type, state) in new[] { (1, LED_STATE_E.BLUE_LIGHT_ON), (5, LED_STATE_E.RED_LIGHT_FLASHING),
                (0, LED_STATE_E.BLUE_LIGHT_ON), (6, LED_STATE_E.BLUE_LIGHT_ON), (2, (LED_STATE_E)0) })
            {
                var unit = new led_list_unit_s { type = (byte)type, state = (byte)state };
                fx.Ap.SetCurrentPenLedExpose("P1", ref unit);
            }
            var tmp = new led_tmp_state_s { type = (byte)LED_TYPE_E.BLE_CONNECT_LED, state = (byte)LED_STATE_E.GREEN_LIGHT_ON, is_enable = true, is_contd = true };
            fx.Ap.SetCurrentPenLedTemporaryExpose("P1", ref tmp);
            fx.Ap.GetCurrentPenLedExpose("P1");
            tmp.is_enable = false;
            fx.Ap.SetCurrentPenLedTemporaryExpose("P1", ref tmp);
            fx.Ap.GetCurrentPenLedExpose("P1");
            // Between the two reads only the type 2 entry changes, from 2 to 0, as the temporary
            // state is enabled and then disabled.
            Assert.Equal(new[]
            {
                "set led P1 TSDPEN_SET_PEN_LED_STATE_RES_SUCCESS", "set led P1 TSDPEN_SET_PEN_LED_STATE_RES_SUCCESS",
                "set led P1 TSDPEN_SET_PEN_LED_STATE_RES_NSP_TYPE", "set led P1 TSDPEN_SET_PEN_LED_STATE_RES_NSP_TYPE",
                "set led P1 TSDPEN_SET_PEN_LED_STATE_RES_NSP_STATE", "set led tmp P1 TSDPEN_SET_PEN_LED_STATE_RES_SUCCESS",
                "led P1 TSDPEN_GET_PEN_LED_STATE_RES_SUCCESS 1:1 2:2 3:0 4:0 5:132",
                "set led tmp P1 TSDPEN_SET_PEN_LED_STATE_RES_SUCCESS",
                "led P1 TSDPEN_GET_PEN_LED_STATE_RES_SUCCESS 1:1 2:0 3:0 4:0 5:132",
            }, fx.Take(9));
        }

        [Fact]
        public void BuzzerChecksOnOffFrequencyAndBuzzTime()
        {
            // Off with zero frequency and time succeeds. Frequencies 1000 and 4000 and buzz times
            // 1 and 0 are refused, both errors show together, and an onoff of 2 is not supported.
            foreach (var (onoff, freq, time) in new (uint, uint, uint)[] { (1, 2000, 100), (0, 0, 0), (1, 1000, 100), (1, 3000, 1), (1, 4000, 0), (2, 2000, 100) })
            {
                var buzzer = new tsdpen_buzzer_set_t { onoff = onoff, buzz_freq = freq, buzz_time = time };
                fx.Ap.SetCurrentPenBuzzerExpose("P1", ref buzzer);
            }
            Assert.Equal(new[]
            {
                "buzzer P1 TSDPEN_BUZZER_SET_SUCCESS", "buzzer P1 TSDPEN_BUZZER_SET_SUCCESS", "buzzer P1 TSDPEN_BUZZER_SET_FREQ_ERROR",
                "buzzer P1 TSDPEN_BUZZER_SET_BUZZ_TIME_ERROR", "buzzer P1 TSDPEN_BUZZER_SET_FREQ_BUZZ_TIME_ERROR", "buzzer P1 TSDPEN_BUZZER_SET_NSP",
            }, fx.Take(6));
        }

        [Fact]
        public void ShutdownTimeIsKeptUpTo1800()
        {
            fx.Ap.SetShutdownTimeExpose("P1", 600);
            fx.Ap.SetShutdownTimeExpose("P1", 1801);
            fx.Ap.GetShutdownTimeExpose("P1");
            // The refused 1801 leaves the 600 set before it, which the read returns.
            Assert.Equal(new[]
            {
                "set shutdown P1 TSDPEN_TIME_SET_TIMEOUT_VALUE_RES_SUCCESS", "set shutdown P1 TSDPEN_TIME_SET_TIMEOUT_VALUE_RES_ILLEGAL_VALUE",
                "shutdown P1 TSDPEN_TIME_GET_TIMEOUT_VALUE_RES_SUCCESS 600",
            }, fx.Take(3));
        }

        [Fact]
        public void HandwritingIsCountedByTheDayOfTheRtcItWasWrittenIn()
        {
            // Written while the RTC is near 0, this stroke's two coordinates count as 2 in the day
            // starting at 0.
            pen.Send("down", "9 1 1 1", "9 2 2 2", "up");
            fx.Take(4);
            // 2 * 86400 + 5 = 172805 falls in the day starting at 172800, so the next stroke's one
            // coordinate counts there and the day at 86400 stays 0.
            fx.Ap.SetPenRTC("P1", 2 * 86400 + 5);
            pen.Send("down", "9 3 3 3", "up");
            fx.Take(3);
            var ts = new hdwrdist_set_ts_t { st_rtc = 0, day = 3 };
            // The caller allocates the list array, which is filled through ref, and the count
            // comes back in list_cnt.
            var list = new hdwrdist_list_t { list = new hdwrdist_list_unit_t[30] };
            fx.Ap.GetCurrentHandwritingDistributionExpose("P1", ref ts, ref list);
            Assert.Equal("3 0:2 86400:0 172800:1", PenFixture.Distribution(list));
            Assert.Equal("handwriting P1 TSDPEN_GET_PEN_HDWRDIST_RES_SUCCESS 3 0:2 86400:0 172800:1", fx.Take(1)[0]);
            ts.day = 0;
            fx.Ap.GetCurrentHandwritingDistributionExpose("P1", ref ts, ref list);
            Assert.Equal(8u, list.list_cnt);
            fx.Take(1);
            fx.Ap.GetCurrentHandwritingDistributionExpose("P9", ref ts, ref list);
            Assert.Equal(0u, list.list_cnt);
            Assert.Equal("handwriting P9 TSDPEN_GET_PEN_HDWRDIST_RES_NO_RSP 0", fx.Take(1)[0]);
        }
    }
}
