using System.Drawing;
using System.Runtime.Versioning;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using System.Windows.Automation.Provider;
using Windows.Win32;
using Rect = System.Windows.Rect;

namespace Uno.UI.Runtime.Skia.Win32.Accessibility;

/// <summary>
/// The UIA fragment root for a window: its children are the exposed elements under the host's
/// root element, and it answers focus and hit-test queries for the whole window.
/// </summary>
[SupportedOSPlatform("windows6.2")]
internal sealed class Win32UiaRootProvider : IRawElementProviderFragmentRoot
{
    private readonly Win32WindowWrapper _windowWrapper;
    private readonly UIElement? _root;

    internal Win32UiaRootProvider(Win32WindowWrapper windowWrapper, UIElement? root)
    {
        _windowWrapper = windowWrapper;
        _root = root;
    }

    ProviderOptions IRawElementProviderSimple.ProviderOptions => ProviderOptions.ServerSideProvider;

    // The window's host provider supplies the root's own properties and patterns.
    object? IRawElementProviderSimple.GetPatternProvider(int patternId) => null;

    object? IRawElementProviderSimple.GetPropertyValue(int propertyId) => null;

    IRawElementProviderSimple? IRawElementProviderSimple.HostRawElementProvider =>
        AutomationInteropProvider.HostProviderFromHandle(_windowWrapper.Hwnd);

    IRawElementProviderFragment? IRawElementProviderFragment.Navigate(NavigateDirection direction)
    {
        // The root is the top of the fragment: it has children but no parent or siblings.
        if (_root is null)
        {
            return null;
        }

        return direction switch
        {
            NavigateDirection.FirstChild => Win32UiaPatternAdapters.OnUiThread(_root, () => Win32UiaElementProvider.GetFirstChild(_root, _windowWrapper)),
            NavigateDirection.LastChild => Win32UiaPatternAdapters.OnUiThread(_root, () => Win32UiaElementProvider.GetLastChild(_root, _windowWrapper)),
            _ => null
        };
    }

    // A root with a host provider takes its runtime id from the window.
    int[]? IRawElementProviderFragment.GetRuntimeId() => null;

    // The client area in screen coordinates.
    Rect IRawElementProviderFragment.BoundingRectangle
    {
        get
        {
            var hwnd = (Windows.Win32.Foundation.HWND)_windowWrapper.Hwnd;
            var origin = new Point(0, 0);
            PInvoke.ClientToScreen(hwnd, ref origin);
            PInvoke.GetClientRect(hwnd, out var clientRect);
            return new Rect(origin.X, origin.Y, clientRect.right, clientRect.bottom);
        }
    }

    IRawElementProviderFragmentRoot? IRawElementProviderFragment.FragmentRoot => this;

    IRawElementProviderSimple[]? IRawElementProviderFragment.GetEmbeddedFragmentRoots() => null;

    // Focusing the window itself is the host's business.
    void IRawElementProviderFragment.SetFocus()
    {
    }

    IRawElementProviderFragment? IRawElementProviderFragmentRoot.ElementProviderFromPoint(double x, double y)
    {
        IRawElementProviderFragment hit = this;
        if (!hit.BoundingRectangle.Contains(x, y))
        {
            return null;
        }

        // Goes into the first child whose bounds hold the point until no child does.
        var child = hit.Navigate(NavigateDirection.FirstChild);
        while (child is not null)
        {
            if (child.BoundingRectangle.Contains(x, y))
            {
                hit = child;
                child = child.Navigate(NavigateDirection.FirstChild);
            }
            else
            {
                child = child.Navigate(NavigateDirection.NextSibling);
            }
        }

        return hit;
    }

    IRawElementProviderFragment? IRawElementProviderFragmentRoot.GetFocus()
    {
        if (_root is null)
        {
            return null;
        }

        // Only a focused element that this window exposes is reported.
        return Win32UiaPatternAdapters.OnUiThread(_root, () =>
            _root.XamlRoot is { } xamlRoot &&
            FocusManager.GetFocusedElement(xamlRoot) is UIElement focused &&
            Win32UiaElementProvider.IsInTree(focused, _root) &&
            Win32UiaElementProvider.ChildIsAcceptable(focused)
                ? new Win32UiaElementProvider(_windowWrapper, focused)
                : null);
    }
}
