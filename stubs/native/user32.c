/*
 * Stand-in for the Windows user32 hot-key calls RegisterHotKey and UnregisterHotKey,
 * for running the code under Mono on Linux, where [DllImport("user32.dll")] loads this
 * file (built as libuser32.so) from beside the exe. No key is actually grabbed: it keeps
 * the table of registrations so that the calls succeed and fail as they do on Windows.
 * Returns a 4-byte BOOL (1/0), which is how C# bool is marshalled.
 */
#include <stdint.h>

#define MAX_HOTKEYS 256

static struct { intptr_t hwnd; int id; unsigned mods, vk; int used; } table[MAX_HOTKEYS];

/* MOD_NOREPEAT (0x4000) does not make a different hot key */
#define KEYMODS(m) ((unsigned)(m) & 0x000F)

int RegisterHotKey(void *hWnd, int id, unsigned fsModifiers, unsigned vk)
{
    int i, free_slot = -1;
    for (i = 0; i < MAX_HOTKEYS; i++) {
        if (!table[i].used) { if (free_slot < 0) free_slot = i; continue; }
        if (table[i].hwnd == (intptr_t)hWnd && table[i].id == id) return 0;
        if (table[i].vk == vk && table[i].mods == KEYMODS(fsModifiers)) return 0;
    }
    if (free_slot < 0) return 0;
    table[free_slot].hwnd = (intptr_t)hWnd;
    table[free_slot].id = id;
    table[free_slot].mods = KEYMODS(fsModifiers);
    table[free_slot].vk = vk;
    table[free_slot].used = 1;
    return 1;
}

int UnregisterHotKey(void *hWnd, int id)
{
    for (int i = 0; i < MAX_HOTKEYS; i++)
        if (table[i].used && table[i].hwnd == (intptr_t)hWnd && table[i].id == id) {
            table[i].used = 0;
            return 1;
        }
    return 0;
}
