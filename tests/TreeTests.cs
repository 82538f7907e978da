/*
 * Checks the tree the window's root provider exposes for test-built content: which elements appear
 * and in what order, their properties, screen bounds, focus, hit testing and runtime ids. Each
 * test builds content on the UI thread through Client.Open and queries the returned root from the
 * test thread, by navigating, finding by automation id or reading UI Automation property ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Provider;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Xunit;
using static Win32Accessibility.Tests.Client;

namespace Win32Accessibility.Tests;

public class TreeTests
{
    [Fact]
    public void LoadingTheLibraryMakesAWindowScaleWithItsDisplay()
    {
        UIElement content = null!;
        Open(() => content = new Canvas(), dpi: 144);

        // 144 dpi against the 96 dpi baseline gives a scale of 1.5.
        Assert.Equal(1.5, content.XamlRoot!.RasterizationScale);
    }

    [Fact]
    public void NavigationSkipsHiddenAndEmptyElementsAndLooksThroughWrappers()
    {
        var root = Open(() =>
        {
            // Raw view hides the wrapper canvas itself, so its button b is expected among the
            // root's children.
            var rawWrapper = Canvas(Named("b", new Button()));
            AutomationProperties.SetAccessibilityView(rawWrapper, AccessibilityView.Raw);
            var repeater = Named("repeater", new ItemsRepeater());
            repeater.Children.Add(Named("c", new Button()));
            // A plain FrameworkElement creates no peer and has no Name, so it is expected to be
            // skipped, leaving c the repeater's only child.
            repeater.Children.Add(Named("no peer", new FrameworkElement()));
            return Canvas(
                Named("a", new Button()),
                Named("collapsed", new Button { Visibility = Visibility.Collapsed }),
                new Popup { Child = Named("in closed popup", new Button()) },
                Named("stub", new ElementStub()),
                new FrameworkElement(),
                rawWrapper,
                repeater,
                Named("e", new Button()));
        });

        var forward = new List<string?>();
        for (var child = root.Navigate(NavigateDirection.FirstChild); child is not null; child = child.Navigate(NavigateDirection.NextSibling))
        {
            forward.Add(Id(child));
            Assert.IsAssignableFrom<IRawElementProviderFragmentRoot>(child.Navigate(NavigateDirection.Parent));
        }

        var backward = new List<string?>();
        for (var child = root.Navigate(NavigateDirection.LastChild); child is not null; child = child.Navigate(NavigateDirection.PreviousSibling))
        {
            backward.Insert(0, Id(child));
        }

        // Skipped: the collapsed button, the closed popup's child, the ElementStub, the unnamed
        // peerless element and the Raw wrapper.
        Assert.Equal(new[] { "a", "b", "repeater", "e" }, forward);
        Assert.Equal(forward, backward);
        var c = Find(root, "repeater")!.Navigate(NavigateDirection.FirstChild);
        Assert.Equal("c", Id(c));
        Assert.Null(c!.Navigate(NavigateDirection.NextSibling));
        Assert.Equal("repeater", Id(c.Navigate(NavigateDirection.Parent)));
    }

    [Fact]
    public void PropertiesComeFromThePeerAndTheAutomationProperties()
    {
        var root = Open(() =>
        {
            var ok = Named("ok", new Button { Content = "OK" });
            AutomationProperties.SetHelpText(ok, "Confirms");
            AutomationProperties.SetItemStatus(ok, "ready");
            var plain = Named("plain", new FrameworkElement());
            AutomationProperties.SetName(plain, "Plain");
            var list = Named("list", new ListView());
            list.Items.Add("x");
            list.Items.Add("y");
            list.SelectedItem = "y";
            return Canvas(ok, plain, list, new Button { IsEnabled = false });
        });

        // Name, ControlType, ClassName, IsEnabled, IsControlElement, IsContentElement, HelpText, ItemStatus,
        // HasKeyboardFocus, IsKeyboardFocusable, IsSelected, IsInvokePatternAvailable, IsTogglePatternAvailable
        var ids = new[] { 30005, 30003, 30012, 30010, 30016, 30017, 30013, 30026, 30008, 30009, 30079, 30031, 30041 };
        var ok = Find(root, "ok");
        // 50000 is the Button control type; Name comes from the string content.
        Assert.Equal(new object?[] { "OK", 50000, "Button", true, true, true, "Confirms", "ready", false, true, false, true, false }, Read(ok, ids));
        // Reading on the UI thread must give the same values as on the test thread.
        Assert.Equal(Read(ok, ids), OnUi(() => Read(ok, ids)));
        // This peerless element is found, unlike the one in the navigation test, which had no
        // Name; 50025 is the Custom control type.
        Assert.Equal(new object?[] { "Plain", 50025, null, null, null, null, null, null, null, null, false, false, false }, Read(Find(root, "plain"), ids));

        // Name, AutomationId, IsEnabled, IsKeyboardFocusable
        Assert.Equal(new object?[] { null, "", false, false }, Read(root.Navigate(NavigateDirection.LastChild), 30005, 30011, 30010, 30009));

        var items = Find(root, "list")!.Navigate(NavigateDirection.FirstChild)!;
        // Only y, the list's SelectedItem, reports IsSelected.
        Assert.Equal(new object?[] { false, true }, new[] { Get(items, 30079), Get(items.Navigate(NavigateDirection.NextSibling), 30079) });
    }

    private static object?[] Read(IRawElementProviderFragment? element, params int[] propertyIds) =>
        propertyIds.Select(id => Get(element, id)).ToArray();

    [Fact]
    public void BoundsAreScaledFromTheClientOriginAndOffscreenWhenEmptyOrOutside()
    {
        var root = Open(
            () => Canvas(
                At(10, 20, Named("shown", new Button { Width = 40, Height = 30 })),
                Named("empty", new Button { Width = 0, Height = 30 }),
                At(1000, 0, Named("outside", new Button { Width = 40, Height = 30 }))),
            dpi: 144);

        // A zero-width element and one whose left edge at 1000 lies past the 800-wide client area
        // are expected to be offscreen.
        var shown = Find(root, "shown")!;
        // Client area at (100, 50), scale 1.5: 100 + 10 × 1.5 = 115, 50 + 20 × 1.5 = 80, and 40 ×
        // 30 becomes 60 × 45.
        Assert.Equal(new Rect(115, 80, 60, 45), shown.BoundingRectangle);
        // IsOffscreen
        Assert.Equal(new object?[] { false, true, true }, new[] { Get(shown, 30022), Get(Find(root, "empty"), 30022), Get(Find(root, "outside"), 30022) });
    }

    [Fact]
    public void SetFocusFocusesControlsAndTheRootReportsTheExposedFocus()
    {
        TextBox text = null!;
        var root = Open(() => Canvas(Named("panel", Canvas()), text = Named("text", new TextBox())));

        // A Canvas is not a Control, so SetFocus is expected to leave nothing focused.
        Find(root, "panel")!.SetFocus();
        Assert.Null(root.GetFocus());

        Find(root, "text")!.SetFocus();
        Assert.Equal("text", Id(root.GetFocus()));
        Assert.Equal(true, Get(Find(root, "text"), 30008)); // HasKeyboardFocus

        // Changed on the UI thread that created the box; collapsing does not clear the root's
        // FocusedElement, so the null comes from the focused element no longer being exposed.
        OnUi(() => text.Visibility = Visibility.Collapsed);
        Assert.Null(root.GetFocus());
    }

    [Fact]
    public void HitTestFindsTheDeepestElementInsideTheWindow()
    {
        var root = Open(() => Canvas(At(10, 10, Named("group", Canvas(At(5, 5, Named("button", new Button { Width = 20, Height = 20 })))))));

        // The button spans client 15 to 35 on each axis; at scale 1 and origin (100, 50) that is x
        // 115 to 135, y 65 to 85, which holds (120, 70).
        Assert.Equal("button", Id(root.ElementProviderFromPoint(120, 70)));
        // A point inside the client area but on no element gives the root; x 50 is left of the
        // window, giving null.
        Assert.Same(root, root.ElementProviderFromPoint(500, 400));
        Assert.Null(root.ElementProviderFromPoint(50, 400));
    }

    [Fact]
    public void RuntimeIdsIdentifyElements()
    {
        var root = Open(() => Canvas(new Button(), new Button()));
        var first = root.Navigate(NavigateDirection.FirstChild)!;

        // The same element gives the same runtime id on each navigation; two unnamed buttons must
        // differ.
        Assert.Equal(first.GetRuntimeId(), root.Navigate(NavigateDirection.FirstChild)!.GetRuntimeId());
        Assert.NotEqual(first.GetRuntimeId(), first.Navigate(NavigateDirection.NextSibling)!.GetRuntimeId());
    }
}
