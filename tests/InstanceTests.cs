/*
 * Checks the single-instance rules on the shared fixture. GetInstance with a null or empty licence
 * gives null, and any later call returns the first instance whatever its licence or port. Start
 * fails the licence check without opening the port.
 */
using System.Net.Sockets;
using Xunit;

namespace DrateRo.AP.Tests
{
    [Collection("pen")]
    public class InstanceTests
    {
        private readonly PenFixture fx;

        public InstanceTests(PenFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void GetInstanceNeedsLicenceBytesThenKeepsTheFirstInstance()
        {
            Assert.Null(fx.NullLicence);
            Assert.Null(fx.EmptyLicence);
            Assert.NotNull(fx.Ap);
            Assert.Same(fx.Ap, DigitalPenAP.GetInstance(new sbyte[] { 9 }, fx.Port + 1));
            Assert.Same(fx.Ap, DigitalPenAP.GetInstance(null));
        }

        [Fact]
        public void StartIsRefusedByTheLicenceCheckAndServesNothing()
        {
            Assert.Equal(ERROR_CODE.ERROR_LICENSE_VALIDATION_FAILED, fx.Ap.Start(false, null, 0, 0));
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", (int)fx.Port));
        }
    }
}
