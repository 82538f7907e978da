// Does Windows UI Automation's part for a small window: asks it for its root with WM_GETOBJECT,
// walks the tree and uses the patterns from the main thread, as a screen reader would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Uno.UI.Runtime.Skia.Win32;
using Windows.Win32;
using Windows.Win32.Foundation;

var clicks = 0;
// Set on the dispatcher thread and read only after shown.Wait returns.
Win32WindowWrapper window = null!;
using (var shown = new ManualResetEventSlim())
{
    // The window's content lives on its own UI thread.
    DispatcherQueueController.CreateOnDedicatedThread().DispatcherQueue.TryEnqueue(() =>
    {
        var save = new Button { Content = "Save", Width = 80, Height = 30 };
        save.Click += (_, _) => clicks++;
        var list = new ListView { Width = 120 };
        foreach (var fruit in new[] { "Apple", "Banana", "Cherry" })
        {
            list.Items.Add(fruit);
        }

        var canvas = new Canvas();
        // Element, automation id and top offset: all sit at left 20, stacked at tops 10, 50, 90
        // and 130.
        foreach (var (element, id, top) in new (UIElement, string, double)[]
        {
            (save, "save", 10), (new CheckBox { Content = "Agree", Width = 80, Height = 30 }, "agree", 50),
            (new TextBox { Width = 160, Height = 30 }, "name", 90), (list, "fruits", 130),
        })
        {
            AutomationProperties.SetAutomationId(element, id);
            Canvas.SetLeft(element, 20);
            Canvas.SetTop(element, top);
            canvas.Children.Add(element);
        }

        // Index 2 is the TextBox, the third element added.
        AutomationProperties.SetName(canvas.Children[2], "Your name");
        PInvoke.DisplayDpi = 144;
        window = new Win32WindowWrapper(new XamlRoot(canvas), 200, 100, 640, 480);
        shown.Set();
    });
    shown.Wait();
}

// The window procedure answers WM_GETOBJECT with RootObjectId by wrapping a new root provider in a
// handle.
var answer = PInvoke.SendMessage((HWND)window.Hwnd, PInvoke.WM_GETOBJECT, 0, AutomationInteropProvider.RootObjectId);
// The handle is freed once its target is read; the root local keeps the provider alive.
var handle = GCHandle.FromIntPtr(answer.Value);
var root = (IRawElementProviderFragmentRoot)handle.Target!;
handle.Free();

// Keyed by automation id, filled by Walk.
var byId = new Dictionary<string, IRawElementProviderFragment>();
Walk(root, "");

Pattern<IInvokeProvider>("save", 10000).Invoke();
Console.WriteLine($"Invoked save: clicked {clicks} time(s)");
var agree = Pattern<IToggleProvider>("agree", 10015);
agree.Toggle();
Console.WriteLine($"Toggled agree: {agree.ToggleState}");
var name = Pattern<IValueProvider>("name", 10002);
name.SetValue("Ada");
Console.WriteLine($"Set name: {name.Value}");
// The second child of the list, as items were added Apple, Banana, Cherry.
var banana = (IRawElementProviderSimple)byId["fruits"].Navigate(NavigateDirection.FirstChild)!.Navigate(NavigateDirection.NextSibling)!;
((ISelectionItemProvider)banana.GetPatternProvider(10010)!).Select();
var selected = Pattern<ISelectionProvider>("fruits", 10001).GetSelection().Select(item => item.GetPropertyValue(30005));
Console.WriteLine($"Selected in fruits: {string.Join(", ", selected)}");
// GetFocus reports the focused element only if it lies in this window's tree; 30011 is the
// automation id, and null prints as nothing.
byId["name"].SetFocus();
Console.WriteLine($"Focused: {((IRawElementProviderSimple?)root.GetFocus())?.GetPropertyValue(30011)}");

// Prints each exposed element: name, control type, automation id, bounds and patterns.
void Walk(IRawElementProviderFragment parent, string indent)
{
    // Visits each child and its whole subtree before moving to the next sibling.
    for (var element = parent.Navigate(NavigateDirection.FirstChild); element is not null; element = element.Navigate(NavigateDirection.NextSibling))
    {
        var simple = (IRawElementProviderSimple)element;
        var id = (string)simple.GetPropertyValue(30011)!;
        // Matches the ControlTypeProperty value (30003) to a ControlType field's Id; First throws
        // if none matches.
        var type = typeof(ControlType).GetFields().First(f => ((ControlType)f.GetValue(null)).Id == (int)simple.GetPropertyValue(30003)!).Name;
        // Probes the 18 pattern ids 10000 to 10017, drops nulls and names each provider by its
        // type's first interface.
        var offered = Enumerable.Range(10000, 18).Select(simple.GetPatternProvider).OfType<object>().Select(p => p.GetType().GetInterfaces()[0].Name);
        Console.WriteLine($"{indent}{simple.GetPropertyValue(30005)} ({type}) id='{id}' at {element.BoundingRectangle} [{string.Join(", ", offered)}]");
        // A later element with the same id replaces the earlier one.
        byId[id] = element;
        Walk(element, indent + "  ");
    }
}

// Throws KeyNotFoundException for an id Walk never saw; a null pattern passes the cast and fails
// at first use.
T Pattern<T>(string id, int patternId) => (T)((IRawElementProviderSimple)byId[id]).GetPatternProvider(patternId)!;
