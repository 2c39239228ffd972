/* Stand-in for the system menu calls of user32.dll, built as libuser32.so. It keeps, per
   window, how many items its system menu holds, starting from the seven of the default
   system menu (Restore, Move, Size, Minimize, Maximize, separator, Close). */
#include <stdint.h>

#define MF_BYPOSITION 0x400
#define DEFAULT_ITEMS 7
#define MAX_MENUS 64

static struct { int hwnd; int items; } menus[MAX_MENUS];
static int menuCount;

/* The menu handle is the window's place in the table, plus one. */
intptr_t GetSystemMenu(int hwnd, int revert)
{
    int i;
    for (i = 0; i < menuCount && menus[i].hwnd != hwnd; i++)
        ;
    if (i == menuCount) {
        if (menuCount == MAX_MENUS)
            return 0;
        menus[menuCount].hwnd = hwnd;
        menus[menuCount++].items = DEFAULT_ITEMS;
    }
    if (revert) {
        menus[i].items = DEFAULT_ITEMS;
        return 0;
    }
    return i + 1;
}

intptr_t GetMenuItemCount(int menu)
{
    if (menu < 1 || menu > menuCount)
        return -1;
    return menus[menu - 1].items;
}

intptr_t RemoveMenu(int menu, int position, long flags)
{
    if (menu < 1 || menu > menuCount || !(flags & MF_BYPOSITION))
        return 0;
    if (position < 0 || position >= menus[menu - 1].items)
        return 0;
    menus[menu - 1].items--;
    return 1;
}

intptr_t DrawMenuBar(int hwnd)
{
    return 1;
}
