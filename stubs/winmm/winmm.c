/* Stand-in for the joystick calls of winmm.dll. There is no joystick here: one joystick (id 0)
   is attached whose button 1 is pressed from one second after the first query (the first since
   the joysticks were last counted) until a second and a half, then released; its position stays centred. joyGetPos returns 0 (JOYERR_NOERROR),
   or 167 (JOYERR_UNPLUGGED) for another id. */
#include <stdint.h>
#include <time.h>

#define JOYERR_NOERROR 0
#define JOYERR_UNPLUGGED 167
#define JOY_BUTTON1 1

typedef struct { uint32_t wXpos, wYpos, wZpos, wButtons; } JOYINFO;

static struct timespec firstQuery;
static int queried;

uint32_t joyGetNumDevs(void)
{
    queried = 0;
    return 1;
}

uint32_t joyGetPos(int joyId, JOYINFO *info)
{
    struct timespec now;
    double seconds;
    if (joyId != 0) return JOYERR_UNPLUGGED;
    clock_gettime(CLOCK_MONOTONIC, &now);
    if (!queried) {
        firstQuery = now;
        queried = 1;
    }
    seconds = (now.tv_sec - firstQuery.tv_sec) + (now.tv_nsec - firstQuery.tv_nsec) / 1e9;
    info->wXpos = info->wYpos = info->wZpos = 32767;
    info->wButtons = seconds >= 1.0 && seconds < 1.5 ? JOY_BUTTON1 : 0;
    return JOYERR_NOERROR;
}
