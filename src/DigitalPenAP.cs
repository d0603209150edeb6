/*
 * Wraps a native digital pen library through P/Invoke as one managed object and turns its C
 * callbacks into .NET events. GetInstance builds the single instance. Its constructor hands the
 * license bytes and listening port to the native library and keeps the returned handle, which
 * every later native call receives. Start wraps private forwarding methods in native-callable
 * delegates, keeps them in fields, registers them and then starts the service. Each callback then
 * reaches a forwarding method that raises the matching public event if it has subscribers. Command
 * methods return nothing, so replies can only arrive through those callbacks, and the unLoad flag
 * tells Stop and the finalizer whether the service is running.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

#pragma warning disable 0067, 0169
namespace DrateRo.AP
{
    /// <summary>
    /// Digital pen application library class
    /// </summary>
    public class DigitalPenAP
    {
        #region Native Delegate Functions
        /// <summary>
        /// Native-side callback signatures. The Cdecl attribute makes the function pointer built
        /// from each delegate use the calling convention the native library expects. LPStr marshals
        /// the native char pointer into a fresh managed string on every call. Every callback
        /// carries the pen serial and, except for the struct-based ones, a 64-bit time value and an
        /// integer pen type.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenPenRtcEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, UInt64 rtc);

        /// <summary>
        /// Connect, disconnect, up and down share one parameter shape (time, serial, type) but are
        /// separate delegate types, so each native registrar takes only its own kind.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenConnectEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenDisconnectEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenUpEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenDownEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);

        /// <summary>
        /// Coordinate callback: besides the pen, it carries the page serial, the integer position
        /// cx/cy and the force. Force is a UInt16, so it ranges from 0 to 65535.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenCoordinateEventHandler(UInt64 time, 
            [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, 
            [MarshalAs(UnmanagedType.LPStr)] string pageSerial, 
			int cx, int cy, 
            UInt16 force);

        /// <summary>
        /// Pen status callback: MAC address, battery and memory percentages, memory used in bytes,
        /// and hardware and software strings, each string marshaled from an ANSI char pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenPenInfoEventHandler(UInt64 time, 
            [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, 
            [MarshalAs(UnmanagedType.LPStr)] string penMacAddress, 
            int batteryPercent, 
            int memoryPercent, 
            int memoryUsedInBytes,
            [MarshalAs(UnmanagedType.LPStr)] string hw,
            [MarshalAs(UnmanagedType.LPStr)] string sw
            );

        /// <summary>
        /// Struct-based callbacks receive a pointer to a native response struct. Declaring it as
        /// ref makes the marshaler hand that struct to the managed method by reference instead of
        /// as a raw pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenBluetoothDisconnectionReasonFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_bluetooth_disconnection_reason_t evt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenSetNameResultFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_name_t evt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenGetNameFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_name_t evt);

        /// <summary>
        /// The set-LED and temporary set-LED results use the same response struct. They still need
        /// distinct delegate types because each is passed to a different native registrar.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenSetLedResultFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_led_state_t evt);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenSetLedTemporaryResultFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_led_state_t evt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenGetLedFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_led_state_t evt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenSetBuzzerResultFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_buzzer_t evt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenSetShutDownTimeResultFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_timeout_val_t evt);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenGetShutDownTimeFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_timeout_val_t evt);

        /// <summary>
        /// Handwriting reply: the response struct type differs from the structs passed to the
        /// request call that fetches the distribution.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnPenGetHandwritingFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_hdwrdist_t evt);

        /// <summary>
        /// Battery change callback: unlike the others in this group, it has no matching request
        /// method in this class, so it fires only when the native library reports a change.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void OnReceivePenBatteryChangedFunc([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_battery_changed_t evt);
        #endregion  Native Delegate Functions   


        #region Caller Delegate Functions
        /// <summary>
        /// Public delegate types for subscribers, one per native callback, with the same
        /// parameters. In this class they are only invoked from managed forwarding methods, never
        /// handed to native code.
        /// </summary>
        public delegate void APPenPenRTCEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, UInt64 rtc);
        public delegate void APPenConnectEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);
        public delegate void APPenDisconnectEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);
        public delegate void APPenUpEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);
        public delegate void APPenDownEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType);
        /// <summary>
        /// Subscriber signature for coordinates: same order as the native callback, so forwarding
        /// passes every argument through unchanged.
        /// </summary>
        public delegate void APPenCoordinateEventHandler(UInt64 time,
            [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType,
            [MarshalAs(UnmanagedType.LPStr)] string pageSerial, 
			int cx, int cy,
            UInt16 force);
        /// <summary>
        /// Subscriber signature for pen status: nine parameters in the same order as the native
        /// pen-info callback.
        /// </summary>
        public delegate void APPenPenInfoEventHandler(UInt64 time,
            [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType,
            [MarshalAs(UnmanagedType.LPStr)] string penMacAddress,
            int batteryPercent,
            int memoryPercent,
            int memoryUsedInBytes,
            [MarshalAs(UnmanagedType.LPStr)] string hw,
            [MarshalAs(UnmanagedType.LPStr)] string sw);

        /// <summary>
        /// Struct-based subscriber signatures take the response struct by ref, so the forwarding
        /// method can pass on the same variable it received instead of a copy.
        /// </summary>
        public delegate void APPenBluetoothDisconnectionReason([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_bluetooth_disconnection_reason_t evt);

        public delegate void APPenSetNameResult([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_name_t evt);

        public delegate void APPenGetName([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_name_t evt);

        public delegate void APPenSetLedResult([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_led_state_t evt);
        /// <summary>
        /// Temporary LED result: same struct as the persistent LED result, so only the event raised
        /// tells the two replies apart.
        /// </summary>
        public delegate void APPenSetLedTemporaryResult([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_led_state_t evt);

        public delegate void APPenGetLed([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_led_state_t evt);

        public delegate void APPenSetBuzzerResult([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_buzzer_t evt);

        public delegate void APPenSetShutDownTimeResult([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_timeout_val_t evt);

        public delegate void APPenGetShutDownTime([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_timeout_val_t evt);

        public delegate void APPenGetHandwriting([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_hdwrdist_t evt);

        /// <summary>
        /// Battery change subscriber signature: serial plus the native battery struct by ref.
        /// </summary>
        public delegate void APReceivePenBatteryChanged([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_battery_changed_t evt);
        #endregion Caller Delegate Functions

        #region Private Member Values,Events
        // all events 
        private OnPenCoordinateEventHandler _coordinateEvent;
        /// <summary>
        /// Native-callable delegates built in Start. They are kept in fields because native code
        /// holds only a function pointer, and the garbage collector may collect a delegate that no
        /// managed reference keeps alive. A later callback through the stale pointer would then
        /// fail.
        /// </summary>
        private OnPenDownEventHandler _pendownEvent;
        private OnPenUpEventHandler _penUpEvent;
        private OnPenConnectEventHandler _penConnectedEvent;
        private OnPenDisconnectEventHandler _penDisconnectEvent;
        private OnPenPenInfoEventHandler _penPenInfoEvent;
        private OnPenPenRtcEventHandler _penPenRtcEvent;

        /// <summary>
        /// Delegates for the struct-based callbacks, kept alive for the same reason as the ones
        /// above. Each is bound to the matching forwarding method in Start.
        /// </summary>
        private OnPenBluetoothDisconnectionReasonFunc _penBluetoothDisconnectionReason;
        private OnPenSetNameResultFunc _penSetNameResult;
        private OnPenGetNameFunc _penGetName;
        private OnPenSetLedResultFunc _penSetLedResult;
        private OnPenSetLedTemporaryResultFunc _penSetLedTemporaryResult;
        private OnPenGetLedFunc _penGetLed;
        private OnPenSetBuzzerResultFunc _penSetBuzzerResult;
        private OnPenSetShutDownTimeResultFunc _penSetShutDownTimeResult;
        private OnPenGetShutDownTimeFunc _penGetShutDownTime;
        private OnPenGetHandwritingFunc _penGetHandwriting;
        private OnReceivePenBatteryChangedFunc _receivePenBatteryChanged;
        // public events
        public event APPenCoordinateEventHandler PenCoordinate;
        /// <summary>
        /// Public events that callers subscribe to. They stay null until someone attaches a
        /// handler, and the forwarding methods check for that before raising them.
        /// </summary>
        public event APPenDownEventHandler PenDown;
        public event APPenUpEventHandler PenUp;
        public event APPenConnectEventHandler PenConnected;
        public event APPenDisconnectEventHandler PenDisconnect;
        public event APPenPenInfoEventHandler PenInfo;
        public event APPenPenRTCEventHandler PenRTC;

        /// <summary>
        /// Struct-based public events. Each is raised from the native callback of the same kind
        /// with the serial and the struct by ref.
        /// </summary>
        public event APPenBluetoothDisconnectionReason PenBluetoothDisconnectionReason;
        public event APPenSetNameResult PenSetName;
        /// <summary>
        /// Raised with the reply to GetCurrentPenNameExpose when the native library sends it
        /// through the get-name callback.
        /// </summary>
        public event APPenGetName PenPenGetName;
        public event APPenSetLedResult PenPenSetLed; 
        public event APPenSetLedTemporaryResult PenPenSetLedTemporary;
        public event APPenGetLed PenGetLed;
        /// <summary>
        /// Raised when the native library reports the result of SetShutdownTimeExpose through the
        /// set-shutdown-time callback.
        /// </summary>
        public event APPenSetShutDownTimeResult PenSetShutDownTime;
        public event APPenSetBuzzerResult PenSetBuzzer;
        public event APPenGetShutDownTime PenGetShutDown;
        /// <summary>
        /// Raised from the handwriting-distribution callback registered in Start.
        /// </summary>
        public event APPenGetHandwriting PenGetHandwriting;
        public event APReceivePenBatteryChanged ReceivePenBatteryChanged;

        // Fire public events
        private void PenRTCEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, UInt64 rtc)
        {
            // Fire the caller requested public event
            if (PenRTC != null)
            {
                // Forwarding methods run on whatever thread the native library uses for the
                // callback, and so do the subscriber handlers they call. With no subscriber, the
                // null check makes the native event pass without effect.
                PenRTC(time, penSerial, penType,rtc);
            }
        }
        private void PenConnectEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType)
        {
            // Fire the caller requested public event
            if (PenConnected != null)
            {
                // Forwards a connection report with the time, serial and type the native side
                // supplied.
                PenConnected(time, penSerial, penType);
            }
        }
        private void PenDisconnectEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType)
        {
            // Fire the caller requested public event
            if (PenDisconnect != null)
            {
                // Forwards a disconnection report. The separate Bluetooth disconnection reason
                // arrives through its own callback and event.
                PenDisconnect(time, penSerial, penType);
            }
        }
        private void PenUpEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType)
        {
            // Fire the caller requested public event
            if (PenUp != null)
            {
                // Forwards a pen-up report unchanged to PenUp subscribers.
                PenUp(time, penSerial, penType);
            }
        }
        private void PenDownEventHandler(UInt64 time, [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType)
        {
            // Fire the caller requested public event
            if (PenDown != null)
            {
                // Forwards a pen-down report unchanged to PenDown subscribers.
                PenDown(time, penSerial, penType);
            }
        }
        private void PenCoordinateEventHandler(UInt64 time, 
            [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, 
            [MarshalAs(UnmanagedType.LPStr)] string pageSerial, 
			int cx, int cy, 
            UInt16 force)
        {
            // Fire the caller requested public event
            if (PenCoordinate != null)
            {
                // Coordinates pass through untouched: no scaling, filtering or page check happens
                // here, so subscribers see exactly what the native callback delivered.
                PenCoordinate(time, penSerial, penType, pageSerial, cx, cy, force);
            }
        }
        private void PenPenInfoEventHandler(UInt64 time, 
            [MarshalAs(UnmanagedType.LPStr)] string penSerial, int penType, 
            [MarshalAs(UnmanagedType.LPStr)] string penMacAddress,
            int batteryPercent, int memoryPercent, int memoryUsedInBytes,
            [MarshalAs(UnmanagedType.LPStr)] string hw,
            [MarshalAs(UnmanagedType.LPStr)] string sw)
        {
            // Fire the caller requested public event
            if (PenInfo != null)
            {
                // All nine pen-info values are forwarded in the order the native callback supplied
                // them.
                PenInfo(time, penSerial, penType, penMacAddress, batteryPercent, memoryPercent, memoryUsedInBytes, hw, sw);
            }
        }

        private void PenBluetoothDisconnectionReasonEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_bluetooth_disconnection_reason_t evt)
        {
            // Fire the caller requested public event
            if (PenBluetoothDisconnectionReason != null)
            {
                // Passes evt on by ref, so subscribers work on the same variable the native
                // marshaler provided to this method.
                PenBluetoothDisconnectionReason(penSerial, ref evt);
            }
        }

        private void PenSetNameEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_name_t evt)
        {
            // Fire the caller requested public event
            if (PenSetName != null)
            {
                // Reports the result of SetCurrentPenNameExpose to PenSetName subscribers.
                PenSetName(penSerial, ref evt);
            }
        }

        private void PenPenGetNameEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_name_t evt)
        {
            // Fire the caller requested public event
            if (PenPenGetName != null)
            {
                // Delivers the name reply requested through GetCurrentPenNameExpose.
                PenPenGetName(penSerial, ref evt);
            }
        }

        private void PenPenSetLedEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_led_state_t evt)
        {
            // Fire the caller requested public event
            if (PenPenSetLed != null)
            {
                // Reports the result of SetCurrentPenLedExpose.
                PenPenSetLed(penSerial, ref evt);
            }
        }
        private void PenPenSetLedTemporaryEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_pen_led_state_t evt)
        {
            // Fire the caller requested public event
            if (PenPenSetLedTemporary != null)
            {
                // Reports the result of SetCurrentPenLedTemporaryExpose through its own event,
                // although the struct type matches the persistent LED result.
                PenPenSetLedTemporary(penSerial, ref evt);
            }
        }
        private void PenGetLedEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_led_state_t evt)
        {
            // Fire the caller requested public event
            if (PenGetLed != null)
            {
                // Delivers the LED state requested through GetCurrentPenLedExpose.
                PenGetLed(penSerial, ref evt);
            }
        }

        private void PenSetShutDownTimeEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_timeout_val_t evt)
        {
            // Fire the caller requested public event
            if (PenSetShutDownTime != null)
            {
                // Reports the result of SetShutdownTimeExpose.
                PenSetShutDownTime(penSerial, ref evt);
            }
        }

        private void PenSetBuzzerEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_set_buzzer_t evt)
        {
            // Fire the caller requested public event
            if (PenSetBuzzer != null)
            {
                // Reports the result of SetCurrentPenBuzzerExpose.
                PenSetBuzzer(penSerial, ref evt);
            }
        }

        private void PenGetShutDownEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_timeout_val_t evt)
        {
            // Fire the caller requested public event
            if (PenGetShutDown != null)
            {
                // Delivers the shutdown time requested through GetShutdownTimeExpose.
                PenGetShutDown(penSerial, ref evt);
            }
        }

        private void PenGetHandwritingEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_rsp_get_pen_hdwrdist_t evt)
        {
            // Fire the caller requested public event
            if (PenGetHandwriting != null)
            {
                // Delivers the handwriting distribution reply from the native callback.
                PenGetHandwriting(penSerial, ref evt);
            }
        }

        private void ReceivePenBatteryChangedEventHandler([MarshalAs(UnmanagedType.LPStr)] string penSerial, ref tsdpen_battery_changed_t evt)
        {
            // Fire the caller requested public event
            if (ReceivePenBatteryChanged != null)
            {
                // Forwards battery change notices, which arrive without a request from this class.
                ReceivePenBatteryChanged(penSerial, ref evt);
            }
        }
        #endregion

        #region Native Functions
        /// <summary>
        /// Get digital pen application interface instance.
        /// </summary>
        /// <returns>C-type pointer</returns>
        [DllImport("DrateRoAP.dll", EntryPoint = "getDigitalPenAPInstance", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr getDigitalPenAPInstance(byte[] licBytes, int nLen, uint port);

        /// <summary>
        /// Takes the handle by ref, so the native function receives the address of digitalPenAPPtr
        /// and can write back to that field.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "destoryDigitalPenAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void destoryDigitalPenAP(ref IntPtr digtalPenap);

        /// <summary>
        /// Starts the service. With CharSet.Ansi the char array is marshaled as one-byte ANSI
        /// characters, the bool is marshaled as a four-byte Win32 BOOL by default, and the int
        /// result becomes the ERROR_CODE that Start returns.
        /// </summary>
        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int startPenAP(IntPtr digtalPenap, bool is_enable_log, char[] file_path, int file_size, int flush_size);
        /// <summary>
        /// Stops the service. It is called from Stop and, if the service is still marked running,
        /// from the finalizer.
        /// </summary>
        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stopPenAP(IntPtr digtalPenap);

        /// <summary>
        /// Each registrar hands a delegate to the native library as a function pointer. The
        /// delegate must stay referenced afterwards, which the private fields ensure.
        /// </summary>
        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenConnectEventHandlerAP(IntPtr digtalPenap, OnPenConnectEventHandler fun);

        /// <summary>
        /// Registrar for the disconnect callback, bound under the name the native library exports.
        /// </summary>
        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenDisonnectEventHandlerAP(IntPtr digtalPenap, OnPenDisconnectEventHandler fun);

        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenUpEventHandlerAP(IntPtr digtalPenap, OnPenUpEventHandler fun);

        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenDownEventHandlerAP(IntPtr digtalPenap, OnPenDownEventHandler fun);

        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenCoordinateEventHandlerAP(IntPtr digtalPenap, OnPenCoordinateEventHandler fun);

        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenInfoEventHandlerAP(IntPtr digtalPenap, OnPenPenInfoEventHandler fun);

        [DllImport("DrateRoAP.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenRtcEventHandlerAP(IntPtr digtalPenap, OnPenPenRtcEventHandler fun);

        /// <summary>
        /// EntryPoint binds the native export getPenInfo to this private managed name. Without a
        /// CharSet the default Ansi marshaling sends each string as a null-terminated ANSI char
        /// pointer.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "getPenInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getSinglePenInfo(IntPtr digtalPenap, string pensrial);

        /// <summary>
        /// Sends the request to clear the memory of the pen with the given serial.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "clearPenMemory", CallingConvention = CallingConvention.Cdecl)]
        private static extern void clearSinglePenMemory(IntPtr digtalPenap, string penserial);

        /// <summary>
        /// Starts the download of stored data from the pen. The data arrive through the registered
        /// callbacks, not as a return value.
        /// </summary>
        [DllImport("DrateRoAP.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void beginGetPenData(IntPtr digtalPenap, string penserial);

        /// <summary>
        /// Sends a 64-bit RTC value for the pen with the given serial.
        /// </summary>
        [DllImport("DrateRoAP.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenRTC(IntPtr digtalPenap, string penserial,UInt64 rtc);

        /// <summary>
        /// Requests the pen's RTC. The reply comes back through the RTC callback.
        /// </summary>
        [DllImport("DrateRoAP.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getPenRTC(IntPtr digtalPenap, string penserial);

        /// <summary>
        /// Sends an integer transfer mode. The meaning of each value is defined by the native
        /// library.
        /// </summary>
        [DllImport("DrateRoAP.dll",CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenTransMode(IntPtr digtalPenap, string penserial, int mode);

        /// <summary>
        /// Sends a new pen name as an ANSI string alongside the serial.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetCurrentPenNameExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setCurrentPenNameExpose(IntPtr digtalPenap, string penserial, string name);

        [DllImport("DrateRoAP.dll", EntryPoint = "GetCurrentPenNameExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getCurrentPenNameExpose(IntPtr digtalPenap, string penserial);

        /// <summary>
        /// The LED state struct is passed by ref, so the native function receives its address and
        /// the caller's variable is marshaled in and out.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetCurrentPenLedExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setCurrentPenLedExpose(IntPtr digtalPenap, string penserial, ref led_list_unit_s led_state);

        /// <summary>
        /// Temporary LED request, passed by ref like the persistent one but using its own struct
        /// type.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetCurrentPenLedTemporaryExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setCurrentPenLedTemporaryExpose(IntPtr digtalPenap, string penserial, ref led_tmp_state_s led_tmp_state);

        [DllImport("DrateRoAP.dll", EntryPoint = "GetCurrentPenLedExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getCurrentPenLedExpose(IntPtr digtalPenap, string penserial);

        /// <summary>
        /// Buzzer settings struct, passed by ref to the native function.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetCurrentPenBuzzerExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setCurrentPenBuzzerExpose(IntPtr digtalPenap, string penserial, ref tsdpen_buzzer_set_t buzzer);

        /// <summary>
        /// The shutdown time is a UInt16, so only values from 0 to 65535 can be sent.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetShutdownTimeExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setShutdownTimeExpose(IntPtr digtalPenap, string penserial, UInt16 set_ttv);

        [DllImport("DrateRoAP.dll", EntryPoint = "GetShutdownTimeExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getShutdownTimeExpose(IntPtr digtalPenap, string penserial);

        /// <summary>
        /// Passes two structs by ref, so whatever the native side writes into them is visible to
        /// the caller after return.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "GetCurrentHandwritingDistributionExpose", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getCurrentHandwritingDistributionExpose(IntPtr digtalPenap, string penserial, ref hdwrdist_set_ts_t p_ts, ref hdwrdist_list_t p_list);

        // Set native(C-type) event handler.
        [DllImport("DrateRoAP.dll", EntryPoint = "ReceivePenBluetoothDisconnectionReasonEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void receivePenBluetoothDisconnectionReasonEventHandlerAP(IntPtr digtalPenap, OnPenBluetoothDisconnectionReasonFunc fun);
        /// <summary>
        /// Registrars for the struct-based callbacks. EntryPoint keeps the native export names,
        /// including the spelling in SetPenLedTemproryEventHandlerAP.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetPenNameEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenNameEventHandlerAP(IntPtr digtalPenap, OnPenSetNameResultFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "GetPenNameEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getPenNameEventHandlerAP(IntPtr digtalPenap, OnPenGetNameFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "SetPenLedEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenLedEventHandlerAP(IntPtr digtalPenap, OnPenSetLedResultFunc fun);
        /// <summary>
        /// Registers the temporary LED result callback under the export name as spelled.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "SetPenLedTemproryEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenLedTemproryEventHandlerAP(IntPtr digtalPenap, OnPenSetLedTemporaryResultFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "GetPenLedEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getPenLedEventHandlerAP(IntPtr digtalPenap, OnPenGetLedFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "SetPenBuzzerEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenBuzzerEventHandlerAP(IntPtr digtalPenap, OnPenSetBuzzerResultFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "SetPenShutDownTimeEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void setPenShutDownTimeEventHandlerAP(IntPtr digtalPenap, OnPenSetShutDownTimeResultFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "GetPenShutDownTimeEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getPenShutDownTimeEventHandlerAP(IntPtr digtalPenap, OnPenGetShutDownTimeFunc fun);
        [DllImport("DrateRoAP.dll", EntryPoint = "GetHandwritingDistributionEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getHandwritingDistributionEventHandlerAP(IntPtr digtalPenap, OnPenGetHandwritingFunc fun);
        /// <summary>
        /// Registers the battery change callback, the last one setAPHandlers installs.
        /// </summary>
        [DllImport("DrateRoAP.dll", EntryPoint = "ReceivePenBatteryChangedEventHandlerAP", CallingConvention = CallingConvention.Cdecl)]
        private static extern void receivePenBatteryChangedEventHandlerAP(IntPtr digtalPenap, OnReceivePenBatteryChangedFunc fun);

        #endregion Native Functions

        #region Instance Value
        /// <summary>
        /// Holds the single instance. Once set it is never cleared in this class, so the object
        /// stays reachable for as long as the class is loaded.
        /// </summary>
        private static DigitalPenAP instance = null;
        #endregion

        /// <summary>
        /// Registers every stored delegate with the native library through the handle from the
        /// constructor. Start calls it after filling all the fields and before startPenAP, so
        /// callbacks are in place before the service can raise events. The null checks skip any
        /// field that was never set.
        /// </summary>
        private void setAPHandlers()
        {
            // Pen motion and connection callbacks are registered first, then the struct-based
            // ones. No dependency on this order is shown.
            if (_coordinateEvent != null)
            {
                setPenCoordinateEventHandlerAP(digitalPenAPPtr, _coordinateEvent);
            }
            if (_pendownEvent != null)
            {
                setPenDownEventHandlerAP(digitalPenAPPtr, _pendownEvent);
            }
            if (_penUpEvent != null)
            {
                setPenUpEventHandlerAP(digitalPenAPPtr, _penUpEvent);
            }
            if (_penDisconnectEvent != null)
            {
                setPenDisonnectEventHandlerAP(digitalPenAPPtr, _penDisconnectEvent);
            }
            if (_penConnectedEvent != null)
            {
                setPenConnectEventHandlerAP(digitalPenAPPtr, _penConnectedEvent);
            }
            if (_penPenInfoEvent != null)
            {
                setPenInfoEventHandlerAP(digitalPenAPPtr, _penPenInfoEvent);
            }
            if (_penPenRtcEvent != null)
            {
                setPenRtcEventHandlerAP(digitalPenAPPtr, _penPenRtcEvent);
            }


            // Struct-based callbacks start here. Each uses its own native registrar with the same
            // handle.
            if (_penBluetoothDisconnectionReason != null)
            {
                receivePenBluetoothDisconnectionReasonEventHandlerAP(digitalPenAPPtr, _penBluetoothDisconnectionReason);
            }
            if (_penSetNameResult != null)
            {
                setPenNameEventHandlerAP(digitalPenAPPtr, _penSetNameResult);
            }
            if (_penGetName != null)
            {
                getPenNameEventHandlerAP(digitalPenAPPtr, _penGetName);
            }
            if (_penSetLedResult != null)
            {
                setPenLedEventHandlerAP(digitalPenAPPtr, _penSetLedResult);
            }
            if (_penSetLedTemporaryResult != null)
            {
                // Uses the registrar spelled Tempory, bound to the SetPenLedTemproryEventHandlerAP
                // export.
                setPenLedTemproryEventHandlerAP(digitalPenAPPtr, _penSetLedTemporaryResult);
            }
            if (_penGetLed != null)
            {
                getPenLedEventHandlerAP(digitalPenAPPtr, _penGetLed);
            }
            if (_penSetBuzzerResult != null)
            {
                setPenBuzzerEventHandlerAP(digitalPenAPPtr, _penSetBuzzerResult);
            }
            if (_penSetShutDownTimeResult != null)
            {
                setPenShutDownTimeEventHandlerAP(digitalPenAPPtr, _penSetShutDownTimeResult);
            }
            if (_penGetShutDownTime != null)
            {
                getPenShutDownTimeEventHandlerAP(digitalPenAPPtr, _penGetShutDownTime);
            }
            if (_penGetHandwriting != null)
            {
                getHandwritingDistributionEventHandlerAP(digitalPenAPPtr, _penGetHandwriting);
            }
            if (_receivePenBatteryChanged != null)
            {
                // Battery change registration: after this, every delegate Start built has been
                // handed to native code.
                receivePenBatteryChangedEventHandlerAP(digitalPenAPPtr, _receivePenBatteryChanged);
            }
        }

        #region Destructor & Constructor
        /// <summary>
        /// Finalizer: it stops the service only if it is still marked running and then always
        /// destroys the native handle. Because the static instance field keeps the object
        /// reachable, it does not run while that reference stands.
        /// </summary>
        ~DigitalPenAP()
        {
            // unLoad is false only after Start returned 0 and Stop has not been called since. A
            // service that never started is therefore not stopped here.
            if (!unLoad)
            {
                stopPenAP(digitalPenAPPtr);
            }
            // Passes the field by ref, so the native destroy function can update digitalPenAPPtr
            // itself.
            destoryDigitalPenAP(ref digitalPenAPPtr);
        }

        /// <summary>
        /// Private, so instances come only from GetInstance. The license arrives as signed bytes
        /// and is copied into an unsigned array for the native call.
        /// </summary>
        private DigitalPenAP(sbyte[] licBytes, uint port)
        {
            // Get C-type pointer
            licenseBytes = new byte[licBytes.Length];
            // Copies byte by byte. In the default unchecked context the cast keeps the bit
            // pattern: 5 stays 5, -1 becomes 255 and -128 becomes 128.
            for (int i = 0; i < licBytes.Length; i++ )
            {
                // The copy is kept in licenseBytes, and the same array and length are passed to
                // the native function below.
                licenseBytes[i] = (byte)licBytes[i];
            }
            // Stores the native handle that every API method and setAPHandlers pass as their first
            // argument. No native call is made with it before this assignment.
            digitalPenAPPtr = getDigitalPenAPInstance(licenseBytes, licenseBytes.Length, port);
        }
        #endregion Destructor & Constructor

        #region Signle Instance Method
        /// <summary>
        /// Digital pen application singleton instance.
        /// </summary>
        /// <param name="lic">License bytes</param>
        /// <param name="port">Port for accessing PC as a server listening port.</param>
        /// <returns>Digital pen application interface instance object.</returns>
        public static DigitalPenAP GetInstance(sbyte[] lic, uint port=7777)
        {
            // Lazy creation: only the first successful call builds the object. Later calls ignore
            // both arguments, so GetInstance(lic, 8000) after GetInstance(lic) still returns the
            // instance created for port 7777.
            if (instance == null)
            {
                // A null or empty license returns null and leaves instance unset, so a later call
                // with a valid license can still create the object.
                if (lic == null || lic.Length == 0)
                {
                    return null;
                }
                else
                {
                    // The constructor obtains the native handle before the instance is published
                    // in the static field.
                    instance = new DigitalPenAP(lic, port);
                    return instance;
                }
            }
            // Reached when an instance already exists. The lic and port of this call are not used.
            return instance;
        }
        #endregion Signle Instance Method

        #region APIs
        /// <summary>
        /// Start digital pen service.
        /// </summary>
        /// <param name="is_enable_log">True is to enable trace file logging for debugging.</param>
        /// <param name="file_path">Trace file path</param>
        /// <param name="file_size">Maximum size of trace file</param>
        /// <param name="flush_size">Size of coordinates for each write trace log file</param>
        /// <returns>Operation result code</returns>
        public ERROR_CODE Start(bool is_enable_log, char[] file_path, int file_size, int flush_size)
        {
            // Initialize native handler
            _penConnectedEvent = new OnPenConnectEventHandler(PenConnectEventHandler);
            // Each callback field gets a new delegate bound to its forwarding method, so all of
            // them are non-null when setAPHandlers runs and every registrar is called. Assigning
            // the fields keeps these delegates reachable while native code holds their pointers.
            _penDisconnectEvent = new OnPenDisconnectEventHandler(PenDisconnectEventHandler);
            _penUpEvent = new OnPenUpEventHandler(PenUpEventHandler);
            _pendownEvent = new OnPenDownEventHandler(PenDownEventHandler);
            _coordinateEvent = new OnPenCoordinateEventHandler(PenCoordinateEventHandler);
            _penPenInfoEvent = new OnPenPenInfoEventHandler(PenPenInfoEventHandler);
            _penPenRtcEvent = new OnPenPenRtcEventHandler(PenRTCEventHandler);

            // Struct-based callbacks, built the same way as the ones above and registered in the
            // same setAPHandlers call.
            _penBluetoothDisconnectionReason = new OnPenBluetoothDisconnectionReasonFunc(PenBluetoothDisconnectionReasonEventHandler);
            _penSetNameResult = new OnPenSetNameResultFunc(PenSetNameEventHandler);
            _penGetName = new OnPenGetNameFunc(PenPenGetNameEventHandler);
            _penSetLedResult = new OnPenSetLedResultFunc(PenPenSetLedEventHandler);
            _penSetLedTemporaryResult = new OnPenSetLedTemporaryResultFunc(PenPenSetLedTemporaryEventHandler);
            _penGetLed = new OnPenGetLedFunc(PenGetLedEventHandler);
            _penSetBuzzerResult = new OnPenSetBuzzerResultFunc(PenSetBuzzerEventHandler);
            _penSetShutDownTimeResult = new OnPenSetShutDownTimeResultFunc(PenSetShutDownTimeEventHandler);
            _penGetShutDownTime = new OnPenGetShutDownTimeFunc(PenGetShutDownEventHandler);
            _penGetHandwriting = new OnPenGetHandwritingFunc(PenGetHandwritingEventHandler);
            _receivePenBatteryChanged = new OnReceivePenBatteryChangedFunc(ReceivePenBatteryChangedEventHandler);

            // Registration comes before startPenAP, so events from the pen cannot arrive before a
            // callback is set.
            setAPHandlers();

            // start pen service
            int nRet = startPenAP(digitalPenAPPtr, is_enable_log, file_path, file_size, flush_size);
            // A return of 0 marks the service as running. Any other code leaves unLoad true, so
            // the finalizer will not call stopPenAP for a start that failed.
            if (nRet == 0)
            {
                // Change state
                unLoad = false;
            }

            // The native int is cast to ERROR_CODE as is. A value the enum does not name still
            // converts, with no exception.
            return (ERROR_CODE)nRet;
        }
        /// <summary>
        /// Stop digital pen service.
        /// </summary>
        public void Stop()
        {
             // Stop
            stopPenAP(digitalPenAPPtr);
            // Marks the service as stopped, so the finalizer does not call stopPenAP again.
            unLoad = true;
        }
        /// <summary>
        /// Clear pen's memory.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void ClearPenMemory(string penSerial)
        {
            // Forwards the request with the stored handle. The call returns nothing, so any
            // confirmation can only come through the registered callbacks.
            clearSinglePenMemory(digitalPenAPPtr, penSerial);
        }
        /// <summary>
        /// Get pen information.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void GetPenInfo(string penSerial)
        {
            // Requests pen status. The answer reaches callers through the PenInfo event once Start
            // has registered the callbacks.
            getSinglePenInfo(digitalPenAPPtr, penSerial);
        }

        /// <summary>
        /// Begin to download coordinate data from pen device.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void GetPenData(string penSerial)
        {
            // Starts the data download. The data arrive as callbacks, so subscribers should be
            // attached before calling this.
            beginGetPenData(digitalPenAPPtr, penSerial);
        }
        /// <summary>
        /// Get current RTC from pen device.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void GetPenRTC(string penSerial)
        {
            // Requests the pen's clock. The value is reported through the RTC callback and the
            // PenRTC event.
            getPenRTC(digitalPenAPPtr, penSerial);
        }

        /// <summary>
        /// Set current RTC of a pen.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="rtc">RTC value to be applied to connected pen device</param>
        public void SetPenRTC(string penSerial, UInt64 rtc)
        {
            // Sends the 64-bit RTC value unchanged. Its unit and epoch are defined by the native
            // library.
            setPenRTC(digitalPenAPPtr, penSerial, rtc);
        }

        /// <summary>
        /// Set the pen's transfer mode.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="mode">Transfer mode to be applied.</param>
        public void SetPenTransMode(string penSerial, int mode)
        {
            // Passes the integer mode straight through without checking its range.
            setPenTransMode(digitalPenAPPtr, penSerial, mode);
        }

        /// <summary>
        /// Set a pen name.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="name">Name to be set to pen</param>
        public void SetCurrentPenNameExpose(string penSerial, string name)
        {
            // Sends the name. The outcome is reported through the PenSetName event.
            setCurrentPenNameExpose(digitalPenAPPtr, penSerial, name);
        }
        /// <summary>
        /// Get a pen name
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void GetCurrentPenNameExpose(string penSerial)
        {
            // Requests the name. The reply comes through PenPenGetName.
            getCurrentPenNameExpose(digitalPenAPPtr, penSerial);
        }

        /// <summary>
        /// Set a pen LED
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="led_state">LED state and time</param>
        public void SetCurrentPenLedExpose(string penSerial, ref led_list_unit_s led_state)
        {
            // The ref struct is marshaled in and out, and the outcome is reported through
            // PenPenSetLed.
            setCurrentPenLedExpose(digitalPenAPPtr, penSerial, ref led_state);
        }
        /// <summary>
        /// Set a pen LED temprorarily.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="led_tmp_state">Temporary LED state and time</param>
        public void SetCurrentPenLedTemporaryExpose(string penSerial, ref led_tmp_state_s led_tmp_state)
        {
            // Temporary LED request. Its outcome arrives on PenPenSetLedTemporary, not on
            // PenPenSetLed.
            setCurrentPenLedTemporaryExpose(digitalPenAPPtr, penSerial, ref led_tmp_state);
        }

        /// <summary>
        /// Get a pen LED
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void GetCurrentPenLedExpose(string penSerial)
        {
            // Requests the LED state. The reply comes through PenGetLed.
            getCurrentPenLedExpose(digitalPenAPPtr, penSerial);
        }

        /// <summary>
        /// Set pen Buzzer
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="buzzer">Buzzer structure containing value</param>
        public void SetCurrentPenBuzzerExpose(string penSerial, ref tsdpen_buzzer_set_t buzzer)
        {
            // The buzzer struct goes by ref. The result is reported through PenSetBuzzer.
            setCurrentPenBuzzerExpose(digitalPenAPPtr, penSerial, ref buzzer);
        }

        /// <summary>
        /// Set a pen's shut time last.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="set_ttv">Shut time value</param>
        public void SetShutdownTimeExpose(string penSerial, UInt16 set_ttv)
        {
            // Sends the UInt16 shutdown value. The result is reported through PenSetShutDownTime.
            setShutdownTimeExpose(digitalPenAPPtr, penSerial, set_ttv);
        }

        /// <summary>
        /// Get a pen's shut time last.
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        public void GetShutdownTimeExpose(string penSerial)
        {
            // Requests the shutdown time. The reply comes through PenGetShutDown.
            getShutdownTimeExpose(digitalPenAPPtr, penSerial);
        }

        /// <summary>
        /// Get current handwriting distribution
        /// </summary>
        /// <param name="penSerial">A target pen device serial number.</param>
        /// <param name="p_ts">Time stamp distribution.</param>
        /// <param name="p_list">Force distribution.</param>
        public void GetCurrentHandwritingDistributionExpose(string penSerial, ref hdwrdist_set_ts_t p_ts, ref hdwrdist_list_t p_list)
        {
            // Both structs are ref parameters, marshaled in and out, so values the native side
            // writes are in the caller's variables when this returns. A separate reply may also
            // arrive through PenGetHandwriting.
            getCurrentHandwritingDistributionExpose(digitalPenAPPtr, penSerial, ref p_ts, ref p_list);
        }
        #endregion APIs

        #region internal member values
        /// <summary>
        /// License bytes
        /// </summary>
        private byte[] licenseBytes;
        /// <summary>
        /// Whether a service is stopped.
        /// </summary>
        private bool unLoad = true;
        /// <summary>
        /// Native C-type pointer
        /// </summary>
        private IntPtr digitalPenAPPtr;

        #endregion internal member values
    }
}
