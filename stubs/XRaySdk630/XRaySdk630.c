/*
 * Stand-in for the 630 sensor vendor's native X-ray SDK, the library RalteRel.Device630 (018)
 * calls. One simulated USB sensor is plugged unless XRAY630_PLUGGED=0 is set (XRAY630_PLUGGED=2
 * reports two plugged sensors, the search listing the first). Arming starts an
 * exposure that lasts XRAY630_EXPOSURE_MS (default 1000) ms; then the X-ray event fires and a
 * generated 16-bit image (a uniform exposure with a darker frame, width x height of the current
 * parameters, halved when binning) is ready. Disarming cancels a waiting acquisition.
 */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <unistd.h>
#include <time.h>
#include <pthread.h>

typedef struct { char DeviceID[260]; int ProductType; int ProductSpeed; } XRay_DEVICE_INFO;
typedef struct { char DeviceID[260]; int PlugStatus; } XRay_CALLBACK;
typedef struct {
    int Width, Height, IntegrationTime, IntegrationMode, BinningMode, TriggerMode, TriggerLevel,
        ChainOffsetSelection, ManualChainOffset, AutoRearm, Gain, XRayTimeout, ArmMode, PictureBuffer;
} XRay_PARAMETERS;
typedef struct {
    int SensorType, SensorSpeed;
    char ControllerModel[64], FirmwareNumber[64], FirmwareRev[64], FirmwareSerialNum[64],
        CustomField1[64], CustomField2[64], UserInfo[256];
} XRay_SENSOR_INFO;

typedef void (*notification_cb)(XRay_CALLBACK *info, int count);
typedef void (*event_cb)(int eventId, void *data, unsigned int size);

enum { SUCCESS = 0, INVALID_HANDLE = -1, INVALID_PARAM = -2, DEVICE_REMOVED = -4, FILE_ACCESS = -8,
       USB_NOT_CONNECTED = -11, TIMED_OUT = -13 };

#define SENSOR_ID "XRAY#630#00000001A2B3"
#define FULL_WIDTH 1000
#define FULL_HEIGHT 1300
#define CONTEXT_SIZE 512

typedef struct {
    XRay_PARAMETERS params;
    XRay_SENSOR_INFO info;
    volatile int armed, cancelled;
    struct timespec armedAt;
    int imageSize;
    unsigned short *image;
    int correctionLoaded;
} device_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static notification_cb notify;
static event_cb deviceEvent;
static device_t *opened;

static int plugged(void)
{
    const char *p = getenv("XRAY630_PLUGGED");
    return p == NULL || strcmp(p, "0") != 0;
}

static long elapsed_ms(const struct timespec *since)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - since->tv_sec) * 1000 + (now.tv_nsec - since->tv_nsec) / 1000000;
}

static void report_plug(int status)
{
    XRay_CALLBACK cb;
    memset(&cb, 0, sizeof cb);
    strcpy(cb.DeviceID, SENSOR_ID);
    cb.PlugStatus = status;
    if (notify)
        notify(&cb, 1);
}

int XRay_RegisterCallbacks(notification_cb n, event_cb e)
{
    notify = n;
    deviceEvent = e;
    return SUCCESS;
}

int XRay_SearchDevices(XRay_DEVICE_INFO *info, int maxCount)
{
    if (info == NULL || maxCount < 1)
        return INVALID_PARAM;
    if (!plugged()) {
        report_plug(1);
        return 0;
    }
    memset(info, 0, sizeof *info);
    strcpy(info->DeviceID, SENSOR_ID);
    info->ProductType = 630;
    info->ProductSpeed = 2;
    const char *count = getenv("XRAY630_PLUGGED");
    return count != NULL && atoi(count) > 1 ? atoi(count) : 1;
}

int XRay_OpenDevice(const char *deviceId, void **handle)
{
    if (deviceId == NULL || handle == NULL)
        return INVALID_PARAM;
    if (!plugged() || strcmp(deviceId, SENSOR_ID) != 0)
        return USB_NOT_CONNECTED;
    device_t *d = calloc(1, sizeof *d);
    d->params.Width = FULL_WIDTH;
    d->params.Height = FULL_HEIGHT;
    d->params.IntegrationTime = 300;
    d->params.TriggerLevel = 250;
    d->params.Gain = 3;
    d->params.XRayTimeout = 20000;
    d->info.SensorType = 1;
    d->info.SensorSpeed = 2;
    strcpy(d->info.ControllerModel, "630 stand-in");
    strcpy(d->info.FirmwareNumber, "1.0");
    strcpy(d->info.FirmwareRev, "A");
    strcpy(d->info.FirmwareSerialNum, "00000001A2B3");
    pthread_mutex_lock(&lock);
    opened = d;
    pthread_mutex_unlock(&lock);
    report_plug(0);
    *handle = d;
    return SUCCESS;
}

int XRay_CloseDevice(device_t *d)
{
    if (d == NULL)
        return INVALID_HANDLE;
    pthread_mutex_lock(&lock);
    if (opened == d)
        opened = NULL;
    pthread_mutex_unlock(&lock);
    free(d->image);
    free(d);
    return SUCCESS;
}

int XRay_GetParameters(device_t *d, XRay_PARAMETERS *p)
{
    if (d == NULL) return INVALID_HANDLE;
    if (p == NULL) return INVALID_PARAM;
    *p = d->params;
    return SUCCESS;
}

int XRay_SetParameters(device_t *d, const XRay_PARAMETERS *p)
{
    if (d == NULL) return INVALID_HANDLE;
    if (p == NULL || p->Gain < 1 || p->Gain > 5 || p->ArmMode < 0 || p->ArmMode > 3) return INVALID_PARAM;
    d->params = *p;
    /* The sensor size follows the binning; the caller cannot change it. */
    d->params.Width = p->BinningMode ? FULL_WIDTH / 2 : FULL_WIDTH;
    d->params.Height = p->BinningMode ? FULL_HEIGHT / 2 : FULL_HEIGHT;
    return SUCCESS;
}

int XRay_GetSensorInfo(device_t *d, XRay_SENSOR_INFO *s)
{
    if (d == NULL) return INVALID_HANDLE;
    if (s == NULL) return INVALID_PARAM;
    *s = d->info;
    return SUCCESS;
}

int XRay_SetSensorInfo(device_t *d, const XRay_SENSOR_INFO *s)
{
    if (d == NULL) return INVALID_HANDLE;
    if (s == NULL) return INVALID_PARAM;
    memcpy(d->info.CustomField1, s->CustomField1, sizeof d->info.CustomField1);
    memcpy(d->info.CustomField2, s->CustomField2, sizeof d->info.CustomField2);
    return SUCCESS;
}

int XRay_ArmDevice(device_t *d, int mode)
{
    if (d == NULL) return INVALID_HANDLE;
    if (!plugged()) return DEVICE_REMOVED;
    if (mode < 0 || mode > 3) return INVALID_PARAM;
    free(d->image);
    d->image = NULL;
    d->imageSize = 0;
    d->cancelled = 0;
    clock_gettime(CLOCK_MONOTONIC, &d->armedAt);
    d->armed = 1;
    return SUCCESS;
}

int XRay_DisarmDevice(device_t *d)
{
    if (d == NULL) return INVALID_HANDLE;
    d->cancelled = 1;
    d->armed = 0;
    return SUCCESS;
}

static void expose(device_t *d)
{
    int w = d->params.Width, h = d->params.Height;
    d->image = malloc((size_t)w * h * 2);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            int frame = x < 2 || y < 2 || x >= w - 2 || y >= h - 2;
            /* A dark image (arm mode 2) holds the offset only. */
            int value = d->params.ArmMode == 2 ? 100 : frame ? 4096 : 16383;
            d->image[y * w + x] = (unsigned short)value;
        }
    d->imageSize = w * h * 2;
}

/* More than 0 when an image is ready, 0 on an error or timeout, less than 0 when cancelled. */
int XRay_WaitForImage(device_t *d, int timeoutMs)
{
    if (d == NULL) return 0;
    const char *e = getenv("XRAY630_EXPOSURE_MS");
    long exposureMs = e ? atol(e) : 1000;
    struct timespec start;
    clock_gettime(CLOCK_MONOTONIC, &start);
    while (!d->cancelled) {
        if (!plugged()) {
            report_plug(1);
            return 0;
        }
        if (d->armed && elapsed_ms(&d->armedAt) >= exposureMs) {
            if (deviceEvent)
                deviceEvent(1, NULL, 0);
            expose(d);
            d->armed = 0;
            return 1;
        }
        if (timeoutMs > 0 && elapsed_ms(&start) >= timeoutMs)
            return 0;
        usleep(10000);
    }
    return -1;
}

int XRay_GetImageFileSize(device_t *d, int *imageSize, int *contextualSize)
{
    if (d == NULL) return INVALID_HANDLE;
    *imageSize = d->imageSize;
    *contextualSize = d->imageSize ? CONTEXT_SIZE : 0;
    return SUCCESS;
}

int XRay_GetImageFile(device_t *d, char *buffer, int imageSize, int contextualSize)
{
    if (d == NULL) return INVALID_HANDLE;
    if (buffer == NULL || d->image == NULL || imageSize < d->imageSize) return INVALID_PARAM;
    memcpy(buffer, d->image, d->imageSize);
    return SUCCESS;
}

int XRay_LoadCorrectionImageFile(device_t *d, const char *path)
{
    if (d == NULL) return INVALID_HANDLE;
    if (path == NULL) return INVALID_PARAM;
    FILE *f = fopen(path, "rb");
    if (f == NULL) return FILE_ACCESS;
    fclose(f);
    d->correctionLoaded = 1;
    return SUCCESS;
}
