/* Stand-in for EM2820.dll, the library of the DEXcam's USB video bridge, whose register 9 carries
   the camera button (bit 0x8 clear while the button is down). There is no camera here:
   OpenBDAInterface opens the one camera; its button goes down half a second after that and comes
   up a fifth of a second later (a short press). Register writes keep the other bits. Each call
   returns 1 on success, 0 for another register or a camera not open. */
#include <stdint.h>
#include <time.h>

#define BUTTON_REGISTER 9
#define BUTTON_UP 0x8u

static struct timespec opened;
static int isOpen;
static uint32_t registerValue;

static double SecondsOpen(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - opened.tv_sec) + (now.tv_nsec - opened.tv_nsec) / 1e9;
}

int OpenBDAInterface(const char *deviceName)
{
    (void)deviceName;
    clock_gettime(CLOCK_MONOTONIC, &opened);
    registerValue = BUTTON_UP;
    isOpen = 1;
    return 1;
}

void CloseBDAInterface(void) { isOpen = 0; }

int ReadRegister(uint32_t index, uint32_t count, uint32_t *value)
{
    double seconds;
    if (!isOpen || index != BUTTON_REGISTER || count != 1) return 0;
    seconds = SecondsOpen();
    *value = seconds >= 0.5 && seconds < 0.7 ? registerValue & ~BUTTON_UP : registerValue | BUTTON_UP;
    return 1;
}

int SetRegister(uint32_t index, uint32_t count, uint32_t value)
{
    if (!isOpen || index != BUTTON_REGISTER || count != 1) return 0;
    registerValue = value;
    return 1;
}
