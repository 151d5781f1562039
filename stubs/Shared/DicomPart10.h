/* Shared code of the stand-ins (stubs/): a minimal DICOM Part 10 writer (explicit VR little
   endian) for the native stand-ins NCI and PanOw3D, which include it in their .c file. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static void Element(FILE *f, uint16_t group, uint16_t element, const char *vr, const void *value, uint32_t length)
{
    static const uint8_t zero = 0;
    uint32_t padded = length + (length & 1);
    fwrite(&group, 2, 1, f);
    fwrite(&element, 2, 1, f);
    fwrite(vr, 1, 2, f);
    if (!strcmp(vr, "OB") || !strcmp(vr, "OW") || !strcmp(vr, "UN")) {
        uint16_t reserved = 0;
        fwrite(&reserved, 2, 1, f);
        fwrite(&padded, 4, 1, f);
    } else {
        uint16_t shortLength = (uint16_t)padded;
        fwrite(&shortLength, 2, 1, f);
    }
    fwrite(value, 1, length, f);
    if (length & 1) fwrite(!strcmp(vr, "UI") || !strcmp(vr, "OB") ? &zero : (const uint8_t *)" ", 1, 1, f);
}

static void Text(FILE *f, uint16_t group, uint16_t element, const char *vr, const char *value)
{
    Element(f, group, element, vr, value ? value : "", value ? (uint32_t)strlen(value) : 0);
}

static void UShort(FILE *f, uint16_t group, uint16_t element, uint16_t value) { Element(f, group, element, "US", &value, 2); }

/* The image pixel module of square 16-bit slices with the pixel spacing (e.g. "0.2\\0.2"). */
static void PixelModule(FILE *f, uint16_t size, const char *spacing)
{
    UShort(f, 0x0028, 0x0002, 1);
    Text(f, 0x0028, 0x0004, "CS", "MONOCHROME2");
    UShort(f, 0x0028, 0x0010, size);
    UShort(f, 0x0028, 0x0011, size);
    Text(f, 0x0028, 0x0030, "DS", spacing);
    UShort(f, 0x0028, 0x0100, 16);
    UShort(f, 0x0028, 0x0101, 16);
    UShort(f, 0x0028, 0x0102, 15);
    UShort(f, 0x0028, 0x0103, 0);
}

/* The preamble, "DICM" and the meta group of a CT image storage instance. */
static void BeginCtFile(FILE *f, const char *sopInstance)
{
    uint8_t preamble[128] = {0}, version[2] = {0, 1};
    uint32_t groupLength = 0;
    long groupStart, groupEnd;
    fwrite(preamble, 1, 128, f);
    fwrite("DICM", 1, 4, f);
    Element(f, 0x0002, 0x0000, "UL", &groupLength, 4);
    groupStart = ftell(f);
    Element(f, 0x0002, 0x0001, "OB", version, 2);
    Text(f, 0x0002, 0x0002, "UI", "1.2.840.10008.5.1.4.1.1.2");
    Text(f, 0x0002, 0x0003, "UI", sopInstance);
    Text(f, 0x0002, 0x0010, "UI", "1.2.840.10008.1.2.1");
    groupEnd = ftell(f);
    groupLength = (uint32_t)(groupEnd - groupStart);
    fseek(f, groupStart - 4, SEEK_SET);
    fwrite(&groupLength, 4, 1, f);
    fseek(f, groupEnd, SEEK_SET);
}
