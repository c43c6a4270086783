/*
 * Stand-in for WinINet (wininet.dll), which Linux lacks. FormDoor2 and FormCP call
 * InternetSetOption to reset the process proxy before the embedded browser navigates;
 * Mono's browser uses no WinINet settings, so the call is accepted and does nothing.
 * Built as libwininet.so beside the exe, where [DllImport("wininet.dll")] finds it.
 */
int InternetSetOption(void *hInternet, int dwOption, void *lpBuffer, int dwBufferLength)
{
    (void)hInternet; (void)dwOption; (void)lpBuffer; (void)dwBufferLength;
    return 1;
}
