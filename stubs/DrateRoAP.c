/*
 * Stand-in for DrateRoAP.dll, the pen maker's native library, and for the pens it serves.
 * The real library can't be had here: this is plain C written from the C# callers in
 * src/DigitalPenAP.cs, with only the entry points they import, as ../shared/standin.md lays down.
 * Its licence check always refuses. gcc builds it as DrateRoAP.dll.so (stubs/DrateRoAP.targets),
 * the file name .NET loads for DllImport("DrateRoAP.dll") on Linux.
 */
#include <errno.h>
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

/* Result codes of the responses, as the enums of src/DrateRoLib.cs number them. */
#define RES_SUCCESS 0
#define SET_PEN_NAME_RES_FAULT 1
#define SET_PEN_LED_STATE_RES_NSP_TYPE 1
#define SET_PEN_LED_STATE_RES_NSP_STATE 2
#define GET_PEN_LED_STATE_RES_NO_RSP 2
#define BUZZER_SET_FREQ_ERROR 1
#define BUZZER_SET_BUZZ_TIME_ERROR 2
#define BUZZER_SET_FREQ_BUZZ_TIME_ERROR 3
#define BUZZER_SET_NSP 4
#define SET_TIMEOUT_VALUE_RES_ILLEGAL_VALUE 2
#define GET_PEN_HDWRDIST_RES_NO_RSP 2

/* LED_TYPE_E runs from 1 to LED_TYPE_NUM. */
#define LED_TYPE_NUM 5
/* A pen's memory: 16 bytes a coordinate kept, out of 1 MiB. */
#define MEMORY_BYTES_PER_COORDINATE 16
#define MEMORY_BYTES (1024 * 1024)
#define PEN_NAME_BYTES 24
#define SHUTDOWN_TIME_MAX 1800
#define SECONDS_A_DAY 86400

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
    char name[PEN_NAME_BYTES + 1];
    /* LED states by type: the one kept, and a temporary one shown until led_tmp_until
       (monotonic ms; UINT64_MAX until it is disabled). */
    uint8_t led[LED_TYPE_NUM + 1], led_tmp[LED_TYPE_NUM + 1];
    uint64_t led_tmp_until[LED_TYPE_NUM + 1];
    uint16_t ttv;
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
    /* The pen service: its listening socket, the pipe that wakes its thread to stop, and the pens. The lock
       guards the pens' list and state; no callback is called while it is held. */
    int serving, listen_fd, wake[2];
    pthread_t thread;
    pen_t *pens;
    pthread_mutex_t lock;
} digital_pen_ap_t;

/* The structs of src/DrateRoLib.cs, byte for byte. rsp_res_t stands for each response that holds
   only its result: tsdpen_rsp_bluetooth_disconnection_reason_t, tsdpen_rsp_set_pen_name_t,
   tsdpen_rsp_set_pen_led_state_t, tsdpen_rsp_set_buzzer_t and tsdpen_rsp_set_timeout_val_t. */
typedef struct { int32_t res; } rsp_res_t;
typedef struct { uint8_t charge; } tsdpen_battery_changed_t;
typedef struct { int32_t res; uint8_t name[PEN_NAME_BYTES]; } tsdpen_rsp_get_pen_name_t;
typedef struct { uint8_t type, state; } led_list_unit_s;
typedef struct { int32_t res; led_list_unit_s details[LED_TYPE_NUM]; } tsdpen_rsp_get_pen_led_state_t;
typedef struct { uint8_t type, state, is_enable, is_contd, time_sec; } led_tmp_state_s;
typedef struct
{
    uint32_t onoff, buzz_freq, buzz_time, buzz_interval_ms, once_buzz_count, once_valid;
} tsdpen_buzzer_set_t;
typedef struct { int32_t res; uint16_t ttv; } tsdpen_rsp_get_timeout_val_t;
typedef struct { int32_t is_get_all; uint32_t st_rtc; uint8_t day; } hdwrdist_set_ts_t;
typedef struct { uint32_t rtc, hdwr_evt_cnt; } hdwrdist_list_unit_t;
typedef struct { uint32_t list_cnt; hdwrdist_list_unit_t list[30]; } hdwrdist_list_t;
typedef struct { int32_t res; hdwrdist_list_t p_list; } tsdpen_rsp_get_pen_hdwrdist_t;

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

/* Answers through a response callback where the pen is connected and the callback registered. */
static void respond(rsp_fn fn, const pen_t *pen, const char *serial, void *evt)
{
    if (pen != NULL && fn != NULL)
    {
        fn(serial, evt);
    }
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
            snprintf(pen->name, sizeof pen->name, "%.24s", pen->serial);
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
        tsdpen_battery_changed_t evt = { (uint8_t)a };
        pthread_mutex_lock(&ap->lock);
        pen->battery = (int)a;
        pthread_mutex_unlock(&ap->lock);
        respond(ap->on_battery, pen, pen->serial, &evt);
    }
    else if (n == 2 && strcmp(field[0], "bye") == 0 && number(field[1], &a))
    {
        rsp_res_t evt = { (int32_t)a };
        respond(ap->on_bt_reason, pen, pen->serial, &evt);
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
    if (n < 0 && errno == EINTR)
    {
        return 1;
    }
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
        int ready;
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
        ready = poll(fds, count, -1);
        if (ready < 0 && errno == EINTR)
        {
            /* A signal came first: poll again. */
            free(fds);
            continue;
        }
        if (ready < 0 || fds[0].revents != 0)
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

/* The connected pen with this serial, or NULL; called with the lock held. */
static pen_t *find_pen(digital_pen_ap_t *ap, const char *serial)
{
    pen_t *pen;
    for (pen = ap->pens; pen != NULL; pen = pen->next)
    {
        if (pen->connected && serial != NULL && strcmp(pen->serial, serial) == 0)
        {
            return pen;
        }
    }
    return NULL;
}

/* Commands. Each answers a connected pen on the caller's thread, through the callback named,
   after the lock is let go. A pen found under the lock is only tested against NULL after it. */

void getPenInfo(digital_pen_ap_t *ap, const char *serial)
{
    char mac[64], hw[64], sw[64];
    int type = 0, battery = 0, used = 0;
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        memcpy(mac, pen->mac, sizeof mac);
        memcpy(hw, pen->hw, sizeof hw);
        memcpy(sw, pen->sw, sizeof sw);
        type = pen->type;
        battery = pen->battery;
        used = (int)(pen->memory_count * MEMORY_BYTES_PER_COORDINATE);
    }
    pthread_mutex_unlock(&ap->lock);
    if (pen != NULL && ap->on_info != NULL)
    {
        ap->on_info(now_ms(), serial, type, mac, battery, (int)((int64_t)used * 100 / MEMORY_BYTES),
                    used, hw, sw);
    }
}

void clearPenMemory(digital_pen_ap_t *ap, const char *serial)
{
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        pen->memory_count = 0;
    }
    pthread_mutex_unlock(&ap->lock);
}

/* Sends each coordinate kept, oldest first, with the time it was written. */
void beginGetPenData(digital_pen_ap_t *ap, const char *serial)
{
    coordinate_t *kept = NULL;
    size_t count = 0, i;
    int type = 0;
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL && pen->memory_count > 0)
    {
        count = pen->memory_count;
        kept = malloc(count * sizeof *kept);
        memcpy(kept, pen->memory, count * sizeof *kept);
        type = pen->type;
    }
    pthread_mutex_unlock(&ap->lock);
    for (i = 0; i < count && ap->on_coordinate != NULL; i++)
    {
        ap->on_coordinate(kept[i].time, serial, type, kept[i].page, kept[i].x, kept[i].y,
                          kept[i].force);
    }
    free(kept);
}

void setPenRTC(digital_pen_ap_t *ap, const char *serial, uint64_t rtc)
{
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        pen->rtc_base = rtc;
        pen->rtc_since = clock_ms(CLOCK_MONOTONIC);
    }
    pthread_mutex_unlock(&ap->lock);
}

void getPenRTC(digital_pen_ap_t *ap, const char *serial)
{
    uint64_t rtc = 0;
    int type = 0;
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        rtc = pen_rtc(pen);
        type = pen->type;
    }
    pthread_mutex_unlock(&ap->lock);
    if (pen != NULL && ap->on_rtc != NULL)
    {
        ap->on_rtc(now_ms(), serial, type, rtc);
    }
}

/* Mode 0 sends each coordinate at once; any other only keeps it. */
void setPenTransMode(digital_pen_ap_t *ap, const char *serial, int mode)
{
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        pen->trans_mode = mode;
    }
    pthread_mutex_unlock(&ap->lock);
}

/* A name of at most 24 bytes becomes the pen's name; a longer one is refused. */
void SetCurrentPenNameExpose(digital_pen_ap_t *ap, const char *serial, const char *name)
{
    rsp_res_t evt = { SET_PEN_NAME_RES_FAULT };
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL && name != NULL && strlen(name) <= PEN_NAME_BYTES)
    {
        snprintf(pen->name, sizeof pen->name, "%s", name);
        evt.res = RES_SUCCESS;
    }
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_set_name, pen, serial, &evt);
}

/* The name in 24 bytes, NUL-padded; a 24-byte name has no NUL. */
void GetCurrentPenNameExpose(digital_pen_ap_t *ap, const char *serial)
{
    tsdpen_rsp_get_pen_name_t evt;
    pen_t *pen;
    memset(&evt, 0, sizeof evt);
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        memcpy(evt.name, pen->name, strlen(pen->name));
    }
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_get_name, pen, serial, &evt);
}

/* Checks a LED's type and state. A LED_STATE_E value has one or more of the colour bits 0x07,
   with or without the flashing bit 0x80, and nothing else. */
static int32_t led_check(int type, int state)
{
    if (type < 1 || type > LED_TYPE_NUM)
    {
        return SET_PEN_LED_STATE_RES_NSP_TYPE;
    }
    if ((state & 0x07) == 0 || (state & ~0x87) != 0)
    {
        return SET_PEN_LED_STATE_RES_NSP_STATE;
    }
    return RES_SUCCESS;
}

void SetCurrentPenLedExpose(digital_pen_ap_t *ap, const char *serial, const led_list_unit_s *unit)
{
    rsp_res_t evt = { led_check(unit->type, unit->state) };
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL && evt.res == RES_SUCCESS)
    {
        pen->led[unit->type] = unit->state;
    }
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_set_led, pen, serial, &evt);
}

/* Enabled, the LED shows tmp->state for time_sec seconds, or until it is disabled where
   is_contd; disabled, its temporary state is dropped. */
void SetCurrentPenLedTemporaryExpose(digital_pen_ap_t *ap, const char *serial,
                                     const led_tmp_state_s *tmp)
{
    rsp_res_t evt = { tmp->is_enable ? led_check(tmp->type, tmp->state) : RES_SUCCESS };
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL && evt.res == RES_SUCCESS && tmp->type >= 1 && tmp->type <= LED_TYPE_NUM)
    {
        pen->led_tmp[tmp->type] = tmp->is_enable ? tmp->state : 0;
        pen->led_tmp_until[tmp->type] =
            tmp->is_contd ? UINT64_MAX : clock_ms(CLOCK_MONOTONIC) + tmp->time_sec * 1000u;
    }
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_set_led_tmp, pen, serial, &evt);
}

/* The state each LED shows now: the temporary one in force, else the one kept, else 0. */
void GetCurrentPenLedExpose(digital_pen_ap_t *ap, const char *serial)
{
    tsdpen_rsp_get_pen_led_state_t evt;
    pen_t *pen;
    int type;
    memset(&evt, 0, sizeof evt);
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    for (type = 1; type <= LED_TYPE_NUM; type++)
    {
        evt.details[type - 1].type = (uint8_t)type;
        if (pen != NULL)
        {
            int temporary = pen->led_tmp[type] != 0 && clock_ms(CLOCK_MONOTONIC) < pen->led_tmp_until[type];
            evt.details[type - 1].state = temporary ? pen->led_tmp[type] : pen->led[type];
        }
    }
    pthread_mutex_unlock(&ap->lock);
    evt.res = pen != NULL ? RES_SUCCESS : GET_PEN_LED_STATE_RES_NO_RSP;
    if (ap->on_get_led != NULL)
    {
        ap->on_get_led(serial, &evt);
    }
}

/* onoff 0 is always accepted; with onoff 1 the frequency and the buzz time are checked. */
void SetCurrentPenBuzzerExpose(digital_pen_ap_t *ap, const char *serial, const tsdpen_buzzer_set_t *b)
{
    int freq_wrong = (b->buzz_freq <= 1000 || b->buzz_freq >= 4000) && b->buzz_freq != 2000;
    int time_wrong = b->buzz_time <= 1;
    rsp_res_t evt = { RES_SUCCESS };
    pen_t *pen;
    if (b->onoff > 1)
    {
        evt.res = BUZZER_SET_NSP;
    }
    else if (b->onoff == 1)
    {
        evt.res = freq_wrong && time_wrong ? BUZZER_SET_FREQ_BUZZ_TIME_ERROR
                  : freq_wrong             ? BUZZER_SET_FREQ_ERROR
                  : time_wrong             ? BUZZER_SET_BUZZ_TIME_ERROR
                                           : RES_SUCCESS;
    }
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_set_buzzer, pen, serial, &evt);
}

void SetShutdownTimeExpose(digital_pen_ap_t *ap, const char *serial, uint16_t ttv)
{
    rsp_res_t evt = { ttv > SHUTDOWN_TIME_MAX ? SET_TIMEOUT_VALUE_RES_ILLEGAL_VALUE : RES_SUCCESS };
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL && evt.res == RES_SUCCESS)
    {
        pen->ttv = ttv;
    }
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_set_ttv, pen, serial, &evt);
}

void GetShutdownTimeExpose(digital_pen_ap_t *ap, const char *serial)
{
    tsdpen_rsp_get_timeout_val_t evt = { RES_SUCCESS, 0 };
    pen_t *pen;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        evt.ttv = pen->ttv;
    }
    pthread_mutex_unlock(&ap->lock);
    respond(ap->on_get_ttv, pen, serial, &evt);
}

/* Counts the coordinates kept by the day of the pen's RTC they were written in: ts->day days
   (0 means 8, at most 30) from ts->st_rtc. The list goes into *list and with the response. */
void GetCurrentHandwritingDistributionExpose(digital_pen_ap_t *ap, const char *serial,
                                             const hdwrdist_set_ts_t *ts, hdwrdist_list_t *list)
{
    tsdpen_rsp_get_pen_hdwrdist_t evt;
    uint32_t days = ts->day == 0 ? 8 : ts->day > 30 ? 30 : ts->day, i;
    size_t k;
    pen_t *pen;
    memset(&evt, 0, sizeof evt);
    evt.res = GET_PEN_HDWRDIST_RES_NO_RSP;
    pthread_mutex_lock(&ap->lock);
    pen = find_pen(ap, serial);
    if (pen != NULL)
    {
        evt.res = RES_SUCCESS;
        evt.p_list.list_cnt = days;
        for (i = 0; i < days; i++)
        {
            uint64_t start = (uint64_t)ts->st_rtc + (uint64_t)i * SECONDS_A_DAY;
            evt.p_list.list[i].rtc = (uint32_t)start;
            for (k = 0; k < pen->memory_count; k++)
            {
                if (pen->memory[k].rtc >= start && pen->memory[k].rtc < start + SECONDS_A_DAY)
                {
                    evt.p_list.list[i].hdwr_evt_cnt++;
                }
            }
        }
    }
    pthread_mutex_unlock(&ap->lock);
    *list = evt.p_list;
    if (ap->on_hdwrdist != NULL)
    {
        ap->on_hdwrdist(serial, &evt);
    }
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
