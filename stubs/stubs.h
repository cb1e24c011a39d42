/* Shared declarations of the Windows CE stand-in (see coredll.c). */
#include <stdint.h>

#define INVALID_HANDLE_VALUE ((void *) (intptr_t) -1)
#define MAX_HANDLES 64
#define KIND_SERIAL 1
#define KIND_ADAPTER 2

struct handle {
    int used;
    int kind;
    int fd;                      /* serial port */
    unsigned char dcb[28];       /* serial port: the DCB last set */
    unsigned char timeouts[20];  /* serial port: the COMMTIMEOUTS last set */
    int opened;                  /* adapter: IOCTL_NDISUIO_OPEN_DEVICE done */
};

void *LocalAlloc(uint32_t flags, uint32_t size);
struct handle *get_handle(void *h);
int ndisuio_open(struct handle *handle);
