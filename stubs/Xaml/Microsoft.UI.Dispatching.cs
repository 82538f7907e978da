// Stand-in for the UI framework's dispatcher: a queue of work items run one by one on its own thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Microsoft.UI.Dispatching;

public delegate void DispatcherQueueHandler();

public sealed class DispatcherQueue
{
    [ThreadStatic]
    private static DispatcherQueue? _current;

    private readonly BlockingCollection<DispatcherQueueHandler> _work = new();
    private readonly Thread _thread;

    internal DispatcherQueue()
    {
        _thread = new Thread(Run) { IsBackground = true };
        _thread.Start();
    }

    public bool HasThreadAccess => Thread.CurrentThread == _thread;

    public static DispatcherQueue? GetForCurrentThread() => _current;

    /// <summary>
    /// Has no priority overload here, unlike the framework's TryEnqueue(priority, callback); work
    /// runs strictly in the order added.
    /// </summary>
    public bool TryEnqueue(DispatcherQueueHandler callback) => _work.TryAdd(callback);

    private void Run()
    {
        _current = this;
        foreach (var callback in _work.GetConsumingEnumerable())
        {
            callback();
        }
    }
}

public sealed class DispatcherQueueController
{
    private DispatcherQueueController(DispatcherQueue queue) => DispatcherQueue = queue;

    public DispatcherQueue DispatcherQueue { get; }

    public static DispatcherQueueController CreateOnDedicatedThread() => new(new DispatcherQueue());
}
