/*
 * Runs the library from the command line. It takes exactly one argument, reads that file as the
 * licence and gets the single DigitalPenAP instance. It then attaches a console printer to seven
 * of its events and calls Start. After a successful Start the main thread blocks on
 * Console.ReadLine while events print, and Enter leads to Stop. The exit code is 2 for wrong
 * usage, 1 when no instance is returned or Start gives anything but ERROR_OK, and 0 after a normal
 * stop.
 */
using System;
using System.IO;

namespace DrateRo.AP.Example
{
    /// <summary>
    /// The library as a caller uses it: licence bytes from the file named on the command line,
    /// the instance, every live pen event printed, and the pen service started until Enter.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: DrateRo.AP.Example LICENCE_FILE");
                return 2;
            }
            // GetInstance takes signed bytes, so each byte is cast, and values above 127 wrap: for
            // example, 254 becomes -2.
            sbyte[] licence = Array.ConvertAll(File.ReadAllBytes(args[0]), b => (sbyte)b);
            DigitalPenAP ap = DigitalPenAP.GetInstance(licence);
            if (ap == null)
            {
                Console.WriteLine("No licence: " + args[0] + " is empty.");
                return 1;
            }

            ap.PenConnected += (time, serial, type) => Console.WriteLine($"{time} {serial} connected, type {type}");
            ap.PenDown += (time, serial, type) => Console.WriteLine($"{time} {serial} pen down");
            ap.PenCoordinate += (time, serial, type, page, x, y, force) =>
                Console.WriteLine($"{time} {serial} page {page} x {x} y {y} force {force}");
            ap.PenUp += (time, serial, type) => Console.WriteLine($"{time} {serial} pen up");
            ap.ReceivePenBatteryChanged += (string serial, ref tsdpen_battery_changed_t evt) =>
                Console.WriteLine($"{serial} battery {evt.charge}%");
            ap.PenBluetoothDisconnectionReason += (string serial, ref tsdpen_rsp_bluetooth_disconnection_reason_t evt) =>
                Console.WriteLine($"{serial} Bluetooth disconnection: {evt.res}");
            ap.PenDisconnect += (time, serial, type) => Console.WriteLine($"{time} {serial} disconnected");

            ERROR_CODE result = ap.Start(false, null, 0, 0);
            Console.WriteLine("Start: " + result);
            if (result != ERROR_CODE.ERROR_OK)
            {
                return 1;
            }
            Console.WriteLine("Serving pens; press Enter to stop.");
            Console.ReadLine();
            ap.Stop();
            return 0;
        }
    }
}
