/*
 * Stand-in for DrateRoAP.dll, the pen maker's native library, and for the pens it serves.
 * The real library can't be had here: this is plain C written from the C# callers in
 * src/DigitalPenAP.cs, with only the entry points they import, as ../shared/standin.md lays down.
 * Its licence check always refuses. gcc builds it as DrateRoAP.dll.so (stubs/DrateRoAP.targets),
 * the file name .NET loads for DllImport("DrateRoAP.dll") on Linux.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

/* ERROR_CODE values of src/DrateRoLib.cs that the stand-in returns. */
#define ERROR_OK 0
#define ERROR_INIT_FAILED (-1)
#define ERROR_LICENSE_VALIDATION_FAILED (-3)

/* Event callbacks; their signatures mirror the native delegates of DigitalPenAP. */
typedef void (*pen_event_fn)(uint64_t time, const char *serial, int type);
typedef void (*pen_coordinate_fn)(uint64_t time, const char *serial, int type, const char *page,
                                  int x, int y, uint16_t force);
typedef void (*pen_info_fn)(uint64_t time, const char *serial, int type, const char *mac,
                            int battery, int memoryPercent, int memoryUsedInBytes,
                            const char *hw, const char *sw);
typedef void (*pen_rtc_fn)(uint64_t time, const char *serial, int type, uint64_t rtc);
/* Response callbacks get the serial and a pointer to the struct (a ref struct in C#). */
typedef void (*rsp_fn)(const char *serial, void *evt);

/* One instance of the library: licence, port, registered callbacks and the pen service. */
typedef struct digital_pen_ap
{
    unsigned char *lic;
    int lic_len;
    unsigned int port;
    pen_event_fn on_connect, on_disconnect, on_up, on_down;
    pen_coordinate_fn on_coordinate;
    pen_info_fn on_info;
    pen_rtc_fn on_rtc;
    rsp_fn on_bt_reason, on_set_name, on_get_name, on_set_led, on_set_led_tmp, on_get_led,
        on_set_buzzer, on_set_ttv, on_get_ttv, on_hdwrdist, on_battery;
    /* The pen service: whether it runs. */
    int serving;
    pthread_mutex_t lock;
} digital_pen_ap_t;

/* The library makes one instance a process; the stand-in remembers the one made last. */
static digital_pen_ap_t *last;

digital_pen_ap_t *getDigitalPenAPInstance(const unsigned char *lic, int len, unsigned int port)
{
    digital_pen_ap_t *ap = calloc(1, sizeof *ap);
    ap->lic = malloc(len > 0 ? len : 1);
    memcpy(ap->lic, lic, len > 0 ? len : 0);
    ap->lic_len = len;
    ap->port = port;
    pthread_mutex_init(&ap->lock, NULL);
    last = ap;
    return ap;
}

void stopPenAP(digital_pen_ap_t *ap)
{
    if (ap == NULL || !ap->serving)
    {
        return;
    }
    ap->serving = 0;
}

/* Stops the service if it runs, frees the instance and clears the caller's pointer. */
void destoryDigitalPenAP(digital_pen_ap_t **p)
{
    if (p == NULL || *p == NULL)
    {
        return;
    }
    stopPenAP(*p);
    if (last == *p)
    {
        last = NULL;
    }
    pthread_mutex_destroy(&(*p)->lock);
    free((*p)->lic);
    free(*p);
    *p = NULL;
}

/* The maker's licence validation. No key exists for this stand-in: it always refuses. */
static int licence_valid(const digital_pen_ap_t *ap)
{
    (void)ap;
    return 0;
}

int servePens(void);

/* The trace-log arguments are not used: the licence is refused before them. */
int startPenAP(digital_pen_ap_t *ap, int is_enable_log, const char *file_path, int file_size,
               int flush_size)
{
    (void)is_enable_log, (void)file_path, (void)file_size, (void)flush_size;
    if (!licence_valid(ap))
    {
        return ERROR_LICENSE_VALIDATION_FAILED;
    }
    return servePens();
}

/* What a valid licence would start: the pen service. */
int servePens(void)
{
    if (last == NULL)
    {
        return ERROR_INIT_FAILED;
    }
    last->serving = 1;
    return ERROR_OK;
}

/* Handler registrations: each stores its callback in the instance. */
void setPenConnectEventHandlerAP(digital_pen_ap_t *ap, pen_event_fn fn) { ap->on_connect = fn; }
void setPenDisonnectEventHandlerAP(digital_pen_ap_t *ap, pen_event_fn fn) { ap->on_disconnect = fn; }
void setPenUpEventHandlerAP(digital_pen_ap_t *ap, pen_event_fn fn) { ap->on_up = fn; }
void setPenDownEventHandlerAP(digital_pen_ap_t *ap, pen_event_fn fn) { ap->on_down = fn; }
void setPenCoordinateEventHandlerAP(digital_pen_ap_t *ap, pen_coordinate_fn fn) { ap->on_coordinate = fn; }
void setPenInfoEventHandlerAP(digital_pen_ap_t *ap, pen_info_fn fn) { ap->on_info = fn; }
void setPenRtcEventHandlerAP(digital_pen_ap_t *ap, pen_rtc_fn fn) { ap->on_rtc = fn; }
void ReceivePenBluetoothDisconnectionReasonEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_bt_reason = fn; }
void SetPenNameEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_set_name = fn; }
void GetPenNameEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_get_name = fn; }
void SetPenLedEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_set_led = fn; }
void SetPenLedTemproryEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_set_led_tmp = fn; }
void GetPenLedEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_get_led = fn; }
void SetPenBuzzerEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_set_buzzer = fn; }
void SetPenShutDownTimeEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_set_ttv = fn; }
void GetPenShutDownTimeEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_get_ttv = fn; }
void GetHandwritingDistributionEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_hdwrdist = fn; }
void ReceivePenBatteryChangedEventHandlerAP(digital_pen_ap_t *ap, rsp_fn fn) { ap->on_battery = fn; }
