/*
 * Stand-in for a wireless-mouse USB dongle and the Windows calls that reach it: the kernel32,
 * hid.dll and setupapi entry points that Hid.Api.NativeMethods declares and its callers reach.
 * It is not the Windows HID stack; it lets the program's own HID code run on Linux. The tests'
 * build compiles it into one shared library and links kernel32.dll, hid.dll and setupapi.dll to
 * it, so all three share one state.
 *
 * Two HID interfaces are present. The dongle's vendor command collection (PID 0x3044, usage page
 * 0xFF02, usage 1) takes 9-byte feature reports (report ID 0 and eight command bytes) and 65-byte
 * input and output reports. A second interface (PID 0x3045, usage page 0xFF01, usage 2) has no
 * feature or output reports.
 *
 * A feature report whose command byte c is below 0x80 sets item c to its seven parameter bytes;
 * command 2 with 1 in its fourth byte makes the next output report the debounce table, command 14
 * the pair data. Command c | 0x80 reads item c back as [0, command, item c]; 141 answers the
 * rolling code, pair data bytes 1 to 6, at bytes 1 to 6; 142 answers the pair data; 128 with 221
 * marks the software ready, 128 with 0 answers the spec: [0, 128, ready, report rate, TX power,
 * power-down time, auto-pair, debounce, DPI high, DPI low, DPI slot]. A read command's answer
 * completes the overlapped ReadFile queued on the dongle, and HidD_GetFeature returns the answer
 * to the last feature report: the read answer, or the set report itself.
 *
 * Handles are small integers and events are flags. A wait with a timeout never blocks: an event
 * that is not set gives WAIT_TIMEOUT at once; an infinite wait on such an event blocks until
 * another thread sets it, as on Windows. Errors are reported through errno, which .NET hands to
 * Marshal.GetLastWin32Error. CancelIoEx, or closing the handle, ends a pending read as cancelled.
 *
 * For the tests: stub_leave_unanswered(n) makes the dongle leave the next n read commands
 * unanswered, and stub_open_handles() counts the handles that are open.
 */
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;

#define MAX_HANDLES 1024
#define REPORT_LENGTH 65
#define FEATURE_LENGTH 9
#define STATUS_PENDING 0x103
#define STATUS_CANCELLED 0xC0000120u
#define WAIT_TIMEOUT 258
#define HIDP_STATUS_SUCCESS 0x00110000
#define HIDP_STATUS_INVALID_PREPARSED_DATA 0xC0110001u

enum { ERROR_INVALID_FUNCTION = 1, ERROR_FILE_NOT_FOUND = 2, ERROR_TOO_MANY_OPEN_FILES = 4,
       ERROR_INVALID_HANDLE = 6, ERROR_INVALID_PARAMETER = 87, ERROR_INSUFFICIENT_BUFFER = 122,
       ERROR_NO_MORE_ITEMS = 259, ERROR_IO_INCOMPLETE = 996, ERROR_IO_PENDING = 997,
       ERROR_NOT_FOUND = 1168 };

struct device
{
    const char *path;
    uint16_t vendor_id, product_id, version, usage_page, usage;
    uint16_t input_length, output_length, feature_length;
    const char *strings[3]; /* manufacturer, product, serial number: string indexes 1 to 3 */
};

static const struct device devices[2] =
{
    { "\\\\?\\hid#vid_0f0f&pid_3044&mi_01#7&2c5a1e07&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}",
      0x0F0F, 0x3044, 0x0100, 0xFF02, 0x0001, REPORT_LENGTH, REPORT_LENGTH, FEATURE_LENGTH,
      { "Stub Devices", "Wireless Mouse Dongle", "SD30440001" } },
    { "\\\\?\\hid#vid_0f0f&pid_3045&mi_00#7&2c5a1e07&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}",
      0x0F0F, 0x3045, 0x0100, 0xFF01, 0x0002, 5, 0, 0,
      { "Stub Devices", "Wireless Mouse", "SD30450001" } },
};
#define DEVICE_COUNT 2

typedef struct { uintptr_t Internal, InternalHigh; uint32_t Offset, OffsetHigh; intptr_t hEvent; } OVERLAPPED;
typedef struct { uint32_t cbSize; uint8_t ClassGuid[16]; uint32_t DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;
typedef struct { uint32_t cbSize; uint8_t InterfaceClassGuid[16]; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint32_t Size; uint16_t VendorID, ProductID, VersionNumber; } HIDD_ATTRIBUTES;
typedef struct { uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength, Rest[27]; } HIDP_CAPS;

enum { FREE, DEVICE, EVENT, DEVICE_SET };
static struct { int kind, device, manual_reset, signalled; } handles[MAX_HANDLES];

struct pending_read { intptr_t handle; uint8_t *buffer; uint32_t length; OVERLAPPED *overlapped; };
static struct pending_read pending[DEVICE_COUNT];

static struct
{
    uint8_t items[128][7];
    uint8_t last_feature[FEATURE_LENGTH];
    uint8_t debounce[REPORT_LENGTH];
    uint8_t pair_data[REPORT_LENGTH];
    uint8_t next_output; /* 2 or 14: what the next output report carries */
    uint8_t software_ready;
    int unanswered; /* read commands still to be left unanswered */
} dongle;

void stub_leave_unanswered(int count)
{
    dongle.unanswered = count;
}

int stub_open_handles(void)
{
    int count = 0;
    for (int h = 1; h < MAX_HANDLES; h++)
    {
        count += handles[h].kind != FREE;
    }
    return count;
}

static intptr_t open_handle(int kind, int device, int manual_reset, int signalled)
{
    for (intptr_t h = 1; h < MAX_HANDLES; h++)
    {
        if (handles[h].kind == FREE)
        {
            handles[h].kind = kind;
            handles[h].device = device;
            handles[h].manual_reset = manual_reset;
            handles[h].signalled = signalled;
            return h;
        }
    }
    errno = ERROR_TOO_MANY_OPEN_FILES;
    return -1;
}

static int kind_of(intptr_t h)
{
    return (h > 0 && h < MAX_HANDLES) ? handles[h].kind : FREE;
}

static void set_event(intptr_t h, int signalled)
{
    if (kind_of(h) == EVENT)
    {
        handles[h].signalled = signalled;
    }
}

/* The dongle's answer to a feature report, from its state; 0 when a read command has none. */
static int answer(const uint8_t *report, uint8_t *reply)
{
    uint8_t command = report[1];
    memset(reply, 0, REPORT_LENGTH);
    if (command < 0x80)
    {
        memcpy(reply, report, FEATURE_LENGTH);
        return 0;
    }
    reply[1] = command;
    if (command == 128)
    {
        if (report[2] == 221)
        {
            return 0;
        }
        uint8_t spec[] = { dongle.software_ready, dongle.items[1][0], dongle.items[10][0], dongle.items[9][0],
                           dongle.items[11][0], dongle.debounce[1], dongle.items[7][0], dongle.items[7][1], dongle.items[7][5] };
        memcpy(reply + 2, spec, sizeof spec);
    }
    else if (command == 141)
    {
        memcpy(reply + 1, dongle.pair_data + 1, 6);
    }
    else if (command == 142)
    {
        memcpy(reply, dongle.pair_data, REPORT_LENGTH);
    }
    else
    {
        memcpy(reply + 2, dongle.items[command & 0x7F], 7);
    }
    return 1;
}

static int device_of(intptr_t h)
{
    if (kind_of(h) != DEVICE)
    {
        errno = ERROR_INVALID_HANDLE;
        return -1;
    }
    return handles[h].device;
}

/* kernel32 */

intptr_t CreateFileW(const uint16_t *path, uint32_t access, int share, void *security, int disposition, int flags, intptr_t template_file)
{
    for (int d = 0; path && d < DEVICE_COUNT; d++)
    {
        const char *name = devices[d].path;
        size_t i = 0;
        while (name[i] && path[i] && (path[i] | 0x20) == (uint16_t)(name[i] | 0x20))
        {
            i++;
        }
        if (!name[i] && !path[i])
        {
            return open_handle(DEVICE, d, 0, 0);
        }
    }
    errno = ERROR_FILE_NOT_FOUND;
    return -1;
}

intptr_t CreateEventW(void *security, int manual_reset, int initial_state, const uint16_t *name)
{
    intptr_t h = open_handle(EVENT, -1, manual_reset, initial_state);
    return h == -1 ? 0 : h;
}

BOOL ReadFile(intptr_t h, uint8_t *buffer, uint32_t length, uint32_t *read, OVERLAPPED *overlapped)
{
    int d = device_of(h);
    *read = 0;
    if (d < 0)
    {
        return 0;
    }
    set_event(overlapped->hEvent, 0);
    overlapped->Internal = STATUS_PENDING;
    overlapped->InternalHigh = 0;
    pending[d] = (struct pending_read){ h, buffer, length, overlapped };
    errno = ERROR_IO_PENDING;
    return 0;
}

BOOL WriteFile(intptr_t h, const uint8_t *data, uint32_t length, uint32_t *written, OVERLAPPED *overlapped)
{
    int d = device_of(h);
    *written = 0;
    if (d < 0)
    {
        return 0;
    }
    if (devices[d].output_length == 0 || length > devices[d].output_length)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (dongle.next_output == 2 || dongle.next_output == 14)
    {
        uint8_t *target = dongle.next_output == 2 ? dongle.debounce : dongle.pair_data;
        memset(target, 0, REPORT_LENGTH);
        memcpy(target, data, length);
        dongle.next_output = 0;
    }
    overlapped->Internal = 0;
    overlapped->InternalHigh = length;
    set_event(overlapped->hEvent, 1);
    *written = length;
    return 1;
}

uint32_t WaitForSingleObject(intptr_t h, int milliseconds)
{
    if (kind_of(h) != EVENT)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0xFFFFFFFF;
    }
    while (!handles[h].signalled && milliseconds == -1)
    {
        usleep(10000);
    }
    if (!handles[h].signalled)
    {
        return WAIT_TIMEOUT;
    }
    if (!handles[h].manual_reset)
    {
        handles[h].signalled = 0;
    }
    return 0;
}

BOOL GetOverlappedResult(intptr_t h, OVERLAPPED *overlapped, uint32_t *transferred, BOOL wait)
{
    *transferred = 0;
    if (overlapped->Internal == STATUS_PENDING)
    {
        errno = ERROR_IO_INCOMPLETE;
        return 0;
    }
    *transferred = (uint32_t)overlapped->InternalHigh;
    return 1;
}

BOOL CancelIoEx(intptr_t h, OVERLAPPED *overlapped)
{
    int d = device_of(h);
    if (d < 0)
    {
        return 0;
    }
    if (pending[d].handle != h || pending[d].overlapped == NULL)
    {
        errno = ERROR_NOT_FOUND;
        return 0;
    }
    pending[d].overlapped->Internal = STATUS_CANCELLED;
    set_event(pending[d].overlapped->hEvent, 1);
    pending[d].overlapped = NULL;
    return 1;
}

BOOL CloseHandle(intptr_t h)
{
    int kind = kind_of(h);
    if (kind == FREE)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (kind == DEVICE)
    {
        CancelIoEx(h, NULL);
    }
    handles[h].kind = FREE;
    return 1;
}

/* hid.dll */

static const uint8_t hid_guid[16] = { 0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11,
                                      0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };

void HidD_GetHidGuid(uint8_t *guid)
{
    memcpy(guid, hid_guid, 16);
}

BOOL HidD_GetAttributes(intptr_t h, HIDD_ATTRIBUTES *attributes)
{
    int d = device_of(h);
    if (d < 0)
    {
        return 0;
    }
    attributes->VendorID = devices[d].vendor_id;
    attributes->ProductID = devices[d].product_id;
    attributes->VersionNumber = devices[d].version;
    return 1;
}

BOOL HidD_GetPreparsedData(intptr_t h, const struct device **preparsed)
{
    int d = device_of(h);
    if (d < 0)
    {
        return 0;
    }
    *preparsed = &devices[d];
    return 1;
}

BOOL HidD_FreePreparsedData(const struct device *preparsed)
{
    return preparsed != NULL;
}

uint32_t HidP_GetCaps(const struct device *preparsed, HIDP_CAPS *caps)
{
    if (preparsed == NULL)
    {
        return HIDP_STATUS_INVALID_PREPARSED_DATA;
    }
    memset(caps, 0, sizeof *caps);
    caps->Usage = preparsed->usage;
    caps->UsagePage = preparsed->usage_page;
    caps->InputReportByteLength = preparsed->input_length;
    caps->OutputReportByteLength = preparsed->output_length;
    caps->FeatureReportByteLength = preparsed->feature_length;
    return HIDP_STATUS_SUCCESS;
}

/* The device behind h when it takes feature reports, else -1. */
static int feature_device(intptr_t h, uint32_t length)
{
    int d = device_of(h);
    if (d >= 0 && (devices[d].feature_length == 0 || length == 0))
    {
        errno = ERROR_INVALID_FUNCTION;
        return -1;
    }
    return d;
}

BOOL HidD_SetFeature(intptr_t h, const uint8_t *report, uint32_t length)
{
    int d = feature_device(h, length);
    if (d < 0)
    {
        return 0;
    }
    memset(dongle.last_feature, 0, FEATURE_LENGTH);
    memcpy(dongle.last_feature, report, length < FEATURE_LENGTH ? length : FEATURE_LENGTH);

    uint8_t command = dongle.last_feature[1];
    if (command < 0x80)
    {
        memcpy(dongle.items[command], dongle.last_feature + 2, 7);
    }
    if (command == 14 || (command == 2 && dongle.last_feature[4] == 1))
    {
        dongle.next_output = command;
    }
    if (command == 128 && dongle.last_feature[2] == 221)
    {
        dongle.software_ready = 1;
    }

    uint8_t reply[REPORT_LENGTH];
    struct pending_read *read = &pending[d];
    int answered = answer(dongle.last_feature, reply);
    if (answered && dongle.unanswered > 0)
    {
        dongle.unanswered--;
        answered = 0;
    }
    if (answered && read->overlapped)
    {
        uint32_t count = read->length < REPORT_LENGTH ? read->length : REPORT_LENGTH;
        memcpy(read->buffer, reply, count);
        read->overlapped->Internal = 0;
        read->overlapped->InternalHigh = count;
        set_event(read->overlapped->hEvent, 1);
        read->overlapped = NULL;
    }
    return 1;
}

BOOL HidD_GetFeature(intptr_t h, uint8_t *report, uint32_t length)
{
    int d = feature_device(h, length);
    if (d < 0)
    {
        return 0;
    }
    uint8_t reply[REPORT_LENGTH];
    answer(dongle.last_feature, reply);
    memcpy(report, reply, length < FEATURE_LENGTH ? length : FEATURE_LENGTH);
    return 1;
}

/* Copies string index 1 to 3 as UTF-16; length is the buffer's size in bytes. */
static BOOL get_string(intptr_t h, uint32_t index, uint16_t *buffer, uint32_t length)
{
    int d = device_of(h);
    if (d < 0)
    {
        return 0;
    }
    if (index < 1 || index > 3 || length < 2)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    const char *text = devices[d].strings[index - 1];
    uint32_t i = 0;
    for (; text[i] && i + 1 < length / 2; i++)
    {
        buffer[i] = (uint8_t)text[i];
    }
    buffer[i] = 0;
    return 1;
}

BOOL HidD_GetManufacturerString(intptr_t h, uint16_t *buffer, uint32_t length)
{
    return get_string(h, 1, buffer, length);
}

BOOL HidD_GetProductString(intptr_t h, uint16_t *buffer, uint32_t length)
{
    return get_string(h, 2, buffer, length);
}

BOOL HidD_GetSerialNumberString(intptr_t h, uint16_t *buffer, uint32_t length)
{
    return get_string(h, 3, buffer, length);
}

BOOL HidD_GetIndexedString(intptr_t h, uint32_t index, uint16_t *buffer, uint32_t length)
{
    return get_string(h, index, buffer, length);
}

/* setupapi */

intptr_t SetupDiGetClassDevsW(const uint8_t *guid, const uint16_t *enumerator, int parent, int flags)
{
    return open_handle(DEVICE_SET, -1, 0, 0);
}

BOOL SetupDiEnumDeviceInfo(intptr_t set, int index, SP_DEVINFO_DATA *info)
{
    if (kind_of(set) != DEVICE_SET)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (index < 0 || index >= DEVICE_COUNT)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    info->DevInst = (uint32_t)index + 1;
    return 1;
}

BOOL SetupDiEnumDeviceInterfaces(intptr_t set, SP_DEVINFO_DATA *info, const uint8_t *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (kind_of(set) != DEVICE_SET)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (index != 0 || info->DevInst < 1 || info->DevInst > DEVICE_COUNT)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memcpy(data->InterfaceClassGuid, guid, 16);
    data->Reserved = info->DevInst;
    return 1;
}

/* The detail is a 4-byte size followed by the UTF-16 device path. */
BOOL SetupDiGetDeviceInterfaceDetailW(intptr_t set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail, int size, int *required, void *info)
{
    if (kind_of(set) != DEVICE_SET || data->Reserved < 1 || data->Reserved > DEVICE_COUNT)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    const char *path = devices[data->Reserved - 1].path;
    int needed = 4 + 2 * ((int)strlen(path) + 1);
    if (required)
    {
        *required = needed;
    }
    if (detail == NULL || size < needed)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    uint16_t *text = (uint16_t *)(detail + 4);
    for (size_t i = 0; i <= strlen(path); i++)
    {
        text[i] = (uint8_t)path[i];
    }
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(intptr_t set)
{
    return kind_of(set) == DEVICE_SET && CloseHandle(set);
}
