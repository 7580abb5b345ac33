/* Stand-in for Windows' user32.dll outside Windows: the two calls AdminPanel makes to drag its
   borderless window. Mono has no window manager hooks for them, so they do nothing. */
int ReleaseCapture(void) { return 1; }

int SendMessage(void *hWnd, int msg, int wParam, int lParam) { return 0; }
