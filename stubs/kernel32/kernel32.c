/* Stand-in for the kernel32.dll calls that reach the GalneZo still button driver
   (\\.\GalneZoFilterDriver): CreateFile opens it, DeviceIoControl waits for its next button event
   (one byte: 1 down, 0 up), CancelIoEx ends a waiting call, CloseHandle closes it. There is no
   driver here: its button goes down half a second after the driver is opened and comes up a
   fifth of a second later (a short press); then no more events come. Any other file gives
   INVALID_HANDLE_VALUE. Only these four calls are declared. */
#include <pthread.h>
#include <stdint.h>
#include <time.h>
#include <uchar.h>

#define DRIVER_HANDLE ((intptr_t)0x5717)
#define INVALID_HANDLE_VALUE ((intptr_t)-1)

static const char16_t *const DriverName = u"\\\\.\\GalneZoFilterDriver";
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct timespec opened;
static int isOpen, nextEvent;

intptr_t CreateFile(const char16_t *fileName, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *templateFile)
{
    int i;
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)templateFile;
    for (i = 0; DriverName[i] && fileName[i] == DriverName[i]; i++) { }
    if (DriverName[i] || fileName[i]) return INVALID_HANDLE_VALUE;
    pthread_mutex_lock(&lock);
    clock_gettime(CLOCK_REALTIME, &opened);
    isOpen = 1;
    nextEvent = 0;
    pthread_mutex_unlock(&lock);
    return DRIVER_HANDLE;
}

int32_t DeviceIoControl(intptr_t device, uint32_t code, void *in, uint32_t inSize, uint8_t *out,
                        uint32_t outSize, uint32_t *bytesReturned, void *overlapped)
{
    static const long EventTimes[] = { 500, 700 };
    struct timespec due = opened;
    int result = 0, event;
    (void)code; (void)in; (void)inSize; (void)overlapped;
    *bytesReturned = 0;
    if (device != DRIVER_HANDLE || outSize < 1) return 0;
    pthread_mutex_lock(&lock);
    event = nextEvent;
    if (event < 2) {
        due.tv_sec += EventTimes[event] / 1000;
        due.tv_nsec += EventTimes[event] % 1000 * 1000000L;
        if (due.tv_nsec >= 1000000000L) { due.tv_sec++; due.tv_nsec -= 1000000000L; }
    }
    while (isOpen && nextEvent == event) {
        if ((event < 2 ? pthread_cond_timedwait(&changed, &lock, &due) : pthread_cond_wait(&changed, &lock)) != 0) {
            out[0] = event == 0 ? 1 : 0;
            *bytesReturned = 1;
            nextEvent++;
            result = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

static int32_t EndWaits(intptr_t device)
{
    if (device != DRIVER_HANDLE) return 0;
    pthread_mutex_lock(&lock);
    isOpen = 0;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t CancelIoEx(intptr_t device, void *overlapped) { (void)overlapped; return EndWaits(device); }

int32_t CloseHandle(intptr_t device) { return EndWaits(device); }
