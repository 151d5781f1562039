/* Stand-in for baeDentalApi.dll, the BAE intraoral sensor library (ClioPrime, GEM, CARINA, Duo).
   There is no sensor here: one sensor "BAE-STANDIN" (1000 x 1400, 20 microns) is attached. The
   library reports to the caller's window as the real one does, by posting msgBase with the notice
   in wParam; under Mono's X11 WinForms a posted message is the ClientMessage "_SWF_PostMessageAtom"
   sent to the window (libX11 is loaded at run time). Arming posts X-ray ready; one second later
   X-ray detected, half a second after that image ready, and the plain generated 16-bit image can
   be read once. A missing correction folder posts the correction-files notice. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum { FIAPI_OK = 0, ERR_API_WINDOW = 15, ERR_INVALID_FOLDER = 19, ERR_INVALID_PARM = 24, ERR_INVALID_DEVID = 25,
       ERR_CAM_NOT_IMG_RDY = 30, ERR_BUF_SIZE = 37, ERR_IMAGE_ALREADY_READ = 46 };
enum { FIWM_ENUM_CF = 106, FIWM_XRAY_READY = 110, FIWM_XRAY_DISARMED = 111, FIWM_XRAY_DETECTED = 112, FIWM_IMAGE_READY = 113 };
#define WIDTH 1000
#define HEIGHT 1400
#define MAX_INT_TIME 2500

typedef struct { uint8_t devID, port; char sn[128], name[128]; uint16_t width, height; } CAMERA_INFO_TS;

static unsigned long window;
static unsigned int msgBase;
static char correctionFolder[1024];
static uint32_t binning, exposure;     /* exposure counts arms, so a stale timer posts nothing */
static int armed, imageReady;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Posts msgBase with the notice in wParam to the caller's window, as Mono's X11 driver reads a
   PostMessage: a ClientMessage of type _SWF_PostMessageAtom holding (hwnd, msg, wParam, lParam). */
static void Post(long notice)
{
    typedef struct { int type; unsigned long serial; int send_event; void *display; unsigned long window, message_type; int format; long l[5]; } ClientMessage;
    union { ClientMessage message; long pad[24]; } event;
    static void *x11;
    void *display;
    if (x11 == NULL && (x11 = dlopen("libX11.so.6", RTLD_NOW)) == NULL) return;
    void *(*openDisplay)(const char *) = dlsym(x11, "XOpenDisplay");
    unsigned long (*internAtom)(void *, const char *, int) = dlsym(x11, "XInternAtom");
    int (*sendEvent)(void *, unsigned long, int, long, void *) = dlsym(x11, "XSendEvent");
    int (*flush)(void *) = dlsym(x11, "XFlush");
    int (*closeDisplay)(void *) = dlsym(x11, "XCloseDisplay");
    if (window == 0 || (display = openDisplay(NULL)) == NULL) return;
    memset(&event, 0, sizeof event);
    event.message = (ClientMessage){ 33 /* ClientMessage */, 0, 1, display, window, internAtom(display, "_SWF_PostMessageAtom", 0), 32,
                                     { (long)window, (long)msgBase, notice, 0, 0 } };
    sendEvent(display, window, 0, 0, &event);
    flush(display);
    closeDisplay(display);
}

static void *Expose(void *arg)
{
    uint32_t mine = (uint32_t)(uintptr_t)arg;
    usleep(1000000);
    pthread_mutex_lock(&lock);
    int current = armed && exposure == mine;
    pthread_mutex_unlock(&lock);
    if (!current) return NULL;
    Post(FIWM_XRAY_DETECTED);
    usleep(500000);
    pthread_mutex_lock(&lock);
    current = armed && exposure == mine;
    if (current) imageReady = 1;
    pthread_mutex_unlock(&lock);
    if (current) Post(FIWM_IMAGE_READY);
    return NULL;
}

uint32_t fiAPI_SetCorrectionFileFolder(const char *folder)
{
    if (folder == NULL || strlen(folder) >= sizeof correctionFolder) return ERR_INVALID_FOLDER;
    strcpy(correctionFolder, folder);
    return FIAPI_OK;
}

uint32_t fiAPI_Initialize(void *caller, uint32_t base, int loadCorrData)
{
    struct stat info;
    if (caller == NULL) return ERR_API_WINDOW;
    window = (unsigned long)caller;
    msgBase = base;
    armed = imageReady = 0;
    if (loadCorrData && (stat(correctionFolder, &info) != 0 || !S_ISDIR(info.st_mode))) Post(FIWM_ENUM_CF);
    return FIAPI_OK;
}

uint32_t fiAPI_Exit(void)
{
    pthread_mutex_lock(&lock);
    armed = imageReady = 0;
    exposure++;
    pthread_mutex_unlock(&lock);
    window = 0;
    return FIAPI_OK;
}

uint32_t fiAPI_EnumerateDevices(CAMERA_INFO_TS *list, uint32_t maxCount, int *count)
{
    if (list == NULL || count == NULL) return ERR_INVALID_PARM;
    *count = 0;
    if (maxCount < 1) return ERR_BUF_SIZE;
    memset(list, 0, sizeof *list);
    list->devID = 1;
    strcpy(list->sn, "BAE-STANDIN");
    strcpy(list->name, "BAE Stand-in Sensor");
    list->width = WIDTH;
    list->height = HEIGHT;
    *count = 1;
    return FIAPI_OK;
}

uint32_t fiAPI_SetCaptureMode(uint8_t devID, uint32_t mode) { return devID != 1 ? ERR_INVALID_DEVID : mode > 7 ? ERR_INVALID_PARM : FIAPI_OK; }
uint32_t fiAPI_SetDynamicLineCorrection(uint8_t devID, int on) { (void)on; return devID != 1 ? ERR_INVALID_DEVID : FIAPI_OK; }
uint32_t fiAPI_SetTriggerParameters(uint8_t devID, uint32_t threshold, uint16_t cluster) { (void)threshold; (void)cluster; return devID != 1 ? ERR_INVALID_DEVID : FIAPI_OK; }
uint32_t fiAPI_SetIntegrationTime(uint8_t devID, uint32_t time) { return devID != 1 ? ERR_INVALID_DEVID : time > MAX_INT_TIME ? ERR_INVALID_PARM : FIAPI_OK; }

uint32_t fiAPI_SetBinningMode(uint8_t devID, uint32_t mode)
{
    if (devID != 1) return ERR_INVALID_DEVID;
    if (mode > 1) return ERR_INVALID_PARM;
    binning = mode;
    return FIAPI_OK;
}

uint32_t fiAPI_QueryBinningMode(uint8_t devID, uint32_t *mode)
{
    if (devID != 1) return ERR_INVALID_DEVID;
    *mode = binning;
    return FIAPI_OK;
}

uint32_t fiAPI_QueryPixelSpacingX(uint8_t devID, double *spacing)
{
    if (devID != 1) return ERR_INVALID_DEVID;
    *spacing = 0.02;
    return FIAPI_OK;
}

/* Mode 0 arms for the next exposure, 1 disarms. */
uint32_t fiAPI_SetTriggerMode(uint8_t devID, uint32_t mode)
{
    pthread_t thread;
    if (devID != 1) return ERR_INVALID_DEVID;
    if (mode > 1) return ERR_INVALID_PARM;
    pthread_mutex_lock(&lock);
    armed = mode == 0;
    imageReady = 0;
    uint32_t mine = ++exposure;
    pthread_mutex_unlock(&lock);
    Post(armed ? FIWM_XRAY_READY : FIWM_XRAY_DISARMED);
    if (armed && pthread_create(&thread, NULL, Expose, (void *)(uintptr_t)mine) == 0) pthread_detach(thread);
    return FIAPI_OK;
}

/* A plain image: a soft gradient with a brighter disc, and no cut corners. */
uint32_t fiAPI_GetImage(uint8_t devID, uint16_t *image, uint32_t width, uint32_t height, uint8_t *corner, int swTrig)
{
    uint32_t expectedWidth = binning ? WIDTH / 2 : WIDTH, expectedHeight = binning ? HEIGHT / 2 : HEIGHT;
    (void)swTrig;
    if (devID != 1) return ERR_INVALID_DEVID;
    if (image == NULL || corner == NULL || width != expectedWidth || height != expectedHeight) return ERR_INVALID_PARM;
    pthread_mutex_lock(&lock);
    int ready = imageReady;
    imageReady = 0;
    pthread_mutex_unlock(&lock);
    if (!ready) return armed ? ERR_CAM_NOT_IMG_RDY : ERR_IMAGE_ALREADY_READ;
    for (uint32_t y = 0; y < height; y++)
        for (uint32_t x = 0; x < width; x++)
        {
            long dx = (long)x - width / 2, dy = (long)y - height / 2;
            image[y * width + x] = (uint16_t)(8000 + 30 * y + (dx * dx + dy * dy < (long)(width * width / 9) ? 20000 : 0));
        }
    memset(corner, 0, (size_t)width * height);   /* no pixel lies in a cut corner */
    return FIAPI_OK;
}
