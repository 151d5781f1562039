/* Stand-in for Didapi.dll, the Planmeca digital imaging device API. There is no unit here: one
   device; after DIDAPI_init_grabbing the unit waits half a second, scans for a second and then
   holds one plain generated 16-bit image (panoramic 1200 x 600 or cephalometric 1000 x 800,
   100 micron pixels). Codes: 1 OK, 3 not initialized, 7 grab not ready, 8 busy, 9 grab done,
   10 bad parameter, 13 region out of bounds, 24 no image data, 36 value not available. */
#include <stdint.h>
#include <string.h>
#include <time.h>

#define OK 1
#define NOT_INITIALIZED 3
#define GRAB_NOT_READY 7
#define GRAB_BUSY 8
#define GRAB_DONE 9
#define BAD_PARAM_INDEX 10
#define ROI_OUT_OF_BOUNDS 13
#define NO_IMAGE_DATA 24
#define VALUE_NOT_AVAILABLE 36
#define XRAY_PAN 1
#define XRAY_CEPH 2
#define MAX_PARAM 30
#define PTAG_SENSOR_SERIALNUMBER 500

static int initialized, grabbing;
static short params[MAX_PARAM];
static struct timespec grabFrom;

static double Seconds(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - grabFrom.tv_sec) + (now.tv_nsec - grabFrom.tv_nsec) / 1e9;
}

short DIDAPI_initialize(short *version) { initialized = 1; *version = 1; return OK; }
void DIDAPI_exit(void) { initialized = grabbing = 0; }

short DIDAPI_inquire_devices(short index, char *typeId, short *devType, short *hwRevision, short *swRevision, short *maxMode, short *maxProg)
{
    if (!initialized) return NOT_INITIALIZED;
    if (index != 0) return BAD_PARAM_INDEX;
    if (typeId != NULL) strcpy(typeId, "PM-STANDIN");
    *devType = 1; *hwRevision = 1; *swRevision = 1; *maxMode = 2; *maxProg = 1;
    return OK;
}

short DIDAPI_select_device(short index) { return !initialized ? NOT_INITIALIZED : index == 0 ? OK : BAD_PARAM_INDEX; }
short DIDAPI_patient_selected(short flag) { (void)flag; return initialized ? OK : NOT_INITIALIZED; }
short DIDAPI_get_ready_request(short *flag) { *flag = 1; return initialized ? OK : NOT_INITIALIZED; }

short DIDAPI_init_grabbing(short enableCalibration)
{
    (void)enableCalibration;
    if (!initialized) return NOT_INITIALIZED;
    grabbing = 1;
    clock_gettime(CLOCK_MONOTONIC, &grabFrom);
    return OK;
}

short DIDAPI_finish_grabbing(void) { grabbing = 0; return initialized ? OK : NOT_INITIALIZED; }

short DIDAPI_get_device_status(short *scanLength)
{
    double t;
    if (!initialized) return NOT_INITIALIZED;
    if (!grabbing) return OK;
    t = Seconds();
    *scanLength = (short)(t < 0.5 ? 0 : t < 1.5 ? (t - 0.5) * 100 : 100);
    return t < 0.5 ? GRAB_NOT_READY : t < 1.5 ? GRAB_BUSY : GRAB_DONE;
}

short DIDAPI_get_set_params(short operation, short *data)
{
    if (!initialized) return NOT_INITIALIZED;
    if (operation == 2) memcpy(data, params, sizeof params);
    else if (operation == 3) memcpy(params, data, sizeof params);
    else if (operation != 1) return BAD_PARAM_INDEX;
    return OK;
}

short DIDAPI_inquire_image(short mode, short prog, short enableCalibration, short *width, short *height, short *pixelSizeH,
                           short *pixelSizeV, short *pixelDepth, short *scanDirection)
{
    (void)prog; (void)enableCalibration;
    if (!initialized) return NOT_INITIALIZED;
    if (mode != XRAY_PAN && mode != XRAY_CEPH) return BAD_PARAM_INDEX;
    *width = mode == XRAY_PAN ? 1200 : 1000;
    *height = mode == XRAY_PAN ? 600 : 800;
    *pixelSizeH = *pixelSizeV = 100;
    *pixelDepth = 16;
    *scanDirection = 0;
    return OK;
}

/* Pixels of the region, every skipFactor-th one in both directions. */
short DIDAPI_get_image(uint16_t *buffer, short depth, short skipFactor, short x, short y, short w, short h)
{
    int row, column, width;
    if (!initialized) return NOT_INITIALIZED;
    if (!grabbing || Seconds() < 1.5) return NO_IMAGE_DATA;
    if (depth != 16 || skipFactor < 1 || x < 0 || y < 0 || w <= 0 || h <= 0 || x + w > 1200 || y + h > 800) return ROI_OUT_OF_BOUNDS;
    width = w / skipFactor;
    for (row = 0; row < h / skipFactor; row++)
        for (column = 0; column < width; column++) {
            int px = x + column * skipFactor, py = y + row * skipFactor;
            int arch = (px - 600) * (px - 600) / 400 + 150;
            buffer[row * width + column] = (uint16_t)(5000 + (py > arch && py < arch + 120 ? 20000 : 0) + px * 5);
        }
    return OK;
}

short DIDAPI_save_image(const char *fileName, short *osError, short format) { (void)fileName; (void)format; *osError = 0; return NO_IMAGE_DATA; }
short DIDAPI_get_Dparam(int tag, double *value) { (void)tag; (void)value; return VALUE_NOT_AVAILABLE; }

short DIDAPI_get_Sparam(int tag, uint16_t *buffer, int length)
{
    const char *text = "PM-STANDIN-0001";
    int i;
    if (tag != PTAG_SENSOR_SERIALNUMBER) return VALUE_NOT_AVAILABLE;
    for (i = 0; i < length; i++) buffer[i] = (uint16_t)(i < (int)strlen(text) ? text[i] : 0);
    return OK;
}

int DIDAPI_get_param_type(int tag) { return tag == PTAG_SENSOR_SERIALNUMBER ? 1 : 2; }
short DIDAPI_set_Dparam(int tag, double value) { (void)tag; (void)value; return VALUE_NOT_AVAILABLE; }
short DIDAPI_set_Sparam(int tag, void *value, int length) { (void)tag; (void)value; (void)length; return VALUE_NOT_AVAILABLE; }
int DIDAPI_get_max_param(void) { return MAX_PARAM; }
