/*
 * Stand-in for Windows' kernel32.dll (see unit.h), with the unit behind it: CreateFile opens the
 * unit's HID path, WriteFile takes a command report and queues the unit's reply, and ReadFile
 * gives the next reply or, between replies, an ADC report every few milliseconds. Reads complete
 * at once and signal the overlapped structure's event.
 *
 * Reports are 24 bytes: report id in byte 0, command or response in byte 1, then the fields, and
 * a checksum (the two's complement of the sum of the bytes before it) after the last field.
 */
#include <errno.h>
#include <pthread.h>
#include <time.h>
#include "unit.h"

#define INVALID_HANDLE_VALUE ((void *)-1)
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define WAIT_FAILED 0xFFFFFFFF
#define ADC_PERIOD_US 2000

enum command { GET_SERIAL_NUMBER = 7, GET_LICENSE_KEY, GET_EXPIRATION_DATE, SET_DATE, SET_LICENSE_KEY,
               GET_NUMBER_CHANNELS, GET_SUNSET_STATUS };
enum response { RES_ID_INVALID_CMD = 101, RES_ID_ADC_DATA = 106, RES_ID_SERIAL_NUMBER, RES_ID_LICENSE_KEY,
                RES_ID_EXPIRATION_DATE, RES_ID_SUNSET_STATUS, RES_ID_CURRENT_NUMBER_CHANNELS,
                RES_ID_BAD_LICENSE_KEY };
enum status { RC_SUCCESS, RC_UNDEFINED, RC_INVALID_CMD_ID, RC_INVALID_CHKSUM };
enum sunset { DEMO = 1, TIME_LATE, TIME_EARLY, NO_TIME };

typedef struct
{
    unsigned long Internal;
    unsigned long InternalHigh;
    unsigned int Offset;
    unsigned int OffsetHigh;
    void *hEvent;
} OVERLAPPED;

struct event
{
    pthread_mutex_t mutex;
    pthread_cond_t cond;
    int manual_reset;
    int signaled;
};

struct file
{
    unsigned int access;
};

#define QUEUE_LENGTH 64
static pthread_mutex_t unit_mutex = PTHREAD_MUTEX_INITIALIZER;
static unsigned char replies[QUEUE_LENGTH][UNIT_REPORT_LENGTH];
static int reply_head, reply_count;
static unsigned int adc_counter;
static enum sunset sunset_status = NO_TIME;
static unsigned int last_valid_date;

static unsigned char checksum(const unsigned char *report, int end)
{
    unsigned char sum = 0;
    int i;
    for (i = 0; i < end; i++)
        sum += report[i];
    return (unsigned char)(0x100 - sum);
}

/* Fills in the checksum at index end and queues the reply; the caller holds unit_mutex. */
static void queue_reply(unsigned char *reply, int end)
{
    reply[end] = checksum(reply, end);
    if (reply_count == QUEUE_LENGTH)
        return;
    memcpy(replies[(reply_head + reply_count++) % QUEUE_LENGTH], reply, UNIT_REPORT_LENGTH);
}

/* The checksum's index in a command: after the command byte and its fields. */
static int command_length(unsigned char command)
{
    switch (command)
    {
    case SET_DATE: return 6;
    case SET_LICENSE_KEY: return 10;
    default: return 2;
    }
}

/* Stores the day and works out the licence status from it; the caller holds unit_mutex. */
static void set_date(unsigned int day, const struct unit_state *state)
{
    if (sunset_status != NO_TIME && day < last_valid_date)
    {
        sunset_status = TIME_EARLY;
        return;
    }
    last_valid_date = day;
    sunset_status = day > state->expiry ? TIME_LATE : DEMO;
}

static void handle_command(const unsigned char *command)
{
    unsigned char reply[UNIT_REPORT_LENGTH] = { 0 };
    struct unit_state state;
    int length = command_length(command[1]);
    int loaded = unit_load(&state);

    pthread_mutex_lock(&unit_mutex);
    reply[1] = RES_ID_INVALID_CMD;
    reply[3] = command[1];
    if (checksum(command, length) != command[length])
    {
        reply[2] = RC_INVALID_CHKSUM;
        queue_reply(reply, 4);
    }
    else if (!loaded)
    {
        reply[2] = RC_UNDEFINED;
        queue_reply(reply, 4);
    }
    else
    {
        switch (command[1])
        {
        case GET_SERIAL_NUMBER:
            reply[1] = RES_ID_SERIAL_NUMBER;
            reply[3] = state.serial & 0xFF;
            reply[4] = (state.serial >> 8) & 0xFF;
            reply[5] = (state.serial >> 16) & 0xFF;
            queue_reply(reply, 6);
            break;
        case GET_LICENSE_KEY:
            reply[1] = RES_ID_LICENSE_KEY;
            memcpy(reply + 3, state.key, 8);
            queue_reply(reply, 11);
            break;
        case GET_EXPIRATION_DATE:
            reply[1] = RES_ID_EXPIRATION_DATE;
            reply[3] = state.expiry & 0xFF;
            reply[4] = (state.expiry >> 8) & 0xFF;
            queue_reply(reply, 5);
            break;
        case SET_DATE:
            set_date(command[4] | command[5] << 8, &state);
            break;
        case SET_LICENSE_KEY:
            /* The stand-in refuses every key and keeps its own. */
            reply[1] = RES_ID_BAD_LICENSE_KEY;
            reply[3] = 0;
            queue_reply(reply, 4);
            break;
        case GET_NUMBER_CHANNELS:
            reply[1] = RES_ID_CURRENT_NUMBER_CHANNELS;
            reply[3] = state.channels;
            queue_reply(reply, 4);
            break;
        case GET_SUNSET_STATUS:
            reply[1] = RES_ID_SUNSET_STATUS;
            reply[3] = sunset_status;
            reply[4] = last_valid_date & 0xFF;
            reply[5] = (last_valid_date >> 8) & 0xFF;
            queue_reply(reply, 6);
            break;
        default:
            reply[2] = RC_INVALID_CMD_ID;
            queue_reply(reply, 4);
            break;
        }
    }
    pthread_mutex_unlock(&unit_mutex);
}

/* The next reply, or else an ADC report: a counter, then 8 big-endian values made from it. */
static void next_report(unsigned char *report)
{
    int i;
    pthread_mutex_lock(&unit_mutex);
    if (reply_count == 0)
    {
        pthread_mutex_unlock(&unit_mutex);
        usleep(ADC_PERIOD_US);
        pthread_mutex_lock(&unit_mutex);
    }
    if (reply_count > 0)
    {
        memcpy(report, replies[reply_head], UNIT_REPORT_LENGTH);
        reply_head = (reply_head + 1) % QUEUE_LENGTH;
        reply_count--;
    }
    else
    {
        unsigned int counter = adc_counter++;
        memset(report, 0, UNIT_REPORT_LENGTH);
        report[1] = RES_ID_ADC_DATA;
        report[2] = RC_SUCCESS;
        for (i = 0; i < 4; i++)
            report[3 + i] = (counter >> (8 * i)) & 0xFF;
        for (i = 0; i < 8; i++)
        {
            unsigned short value = (unsigned short)(counter * (i + 1));
            report[7 + 2 * i] = value >> 8;
            report[8 + 2 * i] = value & 0xFF;
        }
        report[23] = checksum(report, 23);
    }
    pthread_mutex_unlock(&unit_mutex);
}

static void set_event(struct event *event, int signaled)
{
    pthread_mutex_lock(&event->mutex);
    event->signaled = signaled;
    if (signaled)
        pthread_cond_broadcast(&event->cond);
    pthread_mutex_unlock(&event->mutex);
}

void *CreateFileA(const char *name, unsigned int access, unsigned int share, void *security,
                  unsigned int disposition, unsigned int flags, void *template_file)
{
    struct file *file;
    if (!unit_present() || strcmp(name, UNIT_PATH) != 0)
        return INVALID_HANDLE_VALUE;
    file = malloc(sizeof(*file));
    file->access = access;
    return file;
}

void *CreateEventA(void *security, int manual_reset, int initial_state, const char *name)
{
    struct event *event = malloc(sizeof(*event));
    pthread_mutex_init(&event->mutex, NULL);
    pthread_cond_init(&event->cond, NULL);
    event->manual_reset = manual_reset;
    event->signaled = initial_state;
    return event;
}

unsigned int WaitForSingleObject(struct event *event, unsigned int milliseconds)
{
    struct timespec until;
    int result = 0, signaled;
    if (event == NULL)
        return WAIT_FAILED;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000)
    {
        until.tv_sec++;
        until.tv_nsec -= 1000000000;
    }
    pthread_mutex_lock(&event->mutex);
    while (!event->signaled && result != ETIMEDOUT)
        result = pthread_cond_timedwait(&event->cond, &event->mutex, &until);
    signaled = event->signaled;
    if (signaled && !event->manual_reset)
        event->signaled = 0;
    pthread_mutex_unlock(&event->mutex);
    return signaled ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

/* Completes at once; while the unit is unplugged it fails and the event stays reset. */
int ReadFile(struct file *file, unsigned char *buffer, unsigned int length, unsigned int *read,
             OVERLAPPED *overlapped)
{
    unsigned char report[UNIT_REPORT_LENGTH];
    if (overlapped != NULL && overlapped->hEvent != NULL)
        set_event(overlapped->hEvent, 0);
    if (file == NULL || file == INVALID_HANDLE_VALUE || !unit_present())
        return 0;
    next_report(report);
    if (length > UNIT_REPORT_LENGTH)
        length = UNIT_REPORT_LENGTH;
    memcpy(buffer, report, length);
    if (read != NULL)
        *read = length;
    if (overlapped != NULL && overlapped->hEvent != NULL)
        set_event(overlapped->hEvent, 1);
    return 1;
}

int WriteFile(struct file *file, const unsigned char *buffer, unsigned int length, unsigned int *written,
              OVERLAPPED *overlapped)
{
    if (file == NULL || file == INVALID_HANDLE_VALUE || !unit_present() || length < UNIT_REPORT_LENGTH)
        return 0;
    handle_command(buffer);
    if (written != NULL)
        *written = length;
    return 1;
}

int CancelIo(struct file *file)
{
    return file != NULL && file != INVALID_HANDLE_VALUE;
}
