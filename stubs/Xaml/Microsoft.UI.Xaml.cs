// Stand-in for the UI framework's element tree: each element knows its visual parent and children,
// the dispatcher queue of the thread that created it, and its layout offset and size.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Microsoft.UI.Xaml;

public enum Visibility { Visible, Collapsed }

public enum FocusState { Unfocused, Programmatic }

public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

public class RoutedEventArgs : EventArgs
{
}

public class DependencyObject
{
    public DispatcherQueue? DispatcherQueue { get; } = DispatcherQueue.GetForCurrentThread();

    internal Dictionary<string, object?> AttachedValues { get; } = new();

    /// <summary>As in the framework, an element is used only on the thread that created it.</summary>
    internal void VerifyAccess()
    {
        if (DispatcherQueue is { HasThreadAccess: false })
        {
            throw new InvalidOperationException("The element belongs to another thread.");
        }
    }
}

public class UIElement : DependencyObject
{
    private AutomationPeer? _peer;

    public Visibility Visibility { get; set; }

    public XamlRoot? XamlRoot => Topmost().HostingRoot;

    internal XamlRoot? HostingRoot { get; set; }

    internal UIElement? VisualParent { get; set; }

    internal virtual IReadOnlyList<UIElement> VisualChildren => Array.Empty<UIElement>();

    /// <summary>Set by Canvas.Left/Top and by an items control that stacks its containers.</summary>
    internal double Left { get; set; }

    internal double Top { get; set; }

    public AutomationPeer? GetOrCreateAutomationPeer()
    {
        VerifyAccess();
        return _peer ??= OnCreateAutomationPeer();
    }

    /// <summary>Panels and plain elements have no peer; controls create theirs.</summary>
    protected virtual AutomationPeer? OnCreateAutomationPeer() => null;

    public GeneralTransform TransformToVisual(UIElement? visual)
    {
        var (x, y) = OffsetToRoot();
        var (visualX, visualY) = visual?.OffsetToRoot() ?? (0, 0);
        return new GeneralTransform(x - visualX, y - visualY);
    }

    internal (double X, double Y) OffsetToRoot()
    {
        double x = 0, y = 0;
        for (UIElement? element = this; element is not null; element = element.VisualParent)
        {
            x += element.Left;
            y += element.Top;
            if (element.VisualParent is ScrollViewer viewer)
            {
                x -= viewer.HorizontalOffset;
                y -= viewer.VerticalOffset;
            }
        }

        return (x, y);
    }

    internal UIElement Topmost()
    {
        var top = this;
        while (top.VisualParent is { } parent)
        {
            top = parent;
        }

        return top;
    }

    /// <summary>Makes <paramref name="child"/> a visual child of this element.</summary>
    internal T Adopt<T>(T child)
    {
        if (child is UIElement element)
        {
            element.VisualParent = this;
        }

        return child;
    }

    internal virtual void Arrange()
    {
        foreach (var child in VisualChildren)
        {
            child.Arrange();
        }
    }
}

public class FrameworkElement : UIElement
{
    public double Width { get; set; } = double.NaN;

    public double Height { get; set; } = double.NaN;

    public double ActualWidth { get; private set; }

    public double ActualHeight { get; private set; }

    /// <summary>Lays out the whole tree this element is in.</summary>
    public void UpdateLayout() => Topmost().Arrange();

    internal override void Arrange()
    {
        base.Arrange();
        // An unset size takes the extent of the children.
        var children = VisualChildren.OfType<FrameworkElement>().ToList();
        ActualWidth = double.IsNaN(Width) ? children.Select(c => c.Left + c.ActualWidth).DefaultIfEmpty(0).Max() : Width;
        ActualHeight = double.IsNaN(Height) ? children.Select(c => c.Top + c.ActualHeight).DefaultIfEmpty(0).Max() : Height;
    }
}

/// <summary>A placeholder for content that is not loaded yet.</summary>
public sealed class ElementStub : FrameworkElement
{
}

public sealed class XamlRoot
{
    public XamlRoot(UIElement content)
    {
        Content = content;
        content.HostingRoot = this;
    }

    public UIElement Content { get; }

    public double RasterizationScale { get; set; } = 1.0;

    internal UIElement? FocusedElement { get; set; }
}
