/*
 * Stand-in for Windows' hid.dll (see unit.h): the HID functions that
 * Weldelix.Hardware.NativeMethods declares, for the one unit that the stand-in knows.
 */
#include "unit.h"

typedef struct
{
    unsigned int Size;
    unsigned short VendorID;
    unsigned short ProductID;
    unsigned short VersionNumber;
} HIDD_ATTRIBUTES;

typedef struct
{
    unsigned short Usage;
    unsigned short UsagePage;
    unsigned short InputReportByteLength;
    unsigned short OutputReportByteLength;
    unsigned short FeatureReportByteLength;
    unsigned short Reserved[17];
    unsigned short Counts[10];
} HIDP_CAPS;

#define HIDP_STATUS_SUCCESS 0x00110000
#define HIDP_STATUS_INVALID_PREPARSED_DATA 0xC0110001

static unsigned int input_buffers = 32;
static const char preparsed_data[] = "unit";

void HidD_GetHidGuid(GUID *guid)
{
    *guid = unit_hid_guid;
}

unsigned char HidD_GetAttributes(void *device, HIDD_ATTRIBUTES *attributes)
{
    if (device == NULL || attributes->Size < sizeof(HIDD_ATTRIBUTES))
        return 0;
    attributes->VendorID = UNIT_VENDOR_ID;
    attributes->ProductID = UNIT_PRODUCT_ID;
    attributes->VersionNumber = 0x0100;
    return 1;
}

unsigned char HidD_GetNumInputBuffers(void *device, unsigned int *count)
{
    *count = input_buffers;
    return 1;
}

/* As on Windows, the driver keeps between 2 and 512 input reports. */
unsigned char HidD_SetNumInputBuffers(void *device, unsigned int count)
{
    if (count < 2 || count > 512)
        return 0;
    input_buffers = count;
    return 1;
}

unsigned char HidD_GetPreparsedData(void *device, const void **data)
{
    *data = preparsed_data;
    return 1;
}

unsigned char HidD_FreePreparsedData(const void *data)
{
    return data == preparsed_data;
}

int HidP_GetCaps(const void *data, HIDP_CAPS *caps)
{
    if (data != preparsed_data)
        return (int)HIDP_STATUS_INVALID_PREPARSED_DATA;
    memset(caps, 0, sizeof(*caps));
    caps->Usage = 1;
    caps->UsagePage = 0xFF00;
    caps->InputReportByteLength = UNIT_REPORT_LENGTH;
    caps->OutputReportByteLength = UNIT_REPORT_LENGTH;
    return HIDP_STATUS_SUCCESS;
}
