/*
 * Stand-in for Windows' setupapi.dll (see unit.h): lists the unit's one HID interface while it
 * is plugged in.
 */
#include "unit.h"

typedef struct
{
    unsigned int cbSize;
    GUID InterfaceClassGuid;
    unsigned int Flags;
    void *Reserved;
} SP_DEVICE_INTERFACE_DATA;

struct device_info_set
{
    int count;
};

void *SetupDiGetClassDevsA(const GUID *guid, const char *enumerator, void *parent, unsigned int flags)
{
    struct device_info_set *set = malloc(sizeof(*set));
    set->count = memcmp(guid, &unit_hid_guid, sizeof(GUID)) == 0 && unit_present() ? 1 : 0;
    return set;
}

int SetupDiEnumDeviceInterfaces(struct device_info_set *set, void *info, const GUID *guid, unsigned int index,
                                SP_DEVICE_INTERFACE_DATA *data)
{
    if (index >= (unsigned int)set->count)
        return 0;
    data->InterfaceClassGuid = *guid;
    data->Flags = 1; /* SPINT_ACTIVE */
    data->Reserved = NULL;
    return 1;
}

/* The detail structure is cbSize (4 bytes) followed by the path. */
int SetupDiGetDeviceInterfaceDetailA(struct device_info_set *set, SP_DEVICE_INTERFACE_DATA *data, char *detail,
                                     unsigned int size, unsigned int *required, void *info)
{
    unsigned int needed = 4 + sizeof(UNIT_PATH);
    if (required != NULL)
        *required = needed;
    if (detail == NULL || size < needed)
        return 0;
    memcpy(detail + 4, UNIT_PATH, sizeof(UNIT_PATH));
    return 1;
}

int SetupDiDestroyDeviceInfoList(struct device_info_set *set)
{
    free(set);
    return 1;
}
