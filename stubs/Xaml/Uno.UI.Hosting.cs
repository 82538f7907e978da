// Stand-in for the UI framework's hosting contract: a window that hosts a tree of elements.
using Microsoft.UI.Xaml;

namespace Uno.UI.Hosting;

public interface IXamlRootHost
{
    UIElement? RootElement { get; }
}
