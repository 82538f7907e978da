// Stand-in for the UI framework's focus manager: each XamlRoot keeps its focused element.
namespace Microsoft.UI.Xaml.Input;

public static class FocusManager
{
    public static object? GetFocusedElement(XamlRoot xamlRoot) => xamlRoot.FocusedElement;
}
