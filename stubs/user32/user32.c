/*
 * A plain stand-in for the Win32 calls that MessageBox2 makes while it shows a message box:
 * GetCurrentThreadId (kernel32) and SetWindowsHookEx, UnhookWindowsHookEx, CallNextHookEx and
 * EnumThreadWindows (user32). Built as libuser32.so with soname libuser32.so and LD_PRELOADed,
 * it serves both: Mono maps kernel32.dll to the process itself and looks user32.dll up as
 * libuser32.so. There are no Win32 windows here, so it installs no hook and finds no window;
 * Mono's own MessageBox shows the text and the buttons. The custom button text, the countdown in
 * the default button and the auto-close of the box are Win32 work that it does not do.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

int GetCurrentThreadId(void)
{
	return (int)syscall(SYS_gettid);
}

/* A handle of its own for each call, so that each box's hook can be told apart and unhooked. */
static intptr_t lastHook = 0;

intptr_t SetWindowsHookEx(int idHook, void *lpfn, intptr_t hInstance, int threadId)
{
	return __sync_add_and_fetch(&lastHook, 1);
}

int UnhookWindowsHookEx(intptr_t hHook)
{
	return 1;
}

intptr_t CallNextHookEx(intptr_t hHook, int nCode, intptr_t wParam, intptr_t lParam)
{
	return 0;
}

/* No thread has Win32 windows here: the callback is never called. */
int EnumThreadWindows(int dwThreadId, void *lpfn, intptr_t lParam)
{
	return 1;
}
