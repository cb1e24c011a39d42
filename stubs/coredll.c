/*
 * Stand-in for Windows CE's coredll.dll (built as libcoredll.so and libCoredll.so).
 * It does the device's work on this machine for the entry points the program calls:
 * screen metrics, sounds, local heap, error texts, serial ports and the NDISUIO
 * driver (ndisuio.c).  Failures set errno to the Win32 error code, which Mono hands
 * back through Marshal.GetLastWin32Error.
 *
 * Settings (environment variables):
 *   WIFIGRAPH_SCREEN_WIDTH, WIFIGRAPH_SCREEN_HEIGHT  screen size (default 240 x 320)
 *   WIFIGRAPH_COM<n>   file, FIFO or pseudo-terminal behind the serial port "COM<n>:"
 *   WIFIGRAPH_ADAPTER  text file describing the Wi-Fi adapter (see ndisuio.c)
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include "stubs.h"

int GetSystemMetrics(int index)
{
    const char *value = getenv(index == 0 ? "WIFIGRAPH_SCREEN_WIDTH" : "WIFIGRAPH_SCREEN_HEIGHT");
    if (index > 1)
        return 0;
    if (value != NULL && atoi(value) > 0)
        return atoi(value);
    return index == 0 ? 240 : 320;
}

/* There is no sound device: every sound "plays" at once. */
int PlaySound(const char *sound, void *module, uint32_t flags)
{
    return 1;
}

/* Local heap: each block keeps its size in front of it, so LocalReAlloc can zero what it adds. */
#define LMEM_ZEROINIT 0x40

void *LocalAlloc(uint32_t flags, uint32_t size)
{
    size_t *block = (flags & LMEM_ZEROINIT) ? calloc(1, sizeof(size_t) + size) : malloc(sizeof(size_t) + size);
    if (block == NULL) {
        errno = 8; /* ERROR_NOT_ENOUGH_MEMORY */
        return NULL;
    }
    *block = size;
    return block + 1;
}

void *LocalReAlloc(void *memory, uint32_t size, uint32_t flags)
{
    size_t *block = (size_t *) memory - 1;
    size_t old = *block;
    block = realloc(block, sizeof(size_t) + size);
    if (block == NULL) {
        errno = 8;
        return NULL;
    }
    if ((flags & LMEM_ZEROINIT) && size > old)
        memset((char *) (block + 1) + old, 0, size - old);
    *block = size;
    return block + 1;
}

void *LocalFree(void *memory)
{
    if (memory != NULL)
        free((size_t *) memory - 1);
    return NULL;
}

static const struct { uint32_t code; const char *text; } messages[] = {
    { 2, "The system cannot find the file specified." },
    { 5, "Access is denied." },
    { 6, "The handle is invalid." },
    { 8, "Not enough storage is available to process this command." },
    { 31, "A device attached to the system is not functioning." },
    { 50, "The request is not supported." },
    { 87, "The parameter is incorrect." },
    { 122, "The data area passed to a system call is too small." },
    { 234, "More data is available." },
    { 259, "No more data is available." },
    { 1248, "No more local devices." },
};

#define FORMAT_MESSAGE_ALLOCATE_BUFFER 0x100

/* Writes the UTF-16 text of a Win32 error code, into a new local block or the caller's buffer. */
uint32_t FormatMessage(uint32_t flags, void *source, uint32_t id, uint32_t language, void **buffer, uint32_t size, void *arguments)
{
    const char *text = NULL;
    uint16_t *out;
    uint32_t i, length;

    for (i = 0; i < sizeof(messages) / sizeof(messages[0]); i++)
        if (messages[i].code == id)
            text = messages[i].text;
    if (text == NULL) {
        errno = 317; /* ERROR_MR_MID_NOT_FOUND */
        return 0;
    }
    length = (uint32_t) strlen(text);
    if (flags & FORMAT_MESSAGE_ALLOCATE_BUFFER) {
        out = LocalAlloc(0, (length + 1) * 2);
        if (out == NULL)
            return 0;
        *buffer = out;
    } else {
        if (size < length + 1) {
            errno = 122;
            return 0;
        }
        out = (uint16_t *) buffer;
    }
    for (i = 0; i <= length; i++)
        out[i] = (uint8_t) text[i];
    return length;
}

int KernelIoControl(uint32_t code, void *in, int inSize, void *out, int outSize, int *returned)
{
    errno = 50; /* ERROR_NOT_SUPPORTED */
    return 0;
}

static void *capture;

void *GetCapture(void)
{
    return capture;
}

void *SetCapture(void *window)
{
    void *previous = capture;
    capture = window;
    return previous;
}

/* Handles: serial ports and the NDISUIO adapter share one table; a handle is its index plus one. */
struct handle handles[MAX_HANDLES];

struct handle *get_handle(void *h)
{
    intptr_t index = (intptr_t) h - 1;
    if (index < 0 || index >= MAX_HANDLES || !handles[index].used) {
        errno = 6; /* ERROR_INVALID_HANDLE */
        return NULL;
    }
    return &handles[index];
}

static int win32_error(int error)
{
    switch (error) {
    case ENOENT: return 2;
    case EACCES: case EPERM: return 5;
    case EBUSY: return 170;
    default: return 31;
    }
}

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template)
{
    char variable[32];
    const char *path;
    int i, port, fd;

    for (i = 0; i < MAX_HANDLES && handles[i].used; i++)
        ;
    if (i == MAX_HANDLES) {
        errno = 4; /* ERROR_TOO_MANY_OPEN_FILES */
        return INVALID_HANDLE_VALUE;
    }
    if (strcmp(name, "UIO1:") == 0) {
        if (ndisuio_open(&handles[i]) == 0)
            return INVALID_HANDLE_VALUE;
        handles[i].used = 1;
        return (void *) (intptr_t) (i + 1);
    }
    if (sscanf(name, "COM%d:", &port) != 1) {
        errno = 2;
        return INVALID_HANDLE_VALUE;
    }
    snprintf(variable, sizeof(variable), "WIFIGRAPH_COM%d", port);
    path = getenv(variable);
    if (path == NULL || path[0] == '\0') {
        errno = 2; /* ERROR_FILE_NOT_FOUND: no such port */
        return INVALID_HANDLE_VALUE;
    }
    fd = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
    if (fd < 0) {
        errno = win32_error(errno);
        return INVALID_HANDLE_VALUE;
    }
    memset(&handles[i], 0, sizeof(handles[i]));
    handles[i].used = 1;
    handles[i].kind = KIND_SERIAL;
    handles[i].fd = fd;
    /* DCB: its length, 9600 baud, binary mode, 8 data bits. */
    handles[i].dcb[0] = sizeof(handles[i].dcb);
    handles[i].dcb[4] = 9600 & 0xff;
    handles[i].dcb[5] = 9600 >> 8;
    handles[i].dcb[8] = 1;
    handles[i].dcb[18] = 8;
    return (void *) (intptr_t) (i + 1);
}

int CloseHandle(void *h)
{
    struct handle *handle = get_handle(h);
    if (handle == NULL)
        return 0;
    if (handle->kind == KIND_SERIAL)
        close(handle->fd);
    handle->used = 0;
    return 1;
}

/* A read waits as the COMMTIMEOUTS ask; MAXDWORD, 0, 0 returns at once with what is there. */
int ReadFile(void *h, void *buffer, int count, int *done, void *overlapped)
{
    struct handle *handle = get_handle(h);
    uint32_t *timeouts;
    struct pollfd poller;
    int timeout;
    ssize_t n;

    *done = 0;
    if (handle == NULL || handle->kind != KIND_SERIAL)
        return handle == NULL ? 0 : (errno = 6, 0);
    timeouts = (uint32_t *) handle->timeouts;
    if (timeouts[0] == 0xffffffffu && timeouts[1] == 0 && timeouts[2] == 0)
        timeout = 0;
    else if (timeouts[1] == 0 && timeouts[2] == 0)
        timeout = -1;
    else
        timeout = (int) (timeouts[1] * (uint32_t) count + timeouts[2]);
    poller.fd = handle->fd;
    poller.events = POLLIN;
    if (poll(&poller, 1, timeout) <= 0)
        return 1;
    n = read(handle->fd, buffer, count);
    if (n < 0) {
        if (errno == EAGAIN || errno == EIO)
            return 1;
        errno = win32_error(errno);
        return 0;
    }
    *done = (int) n;
    return 1;
}

int WriteFile(void *h, const void *buffer, int count, int *written, void *overlapped)
{
    struct handle *handle = get_handle(h);
    ssize_t n;

    *written = 0;
    if (handle == NULL || handle->kind != KIND_SERIAL)
        return handle == NULL ? 0 : (errno = 6, 0);
    n = write(handle->fd, buffer, count);
    if (n < 0) {
        if (errno == EAGAIN)
            return 1;
        errno = win32_error(errno);
        return 0;
    }
    *written = (int) n;
    return 1;
}

static int copy_state(void *h, void *out, const void *in, int timeouts)
{
    struct handle *handle = get_handle(h);
    unsigned char *state;
    size_t size;

    if (handle == NULL || handle->kind != KIND_SERIAL)
        return handle == NULL ? 0 : (errno = 6, 0);
    state = timeouts ? handle->timeouts : handle->dcb;
    size = timeouts ? sizeof(handle->timeouts) : sizeof(handle->dcb);
    if (out != NULL)
        memcpy(out, state, size);
    else
        memcpy(state, in, size);
    return 1;
}

int GetCommState(void *h, void *dcb) { return copy_state(h, dcb, NULL, 0); }
int SetCommState(void *h, const void *dcb) { return copy_state(h, NULL, dcb, 0); }
int GetCommTimeouts(void *h, void *timeouts) { return copy_state(h, timeouts, NULL, 1); }
int SetCommTimeouts(void *h, const void *timeouts) { return copy_state(h, NULL, timeouts, 1); }

extern char **environ;

/* Lists the configured ports as a UTF-16 multi-string: "COM1:\0COM4:\0\0". Returns an error code. */
uint32_t EnumDevices(uint16_t *list, int *length)
{
    char names[1024] = "";
    size_t used = 0, i;
    int port, needed;
    char **variable;

    for (variable = environ; *variable != NULL; variable++)
        if (sscanf(*variable, "WIFIGRAPH_COM%d=", &port) == 1 && strchr(*variable, '=')[1] != '\0'
            && used + 16 < sizeof(names))
            used += sprintf(names + used, "COM%d:", port) + 1;
    if (used == 0)
        return 1248; /* ERROR_NO_MORE_DEVICES */
    needed = (int) (used + 1) * 2;
    if (*length < needed) {
        *length = needed;
        return 122; /* ERROR_INSUFFICIENT_BUFFER */
    }
    for (i = 0; i <= used; i++)
        list[i] = (uint8_t) names[i];
    *length = needed;
    return 0;
}
