// Stand-in for the Win32 window class types in the shape that CsWin32 generates them.
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging;

public delegate LRESULT WNDPROC(HWND hWnd, uint msg, WPARAM wParam, LPARAM lParam);

public struct WNDCLASSEXW
{
    public WNDPROC lpfnWndProc;
    public string lpszClassName;
}
