using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DrateRo.AP.Tests
{
    /// <summary>
    /// DigitalPenAP is one instance a process, so every test shares this one, made on a free port.
    /// The calls made before the first licence with bytes are kept for the GetInstance test.
    /// </summary>
    public class PenFixture
    {
        public readonly DigitalPenAP NullLicence, EmptyLicence, Ap;
        public readonly uint Port;

        public PenFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            NullLicence = DigitalPenAP.GetInstance(null, Port);
            EmptyLicence = DigitalPenAP.GetInstance(new sbyte[0], Port);
            Ap = DigitalPenAP.GetInstance(new sbyte[] { 1, -2, 3 }, Port);
        }
    }

    [CollectionDefinition("pen")]
    public class PenCollection : ICollectionFixture<PenFixture> { }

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
