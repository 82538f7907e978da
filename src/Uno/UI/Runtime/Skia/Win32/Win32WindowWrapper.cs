using System.Collections.Concurrent;
using System.Windows.Automation.Provider;
using Microsoft.UI.Xaml;
using Uno.UI.Hosting;
using Uno.UI.Runtime.Skia.Win32.Accessibility;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Uno.UI.Runtime.Skia.Win32;

/// <summary>
/// The Win32 window that hosts a XamlRoot. Its window procedure hands UI Automation the root
/// provider when asked with WM_GETOBJECT.
/// </summary>
internal sealed class Win32WindowWrapper : IXamlRootHost
{
    private const string WindowClassName = "Win32WindowWrapper";

    // Held in a field so the delegate lives as long as the registered class.
    private static readonly WNDPROC _wndProc = WndProc;
    private static readonly ConcurrentDictionary<HWND, Win32WindowWrapper> _wrappers = new();

    private readonly XamlRoot _xamlRoot;

    static Win32WindowWrapper()
    {
        PInvoke.RegisterClassEx(new WNDCLASSEXW { lpfnWndProc = _wndProc, lpszClassName = WindowClassName });
    }

    /// <summary>
    /// Creates the window with its client area at (<paramref name="x"/>, <paramref name="y"/>) on
    /// screen, <paramref name="width"/> by <paramref name="height"/> pixels.
    /// </summary>
    internal Win32WindowWrapper(XamlRoot xamlRoot, int x, int y, int width, int height)
    {
        _xamlRoot = xamlRoot;
        var hwnd = PInvoke.CreateWindowEx(0, WindowClassName, string.Empty, 0, x, y, width, height);
        _wrappers[hwnd] = this;
        Hwnd = hwnd.Value;

        // Layout units become pixels at the window's DPI.
        xamlRoot.RasterizationScale = PInvoke.GetDpiForWindow(hwnd) / 96.0;
    }

    internal nint Hwnd { get; }

    public UIElement? RootElement => _xamlRoot.Content;

    private static LRESULT WndProc(HWND hwnd, uint msg, WPARAM wParam, LPARAM lParam)
    {
        if (msg == PInvoke.WM_GETOBJECT &&
            (int)lParam.Value == AutomationInteropProvider.RootObjectId &&
            _wrappers.TryGetValue(hwnd, out var wrapper))
        {
            var rootProvider = new Win32UiaRootProvider(wrapper, wrapper.RootElement);
            return new LRESULT(AutomationInteropProvider.ReturnRawElementProvider(hwnd.Value, (nint)wParam.Value, lParam.Value, rootProvider));
        }

        return PInvoke.DefWindowProc(hwnd, msg, wParam, lParam);
    }
}
