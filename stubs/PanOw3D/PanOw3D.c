/* Stand-in for PanOw3D.dll, the Owandy panoramic / cone beam unit library. There is no unit here:
   an acquisition "exposes" a plain generated volume of 32 slices of 128 x 128 16-bit voxels
   (a sphere in a cylinder); PanOw3D_SaveVolume writes it as one DICOM CT file per slice,
   <Folder>/<FileName>_1_<n>.dcm, carrying the patient fields it is given. Functions return
   nonzero (TRUE) on success. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include "../Shared/DicomPart10.h"

#define SIZE 128
#define SLICES 32

#pragma pack(push, 1)
typedef struct {
    uint8_t prognum, mode;
    uint32_t V, uA, ms, shotnum;
    int16_t rsrv0;
    char rsrv1[36], Signature[2], rsrv2[2], rsrv3[44];
} ExpoData;

typedef struct {
    uint32_t dwSize, dwIsVolume;
    void *rsrv4;
    uint32_t dwNumberOfSlices, dwXPixelsPerMeter, dwYPixelsPerMeter, dwZPixelsPerMeter;
    void *hDib;
    uint32_t dwRows, dwColumns, rsrv5, dwBitsPerPixel2D;
    double Average, Min, Max;
    uint32_t Dap, dwBitsPerPixel3D;
    ExpoData ExpoData;
} IMaxImageInfo;

typedef struct {
    uint32_t Size;
    const char *Folder, *FileName, *PatientName, *PatientID, *BirthDate, *Sex, *MediaStorageSOPInstanceUID,
        *StudyInstanceUID, *SeriesInstanceUID, *StudyID, *FrameOfReferenceUID, *AccessionNumber, *InstitutionName,
        *InstitutionAddress, *ReferringPhysiciansName, *AcquisitionDate, *AcquisitionTime;
    const char *rsrv[110];
} VolumeDicomInfo;
#pragma pack(pop)

static int acquired;
static uint16_t voxels[SLICES][SIZE * SIZE];

int PanOw3D_ShowConfigDialog(void *parent) { (void)parent; return 1; }

int PanOw3D_AcquireImageOrVolume(void *parent, int32_t bitsPerPixel2D, int32_t bitsPerPixel3D)
{
    int z, x, y;
    (void)parent; (void)bitsPerPixel2D;
    if (bitsPerPixel3D != 16) return 0;
    for (z = 0; z < SLICES; z++)
        for (y = 0; y < SIZE; y++)
            for (x = 0; x < SIZE; x++) {
                int dx = x - SIZE / 2, dy = y - SIZE / 2, dz = (z - SLICES / 2) * 4;
                int r2 = dx * dx + dy * dy;
                voxels[z][y * SIZE + x] = (uint16_t)(r2 + dz * dz < 30 * 30 ? 3000 : r2 < 55 * 55 ? 1200 : 0);
            }
    acquired = 1;
    return 1;
}

int PanOw3D_GetImageOrVolume(IMaxImageInfo *info)
{
    if (!acquired || info == NULL || info->dwSize != sizeof(IMaxImageInfo)) return 0;
    info->dwIsVolume = 1;
    info->dwNumberOfSlices = SLICES;
    info->dwXPixelsPerMeter = info->dwYPixelsPerMeter = info->dwZPixelsPerMeter = 5000; /* 0.2 mm */
    info->dwRows = info->dwColumns = SIZE;
    info->dwBitsPerPixel3D = 16;
    info->Min = 0;
    info->Max = 3000;
    return 1;
}

static int WriteSlice(const VolumeDicomInfo *v, int slice, const char *path)
{
    char sopUid[96], number[16], position[64];
    FILE *f = fopen(path, "wb");
    if (!f) return 0;

    snprintf(sopUid, sizeof sopUid, "%s.%d", v->MediaStorageSOPInstanceUID ? v->MediaStorageSOPInstanceUID : "2.25.1", slice + 1);
    BeginCtFile(f, sopUid);

    Text(f, 0x0008, 0x0016, "UI", "1.2.840.10008.5.1.4.1.1.2");
    Text(f, 0x0008, 0x0018, "UI", sopUid);
    Text(f, 0x0008, 0x0022, "DA", v->AcquisitionDate);
    Text(f, 0x0008, 0x0032, "TM", v->AcquisitionTime);
    Text(f, 0x0008, 0x0050, "SH", v->AccessionNumber);
    Text(f, 0x0008, 0x0060, "CS", "CT");
    Text(f, 0x0008, 0x0070, "LO", "Owandy stand-in");
    Text(f, 0x0008, 0x1090, "LO", "I-Max 3D stand-in");
    Text(f, 0x0010, 0x0010, "PN", v->PatientName);
    Text(f, 0x0010, 0x0020, "LO", v->PatientID);
    Text(f, 0x0010, 0x0030, "DA", v->BirthDate);
    Text(f, 0x0010, 0x0040, "CS", v->Sex);
    Text(f, 0x0018, 0x0050, "DS", "0.2");
    Text(f, 0x0020, 0x000D, "UI", v->StudyInstanceUID);
    Text(f, 0x0020, 0x000E, "UI", v->SeriesInstanceUID);
    Text(f, 0x0020, 0x0010, "SH", v->StudyID);
    snprintf(number, sizeof number, "%d", slice + 1);
    Text(f, 0x0020, 0x0013, "IS", number);
    snprintf(position, sizeof position, "0\\0\\%.1f", slice * 0.2);
    Text(f, 0x0020, 0x0032, "DS", position);
    Text(f, 0x0020, 0x0037, "DS", "1\\0\\0\\0\\1\\0");
    Text(f, 0x0020, 0x0052, "UI", v->FrameOfReferenceUID);
    PixelModule(f, SIZE, "0.2\\0.2");
    Element(f, 0x7FE0, 0x0010, "OW", voxels[slice], SIZE * SIZE * 2);
    fclose(f);
    return 1;
}

int PanOw3D_SaveVolume(const VolumeDicomInfo *volume, const IMaxImageInfo *info)
{
    char path[1024];
    int slice;
    if (!acquired || volume == NULL || info == NULL || !info->dwIsVolume || volume->Folder == NULL || volume->FileName == NULL) return 0;
    if (volume->PatientName == NULL || !*volume->PatientName || volume->PatientID == NULL || !*volume->PatientID) return 0;
    mkdir(volume->Folder, 0777);
    for (slice = 0; slice < SLICES; slice++) {
        snprintf(path, sizeof path, "%s/%s_1_%03d.dcm", volume->Folder, volume->FileName, slice + 1);
        if (!WriteSlice(volume, slice, path)) return 0;
    }
    return 1;
}

int PanOw3D_FinishLastAcquisition(const char *folder)
{
    (void)folder;
    acquired = 0;
    return 1;
}
