// Stand-in for the Qt event dispatcher through which the native transfer core reports to TransferManager: the
// events posted by ConnectionManager wait here until the application processes events (Module1.ProcessEvents).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe struct QtEventDispatcher
{
    private sealed class EventQueue
    {
        public readonly List<CoreEvent> Pending = new List<CoreEvent>();
        public Action<CoreEvent> Receiver;
        public IntPtr Application;
    }

    /// <summary>
    /// GCHandle of the EventQueue.
    /// </summary>
    private IntPtr _queue;

    /// <summary>
    /// A dispatcher registered with app, handing its events to receiver.
    /// </summary>
    public static QtEventDispatcher* Create(QCoreApplication* app, Action<CoreEvent> receiver)
    {
        var dispatcher = (QtEventDispatcher*)NativeMemory.AllocZeroed((nuint)sizeof(QtEventDispatcher));
        dispatcher->_queue = GCHandle.ToIntPtr(GCHandle.Alloc(new EventQueue { Receiver = receiver, Application = (IntPtr)app }));
        app->Register(dispatcher);
        return dispatcher;
    }

    /// <summary>
    /// Unregisters and frees the dispatcher; its pending events are dropped.
    /// </summary>
    public static void Destroy(QtEventDispatcher* dispatcher)
    {
        GCHandle handle = GCHandle.FromIntPtr(dispatcher->_queue);
        ((QCoreApplication*)((EventQueue)handle.Target).Application)->Unregister(dispatcher);
        handle.Free();
        NativeMemory.Free(dispatcher);
    }

    private EventQueue Queue
    {
        get { return (EventQueue)GCHandle.FromIntPtr(_queue).Target; }
    }

    public void Post(CoreEvent coreEvent)
    {
        EventQueue queue = Queue;
        lock (queue)
            queue.Pending.Add(coreEvent);
    }

    /// <summary>
    /// Drops the target's pending events; returns how many there were.
    /// </summary>
    public int Remove(string targetName)
    {
        EventQueue queue = Queue;
        lock (queue)
            return queue.Pending.RemoveAll(e => e.TargetName == targetName);
    }

    /// <summary>
    /// Hands the pending events to the receiver in the order they were posted.
    /// </summary>
    public void ProcessEvents()
    {
        EventQueue queue = Queue;
        CoreEvent[] events;
        lock (queue)
        {
            events = queue.Pending.ToArray();
            queue.Pending.Clear();
        }
        foreach (CoreEvent coreEvent in events)
            queue.Receiver(coreEvent);
    }
}

public enum CoreEventKind
{
    TransferStarted,
    DownloadProgress,
    TransferEnded,
    TransferError,
    ClientDisconnected,
}

/// <summary>
/// One event of the core for one target: Value is the progress in percent, Text the error code.
/// </summary>
public sealed class CoreEvent
{
    public CoreEvent(CoreEventKind kind, string targetName, int value = 0, string text = null)
    {
        Kind = kind;
        TargetName = targetName;
        Value = value;
        Text = text;
    }

    public CoreEventKind Kind { get; }

    public string TargetName { get; }

    public int Value { get; }

    public string Text { get; }
}
