using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SysAutomation = System.Windows.Automation;
using System.Windows.Automation.Provider;
using Windows.Win32;
using Uno.Foundation.Logging;
using Uno.UI.Hosting;
using ISelectionItemProvider = Microsoft.UI.Xaml.Automation.Provider.ISelectionItemProvider;
using Rect = System.Windows.Rect;
using WinFoundation = Windows.Foundation;

namespace Uno.UI.Runtime.Skia.Win32.Accessibility;

/// <summary>
/// Implements System.Windows.Automation.Provider.IRawElementProviderFragment and
/// IRawElementProviderSimple for a Uno UIElement, enabling Windows UIAutomation clients
/// to discover and interact with Uno controls via accessibility APIs.
/// </summary>
[SupportedOSPlatform("windows6.2")]
internal sealed class Win32UiaElementProvider :
    IRawElementProviderFragment,
    IRawElementProviderSimple
{
    /// <summary>
    /// Raw property ids tested as alternatives to the matching System.Windows.Automation identifier
    /// Ids, so a request matches on either form.
    /// </summary>
    private const int UIA_NamePropertyId = 30005;
    private const int UIA_AutomationIdPropertyId = 30011;
    private const int UIA_IsOffscreenPropertyId = 30022;

    /// <summary>
    /// The window host. Its Hwnd anchors every screen-coordinate conversion, and it is passed on to
    /// each provider created during navigation and to the pattern wrappers.
    /// </summary>
    private readonly Win32WindowWrapper _windowWrapper;
    /// <summary>
    /// The single element this provider answers for. The provider keeps no other state, so two
    /// instances built for the same element behave identically.
    /// </summary>
    private readonly UIElement _element;

    /// <summary>
    /// Construction only stores the two references. The navigation helpers rely on this and build a
    /// new instance on every call instead of looking one up.
    /// </summary>
    internal Win32UiaElementProvider(
        Win32WindowWrapper windowWrapper,
        UIElement element)
    {
        _windowWrapper = windowWrapper;
        _element = element;
    }

    #region IRawElementProviderSimple

    /// <summary>
    /// ServerSideProvider marks this as a provider running inside the application's own process
    /// rather than a client-side proxy.
    /// </summary>
    ProviderOptions IRawElementProviderSimple.ProviderOptions =>
        ProviderOptions.ServerSideProvider;

    /// <summary>
    /// Any exception thrown while reading a peer, an attached property or the visual tree becomes
    /// null, which a UIA client reads as the property not being supported.
    /// </summary>
    object? IRawElementProviderSimple.GetPropertyValue(int propertyId)
    {
        try
        {
            return GetPropertyValueCore(propertyId);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The caller is blocked for at most two seconds while the owning thread computes the value. A
    /// timeout returns null, which looks the same to the client as an unsupported property.
    /// </summary>
    private object? GetPropertyValueCore(int propertyId)
    {
        // When called from another thread, dispatch the call to the element's owning thread.
        if (_element.DispatcherQueue is { } dq && !dq.HasThreadAccess)
        {
            // Written by the lambda on the owning thread and read here only after the event has
            // been set or the wait has ended.
            object? result = null;
            using (var ev = new ManualResetEventSlim(false))
            {
                // If TryEnqueue returns false, the queue did not accept the work, and control
                // falls through to the direct call below on the current thread.
                if (dq.TryEnqueue(() =>
                {
                    try { result = GetPropertyValueOnUiThread(propertyId); }
                    finally { ev.Set(); }
                }))
                {
                    // The two-second cap keeps an unresponsive UI thread from hanging the
                    // automation client indefinitely.
                    if (!ev.Wait(TimeSpan.FromSeconds(2)))
                        return null;
                    return result;
                }
            }

            // Reached only when the queue refused the work item, so the lookup runs on the calling
            // thread instead.
            return GetPropertyValueOnUiThread(propertyId);
        }

        // Reached when the element has no DispatcherQueue or the caller already owns it.
        return GetPropertyValueOnUiThread(propertyId);
    }

    /// <summary>
    /// Ids are tested in a fixed order: AutomationId, IsSelected, the IsXxxPatternAvailable ids,
    /// Name, and then the peer-backed properties. Only the checks before the peer-null test can
    /// answer for an element without a peer, and any unrecognised id ends as null.
    /// </summary>
    private object? GetPropertyValueOnUiThread(int propertyId)
    {
        if (propertyId == SysAutomation.AutomationElementIdentifiers.AutomationIdProperty.Id ||
            propertyId == UIA_AutomationIdPropertyId)
        {
            // An unset AutomationId is reported as an empty string.
            var automationId = AutomationProperties.GetAutomationId(_element);
            // Unlike the other string properties below, this one never returns null.
            return automationId ?? string.Empty;
        }

        // The selected state is resolved through the owning ItemsControl's item peer when available.
        if (propertyId == SysAutomation.SelectionItemPatternIdentifiers.IsSelectedProperty.Id)
        {
            // Always a boolean: when no selection item pattern is found, the answer is false
            // rather than null.
            return GetSelectionItemIsSelected();
        }

        // For example, 30031 maps to Invoke, and the answer becomes whether the peer (or the
        // selector item's data peer) supplies an Invoke pattern.
        var patternInterface = MapIsPatternAvailablePropertyToPatternInterface(propertyId);
        if (patternInterface is not null)
        {
            // Availability is judged on the raw peer pattern before Win32UiaPatternAdapters wraps
            // it, so this can report true for a pattern whose wrapped form GetPatternProvider
            // returns as null.
            return GetPatternOnUiThread(patternInterface.Value) is not null;
        }

        // Created only after the id checks above, because every remaining branch reads from it.
        // The result may be null for elements that have no peer.
        var peer = _element.GetOrCreateAutomationPeer();
        if (propertyId == SysAutomation.AutomationElementIdentifiers.NameProperty.Id ||
            propertyId == UIA_NamePropertyId)
        {
            // The peer's name wins, and AutomationProperties.Name is the fallback. When both are
            // null or empty, the answer is null, not an empty string.
            var peerName = peer?.GetName();

            if (!string.IsNullOrEmpty(peerName))
            {
                return peerName;
            }

            var automationName = AutomationProperties.GetName(_element);
            if (!string.IsNullOrEmpty(automationName))
            {
                return automationName;
            }

            return null;
        }

        // With no peer, ControlType is the only remaining property that gets an answer; every
        // other one reads as null.
        if (peer == null)
        {
            // Fallback when the element has no peer: still expose a control type.
            if (propertyId == SysAutomation.AutomationElementIdentifiers.ControlTypeProperty.Id)
            {
                return SysAutomation.ControlType.Custom.Id;
            }

            return null;
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.ControlTypeProperty.Id)
        {
            // Peer control types without an entry in the map are reported as Custom.
            return MapToSystemControlType(peer.GetAutomationControlType());
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.ClassNameProperty.Id)
        {
            return peer.GetClassName();
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.IsControlElementProperty.Id)
        {
            return peer.IsControlElement();
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.IsContentElementProperty.Id)
        {
            return peer.IsContentElement();
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.IsEnabledProperty.Id)
        {
            return peer.IsEnabled();
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.IsOffscreenProperty.Id ||
            propertyId == UIA_IsOffscreenPropertyId)
        {
            // Check if element has zero-size bounds or is outside the window
            Rect bounds = GetBoundsOnUiThread();
            // A zero-width or zero-height element counts as offscreen, as does the zero-size Rect
            // that GetBoundsOnUiThread returns when it fails.
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return true;
            }

            // Check if element is outside window client area
            var winPoint = new Point(0, 0);
            // Builds the client area in screen coordinates: the origin comes from ClientToScreen
            // and the size from GetClientRect, whose left and top are zero, so right and bottom
            // are the client width and height.
            PInvoke.ClientToScreen((Windows.Win32.Foundation.HWND)_windowWrapper.Hwnd, ref winPoint);
            PInvoke.GetClientRect((Windows.Win32.Foundation.HWND)_windowWrapper.Hwnd, out var clientRect);
            var windowRect = new Rect(winPoint.X, winPoint.Y, clientRect.right, clientRect.bottom);
            // Example: client origin (100,50) with an 800x600 client gives 100..900 by 50..650. An
            // element at (950,60) sized 40x20 does not overlap it, so Intersect is empty and the
            // element is offscreen.
            var intersection = Rect.Intersect(bounds, windowRect);
            return intersection.IsEmpty;
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.HelpTextProperty.Id)
        {
            var helpText = peer.GetHelpText();
            if (!string.IsNullOrEmpty(helpText))
            {
                return helpText;
            }

            return null;
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.ItemStatusProperty.Id)
        {
            // Item status comes from the attached property on the element, not from the peer.
            var itemStatus = AutomationProperties.GetItemStatus(_element);
            if (!string.IsNullOrEmpty(itemStatus))
            {
                return itemStatus;
            }

            return null;
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.HasKeyboardFocusProperty.Id)
        {
            // Focus is compared by reference with the XamlRoot's focused element, so the answer is
            // true only for the exact element, not when one of its descendants holds focus.
            if (_element.XamlRoot is { } xamlRoot)
            {
                var focusedElement = FocusManager.GetFocusedElement(xamlRoot) as DependencyObject;
                return focusedElement == _element;
            }

            // Fallback to peer when XamlRoot not available
            return peer.HasKeyboardFocus();
        }

        if (propertyId == SysAutomation.AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id)
        {
            return peer.IsKeyboardFocusable();
        }

        // Every id not handled above, including ids only the peer could answer, is reported as
        // unsupported.
        return null;
    }

    /// <summary>
    /// Returns the SelectionItem IsSelected value for this element, or <c>false</c> when
    /// no selection item pattern is available.
    /// </summary>
    private bool GetSelectionItemIsSelected()
    {
        // For selector items, prefer the item peer created by the owning ItemsControl's peer.
        if (_element is SelectorItem selectorItem)
        {
            // When the element is not hosted as an item container, owner is null and the code
            // skips to the element's own peer below.
            var owner = ItemsControl.ItemsControlFromItemContainer(selectorItem);
            if (owner?.GetOrCreateAutomationPeer() is ItemsControlAutomationPeer itemsPeer)
            {
                var item = owner.ItemFromContainer(selectorItem);
                if (item is not null)
                {
                    // A data-item peer is created for each query, and only its SelectionItem
                    // pattern is read. Its IsSelected value takes precedence over the container's
                    // own peer.
                    var itemPeer = itemsPeer.CreateItemAutomationPeer(item);
                    if (itemPeer?.GetPattern(PatternInterface.SelectionItem) is ISelectionItemProvider provided)
                    {
                        return provided.IsSelected;
                    }
                }
            }
        }

        // Used for non-selector elements and when the owning ItemsControl path yields no
        // SelectionItem pattern.
        var peer = _element.GetOrCreateAutomationPeer();
        if (peer?.GetPattern(PatternInterface.SelectionItem) is ISelectionItemProvider patternProvider)
        {
            return patternProvider.IsSelected;
        }

        return false;
    }

    /// <summary>
    /// Null because this element has no window handle of its own; the window is represented by the
    /// fragment root.
    /// </summary>
    IRawElementProviderSimple? IRawElementProviderSimple.HostRawElementProvider => null;

    /// <summary>
    /// Maps the UIA pattern id to a peer PatternInterface, fetches the pattern on the owning
    /// thread, and wraps it for the client. A null at any stage means the pattern is unavailable.
    /// </summary>
    object? IRawElementProviderSimple.GetPatternProvider(int patternId)
    {
        // Only a subset of known automation pattern IDs can be mapped into a peer-based pattern
        var patternInterface = MapUiaPatternIdToPatternInterface(patternId);
        // Unmapped ids, including the LegacyIAccessible id, return null without touching the UI
        // thread.
        if (patternInterface is null)
        {
            return null;
        }

        object? winUiPattern = null;

        if (_element.DispatcherQueue is { } dq && !dq.HasThreadAccess)
        {
            using (var ev = new ManualResetEventSlim(false))
            {
                // Uses the same dispatch-and-wait scheme as property reads. A timeout returns null
                // before any wrapping is attempted.
                if (dq.TryEnqueue(() =>
                {
                    try { winUiPattern = GetPatternOnUiThread(patternInterface.Value); }
                    finally { ev.Set(); }
                }))
                {
                    if (!ev.Wait(TimeSpan.FromSeconds(2)))
                        return null;
                }
                else
                {
                    // The queue refused the work item, so the lookup runs on the calling thread,
                    // and its result is wrapped like any other.
                    winUiPattern = GetPatternOnUiThread(patternInterface.Value);
                }
            }
        }
        else
        {
            winUiPattern = GetPatternOnUiThread(patternInterface.Value);
        }

        // The adapter receives the raw peer pattern, the UIA pattern id, the window and the
        // element, and produces the object the UIA client actually receives.
        var result = Win32UiaPatternAdapters.WrapPattern(winUiPattern, patternId, _windowWrapper, _element);
        // Diagnostics only: logs at Debug level when a button lacks Invoke or a toggle-type
        // control lacks Toggle, and leaves the returned value unchanged.
        if (result is null && this.Log().IsDebugEnabled())
        {
            if (patternInterface == PatternInterface.Invoke && _element is ButtonBase)
            {
                this.Log().Debug($"InvokePattern null for ButtonBase (AutomationId={AutomationProperties.GetAutomationId(_element)})");
            }
            else if (patternInterface == PatternInterface.Toggle &&
                     _element is CheckBox or ToggleButton)
            {
                this.Log().Debug($"TogglePattern null for {_element.GetType().Name} (AutomationId={AutomationProperties.GetAutomationId(_element)})");
            }
        }

        return result;
    }

    /// <summary>
    /// Asks the element's own peer first. A selector item whose own peer lacks the pattern falls
    /// back to the data-item peer from its owning ItemsControl.
    /// </summary>
    private object? GetPatternOnUiThread(PatternInterface patternInterface)
    {
        var peer = _element.GetOrCreateAutomationPeer();
        var result = peer?.GetPattern(patternInterface);
        if (result is null && _element is SelectorItem selectorItem)
        {
            result = GetDataPeerPattern(selectorItem, patternInterface);
        }

        return result;
    }

    /// <summary>
    /// Returns null when the container has no owning ItemsControl, when the owner's peer is not an
    /// ItemsControlAutomationPeer, or when no item maps to the container.
    /// </summary>
    private static object? GetDataPeerPattern(SelectorItem selectorItem, PatternInterface patternInterface)
    {
        var owner = ItemsControl.ItemsControlFromItemContainer(selectorItem);
        if (owner?.GetOrCreateAutomationPeer() is not ItemsControlAutomationPeer itemsPeer)
        {
            return null;
        }

        var item = owner.ItemFromContainer(selectorItem);
        if (item is null)
        {
            return null;
        }

        var itemPeer = itemsPeer.CreateItemAutomationPeer(item);
        return itemPeer?.GetPattern(patternInterface);
    }

    #endregion

    #region IRawElementProviderFragment

    /// <summary>
    /// Uses the same dispatch-and-wait scheme as property reads, and any exception is reported as
    /// null, which a client reads as having no neighbour in that direction.
    /// </summary>
    IRawElementProviderFragment? IRawElementProviderFragment.Navigate(
        NavigateDirection direction)
    {
        try
        {
            // Ensure we're on the UI thread for XamlRoot and property access
            if (_element.DispatcherQueue is { } dq && !dq.HasThreadAccess)
            {
                IRawElementProviderFragment? result = null;
                using (var ev = new ManualResetEventSlim(false))
                {
                    if (dq.TryEnqueue(() =>
                    {
                        try { result = NavigateCore(direction); }
                        finally { ev.Set(); }
                    }))
                    {
                        // A timeout also reports no neighbour, so a slow UI thread can make parts
                        // of the tree look empty to the client.
                        if (!ev.Wait(TimeSpan.FromSeconds(2)))
                            return null;
                        return result;
                    }
                }

                return NavigateCore(direction);
            }

            return NavigateCore(direction);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Each direction is computed from the current visual tree at call time; nothing is cached
    /// between calls.
    /// </summary>
    private IRawElementProviderFragment? NavigateCore(NavigateDirection direction)
    {
        return direction switch
        {
            NavigateDirection.Parent => GetParent(),

            NavigateDirection.FirstChild =>
                GetFirstChild(_element, _windowWrapper),

            NavigateDirection.LastChild =>
                GetLastChild(_element, _windowWrapper),

            NavigateDirection.NextSibling =>
                GetNextSibling(),

            NavigateDirection.PreviousSibling =>
                GetPreviousSibling(),

            _ => null
        };
    }

    /// <summary>
    /// RuntimeHelpers.GetHashCode is identity-based, so the separate provider instances that
    /// navigation creates for one element report equal runtime ids.
    /// </summary>
    int[]? IRawElementProviderFragment.GetRuntimeId()
    {
        // 3 is UiaAppendRuntimeId; the element's identity hash keeps the id unique while it is alive.
        return new[] { 3, RuntimeHelpers.GetHashCode(_element) };
    }

    /// <summary>
    /// Can block the caller for up to two seconds when it is not on the owning thread.
    /// </summary>
    Rect IRawElementProviderFragment.BoundingRectangle => GetBounds();

    /// <summary>
    /// A new root provider is created on each read. It gets the host's RootElement, or null when
    /// the wrapper is not an IXamlRootHost.
    /// </summary>
    IRawElementProviderFragmentRoot? IRawElementProviderFragment.FragmentRoot => GetFragmentRoot();

    /// <summary>
    /// No other UIA fragment trees are embedded beneath this element.
    /// </summary>
    IRawElementProviderSimple[]? IRawElementProviderFragment.GetEmbeddedFragmentRoots() => Array.Empty<IRawElementProviderSimple>();

    void IRawElementProviderFragment.SetFocus()
    {
        // Only Control elements can take focus here; for any other UIElement the request does
        // nothing.
        if (_element is Control control)
        {
            if (_element.DispatcherQueue is { } dq && !dq.HasThreadAccess)
            {
                using (var ev = new ManualResetEventSlim(false))
                {
                    dq.TryEnqueue(() =>
                    {
                        try
                        {
                            control.Focus(FocusState.Programmatic);
                        }
                        finally
                        {
                            ev.Set();
                        }
                    });
                    // Waits up to two seconds for focus to be applied. Whether Focus succeeded is
                    // not reported back to UIA.
                    ev.Wait(TimeSpan.FromSeconds(2));
                }
            }
            else
            {
                control.Focus(FocusState.Programmatic);
            }
        }
    }

    #endregion

    #region Child Navigation Helpers

    /// <summary>
    /// Static and internal, with the parent and window passed in explicitly, so it can list the
    /// children of any element, not only this provider's element.
    /// </summary>
    internal static IRawElementProviderFragment? GetFirstChild(UIElement parent, Win32WindowWrapper windowWrapper)
    {
        // Builds the whole filtered list even though only the first entry is used.
        var children = GetAcceptableChildren(parent);
        return children.Count > 0
            ? new Win32UiaElementProvider(windowWrapper, children[0])
            : null;
    }

    internal static IRawElementProviderFragment? GetLastChild(UIElement parent, Win32WindowWrapper windowWrapper)
    {
        var children = GetAcceptableChildren(parent);
        // children[^1] is the last entry of the filtered list, following visual order.
        return children.Count > 0
            ? new Win32UiaElementProvider(windowWrapper, children[^1])
            : null;
    }

    #endregion

    #region Helpers

    private IRawElementProviderFragmentRoot GetFragmentRoot()
    {
        // When the wrapper is not an IXamlRootHost, the root provider is built with a null root
        // element.
        UIElement? root = _windowWrapper is IXamlRootHost host ? host.RootElement : null;
        return new Win32UiaRootProvider(_windowWrapper, root);
    }

    private IRawElementProviderFragment? GetParent()
    {
        // Null at the top of the visual tree, or when the chain of Raw-view ancestors runs out
        // without reaching a UIElement.
        if (GetExposedParent(_element) is not UIElement parent)
        {
            return null;
        }

        // If the parent is the host's root element,
        // return the HWND root provider instead.
        var hostRoot = (_windowWrapper as IXamlRootHost)?.RootElement;
        // The host root is replaced by the window-level fragment root, so upward navigation ends
        // at that provider instead of at an element provider for the root.
        if (hostRoot != null && parent == hostRoot)
        {
            return GetFragmentRoot();
        }

        return new Win32UiaElementProvider(_windowWrapper, parent);
    }

    /// <summary>
    /// The visual parent, past the Raw-view wrappers that GetAcceptableChildren looks through, so
    /// parent and siblings agree with the list the element was found in.
    /// </summary>
    private static UIElement? GetExposedParent(UIElement element)
    {
        // Example: a Button inside a Raw-view Grid inside a StackPanel reports the StackPanel as
        // its parent. GetAcceptableChildren on the StackPanel flattens the Grid and lists the
        // Button directly, so the two answers agree.
        var parent = VisualTreeHelper.GetParent(element) as UIElement;
        while (parent is not null && AutomationProperties.GetAccessibilityView(parent) == AccessibilityView.Raw)
        {
            parent = VisualTreeHelper.GetParent(parent) as UIElement;
        }

        return parent;
    }

    /// <summary>
    /// Returns the next acceptable sibling's provider, or null.
    /// </summary>
    private IRawElementProviderFragment? GetNextSibling()
    {
        // Siblings are recomputed from the parent's filtered list on every call, so stepping
        // through n siblings rebuilds that list n times.
        if (GetExposedParent(_element) is not UIElement parent)
        {
            return null;
        }

        var siblings = GetAcceptableChildren(parent);
        // Siblings come from the exposed parent's filtered list. If this element is not in that
        // list, IndexOf returns -1 and no sibling is reported.
        var index = siblings.IndexOf(_element);
        // Example: with siblings [A, B, C], B at index 1 (less than 2) gives C, while C at index 2
        // gives null.
        return index >= 0 && index < siblings.Count - 1
            ? new Win32UiaElementProvider(_windowWrapper, siblings[index + 1])
            : null;
    }

    /// <summary>
    /// Returns the previous acceptable sibling's provider, or null.
    /// </summary>
    private IRawElementProviderFragment? GetPreviousSibling()
    {
        if (GetExposedParent(_element) is not UIElement parent)
        {
            return null;
        }

        var siblings = GetAcceptableChildren(parent);
        var index = siblings.IndexOf(_element);
        // Index 0 (first child) and -1 (not listed) both give null.
        return index > 0
            ? new Win32UiaElementProvider(_windowWrapper, siblings[index - 1])
            : null;
    }

    /// <summary>
    /// Returns the children of <paramref name="parent"/> that pass the acceptance filter,
    /// descending through elements that are not exposed themselves.
    /// </summary>
    private static List<UIElement> GetAcceptableChildren(UIElement? parent)
    {
        var result = new List<UIElement>();
        // A null parent yields an empty list, and every caller handles that as having no children.
        if (parent is null)
        {
            return result;
        }

        try
        {
            // For an ItemsRepeater, use the children reported by its automation peer.
            if (parent is ItemsRepeater repeater &&
                repeater.GetOrCreateAutomationPeer() is RepeaterAutomationPeer repeaterPeer)
            {
                // For an ItemsRepeater, the children are what its peer reports, filtered by
                // ChildIsAcceptable, and its visual children are not examined. Peer children that
                // are not FrameworkElementAutomationPeer instances are dropped.
                var peerChildren = repeaterPeer.GetChildren();
                if (peerChildren is not null)
                {
                    foreach (var child in peerChildren)
                    {
                        if (child is FrameworkElementAutomationPeer fep &&
                            fep.Owner is { } childOwner &&
                            ChildIsAcceptable(childOwner))
                        {
                            result.Add(childOwner);
                        }
                    }
                }

                // Returns here even when the peer reported null, giving an empty list rather than
                // falling back to visual children.
                return result;
            }

            // Children are taken in visual index order, and First, Last, Next and Previous
            // navigation all depend on that order.
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is not UIElement uiChild)
                {
                    continue;
                }

                // An acceptable child is listed if it has a peer, an AutomationId or any visual
                // children; otherwise it is not listed itself. A child that is not acceptable is
                // descended into only when its view is Raw, so a hidden, stub or closed-popup
                // child with any other view drops its whole subtree.
                if (ChildIsAcceptable(uiChild))
                {
                    var childPeer = uiChild.GetOrCreateAutomationPeer();
                    var hasAutomationId = !string.IsNullOrEmpty(AutomationProperties.GetAutomationId(uiChild));
                    // Elements with visual children are kept as structural containers.
                    var hasChildren = VisualTreeHelper.GetChildrenCount(uiChild) > 0;
                    if (childPeer is not null || hasAutomationId || hasChildren)
                    {
                        result.Add(uiChild);
                    }
                    else
                    {
                        AddAcceptableDescendants(uiChild, result);
                    }
                }
                else if (AutomationProperties.GetAccessibilityView(uiChild) == AccessibilityView.Raw)
                {
                    // Descend into Raw-view elements (grid/stack panels used as layout wrappers)
                    AddAcceptableDescendants(uiChild, result);
                }
            }
        }
        catch
        {
            // VisualTree unavailable in this state; return what was collected
        }

        // After an exception, the entries collected before the failure are still returned.
        return result;
    }

    /// <summary>
    /// Appends in depth-first visual order, so descendants take the position of their Raw-view
    /// wrapper within the parent's list. Recursion depth follows the depth of nested wrappers.
    /// </summary>
    private static void AddAcceptableDescendants(UIElement element, List<UIElement> result)
    {
        try
        {
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is not UIElement uiChild)
                {
                    continue;
                }

                // Non-acceptable children are handled the same way as at the top level: only
                // Raw-view ones are descended into.
                if (!ChildIsAcceptable(uiChild))
                {
                    // Keep descending for Raw-view wrappers only
                    if (AutomationProperties.GetAccessibilityView(uiChild) == AccessibilityView.Raw)
                    {
                        AddAcceptableDescendants(uiChild, result);
                    }

                    continue;
                }

                var childPeer = uiChild.GetOrCreateAutomationPeer();
                var hasAutomationId = !string.IsNullOrEmpty(AutomationProperties.GetAutomationId(uiChild));
                var hasChildren = VisualTreeHelper.GetChildrenCount(uiChild) > 0;
                // Uses the same keep rule as GetAcceptableChildren (peer, AutomationId, or visual
                // children), written here as separate branches.
                if (childPeer is not null || hasAutomationId)
                {
                    result.Add(uiChild);
                }
                else if (hasChildren)
                {
                    // Structural container without a peer: still expose it.
                    result.Add(uiChild);
                }
                else
                {
                    // Reached only for an acceptable child with no peer, no AutomationId and no
                    // visual children.
                    AddAcceptableDescendants(uiChild, result);
                }
            }
        }
        catch
        {
            // VisualTree unavailable in this state
        }
    }

    /// <summary>
    /// Returns true if <paramref name="element"/> is in the visual-tree subtree of
    /// <paramref name="root"/> (or equals it).
    /// </summary>
    internal static bool IsInTree(UIElement element, UIElement? root)
    {
        // Walks up visual parents starting from the element itself. A null root is never matched,
        // so the result is then false.
        UIElement? current = element;
        while (current is not null)
        {
            if (current == root)
            {
                return true;
            }

            current = VisualTreeHelper.GetParent(current) as UIElement;
        }

        return false;
    }

    /// <summary>
    /// The checks run in order and the first failure returns false. Only the element itself is
    /// checked; hidden ancestors are excluded because the callers do not descend into them.
    /// </summary>
    internal static bool ChildIsAcceptable(UIElement element)
    {
        // ElementStub is a placeholder that hasn't materialized yet; no accessible content.
        if (element is ElementStub)
        {
            // Checked first, before the element's properties are read.
            return false;
        }

        // Hidden elements are not accessible
        if (element.Visibility != Visibility.Visible)
        {
            // Any value other than Visible, including Collapsed, excludes the element.
            return false;
        }

        // Closed popups are not part of the UIA tree.
        if (element is Popup popup && !popup.IsOpen)
        {
            return false;
        }

        // Elements in the Raw accessibility view are excluded from the UI Automation tree
        if (AutomationProperties.GetAccessibilityView(element) == AccessibilityView.Raw)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any failure off the owning thread comes back as new Rect(), a zero-size rectangle at the
    /// origin, which the IsOffscreen branch counts as offscreen.
    /// </summary>
    private Rect GetBounds()
    {
        // Bounds access must also be dispatched to the owning thread.
        if (_element.DispatcherQueue is { } dq && !dq.HasThreadAccess)
        {
            var tempResult = new Rect();
            using (var ev = new ManualResetEventSlim(false))
            {
                if (dq.TryEnqueue(() =>
                {
                    try { tempResult = GetBoundsOnUiThread(); }
                    finally { ev.Set(); }
                }))
                {
                    // The rectangle is returned after the wait whether or not the wait timed out.
                    ev.Wait(TimeSpan.FromSeconds(2));
                    return tempResult;
                }
            }

            // The queue refused the work item, so a zero-size rectangle is returned without
            // computing bounds.
            return new Rect();
        }

        return GetBoundsOnUiThread();
    }

    private Rect GetBoundsOnUiThread()
    {
        try
        {
            if (_element is not FrameworkElement fe)
            {
                return new Rect();
            }

            // A non-FrameworkElement was already answered above with a zero-size rectangle. Here,
            // a NaN, zero or negative size triggers one forced layout pass.
            var width = fe.ActualWidth;
            var height = fe.ActualHeight;
            // Force layout if ActualWidth/Height hasn't been updated yet.
            if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0)
            {
                try
                {
                    fe.UpdateLayout();
                }
                catch
                {
                    // Continue with what we have
                }
                // The size is re-read after layout and may still be NaN or non-positive; such
                // values are clamped to zero below.
                width = fe.ActualWidth;
                height = fe.ActualHeight;
            }
            // If still NaN or negative, clamp to zero.
            width = (double.IsNaN(width) || width < 0) ? 0 : width;
            height = (double.IsNaN(height) || height < 0) ? 0 : height;

            // Screen position = client area origin + root-relative position * RasterizationScale.
            var transform = _element.TransformToVisual(null);
            // The element's origin is taken relative to the root, in device-independent units,
            // before it is scaled.
            var rootPoint = transform.TransformPoint(new WinFoundation.Point(0, 0));

            // Without a XamlRoot the scale defaults to 1.0, so the units are treated as pixels.
            var scale = _element.XamlRoot?.RasterizationScale ?? 1.0;

            // Client area origin in screen coordinates (convert client (0,0) to screen)
            var clientOrigin = new Point(0, 0);
            // Converts the client origin (0,0) into screen coordinates; the root-relative offset
            // is added to this point.
            PInvoke.ClientToScreen((Windows.Win32.Foundation.HWND)_windowWrapper.Hwnd, ref clientOrigin);

            // Example: client origin (200,100), root point (10,20), scale 1.5 and size 80x30 give
            // Rect(215, 130, 120, 45).
            return new Rect(
                clientOrigin.X + rootPoint.X * scale,
                clientOrigin.Y + rootPoint.Y * scale,
                width * scale,
                height * scale);
        }
        catch
        {
            // Any failure during transform or layout yields a zero-size rectangle.
            return new Rect();
        }
    }

    /// <summary>
    /// Unknown ids map to null, and so does 10018, so GetPatternProvider returns null for them
    /// before any dispatch.
    /// </summary>
    private static PatternInterface? MapUiaPatternIdToPatternInterface(int patternId)
    {
        return patternId switch
        {
            10000 => PatternInterface.Invoke, // UIA_InvokePatternId
            10001 => PatternInterface.Selection, // UIA_SelectionPatternId
            10002 => PatternInterface.Value, // UIA_ValuePatternId
            10003 => PatternInterface.RangeValue, // UIA_RangeValuePatternId
            10004 => PatternInterface.Scroll, // UIA_ScrollPatternId
            10005 => PatternInterface.ExpandCollapse, // UIA_ExpandCollapsePatternId
            10006 => PatternInterface.Grid, // UIA_GridPatternId
            10007 => PatternInterface.GridItem, // UIA_GridItemPatternId
            10008 => PatternInterface.MultipleView, // UIA_MultipleViewPatternId
            10009 => PatternInterface.Window, // UIA_WindowPatternId
            10010 => PatternInterface.SelectionItem, // UIA_SelectionItemPatternId
            10011 => PatternInterface.Dock, // UIA_DockPatternId
            10012 => PatternInterface.Table, // UIA_TablePatternId
            10013 => PatternInterface.TableItem, // UIA_TableItemPatternId
            10014 => PatternInterface.Text, // UIA_TextPatternId
            10015 => PatternInterface.Toggle, // UIA_TogglePatternId
            10016 => PatternInterface.Transform, // UIA_TransformPatternId
            10017 => PatternInterface.ScrollItem, // UIA_ScrollItemPatternId

            // UIA_LegacyIAccessiblePatternId: not supported by the peer model
            10018 => null,

            10019 => PatternInterface.ItemContainer, // UIA_ItemContainerPatternId
            10020 => PatternInterface.VirtualizedItem, // UIA_VirtualizedItemPatternId
            10021 => PatternInterface.SynchronizedInput, // UIA_SynchronizedInputPatternId
            10022 => PatternInterface.ObjectModel, // UIA_ObjectModelPatternId
            10023 => PatternInterface.Annotation, // UIA_AnnotationPatternId
            10024 => PatternInterface.Text2, // UIA_TextPattern2Id
            10025 => PatternInterface.Styles, // UIA_StylesPatternId
            10026 => PatternInterface.Spreadsheet, // UIA_SpreadsheetPatternId
            10027 => PatternInterface.SpreadsheetItem, // UIA_SpreadsheetItemPatternId
            10028 => PatternInterface.Transform2, // UIA_TransformPattern2Id
            10029 => PatternInterface.TextChild, // UIA_TextChildPatternId
            10030 => PatternInterface.Drag, // UIA_DragPatternId
            10031 => PatternInterface.DropTarget, // UIA_DropTargetPatternId
            10032 => PatternInterface.TextEdit, // UIA_TextEditPatternId
            10033 => PatternInterface.CustomNavigation, // UIA_CustomNavigationPatternId

            _ => null
        };
    }

    /// <summary>
    /// SemanticZoom is reported as Pane, and any control type not listed here is reported as
    /// Custom.
    /// </summary>
    private static int MapToSystemControlType(AutomationControlType controlType) => controlType switch
    {
        AutomationControlType.Button => SysAutomation.ControlType.Button.Id,
        AutomationControlType.Calendar => SysAutomation.ControlType.Calendar.Id,
        AutomationControlType.CheckBox => SysAutomation.ControlType.CheckBox.Id,
        AutomationControlType.ComboBox => SysAutomation.ControlType.ComboBox.Id,
        AutomationControlType.Edit => SysAutomation.ControlType.Edit.Id,
        AutomationControlType.Hyperlink => SysAutomation.ControlType.Hyperlink.Id,
        AutomationControlType.Image => SysAutomation.ControlType.Image.Id,
        AutomationControlType.ListItem => SysAutomation.ControlType.ListItem.Id,
        AutomationControlType.List => SysAutomation.ControlType.List.Id,
        AutomationControlType.Menu => SysAutomation.ControlType.Menu.Id,
        AutomationControlType.MenuBar => SysAutomation.ControlType.MenuBar.Id,
        AutomationControlType.MenuItem => SysAutomation.ControlType.MenuItem.Id,
        AutomationControlType.ProgressBar => SysAutomation.ControlType.ProgressBar.Id,
        AutomationControlType.RadioButton => SysAutomation.ControlType.RadioButton.Id,
        AutomationControlType.ScrollBar => SysAutomation.ControlType.ScrollBar.Id,
        AutomationControlType.Slider => SysAutomation.ControlType.Slider.Id,
        AutomationControlType.Spinner => SysAutomation.ControlType.Spinner.Id,
        AutomationControlType.StatusBar => SysAutomation.ControlType.StatusBar.Id,
        AutomationControlType.Tab => SysAutomation.ControlType.Tab.Id,
        AutomationControlType.TabItem => SysAutomation.ControlType.TabItem.Id,
        AutomationControlType.Text => SysAutomation.ControlType.Text.Id,
        AutomationControlType.ToolBar => SysAutomation.ControlType.ToolBar.Id,
        AutomationControlType.ToolTip => SysAutomation.ControlType.ToolTip.Id,
        AutomationControlType.Tree => SysAutomation.ControlType.Tree.Id,
        AutomationControlType.TreeItem => SysAutomation.ControlType.TreeItem.Id,
        AutomationControlType.Custom => SysAutomation.ControlType.Custom.Id,
        AutomationControlType.Group => SysAutomation.ControlType.Group.Id,
        AutomationControlType.Thumb => SysAutomation.ControlType.Thumb.Id,
        AutomationControlType.DataGrid => SysAutomation.ControlType.DataGrid.Id,
        AutomationControlType.DataItem => SysAutomation.ControlType.DataItem.Id,
        AutomationControlType.Document => SysAutomation.ControlType.Document.Id,
        AutomationControlType.SplitButton => SysAutomation.ControlType.SplitButton.Id,
        AutomationControlType.Window => SysAutomation.ControlType.Window.Id,
        AutomationControlType.Pane => SysAutomation.ControlType.Pane.Id,
        AutomationControlType.Header => SysAutomation.ControlType.Header.Id,
        AutomationControlType.HeaderItem => SysAutomation.ControlType.HeaderItem.Id,
        AutomationControlType.Table => SysAutomation.ControlType.Table.Id,
        AutomationControlType.TitleBar => SysAutomation.ControlType.TitleBar.Id,
        AutomationControlType.Separator => SysAutomation.ControlType.Separator.Id,
        AutomationControlType.SemanticZoom => SysAutomation.ControlType.Pane.Id,
        _ => SysAutomation.ControlType.Custom.Id
    };

    /// <summary>
    /// Only these nine ids are recognised as IsXxxPatternAvailable requests; any other id continues
    /// to the later checks in GetPropertyValueOnUiThread.
    /// </summary>
    private static PatternInterface? MapIsPatternAvailablePropertyToPatternInterface(int propertyId)
    {
        return propertyId switch
        {
            30028 => PatternInterface.ExpandCollapse, // UIA_IsExpandCollapsePatternAvailablePropertyId
            30031 => PatternInterface.Invoke, // UIA_IsInvokePatternAvailablePropertyId
            30033 => PatternInterface.RangeValue, // UIA_IsRangeValuePatternAvailablePropertyId
            30034 => PatternInterface.Scroll, // UIA_IsScrollPatternAvailablePropertyId
            30035 => PatternInterface.ScrollItem, // UIA_IsScrollItemPatternAvailablePropertyId
            30036 => PatternInterface.SelectionItem, // UIA_IsSelectionItemPatternAvailablePropertyId
            30037 => PatternInterface.Selection, // UIA_IsSelectionPatternAvailablePropertyId
            30041 => PatternInterface.Toggle, // UIA_IsTogglePatternAvailablePropertyId
            30043 => PatternInterface.Value, // UIA_IsValuePatternAvailablePropertyId
            _ => null
        };
    }

    #endregion
}
