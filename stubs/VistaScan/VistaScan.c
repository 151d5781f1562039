/* Stand-in for VistaScan.dll, the Air Techniques ScanX phosphor plate scanner library. There is
   no scanner here: one second after Aktivate_Scanner the scanner holds one plain generated
   600 x 800 plate with 16-bit pixels, named IMG<n>; reading it gives its pixels, deleting it
   empties the scanner. Every call returns 0 on success, a negative code on a fault (-1 not open,
   -2 not active, -3 unknown image). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

#define WIDTH 600
#define HEIGHT 800
#define STATUS_ACTIVATED 0x04000000u
#define STATUS_TRANSPORT 0x02000000u

#pragma pack(push, 8)
typedef struct {
    int32_t Sizeof, Pixel_X, Pixel_Y, Res_X, Res_Y;
    uint8_t Grauwerte;
    int32_t Start_Slot;
    uint8_t Slot;
    uint16_t time_year;
    uint8_t time_month, time_day, time_h, time_m, time_s;
    char SN[32];
    char Res[16];
    uint8_t Rotation;
    int32_t Pixelsize;
    float Scale;
    uint16_t MaxPix, AvgPix;
    uint8_t ParamNr;
    uint16_t MaxPixValue;
    uint64_t ExtensionSize;
} ImageInfo;
#pragma pack(pop)

static int opened, active, mode, imageNumber, imageHeld;
static struct timespec activatedAt;

static double SecondsSinceActivated(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - activatedAt.tv_sec) + (now.tv_nsec - activatedAt.tv_nsec) / 1e9;
}

/* A plate appears one second after activation while none is held. */
static void Scan(void)
{
    if (active && !imageHeld && SecondsSinceActivated() >= 1.0) {
        imageHeld = 1;
        imageNumber++;
    }
}

int Get_Paramcount(void) { return 4; }

int Get_Paramname(char *name, int paramNumber)
{
    if (paramNumber < 0 || paramNumber >= 4) return -3;
    sprintf(name, "Mode %d", paramNumber);
    return 0;
}

int Open_Scanner(int paramNumber)
{
    if (paramNumber < 0 || paramNumber >= 4) return -3;
    opened = 1;
    mode = paramNumber;
    return 0;
}

int Close_Scanner(void)
{
    if (!opened) return -1;
    opened = active = 0;
    return 0;
}

int Aktivate_Scanner(void)
{
    if (!opened) return -1;
    active = 1;
    clock_gettime(CLOCK_MONOTONIC, &activatedAt);
    return 0;
}

int Run_Beltdrive(unsigned char speed) { (void)speed; return opened ? 0 : -1; }

int Deaktivate_Scanner(void)
{
    if (!opened) return -1;
    active = 0;
    return 0;
}

int Get_Status(void)
{
    if (!opened) return (int)0x80000000u;
    Scan();
    return (int)((active ? STATUS_ACTIVATED : 0) | (imageHeld ? 1u : 0u));
}

int Set_Prescanmode(int length) { (void)length; return opened ? 0 : -1; }

int Get_Prescanline(void *scanline) { (void)scanline; return -2; }

/* Positive (the name's length) on success. */
int Get_ImageName(char *name)
{
    Scan();
    if (!imageHeld) return -3;
    return sprintf(name, "IMG%04d", imageNumber);
}

static int IsHeldImage(const char *name)
{
    char expected[16];
    sprintf(expected, "IMG%04d", imageNumber);
    return imageHeld && name != NULL && strcmp(name, expected) == 0;
}

int Get_ImageInfo(ImageInfo *info, const char *name)
{
    time_t now = time(NULL);
    struct tm *local = localtime(&now);
    if (!IsHeldImage(name)) return -3;
    memset(info, 0, sizeof(*info));
    info->Sizeof = sizeof(*info);
    info->Pixel_X = WIDTH;
    info->Pixel_Y = HEIGHT;
    info->Res_X = info->Res_Y = 40;
    info->Grauwerte = 16;
    info->Slot = 1;
    info->time_year = (uint16_t)(local->tm_year + 1900);
    info->time_month = (uint8_t)(local->tm_mon + 1);
    info->time_day = (uint8_t)local->tm_mday;
    info->time_h = (uint8_t)local->tm_hour;
    info->time_m = (uint8_t)local->tm_min;
    info->time_s = (uint8_t)local->tm_sec;
    strcpy(info->SN, "SCANX-STANDIN");
    sprintf(info->Res, "Mode %d", mode);
    info->Pixelsize = 25;
    info->Scale = 1.0f;
    info->MaxPixValue = 65535;
    return 0;
}

int Delete_Image(const char *name)
{
    if (!IsHeldImage(name)) return -3;
    imageHeld = 0;
    clock_gettime(CLOCK_MONOTONIC, &activatedAt);
    return 0;
}

/* 16-bit little-endian pixels: a gradient with a brighter disc in the middle. */
int Read_DiskImage(uint16_t *image, const char *name)
{
    int x, y;
    if (!IsHeldImage(name)) return -3;
    for (y = 0; y < HEIGHT; y++)
        for (x = 0; x < WIDTH; x++) {
            int dx = x - WIDTH / 2, dy = y - HEIGHT / 2;
            int value = 8000 + (x + y) * 30 + (dx * dx + dy * dy < 150 * 150 ? 20000 : 0);
            image[y * WIDTH + x] = (uint16_t)value;
        }
    return 0;
}

int Set_ImageExtraHeader(uint64_t extensionSize, void *extraHeader) { (void)extensionSize; (void)extraHeader; return 0; }

int Opt_ImageGreyscale(uint16_t *image, int width, int height, int limitLow, int limitHigh, int type)
{
    int i;
    (void)type;
    if (limitHigh <= limitLow) return -3;
    for (i = 0; i < width * height; i++) {
        int v = image[i] < limitLow ? limitLow : image[i] > limitHigh ? limitHigh : image[i];
        image[i] = (uint16_t)((v - limitLow) * 65535LL / (limitHigh - limitLow));
    }
    return 0;
}

int Invert_Image(uint16_t *image, int width, int height)
{
    int i;
    for (i = 0; i < width * height; i++) image[i] = (uint16_t)(65535 - image[i]);
    return 0;
}
