// Stand-in for the UI framework's automation peers: each answers for its owner element and
// implements the pattern of its control.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Microsoft.UI.Xaml.Automation.Peers;

public enum PatternInterface
{
    Invoke, Selection, Value, RangeValue, Scroll, ExpandCollapse, Grid, GridItem, MultipleView, Window,
    SelectionItem, Dock, Table, TableItem, Toggle, Transform, Text, ScrollItem, ItemContainer,
    VirtualizedItem, SynchronizedInput, ObjectModel, Annotation, Text2, Styles, Spreadsheet,
    SpreadsheetItem, Transform2, TextChild, Drag, DropTarget, TextEdit, CustomNavigation,
}

public enum AutomationControlType
{
    Button, Calendar, CheckBox, ComboBox, Edit, Hyperlink, Image, ListItem, List, Menu, MenuBar, MenuItem, ProgressBar,
    RadioButton, ScrollBar, Slider, Spinner, StatusBar, Tab, TabItem, Text, ToolBar, ToolTip, Tree,
    TreeItem, Custom, Group, Thumb, DataGrid, DataItem, Document, SplitButton, Window, Pane, Header,
    HeaderItem, Table, TitleBar, Separator, SemanticZoom,
}

/// <summary>A peer of the given control type that is itself the object of each pattern it offers.</summary>
public class AutomationPeer(AutomationControlType controlType = AutomationControlType.Custom, params PatternInterface[] patterns)
{
    public virtual string GetName() => "";

    public AutomationControlType GetAutomationControlType() => controlType;

    public virtual string GetClassName() => "";

    public virtual bool IsControlElement() => true;

    public virtual bool IsContentElement() => true;

    public virtual bool IsEnabled() => true;

    public virtual string GetHelpText() => "";

    public virtual bool HasKeyboardFocus() => false;

    public virtual bool IsKeyboardFocusable() => false;

    public object? GetPattern(PatternInterface patternInterface) => patterns.Contains(patternInterface) ? this : null;

    protected IRawElementProviderSimple ProviderFromPeer(AutomationPeer peer) => new(peer);

    protected AutomationPeer PeerFromProvider(IRawElementProviderSimple provider) => provider.Peer;
}

public class FrameworkElementAutomationPeer(FrameworkElement owner, AutomationControlType controlType = AutomationControlType.Custom, params PatternInterface[] patterns)
    : AutomationPeer(controlType, patterns)
{
    public UIElement Owner
    {
        get
        {
            owner.VerifyAccess();
            return owner;
        }
    }

    /// <summary>AutomationProperties.Name, else a content control's string content.</summary>
    public override string GetName() =>
        AutomationProperties.GetName(Owner) is { Length: > 0 } name ? name : (Owner as ContentControl)?.Content as string ?? "";

    public override string GetClassName() => Owner.GetType().Name;

    public override bool IsControlElement() => AutomationProperties.GetAccessibilityView(Owner) != AccessibilityView.Raw;

    public override bool IsContentElement() => AutomationProperties.GetAccessibilityView(Owner) == AccessibilityView.Content;

    public override bool IsEnabled() => Owner is not Control control || control.IsEnabled;

    public override string GetHelpText() => AutomationProperties.GetHelpText(Owner) ?? "";

    public override bool HasKeyboardFocus() => Owner.XamlRoot is { } root && root.FocusedElement == Owner;

    public override bool IsKeyboardFocusable() => Owner is Control { IsEnabled: true, IsTabStop: true };

    /// <summary>The peers of the owner's descendants, looking through elements that have none.</summary>
    public IList<AutomationPeer> GetChildren()
    {
        var peers = new List<AutomationPeer>();
        AddChildPeers(Owner, peers);
        return peers;
    }

    private static void AddChildPeers(UIElement element, List<AutomationPeer> peers)
    {
        foreach (var child in element.VisualChildren)
        {
            if (child.GetOrCreateAutomationPeer() is { } peer)
            {
                peers.Add(peer);
            }
            else
            {
                AddChildPeers(child, peers);
            }
        }
    }
}

public sealed class RepeaterAutomationPeer(ItemsRepeater owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.Group);

public sealed class ButtonAutomationPeer(Button owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.Button, PatternInterface.Invoke), IInvokeProvider
{
    /// <summary>
    /// Invokes even a disabled button here; the framework's peer throws ElementNotEnabledException
    /// when the button is not enabled.
    /// </summary>
    public void Invoke() => ((Button)Owner).OnClick();
}

public class ToggleButtonAutomationPeer(ToggleButton owner, AutomationControlType controlType = AutomationControlType.Button)
    : FrameworkElementAutomationPeer(owner, controlType, PatternInterface.Toggle), IToggleProvider
{
    private ToggleButton Button => (ToggleButton)Owner;

    public ToggleState ToggleState => Button.IsChecked switch { true => ToggleState.On, false => ToggleState.Off, null => ToggleState.Indeterminate };

    /// <summary>
    /// Goes from false to true, true to false and null to true, so it never reaches Indeterminate;
    /// the framework's peer cycles a three-state button through Indeterminate.
    /// </summary>
    public void Toggle() => Button.IsChecked = Button.IsChecked != true;
}

public sealed class CheckBoxAutomationPeer(CheckBox owner) : ToggleButtonAutomationPeer(owner, AutomationControlType.CheckBox);

public sealed class TextBoxAutomationPeer(TextBox owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.Edit, PatternInterface.Value), IValueProvider
{
    private TextBox Box => (TextBox)Owner;

    public string Value => Box.Text;

    public bool IsReadOnly => Box.IsReadOnly;

    public void SetValue(string value) =>
        Box.Text = Box.IsReadOnly ? throw new InvalidOperationException("The text box is read-only.") : value;
}

public sealed class SliderAutomationPeer(Slider owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.Slider, PatternInterface.RangeValue), IRangeValueProvider
{
    private Slider Slider => (Slider)Owner;

    public double Value => Slider.Value;

    public bool IsReadOnly => !Slider.IsEnabled;

    public double Maximum => Slider.Maximum;

    public double Minimum => Slider.Minimum;

    public double LargeChange => Slider.LargeChange;

    public double SmallChange => Slider.SmallChange;

    /// <summary>
    /// Passes any value on without a range check; the framework's peer throws
    /// ArgumentOutOfRangeException for a value outside Minimum to Maximum.
    /// </summary>
    public void SetValue(double value) => Slider.Value = value;
}

public sealed class ScrollViewerAutomationPeer(ScrollViewer owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.Pane, PatternInterface.Scroll), IScrollProvider
{
    private ScrollViewer Viewer => (ScrollViewer)Owner;

    public bool HorizontallyScrollable => Viewer.ScrollableWidth > 0;

    public bool VerticallyScrollable => Viewer.ScrollableHeight > 0;

    /// <summary>-1, UI Automation's NoScroll, where there is nothing to scroll.</summary>
    public double HorizontalScrollPercent => HorizontallyScrollable ? 100 * Viewer.HorizontalOffset / Viewer.ScrollableWidth : -1;

    public double VerticalScrollPercent => VerticallyScrollable ? 100 * Viewer.VerticalOffset / Viewer.ScrollableHeight : -1;

    public double HorizontalViewSize => 100 * Viewer.ActualWidth / (Viewer.ActualWidth + Viewer.ScrollableWidth);

    public double VerticalViewSize => 100 * Viewer.ActualHeight / (Viewer.ActualHeight + Viewer.ScrollableHeight);

    /// <summary>A negative percent (NoScroll) leaves that direction as it is.</summary>
    public void SetScrollPercent(double horizontalPercent, double verticalPercent) => Viewer.ChangeView(
        horizontalPercent < 0 ? null : horizontalPercent * Viewer.ScrollableWidth / 100,
        verticalPercent < 0 ? null : verticalPercent * Viewer.ScrollableHeight / 100,
        null);

    public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount) => Viewer.ChangeView(
        Viewer.HorizontalOffset + Step(horizontalAmount, Viewer.ActualWidth),
        Viewer.VerticalOffset + Step(verticalAmount, Viewer.ActualHeight),
        null);

    /// <summary>A large step is a viewport, a small one 16 layout units.</summary>
    private static double Step(ScrollAmount amount, double viewport) => amount switch
    {
        ScrollAmount.LargeIncrement => viewport,
        ScrollAmount.LargeDecrement => -viewport,
        ScrollAmount.SmallIncrement => 16,
        ScrollAmount.SmallDecrement => -16,
        _ => 0,
    };
}

public sealed class ExpanderAutomationPeer(Expander owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.Group, PatternInterface.ExpandCollapse), IExpandCollapseProvider
{
    private Expander Expander => (Expander)Owner;

    public ExpandCollapseState ExpandCollapseState => Expander.IsExpanded ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

    public void Expand() => Expander.IsExpanded = true;

    public void Collapse() => Expander.IsExpanded = false;
}

public abstract class ItemsControlAutomationPeer(ItemsControl owner, AutomationControlType controlType, params PatternInterface[] patterns)
    : FrameworkElementAutomationPeer(owner, controlType, patterns)
{
    public abstract ItemAutomationPeer CreateItemAutomationPeer(object item);
}

/// <summary>Selects one item at a time.</summary>
public sealed class ListViewAutomationPeer(ListView owner) : ItemsControlAutomationPeer(owner, AutomationControlType.List, PatternInterface.Selection), ISelectionProvider
{
    public override ItemAutomationPeer CreateItemAutomationPeer(object item) => new ListViewItemDataAutomationPeer(item, this);

    /// <summary>
    /// Fixed false here whatever the list's SelectionMode; the framework's selector peer gives true
    /// for Multiple and Extended modes.
    /// </summary>
    public bool CanSelectMultiple => false;

    public bool IsSelectionRequired => false;

    public IRawElementProviderSimple[] GetSelection() =>
        ((ListView)Owner).SelectedItem is { } item ? new[] { ProviderFromPeer(CreateItemAutomationPeer(item)) } : Array.Empty<IRawElementProviderSimple>();
}

/// <summary>The container's own peer; selection belongs to the data item's peer.</summary>
public sealed class ListViewItemAutomationPeer(ListViewItem owner) : FrameworkElementAutomationPeer(owner, AutomationControlType.ListItem);

public class ItemAutomationPeer(object item, ItemsControlAutomationPeer parent, params PatternInterface[] patterns)
    : AutomationPeer(AutomationControlType.ListItem, patterns)
{
    public object Item => item;

    public ItemsControlAutomationPeer ItemsControlAutomationPeer => parent;

    public override string GetName() => item.ToString() ?? "";
}

public sealed class ListViewItemDataAutomationPeer(object item, ListViewAutomationPeer parent)
    : ItemAutomationPeer(item, parent, PatternInterface.SelectionItem, PatternInterface.ScrollItem), ISelectionItemProvider, IScrollItemProvider
{
    private ListView List => (ListView)ItemsControlAutomationPeer.Owner;

    public bool IsSelected => Equals(List.SelectedItem, Item);

    public IRawElementProviderSimple SelectionContainer => ProviderFromPeer(ItemsControlAutomationPeer);

    public void Select() => List.SelectedItem = Item;

    /// <summary>With one item at a time, adding an item selects it.</summary>
    public void AddToSelection() => Select();

    public void RemoveFromSelection() => List.SelectedItem = IsSelected ? null : List.SelectedItem;

    public void ScrollIntoView() => List.ScrollIntoView(Item);
}
