/* Stand-in for SoproTouch.dll, the Sopro camera's touch button library. There is no camera here:
   polling that starts after a pause of a second or more finds the button down from half a second
   to seven tenths of a second after its first call (one short press), and up otherwise.
   fnSoproTouch returns 0 while the button is down and 1 while it is up. */
#include <time.h>

static double Now(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec + now.tv_nsec / 1e9;
}

int fnSoproTouch(const char *device)
{
    static double firstCall = -10, lastCall = -10;
    double now = Now(), seconds;
    (void)device;
    if (now - lastCall >= 1.0) firstCall = now;
    lastCall = now;
    seconds = now - firstCall;
    return seconds >= 0.5 && seconds < 0.7 ? 0 : 1;
}
