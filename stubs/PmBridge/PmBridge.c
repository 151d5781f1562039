/* Stand-in for the Planmeca Romexis bridge library (Dx* calls). There is no Romexis here: it
   keeps patients and their images in memory and appends every patient it is given to
   <temp>/PmBridge/patients.txt (id|last|first|birth date). After DxSelectRmxModule, Romexis
   "acquires" one plain generated 2D image for the selected patient a second later; images are
   written as 24-bit BMP files. Codes: 0 success, 3 patient not found, 5 no such image, 10 no
   patient selected. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define MAX_PATIENTS 64
#define MAX_IMAGES 32

typedef struct { short nImageCount, nNewImageCount; } ImageCount;
typedef struct { int id, type; short teeth[33]; } Image;
typedef struct { char id[33]; Image images[MAX_IMAGES]; int imageCount; } Patient;

static Patient patients[MAX_PATIENTS];
static int patientCount, nextImageId = 1000;
static Patient *selected;
static int acquiring;
static struct timespec acquireFrom;

static double Seconds(const struct timespec *from)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - from->tv_sec) + (now.tv_nsec - from->tv_nsec) / 1e9;
}

/* The id arrives as bare ASCII bytes: letters, digits, '-' and '_' are taken, up to 32. */
static void ReadId(const unsigned char *bytes, char *id)
{
    int i = 0;
    while (i < 32 && bytes[i] && (bytes[i] == '-' || bytes[i] == '_' || (bytes[i] >= '0' && bytes[i] <= '9') ||
                                  ((bytes[i] | 32) >= 'a' && (bytes[i] | 32) <= 'z'))) {
        id[i] = (char)bytes[i];
        i++;
    }
    id[i] = '\0';
}

static void FromUtf16(const uint16_t *source, char *target, size_t capacity)
{
    size_t i = 0;
    if (source != NULL)
        for (; source[i] && i + 1 < capacity; i++) target[i] = source[i] < 128 ? (char)source[i] : '?';
    target[i] = '\0';
}

static Patient *Find(const char *id)
{
    int i;
    for (i = 0; i < patientCount; i++)
        if (!strcmp(patients[i].id, id)) return &patients[i];
    return NULL;
}

static void Record(const char *id, const uint16_t *lastName, const uint16_t *firstName, const unsigned char *birth)
{
    char last[128], first[128], birthDate[9] = {0}, dir[512];
    const char *temp = getenv("TMPDIR");
    FILE *f;
    int i;
    FromUtf16(lastName, last, sizeof last);
    FromUtf16(firstName, first, sizeof first);
    for (i = 0; i < 8 && birth[i] >= '0' && birth[i] <= '9'; i++) birthDate[i] = (char)birth[i];
    snprintf(dir, sizeof dir, "%s/PmBridge", temp != NULL && *temp ? temp : "/tmp");
    mkdir(dir, 0777);
    strcat(dir, "/patients.txt");
    if ((f = fopen(dir, "a")) != NULL) {
        fprintf(f, "%s|%s|%s|%s\n", id, last, first, birthDate);
        fclose(f);
    }
}

/* New images come one second after the acquisition module was opened. */
static void Acquire(void)
{
    Image *image;
    if (!acquiring || selected == NULL || Seconds(&acquireFrom) < 1.0 || selected->imageCount >= MAX_IMAGES) return;
    image = &selected->images[selected->imageCount++];
    memset(image, 0, sizeof *image);
    image->id = nextImageId++;
    image->type = 1;
    image->teeth[8] = image->teeth[9] = 1;
    acquiring = 0;
}

short DxStart(void) { return 0; }

short DxSelectPatient_Ext(const char *id, ImageCount *count)
{
    Patient *patient = Find(id);
    if (patient == NULL) return 3;
    selected = patient;
    Acquire();
    count->nImageCount = (short)patient->imageCount;
    count->nNewImageCount = 0;
    return 0;
}

short DxInsertPatientW(const unsigned char *idBytes, const uint16_t *lastName, const uint16_t *firstName, const unsigned char *birth, const uint16_t *ssn)
{
    char id[33];
    (void)ssn;
    ReadId(idBytes, id);
    if (!*id || patientCount >= MAX_PATIENTS || Find(id) != NULL) return 4;
    strcpy(patients[patientCount].id, id);
    patients[patientCount].imageCount = 0;
    selected = &patients[patientCount++];
    Record(id, lastName, firstName, birth);
    return 0;
}

short DxUpdatePatientW(const unsigned char *idBytes, const uint16_t *lastName, const uint16_t *firstName, const unsigned char *birth, const uint16_t *ssn)
{
    char id[33];
    (void)ssn;
    ReadId(idBytes, id);
    if ((selected = Find(id)) == NULL) return 3;
    Record(id, lastName, firstName, birth);
    return 0;
}

short DxInquireImage(short index, int *info, short *teeth)
{
    Image *image;
    if (selected == NULL) return 10;
    if (index < 0 || index >= selected->imageCount) return 5;
    image = &selected->images[index];
    memset(info, 0, 20 * sizeof(int));
    info[1] = image->type;
    info[10] = image->id;
    memcpy(teeth, image->teeth, sizeof image->teeth);
    return 0;
}

short DxSetWindowPlacement(short placement) { (void)placement; return 0; }

short DxSelectRmxModule(short module)
{
    if (selected == NULL) return 10;
    (void)module;
    acquiring = 1;
    clock_gettime(CLOCK_MONOTONIC, &acquireFrom);
    return 0;
}

static Image *FindImage(int id)
{
    int i;
    if (selected == NULL) return NULL;
    for (i = 0; i < selected->imageCount; i++)
        if (selected->images[i].id == id) return &selected->images[i];
    return NULL;
}

/* A 24-bit bottom-up BMP, the pattern shifted by the image id. */
static short WriteBmp(const unsigned char *fileBytes, int id, int width, int height)
{
    char path[1024];
    int i = 0, x, y, stride = (width * 3 + 3) & ~3;
    uint32_t size = 54 + stride * height;
    unsigned char header[54] = {'B', 'M'};
    FILE *f;
    /* The name arrives as bare ASCII bytes: it is read up to its extension. */
    while (i < 1023 && fileBytes[i] >= 32 && fileBytes[i] < 127) {
        path[i] = (char)fileBytes[i];
        path[++i] = '\0';
        if (i > 4 && (!strcasecmp(path + i - 4, ".bmp") || !strcasecmp(path + i - 4, ".stl") || !strcasecmp(path + i - 4, ".dcm"))) break;
    }
    path[i] = '\0';
    if ((f = fopen(path, "wb")) == NULL) return 17;
    memcpy(header + 2, &size, 4);
    header[10] = 54; header[14] = 40;
    memcpy(header + 18, &width, 4);
    memcpy(header + 22, &height, 4);
    header[26] = 1; header[28] = 24;
    fwrite(header, 1, 54, f);
    for (y = 0; y < height; y++) {
        for (x = 0; x < stride; x++) fputc(x < width * 3 ? (x / 3 + y + id) % 256 : 0, f);
    }
    fclose(f);
    return 0;
}

short DxGetImageByID(int id, short processed, short annotations, short format, const unsigned char *fileName)
{
    (void)processed; (void)annotations; (void)format;
    return FindImage(id) == NULL ? 5 : WriteBmp(fileName, id, 640, 480);
}

short DxGetOverviewImageByID(int id, short format, const unsigned char *fileName)
{
    (void)format;
    return FindImage(id) == NULL ? 5 : WriteBmp(fileName, id, 320, 240);
}

short DxOpenImage(int index, int id)
{
    (void)index;
    return FindImage(id) == NULL ? 5 : 0;
}
