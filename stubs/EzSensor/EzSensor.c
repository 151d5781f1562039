/* Stand-in for the Vatech EzSensor SDK (EzSensor.dll with EzSensorEnuM.dll). There is no sensor
   here: one EzSensor "EZS-STANDIN" is connected. VDACQ_Connect opens it and returns its record,
   whose message names the serial; after VDACQ_StartFrame the frame is captured one second later
   (a plain generated 16-bit frame; capture percent 255). Each VDC_Process step completes at once
   (calibration percent 255), and VDC_CutImage cuts the image, 16-bit big-endian, out of the
   frame's border. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define FRAME_WIDTH 1040
#define FRAME_HEIGHT 1440
#define BORDER 20
#define WIDTH (FRAME_WIDTH - 2 * BORDER)
#define HEIGHT (FRAME_HEIGHT - 2 * BORDER)

typedef void (*Callback)(void *record);

typedef struct {
    int rPID, rStatus, rModelTag, rReservInt[4];
    char rSerialId[32], rModelTit[32], rIniName[192], rDLLName[192], rCalDir[192], rReservStr[64];
} tVDEnu_IOrM;

typedef struct {
    int rFlags, rType, rEvent, rSocket;
    char rMsg[256];
    int rFrameWidth, rFrameHeight;
    uint16_t *rFrameBuffer;
    int rCapture, rCapturePercent;
    void *rUserCallBackProc, *rUserParam;
    int rAborted;
    void *rPacketData;
    int rFGControl;
} tVDACQ_CallBackRec;

typedef struct {
    int rFlags, rType, rEvent;
    char rMsg[256];
    int rFrameWidth, rFrameHeight, rStoredWidth, rStoredHeight, rCalibPercent;
    void *rFrameBuffer, *rImageBuffer, *rUserCallBackProc, *rUserParam;
    int rAborted;
} tVDC_CallBackRec;

static tVDACQ_CallBackRec acquisition;
static tVDC_CallBackRec calibration;
static int connected, frames;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

int VDEIOrM_EnumConnected(int maxEnu, tVDEnu_IOrM *devices)
{
    if (maxEnu < 1 || devices == NULL) return 0;
    memset(devices, 0, sizeof *devices);
    devices->rPID = 1;
    strcpy(devices->rSerialId, "EZS-STANDIN");
    strcpy(devices->rModelTit, "EzSensor Stand-in");
    strcpy(devices->rIniName, "EzSensor.ini");
    return 1;
}

void VDACQ_GetFrameDim(int *width, int *height)
{
    *width = FRAME_WIDTH;
    *height = FRAME_HEIGHT;
}

tVDACQ_CallBackRec *VDACQ_Connect(int flags, Callback callback, void *userParams, uint16_t *frameBuffer, int mode)
{
    (void)mode;
    if (frameBuffer == NULL || connected) return NULL;
    memset(&acquisition, 0, sizeof acquisition);
    acquisition.rFlags = flags;
    snprintf(acquisition.rMsg, sizeof acquisition.rMsg, "Connected. SerialID EZS-STANDIN");
    acquisition.rFrameWidth = FRAME_WIDTH;
    acquisition.rFrameHeight = FRAME_HEIGHT;
    acquisition.rFrameBuffer = frameBuffer;
    acquisition.rUserCallBackProc = (void *)callback;
    acquisition.rUserParam = userParams;
    connected = 1;
    return &acquisition;
}

static void *Capture(void *arg)
{
    int mine = (int)(intptr_t)arg;
    usleep(1000000);
    pthread_mutex_lock(&lock);
    if (connected && frames == mine)
    {
        /* A plain frame: a gradient with a brighter disc, values as the sensor's 14 bits. */
        for (int y = 0; y < FRAME_HEIGHT; y++)
            for (int x = 0; x < FRAME_WIDTH; x++)
            {
                int dx = x - FRAME_WIDTH / 2, dy = y - FRAME_HEIGHT / 2;
                acquisition.rFrameBuffer[y * FRAME_WIDTH + x] = (uint16_t)(2000 + 4 * y + (dx * dx + dy * dy < 300 * 300 ? 6000 : 0));
            }
        acquisition.rCapture = FRAME_HEIGHT;
        acquisition.rCapturePercent = 255;
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

int VDACQ_StartFrame(tVDACQ_CallBackRec *record)
{
    pthread_t thread;
    if (record != &acquisition || !connected) return 0;
    pthread_mutex_lock(&lock);
    acquisition.rCapturePercent = 0;
    int mine = ++frames;
    pthread_mutex_unlock(&lock);
    if (pthread_create(&thread, NULL, Capture, (void *)(intptr_t)mine) != 0) return 0;
    pthread_detach(thread);
    return 1;
}

int VDACQ_Close(tVDACQ_CallBackRec *record)
{
    if (record != &acquisition) return 0;
    pthread_mutex_lock(&lock);
    connected = 0;
    frames++;
    acquisition.rAborted = 1;
    pthread_mutex_unlock(&lock);
    return 1;
}

int VDC_GetImageDim(int *width, int *height)
{
    *width = WIDTH;
    *height = HEIGHT;
    return 1;
}

/* One calibration step (offset, gain, defects, ...) on the captured frame. */
tVDC_CallBackRec *VDC_Process(int flag, Callback callback, void *userParams, uint16_t *frameBuffer)
{
    memset(&calibration, 0, sizeof calibration);
    calibration.rFlags = flag;
    calibration.rFrameWidth = calibration.rStoredWidth = WIDTH;
    calibration.rFrameHeight = calibration.rStoredHeight = HEIGHT;
    calibration.rFrameBuffer = frameBuffer;
    calibration.rUserCallBackProc = (void *)callback;
    calibration.rUserParam = userParams;
    calibration.rAborted = frameBuffer == NULL || acquisition.rCapturePercent != 255;
    calibration.rCalibPercent = calibration.rAborted ? 0 : 255;
    return &calibration;
}

uint16_t *VDC_CutImage(const uint16_t *frameBuffer, uint16_t *imageBuffer)
{
    if (frameBuffer == NULL || imageBuffer == NULL) return NULL;
    for (int y = 0; y < HEIGHT; y++)
        for (int x = 0; x < WIDTH; x++)
        {
            uint16_t value = frameBuffer[(y + BORDER) * FRAME_WIDTH + x + BORDER];
            imageBuffer[y * WIDTH + x] = (uint16_t)((value >> 8) | (value << 8));
        }
    return imageBuffer;
}

int VDC_Close(tVDC_CallBackRec *record) { return record == &calibration; }
