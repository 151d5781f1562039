/* Stand-in for IO_API.dll, the Hamamatsu CMOS intraoral sensor USB library. There is no sensor
   here: one size 1 sensor (1000 x 1500 pixels, lot/serial 4242) is attached. HPK_GetXrayImage
   waits for the exposure, which comes one second after the call, and returns a plain generated
   16-bit little-endian image; HPK_WaitEvent reports the image started and stopped events, and
   HPK_AbortBulkPipe ends a waiting HPK_GetXrayImage with the user abort. Calls return 0 on
   success. */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { OK = 0, ERR_INVALID_HANDLE = 1, ERR_INVALID_PARAMETER = 2, ERR_BUFFER_SIZE = 3, ERR_ABORTED = 4 };
#define EVENT_INTERNAL_ABORT 0x10000000u
#define EVENT_USER_ABORT 0x20000000u
#define EVENT_IMAGE_STARTED 0x00000001u
#define EVENT_IMAGE_STOPPED 0x00000002u
#define WIDTH 1000
#define HEIGHT 1500

typedef struct { uint16_t Xray_Incident_Threshold, Xray_Integration_End_Threshold; double Integration_Time; } UnitIntegrationParameter;
typedef struct { uint8_t Mode; UnitIntegrationParameter IntegParam; } UnitXrayImage;
typedef struct { UnitIntegrationParameter IntegParam; uint16_t Lot_Serial_No; uint8_t Sensor_Type, Firmware_Version; } UnitSensorInformation;

static int opened, aborted;
static uint32_t events;
static void *const device = (void *)&opened;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void Raise(uint32_t event) { pthread_mutex_lock(&lock); events |= event; pthread_mutex_unlock(&lock); }

void *USB_OpenDevice(uint16_t productId)
{
    (void)productId;
    if (opened) return (void *)-1;   /* INVALID_HANDLE_VALUE: held already */
    opened = 1;
    aborted = 0;
    events = 0;
    return device;
}

void USB_CloseDevice(void *handle) { if (handle == device) opened = 0; }

uint32_t HPK_GetSensorInformation(void *handle, UnitIntegrationParameter *parameter, UnitSensorInformation *info)
{
    if (handle != device || !opened) return ERR_INVALID_HANDLE;
    if (parameter == NULL || info == NULL) return ERR_INVALID_PARAMETER;
    memset(info, 0, sizeof *info);
    info->IntegParam = *parameter;
    info->Lot_Serial_No = 4242;
    info->Sensor_Type = 1;
    info->Firmware_Version = 3;
    return OK;
}

uint32_t HPK_GetXrayImage(void *handle, uint8_t *image, uint32_t *length, UnitXrayImage *request)
{
    struct timespec start, now;
    if (handle != device || !opened) return ERR_INVALID_HANDLE;
    if (image == NULL || length == NULL || request == NULL || request->IntegParam.Integration_Time <= 0) return ERR_INVALID_PARAMETER;
    *length = 0;
    pthread_mutex_lock(&lock);
    aborted = 0;
    pthread_mutex_unlock(&lock);
    clock_gettime(CLOCK_MONOTONIC, &start);
    do
    {
        usleep(10000);
        if (aborted)
        {
            Raise(EVENT_USER_ABORT);
            return ERR_ABORTED;
        }
        clock_gettime(CLOCK_MONOTONIC, &now);
    }
    while ((now.tv_sec - start.tv_sec) + (now.tv_nsec - start.tv_nsec) / 1e9 < 1.0);
    Raise(EVENT_IMAGE_STARTED);
    /* The exposure: a gradient with a brighter disc. */
    for (int y = 0; y < HEIGHT; y++)
        for (int x = 0; x < WIDTH; x++)
        {
            int dx = x - WIDTH / 2, dy = y - HEIGHT / 2;
            uint16_t value = (uint16_t)(1000 + 12 * y + (dx * dx + dy * dy < 350 * 350 ? 15000 : 0));
            image[(y * WIDTH + x) * 2] = (uint8_t)value;
            image[(y * WIDTH + x) * 2 + 1] = (uint8_t)(value >> 8);
        }
    *length = WIDTH * HEIGHT * 2;
    Raise(EVENT_IMAGE_STOPPED);
    return OK;
}

uint32_t HPK_AbortBulkPipe(void *handle)
{
    if (handle != device || !opened) return ERR_INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    aborted = 1;
    pthread_mutex_unlock(&lock);
    return OK;
}

/* Reports (and clears) the events since the last call, waiting up to timeout ms for one. */
uint32_t HPK_WaitEvent(void *handle, uint32_t *status, uint32_t timeout, void *abortEvent)
{
    (void)abortEvent;
    if (handle != device || !opened) return ERR_INVALID_HANDLE;
    for (uint32_t waited = 0;; waited += 10)
    {
        pthread_mutex_lock(&lock);
        *status = events;
        events = 0;
        pthread_mutex_unlock(&lock);
        if (*status != 0 || waited >= timeout) return OK;
        usleep(10000);
    }
}
