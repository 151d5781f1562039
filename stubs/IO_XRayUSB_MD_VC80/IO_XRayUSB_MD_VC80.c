/* Stand-in for IO_XRayUSB_MD_VC80.dll, the e2v USB intraoral sensor library. There is no sensor
   here: one free IO_600 sensor ("e2v Stand-in", 1050 x 1580 pixels, serial bytes 01 02 03 04) is
   attached. Once armed, its image is ready one second later: a plain generated 16-bit
   little-endian image (halved with full binning), read once as the "image file". A correction
   file must be loaded before an image file can be corrected; the correction subtracts a fixed
   offset. Calls return 0 or a negative error, which XRay_GetLastError repeats. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { XRAY_ERR_NONE = 0, XRAY_ERR_INVALID_HANDLE = -1, XRAY_ERR_INVALID_PARAM = -2, XRAY_ERR_DEVICE_USED_BY_SAME_PROCESS = -6,
       XRAY_ERR_FILE_ACCESS = -8, XRAY_ERR_TIMED_OUT = -13, XRAY_ERR_INVALID_MODE = -14 };
#define WIDTH 1050
#define HEIGHT 1580
#define OFFSET 400

typedef struct { char pcDeviceName[260], pcModelName[32]; uint8_t LinkSpeedUsb, cInUse; int eSensorType; } XRay_DEVICE_INFO;
typedef struct { uint8_t pcUserName[16], pcSpare1[16], pcSpare2[32]; } XRay_EEPROM_INFO;
typedef struct {
    uint16_t usWidth, usHeight;
    uint8_t pcChipNumber[3], pcChipVersion[1], pcClientCode[2], pcClientVar[2], pcSerialNumber[4], pcID[4], pcLaserUnicID[8];
    XRay_EEPROM_INFO EepromInfo;
} XRay_SENSOR_INFO;
typedef struct { int nIntegerMode, nIntegrationTime, nBiningMode, nTriggerMode, nTriggeringLevel, nChainOffsetSelection,
                 nManualChainOffset, nAutoRearm, nGain, nReserved[8]; } XRay_PARAM;

static const char deviceName[] = "\\\\?\\usb#e2v-standin#0001";
static int opened, armed, imageReady, corrected, lastError;
static XRay_PARAM params = { 0, 700, 0, 1, 250, 0, 0, 0, 0, { 0 } };
static struct timespec armedAt;
static uint16_t image[WIDTH * HEIGHT];
static void *const handle = (void *)&opened;

static int Fail(int error) { return lastError = error; }
static int Binned(void) { return params.nBiningMode == 3; }
static int Width(void) { return Binned() ? WIDTH / 2 : WIDTH; }
static int Height(void) { return Binned() ? HEIGHT / 2 : HEIGHT; }

static double Since(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - armedAt.tv_sec) + (now.tv_nsec - armedAt.tv_nsec) / 1e9;
}

int XRay_GetLastError(void) { return lastError; }

int XRay_SearchDevices(XRay_DEVICE_INFO *list, int *count, unsigned int flags)
{
    if (list == NULL || count == NULL || *count < 1) return Fail(XRAY_ERR_INVALID_PARAM);
    /* The sensor is an IO_600; it is free unless this process holds it. */
    if (!(flags & 0x04) || ((flags & 0xF00) && !(flags & (opened ? 0x200 : 0x100)))) { *count = 0; return XRAY_ERR_NONE; }
    memset(list, 0, sizeof *list);
    strcpy(list->pcDeviceName, deviceName);
    strcpy(list->pcModelName, "e2v Stand-in");
    list->LinkSpeedUsb = 1;
    list->cInUse = (uint8_t)opened;
    list->eSensorType = 2;
    *count = 1;
    return XRAY_ERR_NONE;
}

int XRay_OpenDevice(const char *name, void **device)
{
    if (name == NULL || strcmp(name, deviceName) != 0) return Fail(XRAY_ERR_INVALID_PARAM);
    if (opened) return Fail(XRAY_ERR_DEVICE_USED_BY_SAME_PROCESS);
    opened = 1;
    armed = imageReady = corrected = 0;
    *device = handle;
    return XRAY_ERR_NONE;
}

int XRay_CloseDevice(void *device)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    opened = armed = 0;
    return XRAY_ERR_NONE;
}

int XRay_GetSensorInfo(void *device, XRay_SENSOR_INFO *info)
{
    static const uint8_t serial[4] = { 0x01, 0x02, 0x03, 0x04 };
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    memset(info, 0, sizeof *info);
    info->usWidth = WIDTH;
    info->usHeight = HEIGHT;
    memcpy(info->pcSerialNumber, serial, sizeof serial);
    return XRAY_ERR_NONE;
}

int XRay_GetParameters(void *device, XRay_PARAM *block, int sensorType)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (block == NULL || sensorType != 2) return Fail(XRAY_ERR_INVALID_PARAM);
    *block = params;
    return XRAY_ERR_NONE;
}

int XRay_SetParameters(void *device, const XRay_PARAM *block, int sensorType)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (block == NULL || sensorType != 2 || block->nBiningMode < 0 || block->nBiningMode > 3 || block->nTriggerMode < 0 || block->nTriggerMode > 2)
        return Fail(XRAY_ERR_INVALID_PARAM);
    params = *block;
    return XRAY_ERR_NONE;
}

int XRay_LoadCorrectionImageFile(void *device, const char *file)
{
    FILE *stream;
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (file == NULL || (stream = fopen(file, "rb")) == NULL) return Fail(XRAY_ERR_FILE_ACCESS);
    fclose(stream);
    corrected = 1;
    return XRAY_ERR_NONE;
}

int XRay_ArmDevice(void *device, int mode)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (mode != 0) return Fail(XRAY_ERR_INVALID_MODE);
    armed = 1;
    imageReady = 0;
    clock_gettime(CLOCK_MONOTONIC, &armedAt);
    return XRAY_ERR_NONE;
}

int XRay_DisarmDevice(void *device)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    armed = 0;
    return XRAY_ERR_NONE;
}

int XRay_WaitForImage(void *device, int timeout)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (!armed && !imageReady) return Fail(XRAY_ERR_INVALID_MODE);
    if (!imageReady)
    {
        double left = 1.0 - Since();
        if (left > timeout / 1000.0) { usleep((useconds_t)timeout * 1000); return Fail(XRAY_ERR_TIMED_OUT); }
        if (left > 0) usleep((useconds_t)(left * 1e6));
        /* The exposure: a gradient with a brighter disc. */
        for (int y = 0; y < Height(); y++)
            for (int x = 0; x < Width(); x++)
            {
                int dx = x - Width() / 2, dy = y - Height() / 2;
                image[y * Width() + x] = (uint16_t)(OFFSET + 3000 + 10 * y + (dx * dx + dy * dy < Width() * Width() / 9 ? 20000 : 0));
            }
        imageReady = 1;
        armed = 0;
    }
    return XRAY_ERR_NONE;
}

int XRay_GetImageFileSize(void *device, int *size)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    *size = Width() * Height() * 2;
    return XRAY_ERR_NONE;
}

int XRay_GetContextualDatasSize(void *device, int *size)
{
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    *size = 0;
    return XRAY_ERR_NONE;
}

int XRay_GetImageFile(void *device, void *file, int fileSize, void *context, int contextSize)
{
    (void)context; (void)contextSize;
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (!imageReady) return Fail(XRAY_ERR_INVALID_MODE);
    if (file == NULL || fileSize < Width() * Height() * 2) return Fail(XRAY_ERR_INVALID_PARAM);
    memcpy(file, image, (size_t)Width() * Height() * 2);
    imageReady = 0;
    return XRAY_ERR_NONE;
}

int XRay_ApplyCorrectionToImage(void *device, const char *file, int binning)
{
    FILE *stream;
    size_t count = (size_t)(binning ? WIDTH / 2 * (HEIGHT / 2) : WIDTH * HEIGHT);
    if (device != handle || !opened) return Fail(XRAY_ERR_INVALID_HANDLE);
    if (!corrected || file == NULL || (stream = fopen(file, "r+b")) == NULL) return Fail(XRAY_ERR_FILE_ACCESS);
    size_t read = fread(image, 2, count, stream);
    if (read != count) { fclose(stream); return Fail(XRAY_ERR_FILE_ACCESS); }
    for (size_t i = 0; i < count; i++) image[i] = (uint16_t)(image[i] > OFFSET ? image[i] - OFFSET : 0);
    rewind(stream);
    fwrite(image, 2, count, stream);
    fclose(stream);
    return XRAY_ERR_NONE;
}
