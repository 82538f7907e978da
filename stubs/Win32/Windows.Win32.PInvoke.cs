// Stand-in for the Win32 API in the shape of CsWin32's PInvoke class: DPI awareness as process
// state and a table of windows, each with its class's window procedure. A window's position and
// size are those of its client area; there is no frame.
using System.Collections.Concurrent;
using System.Drawing;
using Windows.Win32.Foundation;
using Windows.Win32.UI.HiDpi;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32;

public static class PInvoke
{
    public const uint WM_GETOBJECT = 0x003D;

    private static readonly ConcurrentDictionary<string, WNDPROC> _classes = new();
    private static readonly ConcurrentDictionary<HWND, Window> _windows = new();
    private static DPI_AWARENESS_CONTEXT? _awareness;
    private static int _lastHandle;

    /// <summary>The display's DPI: a setting of this stand-in, where Windows asks the monitor.</summary>
    public static uint DisplayDpi { get; set; } = 96;

    public static bool SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT value)
    {
        // As in Win32, awareness is set once, and only before the process has a window.
        if (_awareness is not null || !_windows.IsEmpty)
        {
            return false;
        }

        _awareness = value;
        return true;
    }

    /// <summary>Only a per-monitor-aware process sees the display's DPI; others are scaled from 96.</summary>
    public static uint GetDpiForWindow(HWND hwnd) =>
        !_windows.ContainsKey(hwnd) ? 0
        : _awareness == DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 ? DisplayDpi
        : 96;

    public static ushort RegisterClassEx(in WNDCLASSEXW param0) =>
        _classes.TryAdd(param0.lpszClassName, param0.lpfnWndProc) ? (ushort)_classes.Count : (ushort)0;

    public static HWND CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight)
    {
        if (!_classes.TryGetValue(lpClassName, out var wndProc))
        {
            return default;
        }

        var hwnd = (HWND)System.Threading.Interlocked.Increment(ref _lastHandle);
        _windows[hwnd] = new Window(wndProc, new Rectangle(X, Y, nWidth, nHeight));
        return hwnd;
    }

    public static LRESULT SendMessage(HWND hWnd, uint Msg, WPARAM wParam, LPARAM lParam) =>
        _windows.TryGetValue(hWnd, out var window) ? window.WndProc(hWnd, Msg, wParam, lParam) : default;

    public static LRESULT DefWindowProc(HWND hWnd, uint Msg, WPARAM wParam, LPARAM lParam) => default;

    public static bool ClientToScreen(HWND hWnd, ref Point lpPoint)
    {
        if (!_windows.TryGetValue(hWnd, out var window))
        {
            return false;
        }

        lpPoint.Offset(window.Client.Location);
        return true;
    }

    public static bool GetClientRect(HWND hWnd, out RECT lpRect)
    {
        lpRect = default;
        if (!_windows.TryGetValue(hWnd, out var window))
        {
            return false;
        }

        lpRect.right = window.Client.Width;
        lpRect.bottom = window.Client.Height;
        return true;
    }

    private sealed record Window(WNDPROC WndProc, Rectangle Client);
}
