/* Stand-in for sensor_io.dll, the Handy intraoral sensor I/O library. There is no sensor here:
   one HandyE sensor (type 1, 600 x 800, id "HDY0001") is attached; one second after the device is
   opened, or after the last image was read, an exposure is reported and a plain generated raw
   image (16-bit little-endian) can be loaded. Sensor_GetDeviceInfo returns 1 on success. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define WIDTH 600
#define HEIGHT 800
#define SENSOR_ERR_OPEN_USB_DEVICE -1
#define SENSOR_ERR_NO_VALID_IMAGE -5

typedef struct {
    uint16_t usSensorType, usWidth, usHeight;
    char szID[8];
    int32_t nIdentNum;
} SENSOR_DEVICE_INFO;

typedef struct { struct timespec armedAt; int lastError; int images; } Device;

static double Seconds(const struct timespec *from)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - from->tv_sec) + (now.tv_nsec - from->tv_nsec) / 1e9;
}

int Sensor_DeviceCount(void) { return 1; }

void *Sensor_OpenDevice(int identNum)
{
    Device *device;
    if (identNum != 0) return NULL;
    device = calloc(1, sizeof *device);
    clock_gettime(CLOCK_MONOTONIC, &device->armedAt);
    return device;
}

int Sensor_GetDeviceInfo(Device *device, SENSOR_DEVICE_INFO *info)
{
    if (device == NULL) return SENSOR_ERR_OPEN_USB_DEVICE;
    memset(info, 0, sizeof *info);
    info->usSensorType = 1;
    info->usWidth = WIDTH;
    info->usHeight = HEIGHT;
    strcpy(info->szID, "HDY0001");
    return 1;
}

uint16_t Sensor_GetHdrMode(Device *device) { (void)device; return 0; }

int Sensor_GetXrayState(Device *device)
{
    if (device == NULL) return SENSOR_ERR_OPEN_USB_DEVICE;
    if (Seconds(&device->armedAt) >= 1.0) return 1;
    device->lastError = SENSOR_ERR_NO_VALID_IMAGE;
    return 0;
}

int Sensor_GetLastError(Device *device) { return device == NULL ? SENSOR_ERR_OPEN_USB_DEVICE : device->lastError; }

uint32_t Sensor_GetImageSize(Device *device) { (void)device; return WIDTH * HEIGHT * 2; }

/* Nonzero on success. */
int Sensor_LoadRawImage(Device *device, uint16_t *buffer)
{
    int x, y;
    if (device == NULL || Seconds(&device->armedAt) < 1.0) {
        if (device != NULL) device->lastError = SENSOR_ERR_NO_VALID_IMAGE;
        return 0;
    }
    for (y = 0; y < HEIGHT; y++)
        for (x = 0; x < WIDTH; x++) {
            int dx = x - WIDTH / 2, dy = y - HEIGHT / 3;
            buffer[y * WIDTH + x] = (uint16_t)(6000 + y * 40 + (dx * dx + dy * dy < 120 * 120 ? 15000 : 0) + device->images * 500);
        }
    device->images++;
    clock_gettime(CLOCK_MONOTONIC, &device->armedAt);
    return 1;
}

void Sensor_CloseDevice(Device *device) { free(device); }
