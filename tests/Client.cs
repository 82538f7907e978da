using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Automation.Provider;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Uno.UI.Runtime.Skia.Win32;
using Windows.Win32;
using Windows.Win32.Foundation;
using Xunit;

// The display's DPI and the debug switch are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Win32Accessibility.Tests;

/// <summary>
/// Builds window content on a UI thread, as the app does, and reaches it from the test's thread
/// as a UI Automation client does: through the window's WM_GETOBJECT.
/// </summary>
internal static class Client
{
    private static readonly DispatcherQueue Ui = DispatcherQueueController.CreateOnDedicatedThread().DispatcherQueue;

    public static T OnUi<T>(Func<T> call)
    {
        T result = default!;
        using var done = new ManualResetEventSlim();
        Ui.TryEnqueue(() =>
        {
            try { result = call(); }
            finally { done.Set(); }
        });
        done.Wait();
        return result;
    }

    /// <summary>Opens a window with its client area at (100, 50), 800 by 600, and returns its root provider.</summary>
    public static IRawElementProviderFragmentRoot Open(Func<UIElement> content, uint dpi = 96)
    {
        PInvoke.DisplayDpi = dpi;
        var window = OnUi(() => new Win32WindowWrapper(new XamlRoot(content()), 100, 50, 800, 600));
        var result = PInvoke.SendMessage((HWND)window.Hwnd, PInvoke.WM_GETOBJECT, 0, AutomationInteropProvider.RootObjectId);
        var handle = GCHandle.FromIntPtr(result.Value);
        var root = (IRawElementProviderFragmentRoot)handle.Target!;
        handle.Free();
        return root;
    }

    public static object? Get(IRawElementProviderFragment? element, int propertyId) =>
        ((IRawElementProviderSimple)element!).GetPropertyValue(propertyId);

    public static string? Id(IRawElementProviderFragment? element) => element is null ? null : (string?)Get(element, 30011);

    /// <summary>The exposed element with the automation id, found by walking the tree.</summary>
    public static IRawElementProviderFragment? Find(IRawElementProviderFragment parent, string automationId)
    {
        for (var child = parent.Navigate(NavigateDirection.FirstChild); child is not null; child = child.Navigate(NavigateDirection.NextSibling))
        {
            if ((Id(child) == automationId ? child : Find(child, automationId)) is { } found)
            {
                return found;
            }
        }

        return null;
    }

    public static T Pattern<T>(IRawElementProviderFragment root, string automationId, int patternId) =>
        (T)((IRawElementProviderSimple)Find(root, automationId)!).GetPatternProvider(patternId)!;

    public static T Named<T>(string automationId, T element)
        where T : UIElement
    {
        AutomationProperties.SetAutomationId(element, automationId);
        return element;
    }

    public static Canvas Canvas(params UIElement[] children)
    {
        var canvas = new Canvas();
        foreach (var child in children)
        {
            canvas.Children.Add(child);
        }

        return canvas;
    }

    public static T At<T>(double left, double top, T element)
        where T : UIElement
    {
        Microsoft.UI.Xaml.Controls.Canvas.SetLeft(element, left);
        Microsoft.UI.Xaml.Controls.Canvas.SetTop(element, top);
        return element;
    }
}
