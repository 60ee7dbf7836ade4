// Stand-in for the native transfer core's ConnectionManager: keeps the open connections by target name and posts
// the transfer events to its dispatcher. It opens no socket: a target answers only when TargetList holds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

public unsafe struct ConnectionManager
{
    private sealed class Connections
    {
        public readonly Dictionary<string, TargetInfo> ByName = new Dictionary<string, TargetInfo>();
        public IntPtr Dispatcher;
    }

    /// <summary>
    /// GCHandle of the Connections.
    /// </summary>
    private IntPtr _connections;

    public static ConnectionManager* Create(QtEventDispatcher* dispatcher)
    {
        var manager = (ConnectionManager*)NativeMemory.AllocZeroed((nuint)sizeof(ConnectionManager));
        manager->_connections = GCHandle.ToIntPtr(GCHandle.Alloc(new Connections { Dispatcher = (IntPtr)dispatcher }));
        return manager;
    }

    public static void Destroy(ConnectionManager* manager)
    {
        GCHandle.FromIntPtr(manager->_connections).Free();
        NativeMemory.Free(manager);
    }

    private Connections State
    {
        get { return (Connections)GCHandle.FromIntPtr(_connections).Target; }
    }

    private QtEventDispatcher* Dispatcher
    {
        get { return (QtEventDispatcher*)State.Dispatcher; }
    }

    /// <summary>
    /// Connects under targetName to the target answering at ip and returns it; null when nothing answers there or
    /// the name is already connected.
    /// </summary>
    public TargetInfo Connect(string targetName, string ip)
    {
        Connections connections = State;
        TargetInfo target = TargetList.Find(ip);
        if (target == null || connections.ByName.ContainsKey(targetName))
            return null;
        connections.ByName.Add(targetName, target);
        target.State = "Connected";
        return target;
    }

    /// <summary>
    /// Closes the connection and posts ClientDisconnected; false when the name is not connected.
    /// </summary>
    public bool Disconnect(string targetName)
    {
        TargetInfo target;
        if (!State.ByName.Remove(targetName, out target))
            return false;
        target.State = "Disconnected";
        Dispatcher->Post(new CoreEvent(CoreEventKind.ClientDisconnected, targetName));
        return true;
    }

    /// <summary>
    /// Sends the files of a transfer list: posts TransferStarted, one DownloadProgress per file (percent done) and
    /// TransferEnded, then drops clearedFiles from the target's run-time data. A listed file that is missing ends
    /// the transfer with a TransferError "FileNotFound" and false.
    /// </summary>
    public bool Transfer(string targetName, string listFile, List<string> clearedFiles)
    {
        TargetInfo target;
        if (!State.ByName.TryGetValue(targetName, out target))
            return false;
        // File rows are "source,destination,size,md5"; summary and command rows have three fields.
        var files = new List<string>();
        foreach (string line in File.ReadAllLines(listFile))
        {
            string[] fields = line.Split(',');
            if (fields.Length == 4)
                files.Add(fields[0]);
        }
        QtEventDispatcher* dispatcher = Dispatcher;
        dispatcher->Post(new CoreEvent(CoreEventKind.TransferStarted, targetName));
        for (int i = 0; i < files.Count; i++)
        {
            if (!File.Exists(files[i]))
            {
                dispatcher->Post(new CoreEvent(CoreEventKind.TransferError, targetName, 0, "FileNotFound"));
                return false;
            }
            dispatcher->Post(new CoreEvent(CoreEventKind.DownloadProgress, targetName, (i + 1) * 100 / files.Count));
        }
        target.RuntimeFiles.RemoveAll(clearedFiles.Contains);
        target.State = "Updated";
        dispatcher->Post(new CoreEvent(CoreEventKind.TransferEnded, targetName));
        return true;
    }

    /// <summary>
    /// Drops the target's pending transfer events; false when none were left to drop.
    /// </summary>
    public bool Cancel(string targetName)
    {
        TargetInfo target;
        if (!State.ByName.TryGetValue(targetName, out target) || Dispatcher->Remove(targetName) == 0)
            return false;
        target.State = "Cancelled";
        return true;
    }

    /// <summary>
    /// Lifts the target's protection when the password (and the user name, when one is given) match the target's.
    /// </summary>
    public bool Unprotect(string targetName, string userName, string password)
    {
        TargetInfo target;
        if (!State.ByName.TryGetValue(targetName, out target))
            return false;
        if ((!string.IsNullOrEmpty(userName) && userName != target.UserName) || password != target.Password)
            return false;
        target.IsProtected = false;
        return true;
    }
}
