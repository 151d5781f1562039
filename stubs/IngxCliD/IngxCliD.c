/* Stand-in for IngxCliD.dll, the Owandy intraoral sensor client library. There is no sensor here:
   once opened and enabled, an exposure arrives after one second and XRaySensorGetDIB gives it as
   a packed DIB (BITMAPINFOHEADER, 256-entry grey palette, 8-bit bottom-up pixels) of a plain
   generated 500 x 700 image. Functions return nonzero on success. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define WIDTH 500
#define HEIGHT 700

static int opened, enabled, sixteenBit;
static struct timespec enabledAt;
static uint8_t *dib;

static double Since(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - enabledAt.tv_sec) + (now.tv_nsec - enabledAt.tv_nsec) / 1e9;
}

int32_t XRaySensorOpen(void *parent) { (void)parent; opened = 1; return 1; }
int32_t XRaySensorClose(void) { opened = enabled = 0; free(dib); dib = NULL; return 1; }
int32_t XRaySensorGetExpoLevel(void) { return opened ? 50 : 0; }
int32_t XraySensorSet16BitMode(int32_t mode) { sixteenBit = mode; return opened; }
int32_t XRaySensorGetSensorState(void) { return opened ? (enabled ? 2 : 1) : 0; }
int32_t XRaySensorGetEnableStatus(void) { return enabled; }
int32_t XRaySensorShowConfigDialog(void *parent, int32_t reserved) { (void)parent; (void)reserved; return opened; }

int32_t XRaySensorEnableSensor(int32_t enable)
{
    if (!opened) return 0;
    enabled = enable != 0;
    clock_gettime(CLOCK_MONOTONIC, &enabledAt);
    return 1;
}

int32_t XRaySensorIsImageAvailable(void) { return opened && enabled && Since() >= 1.0; }

/* The image stays valid until the next call or XRaySensorClose. */
void *XRaySensorGetDIB(void)
{
    int32_t header[10] = {40, WIDTH, HEIGHT, 0, 0, WIDTH * HEIGHT, 3780, 3780, 256, 0};
    int i, x, y, stride = (WIDTH + 3) & ~3;
    uint8_t *pixels;
    if (!XRaySensorIsImageAvailable()) return NULL;
    free(dib);
    dib = calloc(1, 40 + 256 * 4 + (size_t)stride * HEIGHT);
    memcpy(dib, header, 40);
    *(int16_t *)(dib + 12) = 1;
    *(int16_t *)(dib + 14) = 8;
    for (i = 0; i < 256; i++) dib[40 + i * 4] = dib[41 + i * 4] = dib[42 + i * 4] = (uint8_t)i;
    pixels = dib + 40 + 256 * 4;
    for (y = 0; y < HEIGHT; y++)
        for (x = 0; x < WIDTH; x++) {
            int dx = x - WIDTH / 2, dy = y - HEIGHT / 2;
            pixels[(HEIGHT - 1 - y) * stride + x] = (uint8_t)(60 + y * 100 / HEIGHT + (dx * dx + dy * dy < 150 * 150 ? 80 : 0));
        }
    enabled = 0;
    return dib;
}
