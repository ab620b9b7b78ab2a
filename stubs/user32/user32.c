/*
 * Stand-in for the Windows window calls (user32.dll) that the program makes, built by gcc into
 * libuser32.so beside the program. There is no Windows desktop here: the desktop is one fixed
 * handle, and bringing a window to the front or posting a message to it is accepted and does
 * nothing more.
 */
static int desktop;

void *GetDesktopWindow(void)
{
	return &desktop;
}

int SetForegroundWindow(void *window)
{
	return window != 0;
}

int PostMessageA(void *window, unsigned int message, unsigned int wparam, int lparam)
{
	return 1;
}
