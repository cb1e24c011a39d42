/*
 * Stand-in for Windows CE's NDISUIO driver ("UIO1:"), part of the coredll stand-in.
 * One adapter, described by the text file that WIFIGRAPH_ADAPTER names:
 *
 *   driver TIACXWLN1                  the binding's device name
 *   description TI ACX111 Wireless    the binding's description
 *   ssid HomeNet                      optional: the network the adapter is on at start
 *   ap <bssid> <rssi> <channel> <privacy 0|1> <infrastructure|adhoc|auto> <rates in Mbps, comma-separated> <ssid>
 *
 * SSID, infrastructure mode and power mode sets are kept and read back; a BSSID list
 * scan reads the file again, and the BSSID list comes back as NDIS_WLAN_BSSID_EX records.
 */
#include <errno.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "stubs.h"

#define IOCTL_NDISUIO_OPEN_DEVICE 0x0012C800
#define IOCTL_NDISUIO_QUERY_OID_VALUE 0x0012C804
#define IOCTL_NDISUIO_QUERY_BINDING 0x0012C80C
#define IOCTL_NDISUIO_SET_OID_VALUE 0x0012C814

#define OID_802_11_BSSID 0x0D010101
#define OID_802_11_SSID 0x0D010102
#define OID_802_11_INFRASTRUCTURE_MODE 0x0D010108
#define OID_802_11_BSSID_LIST_SCAN 0x0D01011A
#define OID_802_11_RSSI 0x0D010206
#define OID_802_11_POWER_MODE 0x0D010216
#define OID_802_11_BSSID_LIST 0x0D010217

#define MAX_APS 64
#define RECORD_SIZE 116

struct access_point {
    unsigned char mac[6];
    char ssid[33];
    int rssi, channel, privacy;
    uint32_t mode;
    unsigned char rates[16];
};

struct oid_request {
    uint32_t oid;
    uint16_t *device_name;
    unsigned char data[4];
};

static struct {
    int loaded;
    char driver[64], description[128], ssid[33];
    uint32_t mode, power;
    struct access_point aps[MAX_APS];
    int count;
} adapter;

static int fail(int error)
{
    errno = error;
    return 0;
}

/* Reads the adapter file; the SSID, mode and power state are taken from it only the first time. */
static int load_adapter(void)
{
    const char *path = getenv("WIFIGRAPH_ADAPTER");
    char line[256], mode[16], rates[64], *rate;
    struct access_point *ap;
    unsigned int mac[6];
    int skip, i;
    FILE *file;

    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return fail(2);
    if (!adapter.loaded) {
        adapter.mode = 1;
        adapter.power = 0;
    }
    adapter.count = 0;
    while (fgets(line, sizeof(line), file) != NULL) {
        line[strcspn(line, "\r\n")] = '\0';
        ap = &adapter.aps[adapter.count];
        if (strncmp(line, "driver ", 7) == 0)
            snprintf(adapter.driver, sizeof(adapter.driver), "%s", line + 7);
        else if (strncmp(line, "description ", 12) == 0)
            snprintf(adapter.description, sizeof(adapter.description), "%s", line + 12);
        else if (strncmp(line, "ssid ", 5) == 0 && !adapter.loaded)
            snprintf(adapter.ssid, sizeof(adapter.ssid), "%s", line + 5);
        else if (adapter.count < MAX_APS && sscanf(line, "ap %x-%x-%x-%x-%x-%x %d %d %d %15s %63s %n",
                     &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5], &ap->rssi, &ap->channel,
                     &ap->privacy, mode, rates, &skip) == 11) {
            for (i = 0; i < 6; i++)
                ap->mac[i] = (unsigned char) mac[i];
            snprintf(ap->ssid, sizeof(ap->ssid), "%s", line + skip);
            ap->mode = strcmp(mode, "adhoc") == 0 ? 0 : strcmp(mode, "auto") == 0 ? 2 : 1;
            memset(ap->rates, 0, sizeof(ap->rates));
            for (i = 0, rate = strtok(rates, ","); rate != NULL && i < 16; rate = strtok(NULL, ","))
                ap->rates[i++] = (unsigned char) (atof(rate) * 2 + 0.5);
            adapter.count++;
        }
    }
    fclose(file);
    adapter.loaded = 1;
    return 1;
}

int ndisuio_open(struct handle *handle)
{
    if (!load_adapter())
        return 0;
    memset(handle, 0, sizeof(*handle));
    handle->kind = KIND_ADAPTER;
    return 1;
}

static void put32(unsigned char *p, uint32_t value)
{
    memcpy(p, &value, 4);
}

/* The access point the adapter is on: the first one carrying its SSID. */
static struct access_point *associated(void)
{
    int i;
    for (i = 0; i < adapter.count; i++)
        if (strcmp(adapter.aps[i].ssid, adapter.ssid) == 0)
            return &adapter.aps[i];
    return NULL;
}

static uint32_t network_type(const struct access_point *ap)
{
    int i;
    if (ap->channel > 14)
        return 2; /* Ndis802_11OFDM5 */
    for (i = 0; i < 16; i++)
        if (ap->rates[i] != 2 && ap->rates[i] != 4 && ap->rates[i] != 11 && ap->rates[i] != 22 && ap->rates[i] != 0)
            return 3; /* Ndis802_11OFDM24 */
    return 1; /* Ndis802_11DS */
}

static void write_record(unsigned char *r, const struct access_point *ap)
{
    uint32_t mhz = ap->channel == 14 ? 2484 : ap->channel <= 13 ? 2407 + 5 * ap->channel : 5000 + 5 * ap->channel;
    size_t length = strlen(ap->ssid);

    memset(r, 0, RECORD_SIZE);
    put32(r, RECORD_SIZE);
    memcpy(r + 4, ap->mac, 6);
    put32(r + 12, (uint32_t) length);
    memcpy(r + 16, ap->ssid, length);
    put32(r + 48, (uint32_t) ap->privacy);
    put32(r + 52, (uint32_t) ap->rssi);
    put32(r + 56, network_type(ap));
    put32(r + 60, 32);          /* NDIS_802_11_CONFIGURATION.Length */
    put32(r + 64, 100);         /* BeaconPeriod, in 1024 us units */
    put32(r + 72, mhz * 1000);  /* DSConfig, in kHz */
    put32(r + 76, 16);          /* FHConfig.Length */
    put32(r + 92, ap->mode);
    memcpy(r + 96, ap->rates, 16);
}

static int query(const struct oid_request *request, struct oid_request *reply, int size, int *returned)
{
    const size_t header = offsetof(struct oid_request, data);
    unsigned char value[4 + MAX_APS * RECORD_SIZE];
    struct access_point *ap = associated();
    size_t length;
    int i;

    switch (request->oid) {
    case OID_802_11_BSSID:
        if (ap == NULL)
            return fail(31);
        memcpy(value, ap->mac, length = 6);
        break;
    case OID_802_11_SSID:
        memset(value, 0, length = 36);
        put32(value, (uint32_t) strlen(adapter.ssid));
        memcpy(value + 4, adapter.ssid, strlen(adapter.ssid));
        break;
    case OID_802_11_INFRASTRUCTURE_MODE:
        put32(value, adapter.mode);
        length = 4;
        break;
    case OID_802_11_POWER_MODE:
        put32(value, adapter.power);
        length = 4;
        break;
    case OID_802_11_RSSI:
        if (ap == NULL)
            return fail(31);
        put32(value, (uint32_t) ap->rssi);
        length = 4;
        break;
    case OID_802_11_BSSID_LIST:
        put32(value, (uint32_t) adapter.count);
        for (i = 0; i < adapter.count; i++)
            write_record(value + 4 + i * RECORD_SIZE, &adapter.aps[i]);
        length = 4 + (size_t) adapter.count * RECORD_SIZE;
        break;
    default:
        return fail(50);
    }
    *returned = (int) (header + length);
    if ((size_t) size < header + length)
        return fail(122);
    memcpy(reply->data, value, length);
    return 1;
}

static int set(const struct oid_request *request, int size)
{
    uint32_t value;

    switch (request->oid) {
    case OID_802_11_SSID:
        memcpy(&value, request->data, 4);
        if (value > 32)
            return fail(87);
        memcpy(adapter.ssid, request->data + 4, value);
        adapter.ssid[value] = '\0';
        return 1;
    case OID_802_11_INFRASTRUCTURE_MODE:
    case OID_802_11_POWER_MODE:
        memcpy(&value, request->data, 4);
        *(request->oid == OID_802_11_POWER_MODE ? &adapter.power : &adapter.mode) = value;
        return 1;
    case OID_802_11_BSSID_LIST_SCAN:
        return load_adapter();
    default:
        return fail(50);
    }
}

/* Copies an ASCII string into UTF-16 with its terminating null; returns the byte count. */
static uint32_t put_wide(unsigned char *out, const char *text)
{
    size_t i, length = strlen(text);
    for (i = 0; i <= length; i++) {
        out[i * 2] = (unsigned char) text[i];
        out[i * 2 + 1] = 0;
    }
    return (uint32_t) (length + 1) * 2;
}

static int query_binding(const uint32_t *in, unsigned char *out, int size, int *returned)
{
    uint32_t name = (uint32_t) (strlen(adapter.driver) + 1) * 2;
    uint32_t description = (uint32_t) (strlen(adapter.description) + 1) * 2;

    if (*in != 0)
        return fail(259); /* ERROR_NO_MORE_ITEMS */
    *returned = (int) (20 + name + description);
    if (size < *returned)
        return fail(122);
    put32(out, 0);
    put32(out + 4, 20);
    put32(out + 8, put_wide(out + 20, adapter.driver));
    put32(out + 12, 20 + name);
    put32(out + 16, put_wide(out + 20 + name, adapter.description));
    return 1;
}

int DeviceIoControl(void *h, uint32_t code, void *in, int inSize, void *out, int outSize, int *returned, void *overlapped)
{
    struct handle *handle = get_handle(h);
    unsigned char name[128];

    if (returned != NULL)
        *returned = 0;
    if (handle == NULL)
        return 0;
    if (handle->kind != KIND_ADAPTER)
        return fail(6);
    switch (code) {
    case IOCTL_NDISUIO_QUERY_BINDING:
        return query_binding(in, out, outSize, returned);
    case IOCTL_NDISUIO_OPEN_DEVICE:
        if ((size_t) inSize > sizeof(name) || (size_t) inSize < put_wide(name, adapter.driver)
            || memcmp(in, name, put_wide(name, adapter.driver)) != 0)
            return fail(2);
        handle->opened = 1;
        return 1;
    case IOCTL_NDISUIO_QUERY_OID_VALUE:
        if (!handle->opened)
            return fail(87);
        return query(in, out, outSize, returned);
    case IOCTL_NDISUIO_SET_OID_VALUE:
        if (!handle->opened)
            return fail(87);
        return set(in, inSize);
    default:
        return fail(50);
    }
}
