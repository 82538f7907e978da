/*
 * Checks that pattern providers reached through the window change the controls behind them. Each
 * test builds its content on the UI thread, finds an element by automation id, asks for a pattern
 * by its UI Automation pattern id, casts it to the provider interface and checks the control after
 * calling it from the test thread. The logging test swaps standard error and the static debug
 * switch, restoring both in a finally block.
 */
using System;
using System.IO;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Uno.Foundation.Logging;
using Xunit;
using static Win32Accessibility.Tests.Client;

namespace Win32Accessibility.Tests;

public class PatternTests
{
    [Fact]
    public void ControlPatternsChangeTheirControls()
    {
        var clicks = 0;
        var root = Open(() =>
        {
            var button = Named("button", new Button());
            button.Click += (_, _) => clicks++;
            return Canvas(
                button,
                Named("check", new CheckBox()),
                Named("text", new TextBox()),
                Named("readonly", new TextBox { Text = "fixed", IsReadOnly = true }),
                Named("slider", new Slider()),
                Named("expander", new Expander()));
        });

        // 10000 is Invoke; clicks is read right after, so Click must have run before Invoke
        // returns.
        Pattern<IInvokeProvider>(root, "button", 10000).Invoke();
        Assert.Equal(1, clicks);

        var toggle = Pattern<IToggleProvider>(root, "check", 10015);
        // The check box starts unchecked, so one Toggle (10015) gives On.
        toggle.Toggle();
        Assert.Equal(ToggleState.On, toggle.ToggleState);

        var text = Pattern<IValueProvider>(root, "text", 10002);
        text.SetValue("typed");
        Assert.Equal("typed", text.Value);

        var readOnly = Pattern<IValueProvider>(root, "readonly", 10002);
        Assert.Throws<InvalidOperationException>(() => readOnly.SetValue("changed"));
        Assert.Equal("fixed", readOnly.Value);

        var slider = Pattern<IRangeValueProvider>(root, "slider", 10003);
        // 150 is past the default Maximum of 100 and Slider.Value clamps, so the value is 100.
        slider.SetValue(150);
        Assert.Equal(slider.Maximum, slider.Value);

        var expander = Pattern<IExpandCollapseProvider>(root, "expander", 10005);
        expander.Expand();
        Assert.Equal(ExpandCollapseState.Expanded, expander.ExpandCollapseState);

        // 10006 is the Grid pattern, which a button lacks: the request gives null, not an
        // exception.
        Assert.Null(((IRawElementProviderSimple)Find(root, "button")!).GetPatternProvider(10006));
    }

    [Fact]
    public void ListItemsAreSelectedThroughTheirContainersAndScrolledIntoView()
    {
        var root = Open(() =>
        {
            var list = Named("list", new ListView());
            list.Items.Add("a");
            list.Items.Add("b");
            list.Items.Add("c");
            // Three 40-high items make the list 120 high in a 100-high viewer, so it can scroll
            // 20.
            return Canvas(Named("scroll", new ScrollViewer { Width = 100, Height = 100, Content = list }));
        });
        var third = (IRawElementProviderSimple)Find(root, "list")!.Navigate(NavigateDirection.LastChild)!;
        var item = (ISelectionItemProvider)third.GetPatternProvider(10010)!;
        var selection = Pattern<ISelectionProvider>(root, "list", 10001);
        var scroll = Pattern<IScrollProvider>(root, "scroll", 10004);

        item.Select();
        Assert.True(item.IsSelected);
        Assert.Equal("c", Get((IRawElementProviderFragment)Assert.Single(selection.GetSelection()), 30005));
        Assert.Equal("list", Id((IRawElementProviderFragment?)item.SelectionContainer));

        // The third item spans 80 to 120, so scrolling it into view takes all 20, read as 100
        // percent.
        Assert.Equal(0, scroll.VerticalScrollPercent);
        ((IScrollItemProvider)third.GetPatternProvider(10017)!).ScrollIntoView();
        Assert.Equal(100, scroll.VerticalScrollPercent);
        // -1 is UI Automation's NoScroll for the horizontal axis; 50 percent of 20 is offset 10.
        scroll.SetScrollPercent(-1, 50);
        Assert.Equal(50, scroll.VerticalScrollPercent);
        scroll.Scroll(ScrollAmount.NoAmount, ScrollAmount.LargeDecrement);
        Assert.Equal(0, scroll.VerticalScrollPercent);

        item.RemoveFromSelection();
        Assert.Empty(selection.GetSelection());
    }

    [Fact]
    public void AButtonBaseWithoutInvokeIsLoggedWhenDebugLoggingIsOn()
    {
        // BareButton keeps Control's default peer while Button creates its own; only the first
        // should log.
        var root = Open(() => Canvas(Named("bare", new BareButton()), Named("button", new Button())));
        var log = new StringWriter();
        var standardError = Console.Error;
        Console.SetError(log);
        Logger.DebugEnabled = true;
        try
        {
            ((IRawElementProviderSimple)Find(root, "bare")!).GetPatternProvider(10000);
            ((IRawElementProviderSimple)Find(root, "button")!).GetPatternProvider(10000);
        }
        finally
        {
            Logger.DebugEnabled = false;
            Console.SetError(standardError);
        }

        // Exactly one non-empty line, naming the bare button's automation id.
        Assert.Contains("InvokePattern null for ButtonBase (AutomationId=bare)", Assert.Single(log.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)));
    }

    private sealed class BareButton : ButtonBase
    {
    }
}
