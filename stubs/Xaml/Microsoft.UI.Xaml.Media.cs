// Stand-in for the UI framework's visual tree helpers and transforms.
using Windows.Foundation;

namespace Microsoft.UI.Xaml.Media;

public sealed class GeneralTransform
{
    private readonly double _x;
    private readonly double _y;

    internal GeneralTransform(double x, double y)
    {
        _x = x;
        _y = y;
    }

    /// <summary>
    /// Only a translation here; the framework's transform also includes render-transform scaling
    /// and rotation.
    /// </summary>
    public Point TransformPoint(Point point) => new(point.X + _x, point.Y + _y);
}

public static class VisualTreeHelper
{
    public static DependencyObject? GetParent(DependencyObject reference) => (reference as UIElement)?.VisualParent;

    public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.VisualChildren.Count ?? 0;

    public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren[childIndex];
}
