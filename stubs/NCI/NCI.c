/* Stand-in for NCI.dll, the KaVo NCI acquisition interface (IAM driver). There is no KaVo device
   here: one second after NCI_Show the "device" delivers a plain generated 8-bit grayscale plate
   as an uncompressed TIFF into the image folder and a plain generated volume (16 slices of
   64 x 64 16-bit voxels) as DICOM CT files into the volume folder, both named after the patient
   id given to NCI_Open. Strings arrive as UTF-16. Calls return 0 on success. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "../Shared/DicomPart10.h"

#define PLATE_W 400
#define PLATE_H 560
#define VOL 64
#define SLICES 16

static char patientId[128], patientName[256], imageDir[1024], volumeDir[1024];
static int opened;
static pthread_t worker;
static int workerRunning;

static void FromUtf16(const uint16_t *source, char *target, size_t capacity)
{
    size_t i = 0;
    if (source != NULL)
        for (; source[i] && i + 1 < capacity; i++) target[i] = source[i] < 128 ? (char)source[i] : '?';
    target[i] = '\0';
}

int NCI_Open(const uint16_t *id, const uint16_t *lastName, const uint16_t *firstName, const uint16_t *birthDate,
             const uint16_t *gender, const uint16_t *images, const uint16_t *volumes)
{
    char last[120], first[120];
    (void)birthDate; (void)gender;
    FromUtf16(id, patientId, sizeof patientId);
    FromUtf16(lastName, last, sizeof last);
    FromUtf16(firstName, first, sizeof first);
    snprintf(patientName, sizeof patientName, "%s^%s", last, first);
    FromUtf16(images, imageDir, sizeof imageDir);
    FromUtf16(volumes, volumeDir, sizeof volumeDir);
    if (!*patientId || access(imageDir, W_OK) != 0 || access(volumeDir, W_OK) != 0) return 2;
    opened = 1;
    return 0;
}

static void Put16(FILE *f, uint16_t v) { fwrite(&v, 2, 1, f); }
static void Put32(FILE *f, uint32_t v) { fwrite(&v, 4, 1, f); }
static void Entry(FILE *f, uint16_t tag, uint16_t type, uint32_t count, uint32_t value)
{
    Put16(f, tag); Put16(f, type); Put32(f, count);
    if (type == 3 && count == 1) { Put16(f, (uint16_t)value); Put16(f, 0); } else Put32(f, value);
}

/* Little-endian baseline TIFF: 8-bit grayscale, one strip. */
static void WritePlate(const char *path)
{
    uint32_t pixelsAt = 8 + 2 + 10 * 12 + 4;
    int x, y;
    FILE *f = fopen(path, "wb");
    if (!f) return;
    fwrite("II", 1, 2, f); Put16(f, 42); Put32(f, 8);
    Put16(f, 10);
    Entry(f, 256, 3, 1, PLATE_W);
    Entry(f, 257, 3, 1, PLATE_H);
    Entry(f, 258, 3, 1, 8);
    Entry(f, 259, 3, 1, 1);
    Entry(f, 262, 3, 1, 1);
    Entry(f, 273, 4, 1, pixelsAt);
    Entry(f, 277, 3, 1, 1);
    Entry(f, 278, 3, 1, PLATE_H);
    Entry(f, 279, 4, 1, PLATE_W * PLATE_H);
    Entry(f, 284, 3, 1, 1);
    Put32(f, 0);
    for (y = 0; y < PLATE_H; y++)
        for (x = 0; x < PLATE_W; x++) fputc(40 + ((x / 20 + y / 20) % 2) * 80 + y * 100 / PLATE_H, f);
    fclose(f);
}

/* One DICOM CT slice (explicit VR little endian) of a sphere. */
static void WriteSlice(const char *path, const char *seriesUid, int slice)
{
    static uint16_t voxels[VOL * VOL];
    char uid[128], number[16], position[48];
    int x, y;
    FILE *f = fopen(path, "wb");
    if (!f) return;
    for (y = 0; y < VOL; y++)
        for (x = 0; x < VOL; x++) {
            int dx = x - VOL / 2, dy = y - VOL / 2, dz = (slice - SLICES / 2) * 2;
            voxels[y * VOL + x] = (uint16_t)(dx * dx + dy * dy + dz * dz < 20 * 20 ? 2500 : 200);
        }
    snprintf(uid, sizeof uid, "%s.%d", seriesUid, slice + 1);
    BeginCtFile(f, uid);
    Text(f, 0x0008, 0x0016, "UI", "1.2.840.10008.5.1.4.1.1.2");
    Text(f, 0x0008, 0x0018, "UI", uid);
    Text(f, 0x0008, 0x0060, "CS", "CT");
    Text(f, 0x0008, 0x0070, "LO", "KaVo stand-in");
    Text(f, 0x0010, 0x0010, "PN", patientName);
    Text(f, 0x0010, 0x0020, "LO", patientId);
    Text(f, 0x0020, 0x000E, "UI", seriesUid);
    snprintf(number, sizeof number, "%d", slice + 1);
    Text(f, 0x0020, 0x0013, "IS", number);
    snprintf(position, sizeof position, "0\\0\\%.1f", slice * 0.4);
    Text(f, 0x0020, 0x0032, "DS", position);
    PixelModule(f, VOL, "0.4\\0.4");
    Element(f, 0x7FE0, 0x0010, "OW", voxels, sizeof voxels);
    fclose(f);
}

static void *Deliver(void *unused)
{
    char path[1400], part[1410], seriesUid[64];
    int slice;
    (void)unused;
    sleep(1);
    if (!opened) return NULL;
    snprintf(seriesUid, sizeof seriesUid, "2.25.%ld%d", (long)time(NULL), (int)getpid());
    /* Every slice is written under a .part name first, then all are renamed, so the volume
       appears whole. */
    for (slice = 0; slice < SLICES; slice++) {
        snprintf(part, sizeof part, "%s/%s_%03d.dcm.part", volumeDir, patientId, slice + 1);
        WriteSlice(part, seriesUid, slice);
    }
    for (slice = 0; slice < SLICES; slice++) {
        snprintf(path, sizeof path, "%s/%s_%03d.dcm", volumeDir, patientId, slice + 1);
        snprintf(part, sizeof part, "%s.part", path);
        rename(part, path);
    }
    snprintf(path, sizeof path, "%s/%s.tif", imageDir, patientId);
    snprintf(part, sizeof part, "%s.part", path);
    WritePlate(part);
    rename(part, path);
    return NULL;
}

int NCI_Show(void)
{
    if (!opened) return 1;
    if (workerRunning) pthread_join(worker, NULL);
    workerRunning = pthread_create(&worker, NULL, Deliver, NULL) == 0;
    return workerRunning ? 0 : 3;
}

int NCI_IsCancelled(void) { return 0; }

int NCI_Close(void)
{
    opened = 0;
    if (workerRunning) pthread_join(worker, NULL);
    workerRunning = 0;
    return 0;
}
