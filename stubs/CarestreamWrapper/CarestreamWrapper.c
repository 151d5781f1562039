/* Stand-in for CarestreamWrapper.dll, the bridge to the Carestream imaging software (TW* calls)
   and its image reader (RA* calls). There is no Carestream software or unit here. TWStart
   "starts" the program; TWSendPatient selects the patient and its folder and notes the patient
   in Carestream.txt in the patients folder (two levels above the patient's folder:
   id|last|first|sex|birth date); TWAcquire of a 2D type (RVG, pano, ceph, intraoral camera)
   "acquires" one plain generated 8-bit image a second later into the patient's folder as
   IMG_<n>.bmp and then closes the program; other types are TI_UNSUPPORTED (no CT unit or
   scanner here). TWOpenFile notes open|<file> in Carestream.txt, or TI_FILE_NOT_FOUND.
   RALoadImage reads a BMP (the image type kept in bfReserved1); RAConvertToHGlobal returns its
   packed DIB. Strings arrive as UTF-16. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

enum { TI_SUCCESS, TI_NOT_RUNNING, TI_NOT_CREATED, TI_SYNC_ERROR, TI_NO_PATIENT, TI_REQUIRED_DATA, TI_WRONG_VALUE,
       TI_ACQ_ERROR, TI_FILE_NOT_FOUND, TI_ERROR, TI_UNSUPPORTED, TI_ALREADY_RUNNING };
enum { TI_RVG, TI_PANO, TI_CEPH, TI_STV };
enum { IMAGE_RVG = 1, IMAGE_STV = 2, IMAGE_PANO = 3, IMAGE_CEPH = 6 };

typedef struct {
    int eImageType;
    char wcTeethNumber[6][3];
    int eAnatIOEO, eAnatRegion;
    char wcDate[9], wcTime[17];
    unsigned char bColor;
} ImageInfo;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static volatile int running;
static char patientDir[1024];
static int imageNumber;

static void ToUtf8(const uint16_t *source, char *target, size_t capacity)
{
    size_t n = 0;
    for (; source != NULL && *source && n + 4 < capacity; source++) {
        uint16_t c = *source;
        if (c < 0x80) target[n++] = (char)c;
        else if (c < 0x800) { target[n++] = (char)(0xC0 | c >> 6); target[n++] = (char)(0x80 | (c & 63)); }
        else { target[n++] = (char)(0xE0 | c >> 12); target[n++] = (char)(0x80 | (c >> 6 & 63)); target[n++] = (char)(0x80 | (c & 63)); }
    }
    target[n] = '\0';
}

/* Carestream.txt in the folder two levels above the patient's folder. */
static void Note(const char *line)
{
    char path[1100];
    FILE *f;
    int levels = 0;
    size_t i;
    strcpy(path, patientDir);
    for (i = strlen(path); i > 0 && levels < 2; i--)
        if (path[i - 1] == '/' || path[i - 1] == '\\') { path[i - 1] = '\0'; levels++; }
    strcat(path, "/Carestream.txt");
    if ((f = fopen(path, "a")) != NULL) { fprintf(f, "%s\n", line); fclose(f); }
}

static void Put16(unsigned char *p, int v) { p[0] = (unsigned char)v; p[1] = (unsigned char)(v >> 8); }
static void Put32(unsigned char *p, int v) { Put16(p, v); Put16(p + 2, v >> 16); }

/* An 8-bit gray bottom-up BMP: a bright disc on a gradient. */
static void WriteImage(const char *path, int type, int number)
{
    const int width = 640, height = 480, offset = 14 + 40 + 1024, size = offset + width * height;
    unsigned char *bmp = calloc(1, size);
    char temp[1100];
    FILE *f;
    int x, y;
    bmp[0] = 'B'; bmp[1] = 'M';
    Put32(bmp + 2, size); Put16(bmp + 6, type); Put32(bmp + 10, offset);
    Put32(bmp + 14, 40); Put32(bmp + 18, width); Put32(bmp + 22, height); Put16(bmp + 26, 1); Put16(bmp + 28, 8);
    Put32(bmp + 34, width * height); Put32(bmp + 38, 2835); Put32(bmp + 42, 2835); Put32(bmp + 46, 256);
    for (x = 0; x < 256; x++) bmp[54 + x * 4] = bmp[55 + x * 4] = bmp[56 + x * 4] = (unsigned char)x;
    for (y = 0; y < height; y++)
        for (x = 0; x < width; x++) {
            int dx = x - width / 2 - number * 10, dy = y - height / 2;
            bmp[offset + y * width + x] = (unsigned char)(dx * dx + dy * dy < 150 * 150 ? 220 : 40 + (x + y) / 8);
        }
    snprintf(temp, sizeof temp, "%s.part", path);
    if ((f = fopen(temp, "wb")) != NULL) {
        fwrite(bmp, 1, size, f);
        fclose(f);
        rename(temp, path);
    }
    free(bmp);
}

static void *Acquisition(void *arg)
{
    char path[1100], parent[1100];
    size_t i;
    sleep(1);
    pthread_mutex_lock(&lock);
    /* Written beside the patient's folder, then moved in whole. */
    strcpy(parent, patientDir);
    for (i = strlen(parent); i > 0 && parent[i - 1] != '/'; i--) ;
    snprintf(path, sizeof path, "%s/IMG_%d.bmp", patientDir, ++imageNumber);
    snprintf(parent + i, sizeof parent - i, ".IMG_%d.bmp", imageNumber);
    WriteImage(parent, (int)(intptr_t)arg, imageNumber);
    rename(parent, path);
    running = 0;
    pthread_mutex_unlock(&lock);
    return NULL;
}

int TWStart(void)
{
    if (running) return TI_ALREADY_RUNNING;
    running = 1;
    return TI_SUCCESS;
}

void TWStop(void) { running = 0; }
unsigned char TWGetRunningState(void) { return running ? 1 : 0; }
void TWRestore(void) { }
void TWMinimize(void) { }

int TWSendPatient(const uint16_t *lastName, const uint16_t *middleName, const uint16_t *firstName, const uint16_t *sex,
                  const uint16_t *birthDate, const uint16_t *directory, const uint16_t *id, unsigned char restore)
{
    char last[256], first[256], sx[8], birth[16], patientId[64], line[700];
    if (!running) return TI_NOT_RUNNING;
    ToUtf8(lastName, last, sizeof last); ToUtf8(firstName, first, sizeof first); ToUtf8(sex, sx, sizeof sx);
    ToUtf8(birthDate, birth, sizeof birth); ToUtf8(id, patientId, sizeof patientId);
    if (!*last || !*patientId || directory == NULL || !*directory) return TI_REQUIRED_DATA;
    pthread_mutex_lock(&lock);
    ToUtf8(directory, patientDir, sizeof patientDir);
    snprintf(line, sizeof line, "%s|%s|%s|%s|%s", patientId, last, first, sx, birth);
    Note(line);
    pthread_mutex_unlock(&lock);
    return TI_SUCCESS;
}

int TWOpenFile(const uint16_t *fileName)
{
    char file[1024], line[1100];
    struct stat st;
    if (!running) return TI_NOT_RUNNING;
    ToUtf8(fileName, file, sizeof file);
    if (stat(file, &st) != 0) return TI_FILE_NOT_FOUND;
    snprintf(line, sizeof line, "open|%s", file);
    Note(line);
    return TI_SUCCESS;
}

int TWAcquire(int acqType)
{
    static const int types[] = { IMAGE_RVG, IMAGE_PANO, IMAGE_CEPH, IMAGE_STV };
    pthread_t thread;
    if (!running) return TI_NOT_RUNNING;
    if (!*patientDir) return TI_NO_PATIENT;
    if (acqType < TI_RVG || acqType > TI_STV) return TI_UNSUPPORTED;
    if (pthread_create(&thread, NULL, Acquisition, (void *)(intptr_t)types[acqType]) != 0) return TI_ACQ_ERROR;
    pthread_detach(thread);
    return TI_SUCCESS;
}

static unsigned char *ReadBmp(const uint16_t *filePath, long *length)
{
    char path[1024];
    unsigned char *data = NULL;
    FILE *f;
    ToUtf8(filePath, path, sizeof path);
    if ((f = fopen(path, "rb")) == NULL) return NULL;
    fseek(f, 0, SEEK_END);
    *length = ftell(f);
    fseek(f, 0, SEEK_SET);
    if (*length > 54 && (data = malloc(*length)) != NULL && (fread(data, 1, *length, f) != (size_t)*length || data[0] != 'B' || data[1] != 'M')) {
        free(data);
        data = NULL;
    }
    fclose(f);
    return data;
}

unsigned char RALoadImage(const uint16_t *filePath, ImageInfo *imageInfo)
{
    long length;
    unsigned char *data = ReadBmp(filePath, &length);
    time_t now = time(NULL);
    if (data == NULL) return 0;
    memset(imageInfo, 0, sizeof *imageInfo);
    imageInfo->eImageType = data[6] | data[7] << 8;
    imageInfo->eAnatIOEO = imageInfo->eImageType == IMAGE_RVG || imageInfo->eImageType == IMAGE_STV ? 1 : 2;
    strftime(imageInfo->wcDate, sizeof imageInfo->wcDate, "%Y%m%d", localtime(&now));
    strftime(imageInfo->wcTime, sizeof imageInfo->wcTime, "%H%M%S", localtime(&now));
    imageInfo->bColor = (data[28] | data[29] << 8) > 8;
    free(data);
    return 1;
}

/* The packed DIB (header, palette, rows) of the image file; reduced and full are the same. */
void *RAConvertToHGlobal(const uint16_t *filePath, int bufferTypeDesired)
{
    long length;
    unsigned char *data = ReadBmp(filePath, &length), *dib;
    if (data == NULL || bufferTypeDesired == 4 /* SUBFILE_NONE */) { free(data); return NULL; }
    dib = malloc(length - 14);
    memcpy(dib, data + 14, length - 14);
    free(data);
    return dib;
}
