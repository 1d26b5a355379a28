/*
 * Stand-in for the Windows user32 DLL, which BrileRex's NativeMethods calls. Built by the build
 * into libuser32.so beside BrileRex.exe, where Mono finds it.
 *
 * RegisterWindowMessage gives one message id per name in the range Windows uses (0xC000-0xFFFF),
 * the same id for the same name. PostMessage answers that nothing was posted: this host has no
 * window messages between programs.
 */
#include <string.h>
#include <stdlib.h>

#define MAX_MESSAGES 256

static char *names[MAX_MESSAGES];
static int count;

int RegisterWindowMessage(const char *name)
{
	int i;

	if (name == NULL || name[0] == '\0')
		return 0;
	for (i = 0; i < count; i++)
		if (strcmp(names[i], name) == 0)
			return 0xC000 + i;
	if (count == MAX_MESSAGES)
		return 0;
	names[count] = strdup(name);
	return 0xC000 + count++;
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
	(void)hwnd;
	(void)msg;
	(void)wparam;
	(void)lparam;
	return 0;
}
