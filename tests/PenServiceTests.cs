/*
 * Tests the pen service over TCP, serving before and stopping after each test. The tests check
 * that a pen's lines arrive as events in order and that closing the pen brings one disconnect.
 * They also check that Stop closes connections and the port until the service is started again.
 */
using System;
using System.Net.Sockets;
using Xunit;

namespace DrateRo.AP.Tests
{
    [Collection("pen")]
    public class PenServiceTests : IDisposable
    {
        private readonly PenFixture fx;

        public PenServiceTests(PenFixture fx)
        {
            this.fx = fx;
            fx.Serve();
        }

        public void Dispose()
        {
            fx.Ap.Stop();
        }

        [Fact]
        public void PenEventsArriveOnceInOrderWithWhatThePenSent()
        {
            using (var pen = new Pen(fx.Port, "P1 2 00:11:22:33:44:55 80 HW1 SW1"))
            {
                // The test expects the bye code 3 to arrive as the LOW_POWER reason.
                pen.Send("down", "1.2.3.4 100 200 30", "1.2.3.4 101 -202 31", "up", "battery 55", "bye 3");
                Assert.Equal(new[]
                {
                    "connect P1 2", "down P1 2", "coordinate P1 2 1.2.3.4 100 200 30",
                    "coordinate P1 2 1.2.3.4 101 -202 31", "up P1 2", "battery P1 55",
                    "bye P1 TSDPEN_PEN_DISCONNECT_REASON_LOW_POWER",
                }, fx.Take(7));
            }
            Assert.Equal("disconnect P1 2", fx.Take(1)[0]);
            // Waits 300 ms to show that no second disconnect or other event follows.
            Assert.False(fx.Events.TryTake(out var more, 300), more);
        }

        [Fact]
        public void StopClosesThePortAndServingAgainServes()
        {
            using (var pen = fx.Connect("P1 2 00:11:22:33:44:55 80 HW1 SW1"))
            {
                fx.Ap.Stop();
                // A read of 0 bytes is the end of the stream, so Stop closed the pen's connection.
                Assert.Equal(0, pen.Client.GetStream().Read(new byte[1]));
            }
            Assert.Throws<SocketException>(() => new Pen(fx.Port, "P2 1 AA 50 HW SW"));
            fx.Serve();
            using (fx.Connect("P2 1 AA 50 HW SW"))
            {
            }
        }
    }
}
