// Stand-in for the Windows UI Automation provider API (UIAutomationProvider), which Mono does not
// ship: the provider interfaces, the nine pattern interfaces and the calls a window procedure makes.
using System.Runtime.InteropServices;

namespace System.Windows.Automation.Provider;

public enum ProviderOptions { ClientSideProvider = 1, ServerSideProvider = 2 }

public enum NavigateDirection { Parent, NextSibling, PreviousSibling, FirstChild, LastChild }

public interface IRawElementProviderSimple
{
    ProviderOptions ProviderOptions { get; }
    object? GetPatternProvider(int patternId);
    object? GetPropertyValue(int propertyId);
    IRawElementProviderSimple? HostRawElementProvider { get; }
}

public interface IRawElementProviderFragment : IRawElementProviderSimple
{
    IRawElementProviderFragment? Navigate(NavigateDirection direction);
    int[]? GetRuntimeId();
    Rect BoundingRectangle { get; }
    IRawElementProviderSimple[]? GetEmbeddedFragmentRoots();
    void SetFocus();
    IRawElementProviderFragmentRoot? FragmentRoot { get; }
}

public interface IRawElementProviderFragmentRoot : IRawElementProviderFragment
{
    IRawElementProviderFragment? ElementProviderFromPoint(double x, double y);
    IRawElementProviderFragment? GetFocus();
}

public interface IInvokeProvider { void Invoke(); }

public interface IToggleProvider { void Toggle(); ToggleState ToggleState { get; } }

public interface IValueProvider { void SetValue(string value); string Value { get; } bool IsReadOnly { get; } }

public interface IRangeValueProvider
{
    void SetValue(double value);
    double Value { get; }
    bool IsReadOnly { get; }
    double Maximum { get; }
    double Minimum { get; }
    double LargeChange { get; }
    double SmallChange { get; }
}

public interface IScrollProvider
{
    void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount);
    void SetScrollPercent(double horizontalPercent, double verticalPercent);
    double HorizontalScrollPercent { get; }
    double VerticalScrollPercent { get; }
    double HorizontalViewSize { get; }
    double VerticalViewSize { get; }
    bool HorizontallyScrollable { get; }
    bool VerticallyScrollable { get; }
}

public interface IExpandCollapseProvider { void Expand(); void Collapse(); ExpandCollapseState ExpandCollapseState { get; } }

public interface ISelectionProvider { IRawElementProviderSimple[] GetSelection(); bool CanSelectMultiple { get; } bool IsSelectionRequired { get; } }

public interface ISelectionItemProvider
{
    void Select();
    void AddToSelection();
    void RemoveFromSelection();
    bool IsSelected { get; }
    IRawElementProviderSimple? SelectionContainer { get; }
}

public interface IScrollItemProvider { void ScrollIntoView(); }

public static class AutomationInteropProvider
{
    /// <summary>The object id UI Automation sends with WM_GETOBJECT to ask a window for its root.</summary>
    public const int RootObjectId = -25;

    /// <summary>
    /// Hands the provider to the client that sent WM_GETOBJECT; the client turns the result back
    /// with GCHandle.FromIntPtr and frees the handle.
    /// </summary>
    public static IntPtr ReturnRawElementProvider(IntPtr hwnd, IntPtr wParam, IntPtr lParam, IRawElementProviderSimple el) =>
        GCHandle.ToIntPtr(GCHandle.Alloc(el));

    public static IRawElementProviderSimple HostProviderFromHandle(IntPtr hwnd) => new HwndProvider(hwnd);

    /// <summary>The window's own provider: UI Automation reads the window handle from it.</summary>
    private sealed class HwndProvider : IRawElementProviderSimple
    {
        private const int NativeWindowHandlePropertyId = 30020;
        private readonly IntPtr _hwnd;

        public HwndProvider(IntPtr hwnd) => _hwnd = hwnd;

        public ProviderOptions ProviderOptions => ProviderOptions.ClientSideProvider;

        public object? GetPatternProvider(int patternId) => null;

        public object? GetPropertyValue(int propertyId) => propertyId == NativeWindowHandlePropertyId ? _hwnd.ToInt32() : null;

        public IRawElementProviderSimple? HostRawElementProvider => null;
    }
}
