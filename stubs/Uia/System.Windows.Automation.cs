// Stand-in for the Windows UI Automation types (UIAutomationTypes), which Mono does not ship:
// the identifiers the provider reads, with UI Automation's own numbers, and the pattern enums.
namespace System.Windows.Automation;

/// <summary>
/// Carries only its numeric Id here; the UIAutomationTypes class, an AutomationIdentifier, also has
/// a ProgrammaticName.
/// </summary>
public sealed class AutomationProperty
{
    internal AutomationProperty(int id) => Id = id;

    public int Id { get; }
}

public static class AutomationElementIdentifiers
{
    public static readonly AutomationProperty ControlTypeProperty = new(30003), NameProperty = new(30005),
        HasKeyboardFocusProperty = new(30008), IsKeyboardFocusableProperty = new(30009), IsEnabledProperty = new(30010),
        AutomationIdProperty = new(30011), ClassNameProperty = new(30012), HelpTextProperty = new(30013),
        IsControlElementProperty = new(30016), IsContentElementProperty = new(30017), IsOffscreenProperty = new(30022),
        ItemStatusProperty = new(30026);
}

public static class SelectionItemPatternIdentifiers
{
    public static readonly AutomationProperty IsSelectedProperty = new(30079);
}

/// <summary>
/// Holds only Id here, while the UIAutomationTypes ControlType also gives LocalizedControlType and
/// its required patterns and properties.
/// </summary>
public sealed class ControlType
{
    private ControlType(int id) => Id = id;

    public int Id { get; }

    public static readonly ControlType Button = new(50000), Calendar = new(50001), CheckBox = new(50002), ComboBox = new(50003),
        Edit = new(50004), Hyperlink = new(50005), Image = new(50006), ListItem = new(50007),
        List = new(50008), Menu = new(50009), MenuBar = new(50010), MenuItem = new(50011), ProgressBar = new(50012),
        RadioButton = new(50013), ScrollBar = new(50014), Slider = new(50015), Spinner = new(50016),
        StatusBar = new(50017), Tab = new(50018), TabItem = new(50019), Text = new(50020),
        ToolBar = new(50021), ToolTip = new(50022), Tree = new(50023), TreeItem = new(50024),
        Custom = new(50025), Group = new(50026), Thumb = new(50027), DataGrid = new(50028),
        DataItem = new(50029), Document = new(50030), SplitButton = new(50031), Window = new(50032),
        Pane = new(50033), Header = new(50034), HeaderItem = new(50035), Table = new(50036),
        TitleBar = new(50037), Separator = new(50038);
}

public enum ToggleState { Off, On, Indeterminate }

public enum ScrollAmount { LargeDecrement, SmallDecrement, NoAmount, LargeIncrement, SmallIncrement }

public enum ExpandCollapseState { Collapsed, Expanded, PartiallyExpanded, LeafNode }
