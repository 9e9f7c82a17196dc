/* Stand-in for ophelper.dll, the native helper whose DecrytoString hides a node password. This
 * stand-in hides nothing and decodes nothing: it passes the value through in the "a:b:c" form
 * WebHook reads (WebHook keeps the third field). .ci/run builds it as libophelper.dll.so. */
#include <string.h>

char *DecrytoString(const char *in, char *out)
{
    strcpy(out, "0:0:");
    strcat(out, in);
    return out;
}
