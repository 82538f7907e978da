// Stand-in for the UI framework's controls: panels, content and items controls, and one control
// for each automation pattern, each with the state its pattern reads and changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Microsoft.UI.Xaml.Controls;

public sealed class UIElementCollection : Collection<UIElement>
{
    private readonly UIElement _owner;

    internal UIElementCollection(UIElement owner) => _owner = owner;

    protected override void InsertItem(int index, UIElement item) => base.InsertItem(index, _owner.Adopt(item));
}

public class Panel : FrameworkElement
{
    public Panel() => Children = new UIElementCollection(this);

    public UIElementCollection Children { get; }

    internal override IReadOnlyList<UIElement> VisualChildren => Children;
}

public sealed class Canvas : Panel
{
    public static void SetLeft(UIElement element, double length) => element.Left = length;

    public static void SetTop(UIElement element, double length) => element.Top = length;
}

public sealed class ItemsRepeater : Panel
{
    protected override AutomationPeer OnCreateAutomationPeer() => new RepeaterAutomationPeer(this);
}

public class Control : FrameworkElement
{
    public bool IsEnabled { get; set; } = true;

    public bool IsTabStop { get; set; } = true;

    /// <summary>Only an enabled, visible tab stop inside a XamlRoot takes focus.</summary>
    public bool Focus(FocusState value)
    {
        VerifyAccess();
        if (!IsEnabled || !IsTabStop || Visibility != Visibility.Visible || XamlRoot is not { } root)
        {
            return false;
        }

        root.FocusedElement = this;
        return true;
    }

    protected override AutomationPeer? OnCreateAutomationPeer() => new FrameworkElementAutomationPeer(this);
}

public class ContentControl : Control
{
    private object? _content;

    public object? Content
    {
        get => _content;
        set => _content = Adopt(value);
    }

    internal override IReadOnlyList<UIElement> VisualChildren =>
        _content is UIElement child ? new[] { child } : Array.Empty<UIElement>();
}

public sealed class Button : ButtonBase
{
    protected override AutomationPeer OnCreateAutomationPeer() => new ButtonAutomationPeer(this);
}

public sealed class CheckBox : ToggleButton
{
    protected override AutomationPeer OnCreateAutomationPeer() => new CheckBoxAutomationPeer(this);
}

public sealed class TextBox : Control
{
    public string Text { get; set; } = "";

    public bool IsReadOnly { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer() => new TextBoxAutomationPeer(this);
}

public sealed class Slider : Control
{
    private double _value;

    public double Minimum { get; set; }

    public double Maximum { get; set; } = 100;

    public double SmallChange { get; set; } = 1;

    public double LargeChange { get; set; } = 10;

    public double Value
    {
        get => _value;
        set => _value = Math.Max(Minimum, Math.Min(Maximum, value));
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new SliderAutomationPeer(this);
}

public sealed class Expander : ContentControl
{
    public bool IsExpanded { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer() => new ExpanderAutomationPeer(this);
}

public sealed class ScrollViewer : ContentControl
{
    public double HorizontalOffset { get; private set; }

    public double VerticalOffset { get; private set; }

    public double ScrollableWidth => Math.Max(0, Extent().Width - ActualWidth);

    public double ScrollableHeight => Math.Max(0, Extent().Height - ActualHeight);

    /// <summary>Offsets are kept within the scrollable range; a null offset stays as it is.</summary>
    public bool ChangeView(double? horizontalOffset, double? verticalOffset, float? zoomFactor)
    {
        // The zoom factor is ignored and the offsets change at once in this stub; the framework's
        // ChangeView also zooms and by default animates, so its offsets update later.
        HorizontalOffset = Math.Max(0, Math.Min(ScrollableWidth, horizontalOffset ?? HorizontalOffset));
        VerticalOffset = Math.Max(0, Math.Min(ScrollableHeight, verticalOffset ?? VerticalOffset));
        return true;
    }

    private (double Width, double Height) Extent()
    {
        UpdateLayout();
        return Content is FrameworkElement content ? (content.ActualWidth, content.ActualHeight) : (0, 0);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new ScrollViewerAutomationPeer(this);
}

public sealed class ItemCollection : Collection<object>
{
    private readonly ItemsControl _owner;

    internal ItemCollection(ItemsControl owner) => _owner = owner;

    /// <summary>
    /// Only insertion reaches the owner in this stub: removing or replacing an item leaves its
    /// container behind, unlike the framework, which keeps containers in step with Items.
    /// </summary>
    protected override void InsertItem(int index, object item)
    {
        base.InsertItem(index, item);
        _owner.AddContainer(index, item);
    }
}

/// <summary>Shows each item in a container of its own, as wide as the control and stacked from the top.</summary>
public class ItemsControl : Control
{
    private readonly List<ContentControl> _containers = new();

    public ItemsControl() => Items = new ItemCollection(this);

    public ItemCollection Items { get; }

    internal override IReadOnlyList<UIElement> VisualChildren => _containers;

    public static ItemsControl? ItemsControlFromItemContainer(DependencyObject container) =>
        (container as UIElement)?.VisualParent as ItemsControl;

    public object? ItemFromContainer(DependencyObject container)
    {
        var index = _containers.IndexOf((container as ContentControl)!);
        return index < 0 ? null : Items[index];
    }

    public DependencyObject? ContainerFromItem(object item)
    {
        var index = Items.IndexOf(item);
        return index < 0 ? null : _containers[index];
    }

    protected virtual ContentControl GetContainerForItemOverride() => new ContentControl();

    internal void AddContainer(int index, object item)
    {
        var container = Adopt(GetContainerForItemOverride());
        container.Content = item;
        _containers.Insert(index, container);
    }

    internal override void Arrange()
    {
        double top = 0;
        foreach (var container in _containers)
        {
            container.Width = Width;
            container.Arrange();
            container.Top = top;
            top += container.ActualHeight;
        }

        base.Arrange();
    }
}

public sealed class ListView : ItemsControl
{
    /// <summary>
    /// A plain property in this stub: setting it raises no SelectionChanged, unlike the framework.
    /// </summary>
    public object? SelectedItem { get; set; }

    /// <summary>Scrolls the nearest ScrollViewer above the list just far enough to show the item.</summary>
    public void ScrollIntoView(object item)
    {
        // This stub looks for the ScrollViewer among the list's ancestors; the framework's
        // ListView scrolls the ScrollViewer inside its own template.
        var viewer = VisualParent;
        while (viewer is not null and not ScrollViewer)
        {
            viewer = viewer.VisualParent;
        }

        if (viewer is not ScrollViewer scrollViewer || ContainerFromItem(item) is not FrameworkElement container)
        {
            return;
        }

        UpdateLayout();
        var top = container.TransformToVisual(scrollViewer).TransformPoint(default).Y;
        var bottom = top + container.ActualHeight - scrollViewer.ActualHeight;
        scrollViewer.ChangeView(null, scrollViewer.VerticalOffset + (top < 0 ? top : Math.Max(0, bottom)), null);
    }

    protected override ContentControl GetContainerForItemOverride() => new ListViewItem();

    protected override AutomationPeer OnCreateAutomationPeer() => new ListViewAutomationPeer(this);
}

public sealed class ListViewItem : SelectorItem
{
    /// <summary>The framework's default item height.</summary>
    public ListViewItem() => Height = 40;

    protected override AutomationPeer OnCreateAutomationPeer() => new ListViewItemAutomationPeer(this);
}
