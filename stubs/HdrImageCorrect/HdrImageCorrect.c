/* Stand-in for HdrImageCorrect.dll, the Handy sensor image correction library. The correction
   folder must exist (else -1, no offset data); the correction then subtracts the dark offset
   (1000) from every 16-bit pixel in place. Returns 0 on success. */
#include <stdint.h>
#include <sys/stat.h>

#define ERR_CORRECT_OFFSET -1
#define ERR_CORRECT_PIXEL -3
#define DARK_OFFSET 1000

int Sensor_CorrectImage(uint16_t *buffer, const char *sensorId, uint16_t width, uint16_t height, unsigned char hdrMode, const char *correctionPath)
{
    struct stat info;
    long i;
    (void)hdrMode;
    if (correctionPath == 0 || stat(correctionPath, &info) != 0 || !S_ISDIR(info.st_mode)) return ERR_CORRECT_OFFSET;
    if (buffer == 0 || sensorId == 0 || width == 0 || height == 0) return ERR_CORRECT_PIXEL;
    for (i = 0; i < (long)width * height; i++) buffer[i] = buffer[i] > DARK_OFFSET ? (uint16_t)(buffer[i] - DARK_OFFSET) : 0;
    return 0;
}
