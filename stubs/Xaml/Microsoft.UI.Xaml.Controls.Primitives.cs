// Stand-in for the UI framework's control primitives: buttons, selector items and popups.
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;

namespace Microsoft.UI.Xaml.Controls.Primitives;

public class ButtonBase : ContentControl
{
    public event RoutedEventHandler? Click;

    /// <summary>
    /// Only raises Click here; the framework's ToggleButton also flips IsChecked when clicked.
    /// </summary>
    internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
}

public class ToggleButton : ButtonBase
{
    public bool? IsChecked { get; set; } = false;

    protected override Automation.Peers.AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.ToggleButtonAutomationPeer(this);
}

public class SelectorItem : ContentControl
{
}

public sealed class Popup : FrameworkElement
{
    private UIElement? _child;

    public bool IsOpen { get; set; }

    public UIElement? Child
    {
        get => _child;
        set => _child = Adopt(value);
    }

    internal override IReadOnlyList<UIElement> VisualChildren =>
        _child is not null ? new[] { _child } : Array.Empty<UIElement>();
}
