/* Stand-in for the Windows wininet.dll call that EldaBex makes (see README): InternetQueryOption
   with INTERNET_OPTION_PROXY. The first call reports the size needed; the second fills
   INTERNET_PROXY_INFO: a named proxy from the http_proxy environment variable when it is set,
   else a direct connection. Built by gcc into libwininet.dll.so. */
#include <stdint.h>
#include <stdlib.h>

#define INTERNET_OPTION_PROXY 38
#define INTERNET_OPEN_TYPE_DIRECT 1
#define INTERNET_OPEN_TYPE_PROXY 3

typedef struct { int access_type; const char *proxy; const char *proxy_bypass; } proxy_info;

int InternetQueryOption(intptr_t internet, unsigned int option, void *buffer, int *length)
{
    if (option != INTERNET_OPTION_PROXY || !length) return 0;
    if (!buffer || *length < (int)sizeof(proxy_info)) { *length = sizeof(proxy_info); return 0; }
    proxy_info *info = buffer;
    const char *proxy = getenv("http_proxy");
    info->access_type = proxy && *proxy ? INTERNET_OPEN_TYPE_PROXY : INTERNET_OPEN_TYPE_DIRECT;
    info->proxy = proxy && *proxy ? proxy : NULL;
    info->proxy_bypass = NULL;
    *length = sizeof(proxy_info);
    return 1;
}
int InternetQueryOptionA(intptr_t i, unsigned int o, void *b, int *l) { return InternetQueryOption(i, o, b, l); }
int InternetQueryOptionW(intptr_t i, unsigned int o, void *b, int *l) { return InternetQueryOption(i, o, b, l); }
