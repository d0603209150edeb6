/*
 * Stand-in for DrateRoAP.dll, the pen maker's native library, and for the pens it serves.
 * The real library can't be had here: this is plain C written from the C# callers in
 * src/DigitalPenAP.cs, with only the entry points they import, as ../shared/standin.md lays down.
 * Its licence check always refuses. gcc builds it as DrateRoAP.dll.so (stubs/DrateRoAP.targets),
 * the file name .NET loads for DllImport("DrateRoAP.dll") on Linux.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <pthread.h>
#include <poll.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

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

/* A coordinate kept in a pen's memory, with the time and the pen's RTC at writing. */
typedef struct coordinate
{
    uint64_t time, rtc;
    char page[64];
    int x, y;
    uint16_t force;
} coordinate_t;

/* A pen: a TCP client of the service, connected once its first line has come. */
typedef struct pen
{
    int fd;
    char line[512];
    size_t line_len;
    int connected;
    char serial[64], mac[64], hw[64], sw[64];
    int type, battery;
    /* The RTC was rtc_base seconds at rtc_since (monotonic ms) and counts on in seconds. */
    uint64_t rtc_base, rtc_since;
    int trans_mode;
    coordinate_t *memory;
    size_t memory_count, memory_size;
    struct pen *next;
} pen_t;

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
    /* The pen service: its port, the pipe that wakes its thread to stop, and the pens. The lock
       guards the pens' list and state; no callback is called while it is held. */
    int serving, listen_fd, wake[2];
    pthread_t thread;
    pen_t *pens;
    pthread_mutex_t lock;
} digital_pen_ap_t;

typedef struct { int32_t res; } rsp_res_t;        /* tsdpen_rsp_bluetooth_disconnection_reason_t */
typedef struct { uint8_t charge; } battery_changed_t; /* tsdpen_battery_changed_t */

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

static uint64_t clock_ms(clockid_t clock)
{
    struct timespec ts;
    clock_gettime(clock, &ts);
    return (uint64_t)ts.tv_sec * 1000 + (uint64_t)ts.tv_nsec / 1000000;
}

/* The time of an event: milliseconds since the Unix epoch. */
static uint64_t now_ms(void)
{
    return clock_ms(CLOCK_REALTIME);
}

static uint64_t pen_rtc(const pen_t *pen)
{
    return pen->rtc_base + (clock_ms(CLOCK_MONOTONIC) - pen->rtc_since) / 1000;
}

static void free_pen(pen_t *pen)
{
    close(pen->fd);
    free(pen->memory);
    free(pen);
}

/* Closes the port and every pen connection and ends the service's thread. */
void stopPenAP(digital_pen_ap_t *ap)
{
    pen_t *pens;
    if (ap == NULL || !ap->serving)
    {
        return;
    }
    if (write(ap->wake[1], "", 1) < 0)
    {
        /* The pipe is empty and open: the write can't fail. */
    }
    pthread_join(ap->thread, NULL);
    close(ap->wake[0]);
    close(ap->wake[1]);
    close(ap->listen_fd);
    pthread_mutex_lock(&ap->lock);
    pens = ap->pens;
    ap->pens = NULL;
    pthread_mutex_unlock(&ap->lock);
    while (pens != NULL)
    {
        pen_t *next = pens->next;
        free_pen(pens);
        pens = next;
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

/* Reads a whole decimal number that a pen sent; 0 where the text is not one. */
static int number(const char *text, long *value)
{
    char *end;
    *value = strtol(text, &end, 10);
    return end != text && *end == '\0';
}

/* One line a pen sent, fields split by spaces. A line that fits none of the forms is ignored. */
static void pen_line(digital_pen_ap_t *ap, pen_t *pen, char *line)
{
    char *field[7], *save;
    int n = 0;
    long a, b, c;
    uint64_t now = now_ms();
    line[strcspn(line, "\r")] = '\0';
    for (char *f = strtok_r(line, " ", &save); f != NULL && n < 7; f = strtok_r(NULL, " ", &save))
    {
        field[n++] = f;
    }
    if (!pen->connected)
    {
        /* First line: SERIAL TYPE MAC BATTERY HW SW. */
        if (n == 6 && number(field[1], &a) && number(field[3], &b))
        {
            pthread_mutex_lock(&ap->lock);
            snprintf(pen->serial, sizeof pen->serial, "%s", field[0]);
            snprintf(pen->mac, sizeof pen->mac, "%s", field[2]);
            snprintf(pen->hw, sizeof pen->hw, "%s", field[4]);
            snprintf(pen->sw, sizeof pen->sw, "%s", field[5]);
            pen->type = (int)a;
            pen->battery = (int)b;
            pen->rtc_since = clock_ms(CLOCK_MONOTONIC);
            pen->connected = 1;
            pthread_mutex_unlock(&ap->lock);
            if (ap->on_connect != NULL)
            {
                ap->on_connect(now, pen->serial, pen->type);
            }
        }
    }
    else if (n == 1 && strcmp(field[0], "down") == 0)
    {
        if (ap->on_down != NULL)
        {
            ap->on_down(now, pen->serial, pen->type);
        }
    }
    else if (n == 1 && strcmp(field[0], "up") == 0)
    {
        if (ap->on_up != NULL)
        {
            ap->on_up(now, pen->serial, pen->type);
        }
    }
    else if (n == 2 && strcmp(field[0], "battery") == 0 && number(field[1], &a))
    {
        battery_changed_t evt = { (uint8_t)a };
        pthread_mutex_lock(&ap->lock);
        pen->battery = (int)a;
        pthread_mutex_unlock(&ap->lock);
        if (ap->on_battery != NULL)
        {
            ap->on_battery(pen->serial, &evt);
        }
    }
    else if (n == 2 && strcmp(field[0], "bye") == 0 && number(field[1], &a))
    {
        rsp_res_t evt = { (int32_t)a };
        if (ap->on_bt_reason != NULL)
        {
            ap->on_bt_reason(pen->serial, &evt);
        }
    }
    else if (n == 4 && number(field[1], &a) && number(field[2], &b) && number(field[3], &c))
    {
        /* PAGE X Y FORCE: kept in the pen's memory, and sent at once in transfer mode 0. */
        coordinate_t *kept;
        int live;
        pthread_mutex_lock(&ap->lock);
        if (pen->memory_count == pen->memory_size)
        {
            pen->memory_size = pen->memory_size ? pen->memory_size * 2 : 64;
            pen->memory = realloc(pen->memory, pen->memory_size * sizeof *pen->memory);
        }
        kept = &pen->memory[pen->memory_count++];
        kept->time = now;
        kept->rtc = pen_rtc(pen);
        snprintf(kept->page, sizeof kept->page, "%s", field[0]);
        kept->x = (int)a;
        kept->y = (int)b;
        kept->force = (uint16_t)c;
        live = pen->trans_mode == 0;
        pthread_mutex_unlock(&ap->lock);
        if (live && ap->on_coordinate != NULL)
        {
            ap->on_coordinate(now, pen->serial, pen->type, field[0], (int)a, (int)b, (uint16_t)c);
        }
    }
}

/* Reads what a pen sent and handles each whole line; 0 when its connection has closed. */
static int read_pen(digital_pen_ap_t *ap, pen_t *pen)
{
    char *start = pen->line, *end;
    ssize_t n = recv(pen->fd, pen->line + pen->line_len, sizeof pen->line - 1 - pen->line_len, 0);
    if (n <= 0)
    {
        return 0;
    }
    pen->line_len += (size_t)n;
    while ((end = memchr(start, '\n', pen->line_len - (size_t)(start - pen->line))) != NULL)
    {
        *end = '\0';
        pen_line(ap, pen, start);
        start = end + 1;
    }
    pen->line_len -= (size_t)(start - pen->line);
    memmove(pen->line, start, pen->line_len);
    if (pen->line_len == sizeof pen->line - 1)
    {
        /* A line too long for the buffer fits no form: it is dropped. */
        pen->line_len = 0;
    }
    return 1;
}

/* The service's thread: accepts pens and reads their lines until stopPenAP wakes it. */
static void *serve(void *arg)
{
    digital_pen_ap_t *ap = arg;
    for (;;)
    {
        size_t count = 2, i = 2;
        struct pollfd *fds;
        pen_t **pen, *p;
        /* Only this thread changes the list of pens, so it reads it without the lock. */
        for (p = ap->pens; p != NULL; p = p->next)
        {
            count++;
        }
        fds = calloc(count, sizeof *fds);
        fds[0].fd = ap->wake[0];
        fds[1].fd = ap->listen_fd;
        for (p = ap->pens; p != NULL; p = p->next)
        {
            fds[i++].fd = p->fd;
        }
        for (i = 0; i < count; i++)
        {
            fds[i].events = POLLIN;
        }
        if (poll(fds, count, -1) < 0 || fds[0].revents != 0)
        {
            free(fds);
            return NULL;
        }
        /* The pens polled are the first count - 2 of the list; a pen accepted now goes last. */
        for (pen = &ap->pens, i = 2; *pen != NULL && i < count; i++)
        {
            p = *pen;
            if (fds[i].revents == 0 || read_pen(ap, p))
            {
                pen = &p->next;
                continue;
            }
            /* The connection has closed: the pen and its memory are gone. */
            pthread_mutex_lock(&ap->lock);
            *pen = p->next;
            pthread_mutex_unlock(&ap->lock);
            if (p->connected && ap->on_disconnect != NULL)
            {
                ap->on_disconnect(now_ms(), p->serial, p->type);
            }
            free_pen(p);
        }
        if (fds[1].revents != 0)
        {
            int fd = accept(ap->listen_fd, NULL, NULL);
            if (fd >= 0)
            {
                pen_t *added = calloc(1, sizeof *added);
                added->fd = fd;
                pthread_mutex_lock(&ap->lock);
                for (pen = &ap->pens; *pen != NULL; pen = &(*pen)->next)
                {
                }
                *pen = added;
                pthread_mutex_unlock(&ap->lock);
            }
        }
        free(fds);
    }
}

/* What a valid licence would start: the pen service, on 127.0.0.1 at the port of the instance
   made last. Tests and tries call it themselves, behind the licence check. */
int servePens(void)
{
    digital_pen_ap_t *ap = last;
    struct sockaddr_in addr;
    int one = 1, fd;
    if (ap == NULL)
    {
        return ERROR_INIT_FAILED;
    }
    if (ap->serving)
    {
        return ERROR_OK;
    }
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)ap->port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0)
    {
        return ERROR_INIT_FAILED;
    }
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(fd, (struct sockaddr *)&addr, sizeof addr) != 0 || listen(fd, 16) != 0 || pipe(ap->wake) != 0)
    {
        close(fd);
        return ERROR_INIT_FAILED;
    }
    ap->listen_fd = fd;
    ap->serving = 1;
    pthread_create(&ap->thread, NULL, serve, ap);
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
