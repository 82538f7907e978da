// Stand-in for the UI framework's automation pattern interfaces, which its peers implement.
using Microsoft.UI.Xaml.Automation.Peers;

namespace Microsoft.UI.Xaml.Automation.Provider;

/// <summary>The framework's handle on a peer; only peers turn it back into a peer.</summary>
public sealed class IRawElementProviderSimple
{
    /// <summary>
    /// Unlike WinUI's, which derives from DependencyObject, this carries only its peer.
    /// </summary>
    internal IRawElementProviderSimple(AutomationPeer peer) => Peer = peer;

    internal AutomationPeer Peer { get; }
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
    IRawElementProviderSimple SelectionContainer { get; }
}

public interface IScrollItemProvider { void ScrollIntoView(); }
