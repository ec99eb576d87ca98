/*
 * Stand-in for the part of Windows' user32.dll that the global hooks use, for Linux and Mono
 * (Mono finds it as libuser32.so for DllImport("user32.dll")). SetWindowsHookEx,
 * CallNextHookEx and UnhookWindowsHookEx keep a chain of WH_KEYBOARD_LL and WH_MOUSE_LL
 * procedures, newest first; keybd_event and mouse_event deliver a synthesized input to that
 * chain as Windows does. A procedure's non-zero answer swallows the input: the procedures
 * after it are not called.
 */
#include <stdint.h>
#include <stdlib.h>

#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14
#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define WM_SYSKEYDOWN 0x104
#define WM_SYSKEYUP 0x105
#define WM_MOUSEMOVE 0x200
#define KEYEVENTF_KEYUP 0x2
#define LLKHF_INJECTED 0x10
#define LLMHF_INJECTED 0x1
#define MOUSEEVENTF_MOVE 0x1
#define MOUSEEVENTF_ABSOLUTE 0x8000
#define VK_MENU 0x12
#define VK_LMENU 0xA4
#define VK_RMENU 0xA5

typedef intptr_t (*HOOKPROC)(int code, uintptr_t wParam, intptr_t lParam);

typedef struct Hook {
    int type;
    HOOKPROC proc;
    struct Hook *next;
} Hook;

typedef struct {
    uint32_t vkCode, scanCode, flags, time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

typedef struct {
    int32_t x, y;
    uint32_t mouseData, flags, time;
    uintptr_t dwExtraInfo;
} MSLLHOOKSTRUCT;

static Hook *chain;
static int altDown;
static int32_t cursorX, cursorY;
static uint32_t ticks;

/* Calls the first procedure of the given type from hook on; 0 when there is none. */
static intptr_t call_from(Hook *hook, int type, uintptr_t wParam, intptr_t lParam)
{
    for (; hook; hook = hook->next)
        if (hook->type == type)
            return hook->proc(0, wParam, lParam);
    return 0;
}

Hook *SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hMod, uint32_t threadId)
{
    if ((idHook != WH_KEYBOARD_LL && idHook != WH_MOUSE_LL) || !lpfn)
        return NULL;
    Hook *hook = malloc(sizeof(Hook));
    hook->type = idHook;
    hook->proc = lpfn;
    hook->next = chain;
    chain = hook;
    return hook;
}

int UnhookWindowsHookEx(Hook *hhk)
{
    for (Hook **at = &chain; *at; at = &(*at)->next)
        if (*at == hhk) {
            *at = hhk->next;
            free(hhk);
            return 1;
        }
    return 0;
}

intptr_t CallNextHookEx(Hook *hhk, int nCode, uintptr_t wParam, intptr_t lParam)
{
    for (Hook *hook = chain; hook; hook = hook->next)
        if (hook == hhk)
            return call_from(hook->next, hook->type, wParam, lParam);
    return 0;
}

void keybd_event(uint8_t bVk, uint8_t bScan, uint32_t dwFlags, uintptr_t dwExtraInfo)
{
    int isAlt = bVk == VK_MENU || bVk == VK_LMENU || bVk == VK_RMENU;
    int up = dwFlags & KEYEVENTF_KEYUP;
    uintptr_t message;
    if (!up) {
        altDown |= isAlt;
        message = altDown ? WM_SYSKEYDOWN : WM_KEYDOWN;
    } else {
        message = altDown && !isAlt ? WM_SYSKEYUP : WM_KEYUP;
        if (isAlt)
            altDown = 0;
    }
    KBDLLHOOKSTRUCT info = { bVk, bScan, LLKHF_INJECTED | (up ? 0x80 : 0) | (altDown ? 0x20 : 0), ++ticks, dwExtraInfo };
    call_from(chain, WH_KEYBOARD_LL, message, (intptr_t)&info);
}

void mouse_event(uint32_t dwFlags, uint32_t dx, uint32_t dy, uint32_t dwData, uintptr_t dwExtraInfo)
{
    /* MOUSEEVENTF_LEFTDOWN 0x2 to MIDDLEUP 0x40, in the order of WM_LBUTTONDOWN 0x201 to WM_MBUTTONUP 0x208 */
    static const uintptr_t buttons[][2] = { { 0x2, 0x201 }, { 0x4, 0x202 }, { 0x8, 0x204 }, { 0x10, 0x205 }, { 0x20, 0x207 }, { 0x40, 0x208 } };
    if (dwFlags & MOUSEEVENTF_MOVE) {
        cursorX = dwFlags & MOUSEEVENTF_ABSOLUTE ? (int32_t)dx : cursorX + (int32_t)dx;
        cursorY = dwFlags & MOUSEEVENTF_ABSOLUTE ? (int32_t)dy : cursorY + (int32_t)dy;
        MSLLHOOKSTRUCT info = { cursorX, cursorY, dwData, LLMHF_INJECTED, ++ticks, dwExtraInfo };
        call_from(chain, WH_MOUSE_LL, WM_MOUSEMOVE, (intptr_t)&info);
    }
    for (int i = 0; i < 6; i++)
        if (dwFlags & buttons[i][0]) {
            MSLLHOOKSTRUCT info = { cursorX, cursorY, dwData, LLMHF_INJECTED, ++ticks, dwExtraInfo };
            call_from(chain, WH_MOUSE_LL, buttons[i][1], (intptr_t)&info);
        }
}
