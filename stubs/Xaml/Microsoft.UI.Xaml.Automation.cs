// Stand-in for the UI framework's automation properties, kept per element, and pattern enums.
namespace Microsoft.UI.Xaml.Automation;

public enum AccessibilityView { Content, Control, Raw }

public enum ToggleState { Off, On, Indeterminate }

public enum ScrollAmount { LargeDecrement, SmallDecrement, NoAmount, LargeIncrement, SmallIncrement }

public enum ExpandCollapseState { Collapsed, Expanded, PartiallyExpanded, LeafNode }

public static class AutomationProperties
{
    public static string? GetAutomationId(DependencyObject element) => Get<string>(element, "AutomationId");

    public static void SetAutomationId(DependencyObject element, string value) => element.AttachedValues["AutomationId"] = value;

    public static string? GetName(DependencyObject element) => Get<string>(element, "Name");

    public static void SetName(DependencyObject element, string value) => element.AttachedValues["Name"] = value;

    public static string? GetHelpText(DependencyObject element) => Get<string>(element, "HelpText");

    public static void SetHelpText(DependencyObject element, string value) => element.AttachedValues["HelpText"] = value;

    public static string? GetItemStatus(DependencyObject element) => Get<string>(element, "ItemStatus");

    public static void SetItemStatus(DependencyObject element, string value) => element.AttachedValues["ItemStatus"] = value;

    public static AccessibilityView GetAccessibilityView(DependencyObject element) => Get<AccessibilityView>(element, "AccessibilityView");

    public static void SetAccessibilityView(DependencyObject element, AccessibilityView value) => element.AttachedValues["AccessibilityView"] = value;

    /// <summary>
    /// An unset string property reads as null in this stub, unlike the framework, where Name,
    /// AutomationId, HelpText and ItemStatus default to an empty string.
    /// </summary>
    private static T? Get<T>(DependencyObject element, string name) =>
        element.AttachedValues.TryGetValue(name, out var value) ? (T?)value : default;
}
