/* Stand-in for AthlosIntraOralAPI.dll, the DC Air wireless intraoral sensor library. There is no
   sensor here: the calibration folder must exist; one second after the device is opened (or
   after the last image was taken) an exposure is waiting; downloading it starts processing,
   which takes half a second (a 150 x 200 preview is available meanwhile) and then gives a plain
   generated 16-bit 750 x 1000 image. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

enum { OK, ERROR_UNKNOWN, INVALID_ARGUMENT, INVALID_IMAGE_ID, OUT_OF_MEMORY, ALREADY_INITIALIZED, USB_DRIVER_NOT_FOUND,
       DEVICE_NOT_FOUND, IMAGE_NOT_READY, CALIBRATION_FILE_NOT_FOUND, DEVICE_NOT_READY };
enum { IMAGE_UNKNOWN, IMAGE_FAILED, IMAGE_DOWNLOADING, IMAGE_PROCESSING, IMAGE_READY };
#define DEV_SENSOR_READY 4
#define WIDTH 750
#define HEIGHT 1000

typedef struct { int power_off_timeout_seconds, max_number_images_cached, device_state_errors_enabled; } DeviceOptions;
typedef struct { int state; uint32_t error; DeviceOptions options; const char *sensor_serial_number; int battery_level, signal_strength, last_image_id; } DeviceStatus;
typedef struct { int state, id, rows, cols, median; float temperature; int download_progress; uint16_t *data; } AthlosImage;
typedef struct { int log_level; const char *log_file, *driver_exe, *calibration_folder; } Options;
typedef struct { float detail, strength, smoothening; } FilterParameters;

static int library, device, imageId, downloading;
static struct timespec exposureFrom, downloadFrom;
static uint16_t pixels[WIDTH * HEIGHT], preview[(WIDTH / 5) * (HEIGHT / 5)];

static double Since(const struct timespec *from)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - from->tv_sec) + (now.tv_nsec - from->tv_nsec) / 1e9;
}

int athlos_initialize(void **lib, const Options *options)
{
    struct stat info;
    if (library) return ALREADY_INITIALIZED;
    if (options == NULL || options->calibration_folder == NULL || stat(options->calibration_folder, &info) != 0 || !S_ISDIR(info.st_mode))
        return CALIBRATION_FILE_NOT_FOUND;
    library = 1;
    *lib = &library;
    return OK;
}

int athlos_uninitialize(void *lib) { if (lib != &library) return INVALID_ARGUMENT; library = device = 0; return OK; }
int athlos_set_image_filter_parameters(void *lib, const FilterParameters *parameters) { return lib == &library && parameters ? OK : INVALID_ARGUMENT; }

int athlos_open(void *lib, void **dev)
{
    if (lib != &library) return INVALID_ARGUMENT;
    device = 1;
    downloading = 0;
    *dev = &device;
    clock_gettime(CLOCK_MONOTONIC, &exposureFrom);
    return OK;
}

int athlos_close(void *lib, void *dev) { if (lib != &library || dev != &device) return INVALID_ARGUMENT; device = 0; return OK; }

int athlos_get_device_status(void *lib, void *dev, DeviceStatus *status)
{
    if (lib != &library || dev != &device) return DEVICE_NOT_FOUND;
    memset(status, 0, sizeof *status);
    status->state = DEV_SENSOR_READY;
    status->sensor_serial_number = "DCAIR-STANDIN";
    status->battery_level = 5;
    status->signal_strength = 90;
    status->last_image_id = imageId;
    return OK;
}

/* OK once an exposure waits: its download and processing start. */
int athlos_download_image(void *lib, void *dev)
{
    if (lib != &library || dev != &device) return DEVICE_NOT_FOUND;
    if (!downloading && Since(&exposureFrom) < 1.0) return IMAGE_NOT_READY;
    if (!downloading) {
        downloading = 1;
        imageId++;
        clock_gettime(CLOCK_MONOTONIC, &downloadFrom);
    }
    return OK;
}

static void Fill(uint16_t *data, int cols, int rows, int step)
{
    int x, y;
    for (y = 0; y < rows; y++)
        for (x = 0; x < cols; x++) {
            int dx = x * step - WIDTH / 2, dy = y * step - HEIGHT / 2;
            data[y * cols + x] = (uint16_t)(4000 + x * step * 20 + (dx * dx + dy * dy < 200 * 200 ? 25000 : 0) + imageId * 300);
        }
}

int athlos_get_image(void *lib, int id, AthlosImage *image, const FilterParameters *parameters)
{
    (void)parameters;
    if (lib != &library) return INVALID_ARGUMENT;
    if (!downloading || (id != -1 && id != imageId)) return INVALID_IMAGE_ID;
    memset(image, 0, sizeof *image);
    image->id = imageId;
    if (Since(&downloadFrom) < 0.5) {
        image->state = IMAGE_PROCESSING;
        image->download_progress = 100;
        return IMAGE_NOT_READY;
    }
    Fill(pixels, WIDTH, HEIGHT, 1);
    image->state = IMAGE_READY;
    image->rows = HEIGHT;
    image->cols = WIDTH;
    image->temperature = 31.5f;
    image->download_progress = 100;
    image->data = pixels;
    downloading = 0;
    clock_gettime(CLOCK_MONOTONIC, &exposureFrom);
    return OK;
}

int athlos_get_image_preview(void *lib, int id, AthlosImage *image)
{
    if (lib != &library) return INVALID_ARGUMENT;
    if (!downloading || (id != -1 && id != imageId)) return INVALID_IMAGE_ID;
    Fill(preview, WIDTH / 5, HEIGHT / 5, 5);
    memset(image, 0, sizeof *image);
    image->state = IMAGE_PROCESSING;
    image->id = imageId;
    image->rows = HEIGHT / 5;
    image->cols = WIDTH / 5;
    image->data = preview;
    return OK;
}
