/* Stand-in for the Windows user32.dll calls that EldaBex makes, which Mono lacks (see README).
   There is no Windows message queue here: the calls succeed and deliver nothing. Built by gcc into
   libuser32.dll.so beside each program that loads EldaBex. Mono probes the plain name and the
   A/W-suffixed one, so both are exported. */
#include <stdint.h>
#include <string.h>
#include <stdlib.h>

static char *names[256];
static int count;

/* The same id (0xC000 and up) for the same name, a new id for a new name. */
unsigned int RegisterWindowMessage(const char *name)
{
    if (!name) return 0;
    for (int i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0) return 0xC000 + i;
    if (count == 256) return 0;
    names[count] = strdup(name);
    return 0xC000 + count++;
}
unsigned int RegisterWindowMessageA(const char *name) { return RegisterWindowMessage(name); }
unsigned int RegisterWindowMessageW(const char *name) { return RegisterWindowMessage(name); }

static int system_menu;
intptr_t GetSystemMenu(intptr_t hwnd, int revert) { return (intptr_t)&system_menu; }

int InsertMenu(intptr_t menu, int position, int flags, int id, const char *text) { return 1; }
int InsertMenuA(intptr_t menu, int position, int flags, int id, const char *text) { return 1; }
int InsertMenuW(intptr_t menu, int position, int flags, int id, const char *text) { return 1; }

/* The last message SendMessage or PostMessage was asked to deliver, for a test to read. */
static intptr_t last_hwnd;
static unsigned int last_msg;
unsigned int StandInLastMessage(intptr_t *hwnd) { if (hwnd) *hwnd = last_hwnd; return last_msg; }

intptr_t SendMessage(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { last_hwnd = hwnd; last_msg = msg; return 0; }
intptr_t SendMessageA(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { return SendMessage(hwnd, msg, wparam, lparam); }
intptr_t SendMessageW(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { return SendMessage(hwnd, msg, wparam, lparam); }

int PostMessage(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { last_hwnd = hwnd; last_msg = msg; return 1; }
int PostMessageA(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { return PostMessage(hwnd, msg, wparam, lparam); }
int PostMessageW(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { return PostMessage(hwnd, msg, wparam, lparam); }

intptr_t SetParent(intptr_t child, intptr_t parent) { return parent; }
int ShowWindow(intptr_t hwnd, int command) { return 1; }
