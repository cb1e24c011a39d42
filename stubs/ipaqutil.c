/* Stand-in for the iPAQ's ipaqutil.dll (built as libipaqutil.so): it keeps the Wi-Fi radio
   state that the program sets, and reports the model that WIFIGRAPH_IPAQ_MODEL names
   (default "HP iPAQ hx2750"). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static uint32_t radio;

int iPAQSetWLANRadio(uint32_t *state)
{
    radio = *state;
    return 1;
}

int iPAQGetWLANRadioStatus(uint32_t *state)
{
    *state = radio;
    return 1;
}

/* Writes the model as UTF-16 into the caller's 40-byte buffer. */
int iPAQGetModelID(uint16_t *model)
{
    const char *name = getenv("WIFIGRAPH_IPAQ_MODEL");
    size_t i, length;

    if (name == NULL)
        name = "HP iPAQ hx2750";
    length = strlen(name) < 19 ? strlen(name) : 19;
    for (i = 0; i < length; i++)
        model[i] = (uint8_t) name[i];
    model[length] = 0;
    return 1;
}
