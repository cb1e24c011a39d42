/* Stand-in for Windows CE's aygshell.dll (built as libaygshell.so): there is no shell
   task bar here, so a full-screen request always succeeds. */
#include <stdint.h>

int SHFullScreen(void *window, uint32_t state)
{
    return 1;
}
