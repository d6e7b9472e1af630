/*
 * Stand-in for Windows: the two Win32 entry points that SolleRel calls, built into
 * libshlwapi.so and libkernel32.so so that Mono's DllImport finds them on Linux.
 * The answers come from environment variables instead of the running system.
 */
#include <stdlib.h>
#include <string.h>

#define OS_ANYSERVER 29

/* shlwapi.dll, ordinal 437; the Makefile renames the symbol to "#437". */
int IsOS(int os)
{
    const char *server = getenv("WINDOWS_SERVER");

    return os == OS_ANYSERVER && server != NULL && strcmp(server, "1") == 0;
}

/* kernel32: the LANGID of the system default UI language, given in decimal. */
unsigned short GetSystemDefaultUILanguage(void)
{
    const char *language = getenv("WINDOWS_UI_LANGUAGE");

    return language != NULL ? (unsigned short)atoi(language) : 0;
}
