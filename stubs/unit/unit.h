/*
 * Stand-in for the Weldelix polygraph unit and the Windows HID stack that talks to it
 * (hid.dll, setupapi.dll and kernel32.dll, as libhid.so, libsetupapi.so and libkernel32.so).
 * This header holds what the three libraries share: the unit's ids and its state file.
 *
 * The unit is plugged in while its state file exists. The environment variable
 * WELDELIX_UNIT_FILE names the file; its plain text reads, for example:
 *   serial=123456
 *   key=01 02 03 04 05 06 07 08
 *   expiry=6200
 *   channels=8
 * serial is the serial number, key the unit's 8 licence key bytes in hex, expiry the day of
 * expiry in days since 2010-01-01, and channels the number of channels.
 */
#ifndef UNIT_H
#define UNIT_H

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define UNIT_VENDOR_ID 0x12B0
#define UNIT_PRODUCT_ID 0x1001 /* ProductId.EVAL_CyPressC */
#define UNIT_REPORT_LENGTH 24
#define UNIT_PATH "\\\\?\\hid#vid_12b0&pid_1001#6&1a2b3c4d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}"

/* The GUID of the HID device interface class, as HidD_GetHidGuid gives it. */
typedef struct { unsigned int data1; unsigned short data2, data3; unsigned char data4[8]; } GUID;
static const GUID unit_hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

struct unit_state
{
    unsigned int serial;
    unsigned char key[8];
    unsigned int expiry;
    unsigned int channels;
};

static inline int unit_present(void)
{
    const char *file = getenv("WELDELIX_UNIT_FILE");
    return file != NULL && access(file, F_OK) == 0;
}

/* Reads the state file; returns 0 when it is missing or does not have the layout above. */
static inline int unit_load(struct unit_state *state)
{
    const char *file = getenv("WELDELIX_UNIT_FILE");
    FILE *f = file != NULL ? fopen(file, "r") : NULL;
    int fields;
    if (f == NULL)
        return 0;
    fields = fscanf(f, " serial=%u key=%hhx %hhx %hhx %hhx %hhx %hhx %hhx %hhx expiry=%u channels=%u",
                    &state->serial, &state->key[0], &state->key[1], &state->key[2], &state->key[3],
                    &state->key[4], &state->key[5], &state->key[6], &state->key[7],
                    &state->expiry, &state->channels);
    fclose(f);
    return fields == 11;
}

#endif
