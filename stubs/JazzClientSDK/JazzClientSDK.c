/* Stand-in for JazzClientSDK.dll, the Jazz Imaging intraoral sensor SDK. There is no sensor here:
   one sensor "JAZZ-STANDIN" (1200 x 880 pixels) is attached. Armed once, it reports the arm
   event, one second later the X-ray exposure and half a second after that a ready image in its
   queue: a plain generated 12-bit image in 16-bit little-endian pixels (600 x 440 with 2x2
   binning). The processing settings are kept; the image helpers (adjust, rotate, flip, convert)
   do their work on the caller's buffer. Events go to the one global callback. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { SUCCESS = 0, NOT_INITIALIZED = 1, INVALID_PARAMETER = 2, INVALID_POINTER = 3, INVALID_DEVICE = 4, NO_IMAGE_AVAILABLE = 10 };
enum { ExposureEvent = 1, SensorArmEvent = 3, ImageReadyEvent = 7 };
enum { ARM_ONCE = 0, AUTO_REARM = 1, DISARMED = 2 };
#define SENSOR 0x1A22
#define WIDTH 1200
#define HEIGHT 880

typedef void (*EventCallback)(int64_t sensor, int eventType, int detail);
typedef struct __attribute__((packed)) {
    char Description[256], SerialNumber[256];
    uint8_t UniqueID[8];
    uint32_t MaxWidth, MaxHeight, HeadFPGARunning, TailFPGARunning, HeadFPGAFirmwareVersion, TailFPGAFirmwareVersion;
    int32_t USBSpeed;
} SensorInfo;
typedef struct __attribute__((packed)) { uint32_t width, height, stride, bitsperpixel, imageSize; uint8_t bigEndian; int32_t pixelFormat; } ImageInfo;

static int initialized, binning, triggerMode = DISARMED, queued, generation;
static uint32_t filterThreshold;
static double gamma = 1.0;
static EventCallback callback;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int Width(void) { return binning ? WIDTH / 2 : WIDTH; }
static int Height(void) { return binning ? HEIGHT / 2 : HEIGHT; }
static int Check(int64_t sensor) { return !initialized ? NOT_INITIALIZED : sensor != SENSOR ? INVALID_DEVICE : SUCCESS; }
static void Raise(int eventType, int detail) { EventCallback target = callback; if (target) target(SENSOR, eventType, detail); }

int Jazz_Initialize(int logLevel) { (void)logLevel; initialized = 1; return SUCCESS; }

int Jazz_Close(void)
{
    pthread_mutex_lock(&lock);
    initialized = queued = 0;
    triggerMode = DISARMED;
    generation++;
    pthread_mutex_unlock(&lock);
    return SUCCESS;
}

int Jazz_SetGlobalStaticEventCallback(EventCallback function) { callback = function; return SUCCESS; }
int Jazz_ClearGlobalStaticEventCallback(void) { callback = NULL; return SUCCESS; }

int Jazz_GetNumberOfSensors(uint32_t *count)
{
    if (!initialized) return NOT_INITIALIZED;
    *count = 1;
    return SUCCESS;
}

int Jazz_GetSensorHandleByIndex(uint32_t index, int64_t *sensor)
{
    if (!initialized) return NOT_INITIALIZED;
    if (index != 0) return INVALID_PARAMETER;
    *sensor = SENSOR;
    return SUCCESS;
}

int Jazz_GetSensorInfo(int64_t sensor, SensorInfo *info)
{
    int status = Check(sensor);
    if (status != SUCCESS) return status;
    memset(info, 0, sizeof *info);
    strcpy(info->Description, "Jazz Stand-in Sensor");
    strcpy(info->SerialNumber, "JAZZ-STANDIN");
    info->MaxWidth = WIDTH;
    info->MaxHeight = HEIGHT;
    info->USBSpeed = 1;
    return SUCCESS;
}

int Jazz_SetBinningMode(int64_t sensor, int mode) { int status = Check(sensor); if (status == SUCCESS) binning = mode != 0; return status; }
int Jazz_SetFilterThreshold(int64_t sensor, uint32_t threshold) { int status = Check(sensor); if (status == SUCCESS) filterThreshold = threshold; return status; }
int Jazz_SetGamma(int64_t sensor, double value) { int status = Check(sensor); if (status == SUCCESS) { if (value <= 0) return INVALID_PARAMETER; gamma = value; } return status; }

int Jazz_SetHistogramPercentilesEx(int64_t sensor, uint32_t low, uint32_t high, int useSCurve, double scale, uint32_t minValue, uint32_t maxValue)
{
    (void)useSCurve; (void)scale;
    int status = Check(sensor);
    return status != SUCCESS ? status : (low >= high || high > 100 || minValue >= maxValue) ? INVALID_PARAMETER : SUCCESS;
}

int Jazz_SetCLAHistogramEqualizationParams(int64_t sensor, uint32_t regionsX, uint32_t regionsY, double clipLimit)
{
    int status = Check(sensor);
    return status != SUCCESS ? status : (regionsX == 0 || regionsY == 0 || clipLimit <= 0) ? INVALID_PARAMETER : SUCCESS;
}

int Jazz_SetSharpenFilterParamsEx(int64_t sensor, double sigma, double weight, double threshold, uint32_t low, uint32_t high, uint32_t minValue, uint32_t maxValue)
{
    (void)weight; (void)threshold; (void)minValue; (void)maxValue;
    int status = Check(sensor);
    return status != SUCCESS ? status : (sigma <= 0 || low >= high) ? INVALID_PARAMETER : SUCCESS;
}

static void *Expose(void *arg)
{
    int mine = (int)(intptr_t)arg;
    usleep(1000000);
    if (generation != mine) return NULL;
    Raise(ExposureEvent, 0);
    usleep(500000);
    pthread_mutex_lock(&lock);
    int current = generation == mine;
    if (current)
    {
        queued = 1;
        if (triggerMode == ARM_ONCE) triggerMode = DISARMED;
    }
    pthread_mutex_unlock(&lock);
    if (current) Raise(ImageReadyEvent, 0);
    return NULL;
}

int Jazz_SetTriggerMode(int64_t sensor, int mode)
{
    pthread_t thread;
    int status = Check(sensor);
    if (status != SUCCESS) return status;
    if (mode < ARM_ONCE || mode > DISARMED) return INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    triggerMode = mode;
    int mine = ++generation;
    pthread_mutex_unlock(&lock);
    Raise(SensorArmEvent, mode);
    if (mode != DISARMED && pthread_create(&thread, NULL, Expose, (void *)(intptr_t)mine) == 0) pthread_detach(thread);
    return SUCCESS;
}

int Jazz_GetNextImageInfo(int64_t sensor, ImageInfo *info)
{
    int status = Check(sensor);
    if (status != SUCCESS) return status;
    if (!queued) return NO_IMAGE_AVAILABLE;
    memset(info, 0, sizeof *info);
    info->width = (uint32_t)Width();
    info->height = (uint32_t)Height();
    info->stride = info->width * 2;
    info->bitsperpixel = 16;
    info->imageSize = info->stride * info->height;
    info->pixelFormat = 4;   /* MONO16 */
    return SUCCESS;
}

int Jazz_GetNextImage(int64_t sensor, uint16_t *image, uint32_t *size, int outputMode)
{
    (void)outputMode;
    int status = Check(sensor);
    if (status != SUCCESS) return status;
    if (image == NULL || size == NULL) return INVALID_POINTER;
    if (!queued) return NO_IMAGE_AVAILABLE;
    if (*size < (uint32_t)(Width() * Height() * 2)) return INVALID_PARAMETER;
    /* A gradient with a brighter disc, 12 bits. */
    for (int y = 0; y < Height(); y++)
        for (int x = 0; x < Width(); x++)
        {
            int dx = x - Width() / 2, dy = y - Height() / 2;
            image[y * Width() + x] = (uint16_t)(600 + 2 * x / (binning + 1) + (dx * dx + dy * dy < Height() * Height() / 9 ? 1800 : 0));
        }
    *size = (uint32_t)(Width() * Height() * 2);
    queued = 0;
    return SUCCESS;
}

int Jazz_AdjustImage(uint32_t width, uint32_t height, uint16_t *image, double contrast, double brightness)
{
    if (image == NULL) return INVALID_POINTER;
    for (uint32_t i = 0; i < width * height; i++)
    {
        double value = (image[i] - 2048.0) * (1.0 + contrast) + 2048.0 + brightness * 4095.0;
        image[i] = (uint16_t)(value < 0 ? 0 : value > 4095 ? 4095 : value);
    }
    return SUCCESS;
}

/* Rotates clockwise by 90, 180 or 270 degrees; a quarter turn swaps width and height. */
int Jazz_RotateImage(uint32_t *width, uint32_t *height, uint16_t *image, int format)
{
    uint32_t w = *width, h = *height;
    if (image == NULL) return INVALID_POINTER;
    if (format < 1 || format > 3) return INVALID_PARAMETER;
    uint16_t *copy = malloc((size_t)w * h * 2);
    if (copy == NULL) return INVALID_POINTER;
    memcpy(copy, image, (size_t)w * h * 2);
    for (uint32_t y = 0; y < h; y++)
        for (uint32_t x = 0; x < w; x++)
        {
            uint16_t value = copy[y * w + x];
            if (format == 1) image[x * h + (h - 1 - y)] = value;
            else if (format == 2) image[(h - 1 - y) * w + (w - 1 - x)] = value;
            else image[(w - 1 - x) * h + y] = value;
        }
    free(copy);
    if (format != 2) { *width = h; *height = w; }
    return SUCCESS;
}

int Jazz_FlipImage(uint32_t width, uint32_t height, uint16_t *image, int format)
{
    if (image == NULL) return INVALID_POINTER;
    if (format < 1 || format > 2) return INVALID_PARAMETER;
    for (uint32_t y = 0; y < (format == 2 ? height / 2 : height); y++)
        for (uint32_t x = 0; x < (format == 1 ? width / 2 : width); x++)
        {
            uint16_t *a = &image[y * width + x], *b = format == 1 ? &image[y * width + width - 1 - x] : &image[(height - 1 - y) * width + x];
            uint16_t swap = *a; *a = *b; *b = swap;
        }
    return SUCCESS;
}

/* Only the 8-bit formats (plain and inverted) are made here. */
int Jazz_ConvertImage(uint32_t width, uint32_t height, const uint16_t *input, uint8_t *output, int format)
{
    if (input == NULL || output == NULL) return INVALID_POINTER;
    if (format != 0 && format != 1) return INVALID_PARAMETER;
    for (uint32_t i = 0; i < width * height; i++)
    {
        uint8_t value = (uint8_t)((input[i] > 4095 ? 4095 : input[i]) >> 4);
        output[i] = format == 1 ? (uint8_t)(255 - value) : value;
    }
    return SUCCESS;
}
