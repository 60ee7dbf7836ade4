using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;
namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Special watcher that monitor the file associated with a Symbols Link, in the way that
    /// it is not be monitored directly, but the directory containing it, because sometimes
    /// the file can be unreachable due to simultaneous access with the FDT Instance
    /// </summary>
    internal class SymbolFileWatcher
    {
        #region Private fields
        /// <summary>
        /// Link monitored by the file watcher
        /// </summary>
        private readonly BaseSymbolsLink _SymbolsLink;

        /// <summary>
        /// File system watcher with the file path to monitor
        /// </summary>
        private FileSystemWatcher _FileWatcher;

        /// <summary>
        /// Event to put engine in waiting state versus all file system changes
        /// </summary>
        private bool _EngineEventsSuspended;

        /// <summary>
        /// Path to symbol file to monitor. Should be the same path than what is configured in <see cref="_FileWatcher"></see>.
        /// </summary>
        private string _FilePathMonitor = string.Empty;

        /// <summary>
        /// List of files created from the monitored one depending on the configuration.
        /// </summary>
        private readonly List<string> _CachedFileNames;

        /// <summary>
        /// Store the value managed Thread Id of the Thread that has created this instance. Used to raise
        /// an event when file change has been detected so that the event will be rised in the correct Thread, using
        /// BeginInvoke of the BaseSymbolsLink's dispatcher
        /// </summary>
        private int _CreatorThreadManagedID;

        /// <summary>
        /// Store the dispatcher of the Thread that has created this instance. Used to raise
        /// an event when file change has been detected so that the event will be rised in the correct Thread, using
        /// BeginInvoke of the BaseSymbolsLink's dispatcher
        /// </summary>
        private object _TheCreatorThreadDispatcher;

        /// <summary>
        /// Last write time of the monitored file when its last change was detected
        /// </summary>
        private DateTime _FileLastChange;

        /// <summary>
        /// State of this filewatch in case its update function is not called.
        /// </summary>
        private SymbolsLinkState _InternalState;

        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool _disposed;

        #region private delegate
        /// <summary>
        /// Signature used to marshal a file event handler onto the creator thread's dispatcher.
        /// </summary>
        private delegate void FileEventManageHandler();
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Configure the file monitor with settings from the SymbolsLink instance
        /// It always returns an instance of SymbolFileWatch which is String.Empty if no path is available to be monitored.
        /// </summary>
        /// <param name="AttachedToLink">The instance to monitor</param>
        public SymbolFileWatcher(BaseSymbolsLink AttachedToLink)
        {
            if (AttachedToLink == null)
            {
                throw new ArgumentNullException("SymbolsLink", "InternalSymbolsLink cannot be null!");
            }
            this._SymbolsLink = AttachedToLink;

            this._EngineEventsSuspended = false;
            this._CachedFileNames = new List<string>();
            // Both the thread id and its dispatcher are captured here, so the watcher must be
            // built on the thread that should receive link notifications.
            this._CreatorThreadManagedID = Thread.CurrentThread.ManagedThreadId;
            // Outside the WPF program (no WindowsBase) there is no dispatcher: file events are then
            // handled on the thread that raises them.
            this._TheCreatorThreadDispatcher = CreatorThreadDispatcher.Current();

            // When monitoring is not needed, no FileSystemWatcher is created and the monitored
            // path stays empty.
            this.Configure();
        }

        /// <summary>
        /// Check first if the SymbolsLink needs to be monitored.
        /// </summary>
        /// <remarks>
        /// With update mode <see cref="SymbolsLinkUpdateMode.Manual"/> or <see cref="SymbolsLinkUpdateMode.AtSessionStart"/>, there is
        /// no need to monitor the file.
        /// </remarks>
        /// <param name="SymbolsLink">The Symbol Link instance to test</param>
        /// <returns>true if the provided Symbols Link needs to be monitored.</returns>
        public static bool IsNeeded(BaseSymbolsLink SymbolsLink)
        {
            // The cast assumes every connection derives from ConnectionBase; another type gives
            // null and throws here.
            bool result = (SymbolsLink.Connection != null) 
                        && (SymbolsLink.Connection as ConnectionBase).RequireFileWatcher 
                        && (SymbolsLink.Connection.Direction != SymbolsFormatAccess.Publisher);
            // Only OnDemand and Dynamic modes are monitored, and publishers never are, since they
            // write the file themselves.
            result &= (SymbolsLink.UpdateMode == SymbolsLinkUpdateMode.OnDemand) 
                    || (SymbolsLink.UpdateMode == SymbolsLinkUpdateMode.Dynamic);
            return result;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Suspends file change events but continues to monitor changes.
        /// </summary>
        public bool EngineEventsSuspended
        {
            get { return this._EngineEventsSuspended; }
            set
            {
                if (this._EngineEventsSuspended != value)
                {
                    this._EngineEventsSuspended = value;
                    // Resuming replays whatever was recorded while suspended; suspending does
                    // nothing else.
                    if (this._EngineEventsSuspended == false)
                    {
                        this.UpdateFromCachedFile();
                    }
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Resume file change events.
        /// </summary>
        /// <seealso cref="SuspendFileWatcherEvent"/>
        public void ResumeFileWatcherEvent()
        {
            // Without a file watcher there is nothing to suspend or resume, so the flag is left as
            // it is.
            if (this._FileWatcher != null)
            {
                this.EngineEventsSuspended = false;
            }
        }

        /// <summary>
        /// Suspends internal events but continues to monitor file changes.
        /// </summary>
        /// <seealso cref="ResumeFileWatcherEvent"/>
        public void SuspendFileWatcherEvent()
        {
            if (this._FileWatcher != null)
            {
                this.EngineEventsSuspended = true;
            }
        }

        /// <summary>
        /// Validate the symbol link attached.
        /// </summary>
        /// <remarks>
        /// File change will be supported following the two update mode <see cref="SymbolsLinkUpdateMode.Dynamic"/>
        /// and <see cref="SymbolsLinkUpdateMode.OnDemand"/>.
        /// </remarks>
        public void Validate()
        {
            // A link that no longer needs monitoring is left suspended instead of having its
            // watcher removed.
            if (IsNeeded(this._SymbolsLink))
            {
                this.EngineEventsSuspended = false;
            }
            else
            {
                this.EngineEventsSuspended = true;
            }
        }

        /// <summary>
        /// Ends the File watcher.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                // Set before releasing anything so handlers already queued on the dispatcher see
                // it and skip their work.
                this._disposed = true;
                // free wasted memory
                this._CachedFileNames.Clear();
                if (this._FileWatcher != null)
                {
                    this._FileWatcher.Changed -= new FileSystemEventHandler(OnSymbolFileChanged);
                    this._FileWatcher.Deleted -= new FileSystemEventHandler(OnSymbolFileDeleted);
                    this._FileWatcher.Created -= new FileSystemEventHandler(OnSymbolFileAdded);
                    this._FileWatcher.Renamed -= new RenamedEventHandler(OnSymbolFileRenamed);
                    this._FileWatcher.EnableRaisingEvents = false;
                    this._FileWatcher.Dispose();
                    this._FileWatcher = null;
                }
            }
        }

        /// <summary>
        /// Get the fully qualified path monitored, if any.
        /// </summary>
        internal string MonitoredPath => this._FilePathMonitor;
        #endregion

        #region Tools

        /// <summary>
        /// Configure the file monitor with settings from the SymbolsLink instance
        /// </summary>
        private void Configure()
        {
            if (IsNeeded(this._SymbolsLink) && !this._disposed)
            {
                // The connection identifier is taken as a full file path; the directory is watched
                // with the file name as filter.
                this._FilePathMonitor = this._SymbolsLink.Connection.IdentifierName;
                this._FileWatcher = new FileSystemWatcher();
                this._FileWatcher.BeginInit();
                this._FileWatcher.Path = Path.GetDirectoryName(this._FilePathMonitor);
                this._FileWatcher.Filter = Path.GetFileName(this._FilePathMonitor);
                this._FileWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
                this._FileWatcher.Created += new FileSystemEventHandler(OnSymbolFileAdded);
                this._FileWatcher.Changed += new FileSystemEventHandler(OnSymbolFileChanged);
                this._FileWatcher.Deleted += new FileSystemEventHandler(OnSymbolFileDeleted);
                this._FileWatcher.Renamed += new RenamedEventHandler(OnSymbolFileRenamed);
                this._FileWatcher.EnableRaisingEvents = true;
                // BeginInit and EndInit frame the setup, so the watcher is configured before it
                // starts raising events.
                this._FileWatcher.EndInit();
            }
        }

        /// <summary>
        /// Process events to do after a file change event raised.
        /// </summary>
        private void EventFileStateChangeManage()
        {
            if (!this._disposed)
            {
                try
                {
                    this._SymbolsLink.NotifySourceHasBeenModified();
                }
                finally
                {
                    // Raising is switched back on even when the notification throws, otherwise no
                    // later change would ever be seen.
                    this._FileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        private void OnSymbolFileChanged(object TheSourceFile, FileSystemEventArgs WithArguments)
        {
            lock (this)
            {
                if (!this._disposed)
                {
                    // The watcher filter can match more than the exact path, so events for any
                    // other path are ignored.
                    if (!WithArguments.FullPath.Equals(this._FilePathMonitor))
                    {
                        return;
                    }
                    // Raising is paused while this change is handled so that the several Changed
                    // events one save can produce are not all processed.
                    this._FileWatcher.EnableRaisingEvents = false;
                    this._FileLastChange = File.GetLastWriteTime(this._FilePathMonitor);
                    if (this.EngineEventsSuspended)
                    {
                        // store event to make event occur when "Engine events" are resumed
                        this._InternalState = SymbolsLinkState.NewVersionExist;

                        // A dated copy is kept only when the module wants every intermediate
                        // version, so each one can be replayed in order on resume.
                        if ((this._SymbolsLink.UpdateMode == SymbolsLinkUpdateMode.Dynamic) 
                            && this._SymbolsLink.AssociatedModule.NeedAllIntermediateSourceFiles)
                        {
                            this.CreateCopyOfSymbolFile();
                        }
                        this._FileWatcher.EnableRaisingEvents = true;
                    }
                    else
                    {
                        if (this._TheCreatorThreadDispatcher != null && this._CreatorThreadManagedID != Thread.CurrentThread.ManagedThreadId)
                        {
                            // Handlers run on a thread-pool thread; the notification is posted to
                            // the creator thread, which re-enables raising when it finishes.
                            CreatorThreadDispatcher.BeginInvoke(this._TheCreatorThreadDispatcher, new FileEventManageHandler(EventFileStateChangeManage));
                        }
                        else
                        {
                            this.EventFileStateChangeManage();
                            this._FileWatcher.EnableRaisingEvents = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Call those after the <see cref="FileSystemWatcher"/> gets a Create event.
        /// </summary>
        private void EventFileAddedManage()
        {
            if (!this._disposed)
            {
                try
                {
                    this._SymbolsLink.NotifySourceHasBeenRecovered();
                }
                finally
                {
                    this._FileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        private void OnSymbolFileAdded(object TheSourceFile, FileSystemEventArgs WithArguments)
        {
            lock (this)
            {
                if (!this._disposed)
                {
                    if (!WithArguments.FullPath.Equals(this._FilePathMonitor))
                    {
                        return;
                    }
                    this._FileWatcher.EnableRaisingEvents = false;
                    this._FileLastChange = File.GetLastWriteTime(this._FilePathMonitor);
                    if (this.EngineEventsSuspended)
                    {
                        // store event to make event occur when "Engine events" are resumed
                        this._InternalState = SymbolsLinkState.NewVersionExist;

                        if ((this._SymbolsLink.UpdateMode == SymbolsLinkUpdateMode.Dynamic) 
                            && this._SymbolsLink.AssociatedModule.NeedAllIntermediateSourceFiles)
                        {
                            this.CreateCopyOfSymbolFile();
                        }
                        this._FileWatcher.EnableRaisingEvents = true;
                    }
                    else
                    {
                        if (this._TheCreatorThreadDispatcher != null && this._CreatorThreadManagedID != Thread.CurrentThread.ManagedThreadId)
                        {
                            CreatorThreadDispatcher.BeginInvoke(this._TheCreatorThreadDispatcher, new FileEventManageHandler(EventFileAddedManage));
                        }
                        else
                        {
                            this.EventFileAddedManage();
                            this._FileWatcher.EnableRaisingEvents = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Call those after the <see cref="FileSystemWatcher"/> gets a Delete event.
        /// </summary>
        private void EventFileDeletedManage()
        {
            // Unlike the other events, deletion is notified to the link even while suspended, and
            // the state is also kept for resume.
            lock (this)
            {
                if (!this._disposed)
                {
                    if (this.EngineEventsSuspended)
                    {
                        this._InternalState = SymbolsLinkState.SourceNotFound;
                    }
                    this._SymbolsLink.NotifySourceNotReachable();
                    this._FileWatcher.EnableRaisingEvents = true;
                }
            }
        }

        private void OnSymbolFileDeleted(object source, FileSystemEventArgs e)
        {
            lock (this)
            {
                if (!this._disposed)
                {
                    if (this._TheCreatorThreadDispatcher != null && this._CreatorThreadManagedID != Thread.CurrentThread.ManagedThreadId)
                    {
                        CreatorThreadDispatcher.BeginInvoke(this._TheCreatorThreadDispatcher, new FileEventManageHandler(EventFileDeletedManage));
                    }
                    else
                    {
                        this.EventFileDeletedManage();
                    }
                }
            }
        }

        private void OnSymbolFileRenamed(object source, FileSystemEventArgs e)
        {
            lock (this)
            {
                // A rename onto the monitored name counts as the file reappearing; a rename away
                // from it counts as a deletion.
                if (this._FilePathMonitor.Equals(e.FullPath))
                {
                    OnSymbolFileAdded(source, e);
                }
                else
                {
                    OnSymbolFileDeleted(source, e);
                }
            }
        }

        #region file extension 
        private bool CopyOfSymbolFileExist()
        {
            return this._CachedFileNames.Count > 0;
        }

        private string GetPathOfNextSymbolFileCopy()
        {
            if (this.CopyOfSymbolFileExist())
            {
                // Copies are replayed oldest first, since they are appended in the order changes
                // were seen.
                return this._CachedFileNames[0];
            }
            return string.Empty;
        }

        private void UpdateFromCachedFile()
        {
            if (!this._disposed)
            {
                if (this._SymbolsLink.UpdateMode == SymbolsLinkUpdateMode.Dynamic)
                {
                    // Cached copies are replayed when every version is needed, or when the pending
                    // state is not a plain new version; otherwise one update from the current file
                    // is enough.
                    if (this._SymbolsLink.AssociatedModule.NeedAllIntermediateSourceFiles
                        || this._InternalState != SymbolsLinkState.NewVersionExist)
                    {
                        while (this.CopyOfSymbolFileExist())
                        {
                            string cachedFile = this.GetPathOfNextSymbolFileCopy();
                            this._SymbolsLink.DoUpdate(cachedFile);
                            // Each copy is deleted and removed only after its update, so a failing
                            // update leaves it at the head of the list.
                            File.Delete(cachedFile);
                            this._CachedFileNames.RemoveAt(0);
                        }
                    }
                    else
                    {
                        this._SymbolsLink.DoUpdate();
                    }
                    // After replay the internal state follows the link's own state, clearing the
                    // pending marker.
                    this._InternalState = this._SymbolsLink.State;
                }
                else
                {
                    // Non-dynamic modes are only told a new version exists; the update is left to
                    // the link.
                    if (this._InternalState == SymbolsLinkState.NewVersionExist)
                    {
                        this._SymbolsLink.NotifySourceNewSourceVersion();
                    }
                }
            }
        }

        private void CreateCopyOfSymbolFile()
        {
            lock (this)
            {
                string fileextension = Path.GetFileNameWithoutExtension(this._SymbolsLink.Connection.IdentifierName);
                // A timestamp down to ten-thousandths of a second keeps copies of one file apart,
                // for example "Syms" plus "2024..." plus ".xml" in the temp folder; an existing
                // name makes File.Copy throw because overwrite is false.
                string fileName = fileextension + DateTime.Now.ToString(@"yyyyMMddHmmssffff");
                fileName += Path.GetExtension(this._SymbolsLink.Connection.IdentifierName);
                string tempFileToUse = Path.Combine(Path.GetTempPath(), fileName);
                try
                {
                    File.Copy(this._SymbolsLink.Connection.IdentifierName, tempFileToUse, false);
                    this._CachedFileNames.Add(tempFileToUse);
                }
                catch (IOException)
                {
                    // The file may still be held by the writing process; the next change event
                    // gives another chance to copy it.
                }
            }
        }
        #endregion
        #endregion
    }
}
