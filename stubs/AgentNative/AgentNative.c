/* Stand-in for AgentNative.dll, the agent's native sensor driver loader. There is no driver or
   sensor here: Initialize needs an existing correction folder; one sensor is attached; once
   armed, it is triggered after one second and has its image ready half a second later: a plain
   generated 16-bit image of 800 x 1100 pixels (400 x 550 binned), 20 microns per pixel (40
   binned). Calls return 0 on success, a negative Error on a fault (GetLastApiError tells it). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

enum { SUCCESS = 0, FAIL = -1, ERR_INITIALIZE = -4, ERR_NOTREADY_DOWNLOAD = -7, ERR_ARM = -10 };
#define WIDTH 800
#define HEIGHT 1100

static int initialized, armed, lastError;
static struct timespec armedAt;

static int Fail(int error) { lastError = error; return error; }

static double Since(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - armedAt.tv_sec) + (now.tv_nsec - armedAt.tv_nsec) / 1e9;
}

int GetLastApiError(void) { return lastError; }

int Initialize(const char *libraryDir, const char *correctionDir, unsigned char enableLogging, const char *logPath)
{
    struct stat info;
    (void)libraryDir; (void)enableLogging; (void)logPath;
    if (correctionDir == NULL || stat(correctionDir, &info) != 0 || !S_ISDIR(info.st_mode)) return Fail(ERR_INITIALIZE);
    initialized = 1;
    return SUCCESS;
}

void Free(void) { initialized = armed = 0; }

int GetDeviceCount(int *count)
{
    if (!initialized) return Fail(ERR_INITIALIZE);
    *count = 1;
    return SUCCESS;
}

int Arm(void)
{
    if (!initialized) return Fail(ERR_ARM);
    armed = 1;
    clock_gettime(CLOCK_MONOTONIC, &armedAt);
    return SUCCESS;
}

void Disarm(void) { armed = 0; }
unsigned char IsArmed(void) { return (unsigned char)armed; }
unsigned char IsTriggered(void) { return (unsigned char)(armed && Since() >= 1.0); }
unsigned char IsImageReady(void) { return (unsigned char)(armed && Since() >= 1.5); }

int GetSensorSerial(char *serial, int size)
{
    if (!initialized || size < 16) return Fail(FAIL);
    strcpy(serial, "AGN-STANDIN-01");
    return SUCCESS;
}

int GetPixelSpacing(int *pixelSpacing)
{
    if (!initialized) return Fail(FAIL);
    *pixelSpacing = 20;
    return SUCCESS;
}

int GetImageSize(int *width, int *height, int binningMode)
{
    if (!initialized) return Fail(FAIL);
    *width = binningMode ? WIDTH / 2 : WIDTH;
    *height = binningMode ? HEIGHT / 2 : HEIGHT;
    return SUCCESS;
}

int GetImage(uint16_t *image, int width, int height, int binningMode)
{
    int x, y, step = binningMode ? 2 : 1;
    if (!armed || Since() < 1.5) return Fail(ERR_NOTREADY_DOWNLOAD);
    if (width != WIDTH / step || height != HEIGHT / step) return Fail(FAIL);
    for (y = 0; y < height; y++)
        for (x = 0; x < width; x++) {
            int dx = x * step - WIDTH / 2, dy = y * step - HEIGHT / 2;
            image[y * width + x] = (uint16_t)(3000 + y * step * 25 + (dx * dx + dy * dy < 250 * 250 ? 20000 : 0));
        }
    armed = 0;
    return SUCCESS;
}
