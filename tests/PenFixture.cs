using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace DrateRo.AP.Tests
{
    /// <summary>
    /// DigitalPenAP is one instance a process, so every test shares this one, made on a free port.
    /// The calls made before the first licence with bytes are kept for the GetInstance test. Every
    /// public event is written as a line of text into Events, in the order the events came.
    /// </summary>
    public class PenFixture
    {
        public readonly DigitalPenAP NullLicence, EmptyLicence, Ap;
        public readonly uint Port;
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        /// <summary>The stand-in's pen service, which a valid licence would start.</summary>
        [DllImport("DrateRoAP.dll")]
        private static extern int servePens();

        public PenFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = (uint)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            NullLicence = DigitalPenAP.GetInstance(null, Port);
            EmptyLicence = DigitalPenAP.GetInstance(new sbyte[0], Port);
            Ap = DigitalPenAP.GetInstance(new sbyte[] { 1, -2, 3 }, Port);

            Ap.PenConnected += (time, serial, type) => Events.Add($"connect {serial} {type}");
            Ap.PenDown += (time, serial, type) => Events.Add($"down {serial} {type}");
            Ap.PenCoordinate += (time, serial, type, page, x, y, force) => Events.Add($"coordinate {serial} {type} {page} {x} {y} {force}");
            Ap.PenUp += (time, serial, type) => Events.Add($"up {serial} {type}");
            Ap.ReceivePenBatteryChanged += (string serial, ref tsdpen_battery_changed_t evt) => Events.Add($"battery {serial} {evt.charge}");
            Ap.PenBluetoothDisconnectionReason += (string serial, ref tsdpen_rsp_bluetooth_disconnection_reason_t evt) => Events.Add($"bye {serial} {evt.res}");
            Ap.PenDisconnect += (time, serial, type) => Events.Add($"disconnect {serial} {type}");
            Ap.PenInfo += (time, serial, type, mac, battery, memoryPercent, memoryUsed, hw, sw) =>
                Events.Add($"info {serial} {type} {mac} {battery} {memoryPercent} {memoryUsed} {hw} {sw}");
            Ap.PenRTC += (time, serial, type, rtc) => Events.Add($"rtc {serial} {type} {rtc}");
            Ap.PenSetName += (string serial, ref tsdpen_rsp_set_pen_name_t evt) => Events.Add($"set name {serial} {evt.res}");
            Ap.PenPenGetName += (string serial, ref tsdpen_rsp_get_pen_name_t evt) =>
                Events.Add($"name {serial} {evt.res} {Encoding.ASCII.GetString(evt.name)}");
            Ap.PenPenSetLed += (string serial, ref tsdpen_rsp_set_pen_led_state_t evt) => Events.Add($"set led {serial} {evt.res}");
            Ap.PenPenSetLedTemporary += (string serial, ref tsdpen_rsp_set_pen_led_state_t evt) => Events.Add($"set led tmp {serial} {evt.res}");
            Ap.PenGetLed += (string serial, ref tsdpen_rsp_get_pen_led_state_t evt) =>
                Events.Add($"led {serial} {evt.res} " + string.Join(" ", evt.details.Select(d => $"{d.type}:{d.state}")));
            Ap.PenSetBuzzer += (string serial, ref tsdpen_rsp_set_buzzer_t evt) => Events.Add($"buzzer {serial} {evt.res}");
            Ap.PenSetShutDownTime += (string serial, ref tsdpen_rsp_set_timeout_val_t evt) => Events.Add($"set shutdown {serial} {evt.res}");
            Ap.PenGetShutDown += (string serial, ref tsdpen_rsp_get_timeout_val_t evt) => Events.Add($"shutdown {serial} {evt.res} {evt.ttv}");
            Ap.PenGetHandwriting += (string serial, ref tsdpen_rsp_get_pen_hdwrdist_t evt) =>
                Events.Add($"handwriting {serial} {evt.res} {Distribution(evt.p_list)}");
        }

        /// <summary>
        /// Begins behind the licence check: Start is refused, then servePens starts the service.
        /// </summary>
        public void Serve()
        {
            Assert.Equal(ERROR_CODE.ERROR_LICENSE_VALIDATION_FAILED, Ap.Start(false, null, 0, 0));
            Assert.Equal(0, servePens());
            while (Events.TryTake(out _))
            {
            }
        }

        /// <summary>A distribution as text: its count, then rtc:count for each entry.</summary>
        public static string Distribution(hdwrdist_list_t list)
        {
            return string.Join(" ", list.list.Take((int)list.list_cnt).Select(u => $"{u.rtc}:{u.hdwr_evt_cnt}").Prepend(list.list_cnt.ToString()));
        }

        /// <summary>The next count events; pen events come on the service's thread.</summary>
        public string[] Take(int count)
        {
            return Enumerable.Range(0, count).Select(_ => Events.TryTake(out var e, 5000) ? e : "none in 5 s").ToArray();
        }

        /// <summary>A pen that connects and sends its first line, once the service has it.</summary>
        public Pen Connect(string firstLine)
        {
            var pen = new Pen(Port, firstLine);
            var first = firstLine.Split(' ');
            Assert.Equal($"connect {first[0]} {first[1]}", Take(1)[0]);
            return pen;
        }
    }

    [CollectionDefinition("pen")]
    public class PenCollection : ICollectionFixture<PenFixture> { }

    /// <summary>A pen: a TCP client of the service that sends text lines.</summary>
    public sealed class Pen : IDisposable
    {
        public readonly TcpClient Client;

        public Pen(uint port, string firstLine)
        {
            Client = new TcpClient("127.0.0.1", (int)port);
            Send(firstLine);
        }

        public void Send(params string[] lines)
        {
            Client.GetStream().Write(Encoding.ASCII.GetBytes(string.Concat(lines.Select(l => l + "\n"))));
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }
}
