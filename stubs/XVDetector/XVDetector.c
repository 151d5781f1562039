/* Stand-in for XVDetector.dll, the Acuity intraoral sensor library. There is no detector here:
   XVD_InitDetector needs an existing configuration folder; XVD_Expose reports "waiting for
   exposure", and one second later "image valid" and the image: a plain generated image of
   800 x 1100 pixels, 4 bytes a pixel (the grey level in the second byte). */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum { XVD_API_SUCCESS = 0, XVD_API_ERROR_DETECTOR_DISCONNECTED = 1, XVD_API_ERROR_NO_NEED_TO_STOP_EXPOSURE = 2,
       XVD_API_ERROR_DETECTOR_ALREADY_EXPOSED = 3, XVD_API_ERROR_CFG_FILE_NOT_FOUND = 16 };
enum { EVENT_WAIT_EXPOSURE = 4, EVENT_IMAGE_VALID = 5, EVENT_IMAGE_RECV_COMPLETED = 6, EVENT_STOP_EXPOSURE = 13 };
#define WIDTH 800
#define HEIGHT 1100

typedef struct { int nWidth, nHeight, nBits, nImageSize; double nAvgGray; uint32_t nExposureTime; uint8_t *pImageBuf; } CallbackImageFuncParam;
typedef void (*EventCallback)(int eventId, void *callbackData);
typedef void (*ImageValidCallback)(CallbackImageFuncParam *param, void *callbackData);

static EventCallback onEvent;
static ImageValidCallback onImage;
static void *eventData, *imageData;
static int initialized, exposing, exposure;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void XVD_RegisterEventCallback(EventCallback callback, void *data) { onEvent = callback; eventData = data; }
void XVD_RegisterImageValidCallback(ImageValidCallback callback, void *data) { onImage = callback; imageData = data; }

int XVD_InitDetector(const char *configPath)
{
    struct stat info;
    if (configPath == NULL || stat(configPath, &info) != 0 || !S_ISDIR(info.st_mode)) return XVD_API_ERROR_CFG_FILE_NOT_FOUND;
    initialized = 1;
    return XVD_API_SUCCESS;
}

int XVD_ReleaseDetector(void)
{
    pthread_mutex_lock(&lock);
    initialized = exposing = 0;
    exposure++;
    pthread_mutex_unlock(&lock);
    return XVD_API_SUCCESS;
}

int XVD_SetCalibrationMode(int enable) { (void)enable; return initialized; }
int XVD_SetImageProcessOptions(int denoising, int sharpness, int contrast) { (void)denoising; (void)sharpness; (void)contrast; return initialized; }

static void *Expose(void *arg)
{
    int mine = (int)(intptr_t)arg;
    usleep(1000000);
    pthread_mutex_lock(&lock);
    int current = exposing && exposure == mine;
    if (current) exposing = 0;
    pthread_mutex_unlock(&lock);
    if (!current) return NULL;
    CallbackImageFuncParam param = { WIDTH, HEIGHT, 16, WIDTH * HEIGHT * 4, 0, 100, malloc(WIDTH * HEIGHT * 4) };
    if (param.pImageBuf == NULL) return NULL;
    memset(param.pImageBuf, 0, (size_t)param.nImageSize);
    double sum = 0;
    for (int y = 0; y < HEIGHT; y++)
        for (int x = 0; x < WIDTH; x++)
        {
            int dx = x - WIDTH / 2, dy = y - HEIGHT / 2;
            uint8_t grey = (uint8_t)(40 + y / 8 + (dx * dx + dy * dy < 250 * 250 ? 60 : 0));
            param.pImageBuf[(y * WIDTH + x) * 4 + 1] = grey;
            sum += grey;
        }
    param.nAvgGray = sum / (WIDTH * HEIGHT);
    if (onEvent) onEvent(EVENT_IMAGE_VALID, eventData);
    if (onImage) onImage(&param, imageData);
    if (onEvent) onEvent(EVENT_IMAGE_RECV_COMPLETED, eventData);
    free(param.pImageBuf);
    return NULL;
}

int XVD_Expose(void)
{
    pthread_t thread;
    if (!initialized) return XVD_API_ERROR_DETECTOR_DISCONNECTED;
    pthread_mutex_lock(&lock);
    if (exposing)
    {
        pthread_mutex_unlock(&lock);
        return XVD_API_ERROR_DETECTOR_ALREADY_EXPOSED;
    }
    exposing = 1;
    int mine = ++exposure;
    pthread_mutex_unlock(&lock);
    if (onEvent) onEvent(EVENT_WAIT_EXPOSURE, eventData);
    if (pthread_create(&thread, NULL, Expose, (void *)(intptr_t)mine) == 0) pthread_detach(thread);
    return XVD_API_SUCCESS;
}

int XVD_StopExpose(void)
{
    pthread_mutex_lock(&lock);
    int was = exposing;
    exposing = 0;
    exposure++;
    pthread_mutex_unlock(&lock);
    if (!was) return XVD_API_ERROR_NO_NEED_TO_STOP_EXPOSURE;
    if (onEvent) onEvent(EVENT_STOP_EXPOSURE, eventData);
    return XVD_API_SUCCESS;
}
