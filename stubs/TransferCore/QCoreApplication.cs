// Stand-in for the Qt core application of the native transfer core: one per process, holding the event
// dispatchers whose pending events ProcessEvents delivers.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public unsafe struct QCoreApplication
{
    private static readonly object _sync = new object();
    private static QCoreApplication* _instance;

    /// <summary>
    /// GCHandle of the List&lt;IntPtr&gt; of registered QtEventDispatcher pointers.
    /// </summary>
    private IntPtr _dispatchers;

    /// <summary>
    /// The process's application, made on first use and kept for the life of the process.
    /// </summary>
    public static QCoreApplication* Instance()
    {
        lock (_sync)
        {
            if (_instance == null)
            {
                _instance = (QCoreApplication*)NativeMemory.AllocZeroed((nuint)sizeof(QCoreApplication));
                _instance->_dispatchers = GCHandle.ToIntPtr(GCHandle.Alloc(new List<IntPtr>()));
            }
            return _instance;
        }
    }

    private List<IntPtr> Dispatchers
    {
        get { return (List<IntPtr>)GCHandle.FromIntPtr(_dispatchers).Target; }
    }

    public void Register(QtEventDispatcher* dispatcher)
    {
        lock (_sync)
            Dispatchers.Add((IntPtr)dispatcher);
    }

    public void Unregister(QtEventDispatcher* dispatcher)
    {
        lock (_sync)
            Dispatchers.Remove((IntPtr)dispatcher);
    }

    /// <summary>
    /// Delivers each dispatcher's pending events. The lock is held throughout, so no other thread frees a
    /// dispatcher meanwhile; one unregistered by a receiver on this thread is skipped.
    /// </summary>
    public void ProcessEvents()
    {
        lock (_sync)
        {
            List<IntPtr> dispatchers = Dispatchers;
            foreach (IntPtr dispatcher in dispatchers.ToArray())
            {
                if (dispatchers.Contains(dispatcher))
                    ((QtEventDispatcher*)dispatcher)->ProcessEvents();
            }
        }
    }
}
