/*
 * Exposes WinUI automation pattern objects through the matching System.Windows.Automation.Provider
 * interfaces, so that a UI Automation client calling from any thread reaches them on the element's
 * UI thread. WrapPattern picks an adapter by matching the pattern id and the object's type
 * together. Each adapter holds the WinUI pattern and one shared Target, sends property reads
 * through Target.Get and actions through Target.Do, and both of these end in OnUiThread. Selection
 * results become element providers through Target.ToUia, which recovers the peer with PeerAccess
 * and wraps the element that owns it.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using WinUI = Microsoft.UI.Xaml.Automation.Provider;
using WinUIAutomation = Microsoft.UI.Xaml.Automation;

namespace Uno.UI.Runtime.Skia.Win32.Accessibility;

/// <summary>
/// Exposes a WinUI pattern object through the System.Windows.Automation.Provider interface of the
/// same pattern, calling the pattern on the element's UI thread.
/// </summary>
[SupportedOSPlatform("windows6.2")]
internal static class Win32UiaPatternAdapters
{
    /// <summary>
    /// Returns null for a null pattern, for an id outside the nine patterns whose availability the
    /// element provider reports, and for a pattern object that does not fit its id.
    /// </summary>
    internal static object? WrapPattern(object? winUiPattern, int patternId, Win32WindowWrapper windowWrapper, UIElement element)
    {
        // One Target per wrapped pattern keeps the window and element that every adapter call and
        // every ToUia conversion needs.
        var target = new Target(windowWrapper, element);
        // Id and type must both match: id 10002 with an IInvokeProvider object falls through to
        // the discard and yields null.
        return (patternId, winUiPattern) switch
        {
            (10000, WinUI.IInvokeProvider pattern) => new InvokeAdapter(pattern, target),
            (10001, WinUI.ISelectionProvider pattern) => new SelectionAdapter(pattern, target),
            (10002, WinUI.IValueProvider pattern) => new ValueAdapter(pattern, target),
            (10003, WinUI.IRangeValueProvider pattern) => new RangeValueAdapter(pattern, target),
            (10004, WinUI.IScrollProvider pattern) => new ScrollAdapter(pattern, target),
            (10005, WinUI.IExpandCollapseProvider pattern) => new ExpandCollapseAdapter(pattern, target),
            (10010, WinUI.ISelectionItemProvider pattern) => new SelectionItemAdapter(pattern, target),
            (10015, WinUI.IToggleProvider pattern) => new ToggleAdapter(pattern, target),
            (10017, WinUI.IScrollItemProvider pattern) => new ScrollItemAdapter(pattern, target),
            _ => null
        };
    }

    /// <summary>
    /// Runs <paramref name="call"/> on the element's UI thread, with the same two-second limit as
    /// the element provider's reads, and hands back its result or rethrows its exception.
    /// </summary>
    internal static T OnUiThread<T>(UIElement element, Func<T> call)
    {
        // A null queue, or a caller already on the element's thread, runs the call inline, because
        // waiting on a work item queued to the current thread could never finish.
        if (element.DispatcherQueue is not { HasThreadAccess: false } dq)
        {
            return call();
        }

        // If the two-second wait expires, the caller gets whatever this holds at that moment,
        // which is the type's default unless the call has already finished.
        T result = default!;
        Exception? error = null;
        using (var ev = new ManualResetEventSlim(false))
        {
            // The work item catches every exception so the event is always set and the error is
            // carried back to the waiting thread.
            if (!dq.TryEnqueue(() =>
            {
                try { result = call(); }
                catch (Exception e) { error = e; }
                finally { ev.Set(); }
            }))
            {
                // The queue rejected the work item; the call then runs on the calling thread.
                return call();
            }

            // An error is rethrown only when the wait succeeds; after a timeout, a later failure
            // is not reported to the caller.
            if (ev.Wait(TimeSpan.FromSeconds(2)) && error is not null)
            {
                // Capture and Throw rethrow the exception with its original stack trace instead of
                // starting a new one here.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        return result;
    }

    // The window and element a pattern belongs to; every call reaches the pattern through it.
    private sealed class Target(Win32WindowWrapper windowWrapper, UIElement element)
    {
        /// <summary>
        /// Reads go through the same thread hop, time limit and rethrow as the element provider's
        /// reads.
        /// </summary>
        public T Get<T>(Func<T> read) => OnUiThread(element, read);

        /// <summary>
        /// Wrapping the action as a Func&lt;bool&gt; reuses OnUiThread for void calls, and the
        /// returned true is discarded.
        /// </summary>
        public void Do(Action action) => OnUiThread(element, () =>
        {
            action();
            return true;
        });

        /// <summary>
        /// A provider that a pattern hands back becomes the element provider of the element that
        /// owns its peer; null when the peer has no owner element. Runs on the UI thread.
        /// </summary>
        public IRawElementProviderSimple? ToUia(WinUI.IRawElementProviderSimple? provider)
        {
            // A plain element peer maps to its Owner. An item peer maps to the container its
            // ItemsControl generated for the item, so an item with no realized container maps to
            // null.
            var owner = PeerAccess.PeerFrom(provider) switch
            {
                FrameworkElementAutomationPeer peer => peer.Owner,
                ItemAutomationPeer { ItemsControlAutomationPeer.Owner: ItemsControl itemsControl } peer =>
                    itemsControl.ContainerFromItem(peer.Item) as UIElement,
                _ => null
            };
            // Each call builds a new element provider for the owner, and nothing is cached.
            return owner is null ? null : new Win32UiaElementProvider(windowWrapper, owner);
        }
    }

    // Only a peer may turn a WinUI provider back into its peer.
    private sealed class PeerAccess : AutomationPeer
    {
        /// <summary>
        /// One static instance created once serves every lookup, since only a subclass may call the
        /// protected PeerFromProvider.
        /// </summary>
        private static readonly PeerAccess _instance = new();

        public static AutomationPeer? PeerFrom(WinUI.IRawElementProviderSimple? provider) =>
            provider is null ? null : _instance.PeerFromProvider(provider);
    }

    private sealed class InvokeAdapter(WinUI.IInvokeProvider pattern, Target target) : IInvokeProvider
    {
        /// <summary>
        /// The method group is bound to this adapter's pattern and runs on the UI thread through
        /// Do.
        /// </summary>
        public void Invoke() => target.Do(pattern.Invoke);
    }

    private sealed class ToggleAdapter(WinUI.IToggleProvider pattern, Target target) : IToggleProvider
    {
        /// <summary>
        /// The enum cast keeps the underlying number, so it depends on both ToggleState enums
        /// numbering their members alike.
        /// </summary>
        public ToggleState ToggleState => target.Get(() => (ToggleState)pattern.ToggleState);

        public void Toggle() => target.Do(pattern.Toggle);
    }

    private sealed class ValueAdapter(WinUI.IValueProvider pattern, Target target) : IValueProvider
    {
        public string Value => target.Get(() => pattern.Value);

        public bool IsReadOnly => target.Get(() => pattern.IsReadOnly);

        /// <summary>
        /// The value is captured by the lambda and passed unchanged to the WinUI pattern on the UI
        /// thread.
        /// </summary>
        public void SetValue(string value) => target.Do(() => pattern.SetValue(value));
    }

    private sealed class RangeValueAdapter(WinUI.IRangeValueProvider pattern, Target target) : IRangeValueProvider
    {
        public double Value => target.Get(() => pattern.Value);

        public bool IsReadOnly => target.Get(() => pattern.IsReadOnly);

        public double Maximum => target.Get(() => pattern.Maximum);

        public double Minimum => target.Get(() => pattern.Minimum);

        public double LargeChange => target.Get(() => pattern.LargeChange);

        public double SmallChange => target.Get(() => pattern.SmallChange);

        public void SetValue(double value) => target.Do(() => pattern.SetValue(value));
    }

    private sealed class ScrollAdapter(WinUI.IScrollProvider pattern, Target target) : IScrollProvider
    {
        public double HorizontalScrollPercent => target.Get(() => pattern.HorizontalScrollPercent);

        public double VerticalScrollPercent => target.Get(() => pattern.VerticalScrollPercent);

        public double HorizontalViewSize => target.Get(() => pattern.HorizontalViewSize);

        public double VerticalViewSize => target.Get(() => pattern.VerticalViewSize);

        public bool HorizontallyScrollable => target.Get(() => pattern.HorizontallyScrollable);

        public bool VerticallyScrollable => target.Get(() => pattern.VerticallyScrollable);

        /// <summary>
        /// Both amounts are cast by number between the two ScrollAmount enums, and the same cast by
        /// number applies to the expand and collapse state below.
        /// </summary>
        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount) =>
            target.Do(() => pattern.Scroll((WinUIAutomation.ScrollAmount)horizontalAmount, (WinUIAutomation.ScrollAmount)verticalAmount));

        public void SetScrollPercent(double horizontalPercent, double verticalPercent) =>
            target.Do(() => pattern.SetScrollPercent(horizontalPercent, verticalPercent));
    }

    private sealed class ExpandCollapseAdapter(WinUI.IExpandCollapseProvider pattern, Target target) : IExpandCollapseProvider
    {
        public ExpandCollapseState ExpandCollapseState => target.Get(() => (ExpandCollapseState)pattern.ExpandCollapseState);

        public void Expand() => target.Do(pattern.Expand);

        public void Collapse() => target.Do(pattern.Collapse);
    }

    private sealed class SelectionAdapter(WinUI.ISelectionProvider pattern, Target target) : ISelectionProvider
    {
        public bool CanSelectMultiple => target.Get(() => pattern.CanSelectMultiple);

        public bool IsSelectionRequired => target.Get(() => pattern.IsSelectionRequired);

        /// <summary>
        /// The whole conversion runs inside one Get, so ToUia's peer lookups happen on the UI
        /// thread. OfType drops the nulls, so three selected items, one of them without an owner
        /// element, yield an array of two.
        /// </summary>
        public IRawElementProviderSimple[] GetSelection() =>
            target.Get(() => pattern.GetSelection().Select(target.ToUia).OfType<IRawElementProviderSimple>().ToArray());
    }

    private sealed class SelectionItemAdapter(WinUI.ISelectionItemProvider pattern, Target target) : ISelectionItemProvider
    {
        public bool IsSelected => target.Get(() => pattern.IsSelected);

        /// <summary>
        /// This is null when the pattern has no container or when the container's peer has no owner
        /// element.
        /// </summary>
        public IRawElementProviderSimple? SelectionContainer => target.Get(() => target.ToUia(pattern.SelectionContainer));

        public void Select() => target.Do(pattern.Select);

        public void AddToSelection() => target.Do(pattern.AddToSelection);

        public void RemoveFromSelection() => target.Do(pattern.RemoveFromSelection);
    }

    private sealed class ScrollItemAdapter(WinUI.IScrollItemProvider pattern, Target target) : IScrollItemProvider
    {
        public void ScrollIntoView() => target.Do(pattern.ScrollIntoView);
    }
}
