using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using JaldeMex.SymbolSharing.Utility;
using JaldeMex.SymbolSharing.Logging;
using System.Collections;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
#pragma warning disable 1591

    /// <summary>
    /// SymbolSharingManager CLass
    /// </summary>
    public class SymbolsSharingManager
    {
        #region construction and initialization stuff

        /// <summary>
        /// Bypassing Module Certification
        /// </summary>
        private static bool _AllowUncertifiedExtensionModules = false;

        private static bool _ExtendArraysContent = false;


        private static string _EngineVersion = null;

        private static SymbolsSharingManager _Manager = null;

        private static SymbolsLinkUpdateMode _DefaultLinkUpdateMode = SymbolsLinkUpdateMode.Dynamic;

        private static bool _InternalError = false;

        private static String _ModuleFolder = String.Empty;

        internal static bool _AllowResetOfModuleFolder = false;

        private static bool _AutoStart;

        private LinkFormatList _WorkingListOfSupportedFormats;  // Changes by SetSupportedFormatIDLists method
        private LinkFormatList _OriginalListOfSupportedFormats;  // fixed, the list of all available format
        private static SymbolsLinkList _ListOfLinks;
        private static SymbolsLinkGroupList _ListOfLinksGroup;

        private static Queue _PendingTaskQueue;

        private static byte[] _UnlockPassCodeForUnCertifiedExecutables;

        /// <summary>
        /// manage the state of event for external raising
        /// </summary>
        private static bool _InternalSuspendEvents = false;
        private static bool _EventsAreSuspended = false;

        /// <summary>
        /// events that can be raised
        /// </summary>
        public static event LinkFormatEventHandler OnAvailableFormatAdded;
        public static event LinkFormatEventHandler OnAvailableFormatChanged;
        public static event LinkFormatEventHandler OnAvailableFormatRemoved;
        public static event SymbolsLinkGroupListEventHandler OnLinksGroupAdded;
        public static event SymbolsLinkGroupListEventHandler OnLinksGroupRemoving;
        public static event LinkEventHandler OnLinkAdded;
        public static event LinkEventHandler OnLinkRemoving;
        public static event LinkEventHandler OnLinkRemoved;
        public static event EventHandler OnRestoreSharingContentCompleted;
        public static event EventHandler OnSaveSharingContentCompleted;
        public static event SymbolSharingManagerErrorHandler OnError;
        public static event EventHandler OnRequireTaskExecution;
        private static bool _SecurityPassed = false;
        // expected strong-name public key of certified modules (placeholder value)
        private static byte[] _ExpectedModuleSignatureKey = { 0x00 };
        #endregion
        #region construction filter and generate instances only for authorized executables

        ///	<summary>
        ///	Accessor From Global Singleton
        ///	</summary>
        ///	<value>The Current Manager Global Singleton</value>
        private static SymbolsSharingManager Manager
        {
            get
            {
                // The singleton is created lazily on first use, which runs FindModules. There is
                // no locking, so the first access is expected from a single thread.
                if (_Manager == null)
                {
                    CreatesManagerInstance();
                }
                return _Manager;
            }
        }
        #endregion

        #region Implementation Area

        #region Internal Implementation


        private SymbolsLinkList nsLinkList
        {
            get
            {
                return _ListOfLinks;
            }
        }

        private SymbolsLinkGroupList nsListOfLinksGroup
        {
            get
            {
                return _ListOfLinksGroup;
            }
        }

        private LinkFormatList nsListOfSupportedFormat
        {
            get
            {
                return _WorkingListOfSupportedFormats;
            }
        }

        private LinkFormatList nsOriginalListOfSupportedFormats
        {
            get
            {
                return _OriginalListOfSupportedFormats;
            }
        }

        // unlock pass code expected from uncertified executables (placeholder value)
        private static byte[] _ExpectedUnlockPassCodeForUnCertifiedExecutables = { 0x00 };

        /// <summary>
        /// Load Secured resources. Call LoadSecuredResources method before launching a high level class method
        /// </summary>
        public static void LoadsSecuredResources()
        {
            var thisDll = Assembly.GetExecutingAssembly();
            try
            {
                // A missing resource gives a null stream and nothing is loaded. Load errors are
                // swallowed, so callers cannot tell whether loading worked.
                string resource = "Secure.dll.resource";
                using (Stream str = thisDll.GetManifestResourceStream(resource))
                {
                    if (str != null)
                    {
                        Assembly.Load(StreamToBytes(str));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The length is only a capacity hint; the loop reads until Read returns 0, so streams that
        /// cannot seek still work.
        /// </summary>
        static byte[] StreamToBytes(Stream FromInput)
        {
            int bufferLength = FromInput.CanSeek ? (int)FromInput.Length : 0;
            using (var ms = new MemoryStream(bufferLength))
            {
                int read;
                var buffer = new byte[4096]; // As others have noted, this number is fairly arbitrary
                do
                {
                    read = FromInput.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, read);
                } while (read != 0);

                return ms.ToArray();
            }
        }


        /// <summary>
        /// First an assembly already loaded with the exact same full name is returned. Only after
        /// that is the requesting assembly's reference list searched.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            if (args.RequestingAssembly != null)
            {
                LogHelper.Info(" --> Domain assembly resolution called for " + args.Name + ", requested by " + args.RequestingAssembly.FullName);
            }
            else
            {
                LogHelper.Info(" --> Domain assembly resolution called for " + args.Name + " with no requesting assembly");
            }
            Assembly result = null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                string from = assembly.GetName().FullName;
                if (from == args.Name)
                {
                    return assembly;
                }
            }
            LogHelper.Info(" --> Domain assembly resolution for " + args.Name + " : Assembly not already loaded ->looks in referenced assembly");

            AssemblyName assemblyFinded = null;
            if (args.RequestingAssembly == null)
            {
                // With no requesting assembly there is nothing else to search, so resolution fails
                // with null.
                return null;
            }

            LogHelper.Info("  --:>Then Look in Requesting Assembly: " + args.RequestingAssembly.FullName);
            AssemblyName[] refAssembly = args.RequestingAssembly.GetReferencedAssemblies();
            foreach (AssemblyName assemblyName in refAssembly)
            {
                if (assemblyName.Name == args.Name)
                {
                    assemblyFinded = assemblyName;
                    break;
                }
            }
            if (assemblyFinded == null)
            {
                return null;
            }

            // A copy in the module folder is preferred. Otherwise the normal load context resolves
            // the name.
            string path = Path.Combine(ModuleFolder, assemblyFinded.Name + ".dll");
            if (File.Exists(path))
            {
                result = Assembly.LoadFile(path);
            }
            else
            {
                result = Assembly.Load(assemblyFinded);
            }

            LogHelper.Info(" --> End Domain assembly resolution ... ");
            return result;
        }
        #endregion

        #region Constructor

        private SymbolsSharingManager()
        {
            // Creating the engine with a debugger attached always throws, so the singleton stays
            // null and the next access tries again.
            if (Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - SymbolsSharingManager");
                throw new InvalidOperationException(" Not Supposed to Debug that code");
            }
            // apply default settings (initialization settings)
            AllowDownwardCompatibility = false;
            _ListOfLinks = new SymbolsLinkList();
            _ListOfLinksGroup = new SymbolsLinkGroupList();
            _OriginalListOfSupportedFormats = new LinkFormatList();
            _WorkingListOfSupportedFormats = new LinkFormatList();
            // Hook events
            _ListOfLinks.OnLinkRemoving += OnListOfLinksLinkRemoving;
            _ListOfLinks.OnLinkRemoved += OnListOfLinksLinkRemoved;
            _ListOfLinks.OnLinkAdded += OnListOfLinksLinkAdded;
            _ListOfLinksGroup.OnGroupAdded += OnListOfLinksGroupGroupAdded;
            _ListOfLinksGroup.OnGroupRemoving += OnListOfLinksGroupGroupRemoving;
            FindModules();
        }
        #endregion

        #region Static Event Refresh

        /// <summary>
        /// Events are suspended when either the public flag or the internal restore flag is set.
        /// Only links that have a module get their module and file-watcher events paused.
        /// </summary>
        private static void RefreshSuspendEvents()
        {
            if (_EventsAreSuspended || _InternalSuspendEvents)
            {
                foreach (InternalSymbolsLink link in Manager.nsLinkList)
                {
                    if (link.AssociatedModule != null)
                    {
                        link.AssociatedModule.SuspendEvents();
                        if (link.FileWatcher != null)
                        {
                            link.FileWatcher.SuspendFileWatcherEvent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Events resume only when both flags are clear. A user SuspendEvents made during a restore
        /// therefore stays in force after the restore ends.
        /// </summary>
        private static void RefreshResumeEvents()
        {
            if ((!_EventsAreSuspended) && (!_InternalSuspendEvents))
            {
                foreach (InternalSymbolsLink link in Manager.nsLinkList)
                {
                    if (link.AssociatedModule != null)
                    {
                        link.AssociatedModule.ResumeEvents();
                        if (link.FileWatcher != null)
                        {
                            link.FileWatcher.ResumeFileWatcherEvent();
                        }
                    }
                }
            }
        }
        #endregion

        #region Standard Only, Shared Event Redirection

        /// <summary>
        /// These relays check only the public flag. Internal suspension during a restore does not
        /// block link and group events raised by the lists.
        /// </summary>
        private static void OnListOfLinksGroupGroupAdded(SymbolsLinkGroup TheGroup)
        {
            if (_EventsAreSuspended)
            {
                return;
            }
            // when we are here suspend event is false
            if (OnLinksGroupAdded != null)
            {
                OnLinksGroupAdded(TheGroup);
            }
        }

        private static void OnListOfLinksGroupGroupRemoving(SymbolsLinkGroup TheGroup)
        {
            if (_EventsAreSuspended)
            {
                return;
            }
            // when we are here suspend event is false
            if (OnLinksGroupRemoving != null)
            {
                OnLinksGroupRemoving(TheGroup);
            }
        }

        private static void OnListOfLinksLinkRemoving(SymbolsLinkList TheLinkList, ISymbolsLink TheLink)
        {
            if (_EventsAreSuspended)
            {
                return;
            }
            // when we are here suspend event is false
            if (OnLinkRemoving != null)
            {
                OnLinkRemoving(TheLink.ReferenceTag, TheLink);
            }
        }

        private static void OnListOfLinksLinkRemoved(SymbolsLinkList TheLinkList, ISymbolsLink TheLink)
        {
            if (_EventsAreSuspended)
            {
                return;
            }
            if (OnLinkRemoved != null)
            {
                OnLinkRemoved(TheLink.ReferenceTag, TheLink);
            }
        }

        private static void OnListOfLinksLinkAdded(SymbolsLinkList TheLinkList, ISymbolsLink TheLink)
        {
            if (_EventsAreSuspended)
            {
                return;
            }
            if (OnLinkAdded != null)
            {
                OnLinkAdded(TheLink.ReferenceTag, TheLink);
            }
        }
        #endregion

        #region Static Utility
        // instantiate the singleton
        private static void CreatesManagerInstance()
        {
            _Manager = new SymbolsSharingManager();
        }
        #endregion

        #endregion
        #region public properties
        /// <summary>
        /// Set/Get the possibility to use uncertified user created extension module
        /// </summary>
        public static bool AllowUncertifiedExtensionModules
        {
            get
            {
                return _AllowUncertifiedExtensionModules;
            }
            set
            {
                _AllowUncertifiedExtensionModules = value;
            }
        }

        /// <summary>
        /// Enable to exend array members from array size to next power of 2 till 1024, multiplus by 1024
        /// </summary>
        public static bool ExtendArraysContent
        {
            get
            {
                return _ExtendArraysContent;
            }
            set
            {
                // This can change only before the singleton is created. Afterwards it throws,
                // because existing links were built with the old setting.
                if (_Manager == null)
                {
                    _ExtendArraysContent = value;
                }
                else
                {
                    throw new SymbolsSharingException("Engine Started, can't change ExtendArraysContent property ");
                }
            }
        }
        public static bool AutoStart
        {
            get { return _AutoStart; }
            set
            {
                _AutoStart = value;
                // Setting this to true creates the engine at once, running the security checks and
                // the module scan. Setting it to false never stops an engine that is already
                // running.
                if (_AutoStart && _Manager == null)
                {
                    // this if can take a while to create all cache
                    CreatesManagerInstance();
                }
            }
        }

        /// <summary>
        /// Version of the Engine
        /// </summary>
        /// <value>The Version.</value>
        public static string EngineVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_EngineVersion))
                {
                    Type versionType = Type.GetType("System.Reflection.AssemblyFileVersionAttribute");
                    // ReSharper disable once PossibleNullReferenceException
                    object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(versionType, true);
                    if (attributes.GetLength(0) > 0)
                    {
                        string versionString = ((AssemblyFileVersionAttribute)attributes[0]).Version.ToString();
                        string[] versionArray = versionString.Split('.');
                        _EngineVersion = versionArray[0] + "." + versionArray[1];
                        versionArray = null;
                        return _EngineVersion;
                    }
                    // If there is no file-version attribute, nothing is cached, so every later
                    // read retries and returns "error" again.
                    _InternalError = true;
                    return "error";
                }
                return _EngineVersion;
            }
        }

        /// <summary>
        /// Modifiable way to change Log File Name
        /// </summary>
        public static string LogFileName
        {
            get
            {
                return LogHelper.LogFileName;
            }
            set
            {
                LogHelper.LogFileName = value;
            }
        }


        /// <summary>
        /// When the source of an icon is read from a previously saved 
        /// project, allowing downward compatibility is necessary to identify 
        /// icons &apos;current format.
        /// 
        /// It is possible to have more advanced format of icon, but the brick should 
        /// be backward compatible, so the formats here  are downward 
        /// compatible. These format have the same connection parameters, the same dll                                            
        /// to read the headers. But ,they have a richer format, with more specific capabilities, non-standard :
        /// numeric, text format, color...
        /// </summary>
        /// <value>
        /// <c>true</c> if [allow downward compatibility]; otherwise, <c>false</c>.
        /// </value>
        public static bool AllowDownwardCompatibility { get; set; } = false;

        public static string ModuleFolder
        {
            get
            {
                return _ModuleFolder;
            }
            set
            {
                // After the engine has started, a new folder is silently ignored unless
                // _AllowResetOfModuleFolder is set.
                if (!_AllowResetOfModuleFolder && _Manager != null)
                    return;

                _ModuleFolder = value;
                if (_Manager != null)
                {
                    // clear the old module definition
                    foreach (LinkFormat format in _Manager._OriginalListOfSupportedFormats)
                    {
                        format.Dispose();
                    }
                    _Manager._OriginalListOfSupportedFormats.Clear();
                    _Manager._WorkingListOfSupportedFormats.Clear();
                    // clear formats table cache
                    UniqueIDGenerator.ClearFormatsCache();

                    foreach (IInternalSymbolsLink link in _ListOfLinks)
                    {
                        link.InvalidateModule();
                    }
                    // recreate new module
                    Manager.FindModules();
                }
                LogHelper.Info("Engine Executed from: " + Assembly.GetExecutingAssembly().FullName);
                LogHelper.Info("Module Folder set to: " + _ModuleFolder);
            }
        }

        /// <summary>
        /// unlocking the engine to not certified executables
        /// </summary>
        public static byte[] Extender
        {
            set
            {
                LogHelper.Info(">>:>Extender Set");
                _UnlockPassCodeForUnCertifiedExecutables = value;
                bool result = true;
                try
                {
                    // Bytes 16 onward of the unlock code must spell the short engine version. With
                    // version "3.1", bytes 16, 17 and 18 must equal the character codes of '3',
                    // '.' and '1'.
                    char[] versionToCompare = EngineVersion.ToCharArray();
                    // A code shorter than 16 plus the version length throws IndexOutOfRange. The
                    // catch turns that into a rejected code.
                    for (int i = 0; i < _EngineVersion.Length; i++)
                        result &= ((byte)versionToCompare[i] == _UnlockPassCodeForUnCertifiedExecutables[16 + i]);
                }
                catch
                {
                    SetInternalError(ErrorCodes.Undefined, "Access to Extender wrong version!");
                    result = false;
                }
                // A rejected code is cleared to null, so FindModules treats it as no code at all.
                if (!result)
                    _UnlockPassCodeForUnCertifiedExecutables = null;
                // The code must be set before the engine instance exists. Once the manager has
                // started, the value is still stored but FindModules has already run, and the
                // caller gets an exception.
                if (_Manager != null)
                {
                    throw new InvalidOperationException("Unlock code given too late, Engine already started");
                }
            }
        }

        public static bool SecurityPassed
        {
            get
            {
                return _SecurityPassed;
            }
        }

        public static SymbolsLinkUpdateMode DefaultLinkUpdateMode
        {
            get
            {
                return _DefaultLinkUpdateMode;
            }
            set
            {
                _DefaultLinkUpdateMode = value;
            }
        }

        /// <summary>
        /// Exposes the entire list of created links
        /// </summary>
        /// <value>SymbolsLinkList</value>
        public static SymbolsLinkList LinkList
        {
            get
            {
                return Manager.nsLinkList;
            }
        }

        /// <summary>
        /// Exposes the entire list of created links Groups
        /// </summary>
        /// <value>SymbolsLinkList</value>
        public static SymbolsLinkGroupList ListOfLinksGroup
        {
            get
            {
                return Manager.nsListOfLinksGroup;
            }
        }

        /// <summary>
        /// Exposes the list of available link formats
        /// </summary>
        /// <value>LinkFormatList</value>
        public static LinkFormatList ListOfSupportedFormat
        {
            get
            {
                return Manager.nsListOfSupportedFormat;
            }
        }
        #endregion
        #region static public methods

        /// <summary>
        /// create a new link factory, this feature is an easier way to create a link dealing with symbols, it will automatically
        /// choose a usable format if available
        /// </summary>
        /// <returns>LinkFactory The factory instance to use</returns>
        public static LinkFactory GetNewLinkFactory()
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            // A null factory means no format is available, whether the folder had no modules, the
            // security checks failed or the list was restricted to nothing.
            if (Manager.nsListOfSupportedFormat.Count == 0)
            {
                return null;
            }
            return new InternalLinkFactory(SymbolsFormatAccess.Subscriber, FormatVisibility.Public);
        }

        /// <summary>
        /// create a new link factory, this feature is an easier way to create a link dealing with symbols, it will automatically
        /// choose a usable format if available
        /// </summary>
        /// <param name="WithFormatAccess">SymbolsFormatAccess The format access required, publisher of subscriber</param>
        /// <param name="WithVisibility">FormatVisibility The visibility required, public for end user connection, private for internal use</param>
        /// <returns>LinkFactory The factory instance to use</returns>
        public static LinkFactory GetNewLinkFactory(SymbolsFormatAccess WithFormatAccess, FormatVisibility WithVisibility)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Manager.nsListOfSupportedFormat.Count == 0)
            {
                return null;
            }
            return new InternalLinkFactory(WithFormatAccess, WithVisibility);
        }

        /// <summary>
        /// Create a virtual link that include an automatically created connection in the list of links
        /// </summary>
        /// <param name="InGroup">the group name of the link</param>
        /// <returns>the instance of the created link</returns>
        public static ISymbolsLink CreatesInternalSourceLink(SymbolsLinkGroup InGroup)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (InGroup != null && InGroup.Disposed)
                throw new SymbolsSharingException("Can't Create a link for a disposed SymbolsLinkGroup : " + InGroup.ID);

            InternalSymbolsLink result = Manager.nsCreatesInternalSourceLink(InGroup);
            return result;
        }

        /// <summary>
        /// Create a virtual link that include an automatically created connection in the list of links
        /// </summary>
        /// <param name="InGroup">the group name of the link</param>
        /// <param name="FormatID">Format Identifier to use to create a connection, for example from SUSFileFormat.xml. Null or empty is not allowed</param>
        /// <param name="ConnectionIdentifier">Connection identifier (like the filename, ect , depending on the format) for to connect to</param>
        /// <param name="Parameters">the connection parameters for the connection</param>
        /// <returns>the instance of the created link</returns>
        public static ISymbolsLink CreatesInternalSourceLink(SymbolsLinkGroup InGroup, string FormatID,
                                                              string ConnectionIdentifier,
                                                              ConnectionParameterSettingList Parameters)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            // Verify entries
            if (Parameters == null)
                throw new ArgumentNullException("Parameters");
            if (InGroup != null && InGroup.Disposed)
                throw new SymbolsSharingException("Can't Create a link for a disposed SymbolsLinkGroup : " + InGroup.ID);
            // The format is looked up in the working list, so a format excluded by
            // RestrictSupportedFormatTo reports InvalidFormat here.
            LinkFormat format = ListOfSupportedFormat.GetByID(FormatID);
            if (format == null)
            {
                if (OnError != null)
                {
                    OnError(ErrorCodes.InvalidFormat, "Requested LinkFormat " + FormatID + " Not Found.");
                }
                return null;
            }
            // The link is added to the engine list before its module loads. If loading fails, the
            // link stays registered without a connection, and the exception is only logged.
            InternalSymbolsLink result = Manager.nsCreatesInternalSourceLink(InGroup);
            result.Format = format;
            try
            {
                Manager.nsLoadModuleForLink(result);
                if (result == null)
                {
                    LogHelper.Info("Module not loaded correctly null Instance " + FormatID);
                }
                // configure the connection
                IConnectionTo connection = result.GetVirginConnection(format, SymbolsFormatAccess.Publisher);
                connection.IdentifierName = ConnectionIdentifier;
                result.Connection = connection;
                if (result.Connection != null)
                {
                    Parameters.MapTo(result.Connection.Parameters);
                }
            }
            catch (Exception exp)
            {
                LogHelper.Info("Impossible to load module for the format " + FormatID + ", exception occured :" +
                                  exp.Message);
            }
            return result;
        }

        /// <summary>
        /// Create a new SymbolsLinkGroup associated to a new Name. The Group is a Bookmark like
        /// when restoring a project, restoring merges only Symbols that have a group told the be 
        /// restored. So We are able to have two projects that has symbolic links to the same source
        /// and restore one or the other individually.
        /// </summary>
        /// <param name="GroupName">the group name to associate</param>
        /// <returns>the created SymbolsLinkGroup</returns>
        public static SymbolsLinkGroup CreatesNewSymbolsLinksGroup(String GroupName)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Manager.nsListOfSupportedFormat.Count == 0)
            {
                return null;
            }
            return Manager.nsCreatesSymbolLinkGroup(GroupName);
        }

        /// <summary>
        /// Request the engine to limit the available format refenced in  
        /// </summary>
        /// <param name="FormatIDsToLimitTo">An ArrayList of Format ID String that the ID</param>
        public static void RestrictSupportedFormatTo(ArrayList FormatIDsToLimitTo)
        {
            if (FormatIDsToLimitTo == null)
                throw (new ArgumentNullException("FormatIDsToLimitTo", "FormatIDsToLimitTo cannot be null!"));
            // An empty list restores the full set. The working list then becomes a copy of the
            // original list, sharing its LinkFormat instances.
            int lastCount = Manager._WorkingListOfSupportedFormats.Count;
            if (FormatIDsToLimitTo.Count == 0)
            {
                Manager._WorkingListOfSupportedFormats = new LinkFormatList();
                foreach (LinkFormat format in Manager._OriginalListOfSupportedFormats)
                {
                    Manager._WorkingListOfSupportedFormats.Add(format);
                }
            }
            else
            {
                Manager._WorkingListOfSupportedFormats = Manager.ExtractSupportedFormats(FormatIDsToLimitTo);
            }
            int newCount = Manager._WorkingListOfSupportedFormats.Count;
            // Only the count is compared. Swapping formats while keeping the same count raises no
            // event, and the event carries a null format.
            if ((!_EventsAreSuspended) && (lastCount != newCount))
            {
                // if last count > current count then meen that some formats has been removed
                // else some has been added
                if (lastCount < newCount)
                {
                    if (OnAvailableFormatAdded != null)
                    {
                        OnAvailableFormatAdded(Manager, null);
                    }
                }
                else
                {
                    if (OnAvailableFormatRemoved != null)
                    {
                        OnAvailableFormatRemoved(Manager, null);
                    }
                }
            }
        }

        /// <summary>
        /// Save all sharing symbols content of the links belonging to the group name
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ForGroup"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void SaveSharingContent(string FileName, SymbolsLinkGroup ForGroup, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            Stream str = null;
            try
            {
                // FileMode.Create truncates an existing file. Relative connections are saved
                // against the file's own directory.
                str = new FileStream(FileName, FileMode.Create);
                SaveSharingContent(str, ForGroup, Path.GetDirectoryName(FileName), RaiseExceptionOnFail);
            }
            catch (Exception exp)
            {
                SetInternalError(ErrorCodes.Undefined, exp.Message);
                if (RaiseExceptionOnFail)
                {
                    throw;
                }
            }
            finally
            {
                if (str != null)
                {
                    str.Close();
                }
            }
        }

        /// <summary>
        /// Save all sharing symbols content of the links belonging to the group name, onto a XML node
        /// </summary>
        /// <param name="ToStream"></param>
        /// <param name="ForGroup">SymbolsLinkGroup Can'tBeNull</param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void SaveSharingContent(Stream ToStream, SymbolsLinkGroup ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            try
            {
                // LoadEngineContentDump throws when the dump module is missing. Like any save
                // failure, that is reported as NoModuleFound and rethrown only on request.
                var content = LoadEngineContentDump();
                content.InstanceInUse.ListOfLinkGroupInTheEngine = Manager.nsListOfLinksGroup;
                content.InstanceInUse.ListOfLinkInTheEngine = Manager.nsLinkList;
                content.InstanceInUse.Save(ForGroup, ToStream, ReferenceLocation);
                if (OnSaveSharingContentCompleted != null)
                {
                    OnSaveSharingContentCompleted(null, null);
                }
            }
            catch (Exception exp)
            {
                SetInternalError(ErrorCodes.NoModuleFound, exp.Message);
                if (RaiseExceptionOnFail)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Save all sharing symbols content of the links belonging to the group name, onto a XML node
        /// </summary>
        /// <param name="ToXmlNode"></param>
        /// <param name="ForGroup">SymbolsLinkGroup Can'tBeNull</param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void SaveSharingContent(XmlNode ToXmlNode, SymbolsLinkGroup ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            try
            {
                var content = LoadEngineContentDump();
                content.InstanceInUse.ListOfLinkGroupInTheEngine = Manager.nsListOfLinksGroup;
                content.InstanceInUse.ListOfLinkInTheEngine = Manager.nsLinkList;
                content.InstanceInUse.Save(ForGroup, ToXmlNode, ReferenceLocation);
                if (OnSaveSharingContentCompleted != null)
                {
                    OnSaveSharingContentCompleted(null, null);
                }
            }
            catch (Exception exp)
            {
                SetInternalError(ErrorCodes.NoModuleFound, exp.Message);
                if (RaiseExceptionOnFail)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Restore a previously saved set of links
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="InGroup"></param>
        /// <param name="ForGroup"></param>
        /// <param name="Background"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void RestoreSharingContent(string FileName, SymbolsLinkGroup InGroup, string ForGroup = null, bool Background = false, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Background)
            {
                // The background restore runs on its own thread at below-normal priority. The
                // caller is not told when it ends except through OnRestoreSharingContentCompleted.
                new Thread(() =>
                   RestoreContentFromFileThread(FileName, InGroup, ForGroup, RaiseExceptionOnFail))
                { Priority = ThreadPriority.BelowNormal }.Start();
            }
            else
            {
                // A synchronous restore suspends internal events around the whole operation, so
                // module and file-watcher events do not fire while links are rebuilt.
                InternalSuspendEvents();
                try
                {
                    DoRestoreSharingContent(FileName, InGroup, ForGroup, RaiseExceptionOnFail);
                }
                finally
                {
                    InternalResumeEvents();
                }
            }
        }

        /// <summary>
        /// Restore a previously saved set of links
        /// </summary>
        /// <param name="FromStream"></param>
        /// <param name="InGroup"></param>
        /// <param name="ForGroup"></param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="Background"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void RestoreSharingContent(Stream FromStream, SymbolsLinkGroup InGroup, string ForGroup, String ReferenceLocation, bool Background = false, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Background)
            {
                new Thread(() =>
                   RestoreContentFromStreamThread(FromStream, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail)).Start();
            }
            else
            {
                InternalSuspendEvents();
                try
                {
                    DoRestoreSharingContent(FromStream, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
                }
                finally
                {
                    InternalResumeEvents();
                }
            }
        }

        /// <summary>
        /// Restore a previously saved set of links
        /// </summary>
        /// <param name="FromXmlNode"></param>
        /// <param name="InGroup"></param>
        /// <param name="ForGroup"></param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="Background"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void RestoreSharingContent(XmlNode FromXmlNode, SymbolsLinkGroup InGroup, string ForGroup, String ReferenceLocation, bool Background = false, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Background)
            {
                new Thread(() =>
                   RestoreContentFromXmlNodeThread(FromXmlNode, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail)).Start();
            }
            else
            {
                InternalSuspendEvents();
                try
                {
                    DoRestoreSharingContent(FromXmlNode, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
                }
                finally
                {
                    InternalResumeEvents();
                }
            }
        }

        /// <summary>
        /// Restore a previously saved set of links, then connect. In this fonction
        /// the connection process retrieves the data type address.
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="InGroup"></param>
        /// <param name="ForGroup"></param>
        /// <param name="Background"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void RestoreSharingContentAndCheck(string FileName, SymbolsLinkGroup InGroup, string ForGroup = null, bool Background = false, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Background)
            {
                new Thread(() =>
                   RestoreContentFromFileAndCheckThread(FileName, InGroup, ForGroup, RaiseExceptionOnFail)).Start();
            }
            else
            {
                InternalSuspendEvents();
                try
                {
                    // restore the settings for The given group
                    DoRestoreSharingContent(FileName, InGroup, ForGroup, RaiseExceptionOnFail);
                    // The version check runs after all links are restored, while events are still
                    // suspended.
                    CheckForNewVersion();
                }
                finally
                {
                    InternalResumeEvents();
                }
            }
        }
        /// <summary>
        /// Restore a previously saved set of links, then connect. In this fonction
        /// the connection process retrieves the data type address.
        /// </summary>
        /// <param name="FromStream"></param>
        /// <param name="InGroup"></param>
        /// <param name="ForGroup"></param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="Background"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void RestoreSharingContentAndCheck(Stream FromStream, SymbolsLinkGroup InGroup, string ForGroup, String ReferenceLocation, bool Background = false, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Background)
            {
                new Thread(() =>
                   RestoreContentFromStreamAndCheckThread(FromStream, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail)).Start();
            }
            else
            {
                InternalSuspendEvents();
                try
                {
                    // restore the settings for The given group
                    DoRestoreSharingContent(FromStream, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
                    CheckForNewVersion();
                }
                finally
                {
                    InternalResumeEvents();
                }
            }
        }

        /// <summary>
        /// Restore a previously saved set of links, then connect. In this fonction
        /// the connection process retrieves the data type address.
        /// </summary>
        /// <param name="FromXmlNode"></param>
        /// <param name="InGroup"></param>
        /// <param name="ForGroup"></param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="Background"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        public static void RestoreSharingContentAndCheck(XmlNode FromXmlNode, SymbolsLinkGroup InGroup, string ForGroup, String ReferenceLocation, bool Background = false, bool RaiseExceptionOnFail = false)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            if (Background)
            {
                new Thread(() =>
                   RestoreContentFromXmlNodeAndCheckThread(FromXmlNode, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail)).Start();
            }
            else
            {
                InternalSuspendEvents();
                try
                {
                    // restore the settings for The given group
                    DoRestoreSharingContent(FromXmlNode, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
                    CheckForNewVersion();
                }
                finally
                {
                    InternalResumeEvents();
                }
            }
        }
        /// <summary>
        /// In case the location of the file owning this link has moved, the Relative reference paths
        /// need to be updated. This method force the new address onto all the link of the given group
        /// </summary>
        /// <param name="ForGroup"></param>
        /// <param name="WithOldReferenceLocation"></param>
        /// <param name="WithNewReferenceLocation"></param>
        public static void ForceRelativeConnectionUpdate(SymbolsLinkGroup ForGroup, string WithOldReferenceLocation, string WithNewReferenceLocation)
        {
            // For each relative connection, the identifier is made relative to the old base, then
            // made absolute again against the new base. For example, "C:/A/x.sus" with old base
            // "C:/A" and new base "D:/B" becomes "D:/B/x.sus". The link is reconnected after the
            // change.
            foreach (ISymbolsLink link in Manager.nsLinkList.GetSymbolLinksBelongingToGroup(ForGroup))
            {
                if (link.Connection != null && link.Connection.IsRelativeConnection)
                {
                    string relativeIdentifier;
                    // With no old base given, the base stored in the connection is used. If none
                    // is stored either, only the new base is recorded and the identifier is left
                    // unchanged.
                    if (string.IsNullOrEmpty(WithOldReferenceLocation))
                    {
                        if (string.IsNullOrEmpty(((ConnectionBase)link.Connection).RelativeReferencePath))
                        {
                            // no backup available, assume as absolute filename
                            ((ConnectionBase)link.Connection).RelativeReferencePath = WithNewReferenceLocation;
                        }
                        else
                        {
                            //update the path
                            relativeIdentifier = Helper.MakeRelativePath(link.Connection.IdentifierName,
                                                ((ConnectionBase)link.Connection).RelativeReferencePath);
                            link.Connection.Disconnect();
                            link.Connection.IdentifierName = Helper.MakeAbsolutePath(relativeIdentifier,
                                                             WithNewReferenceLocation);
                            ((ConnectionBase)link.Connection).RelativeReferencePath = WithNewReferenceLocation;
                            link.Connection.Connect();
                        }
                    }
                    else
                    {
                        relativeIdentifier = Helper.MakeRelativePath(link.Connection.IdentifierName,
                                                WithOldReferenceLocation);
                        link.Connection.Disconnect();
                        link.Connection.IdentifierName = Helper.MakeAbsolutePath(relativeIdentifier,
                                                         WithNewReferenceLocation);
                        ((ConnectionBase)link.Connection).RelativeReferencePath = WithNewReferenceLocation;
                        link.Connection.Connect();
                    }
                }
            }
        }

        /// <summary>
        /// stop the manager core events
        /// </summary>
        public static void SuspendEvents()
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            _EventsAreSuspended = true;
            RefreshSuspendEvents();
        }

        /// <summary>
        /// Start or resume the manager core events
        /// </summary>
        public static void ResumeEvents()
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            _EventsAreSuspended = false;
            RefreshResumeEvents();
        }

        /// <summary>
        /// clear thelist of links of the given group, END USER SHOULD USE SymbolsLinkList.clear methode. 
        /// The method is exposed to be compatible with compact version
        /// </summary>
        /// <param name="ForGroup">the group name to clear</param>
        public static void Clear(SymbolsLinkGroup ForGroup)
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            // Disposal is permitted only inside this window, so links are disposed here but not
            // through other removal paths.
            AllowLinkDispose = true;
            Manager.nsLinkList.Clear(ForGroup);
            AllowLinkDispose = false;
        }

        /// <summary>
        /// clear the whole list of links, END USER SHOULD USE SymbolsLinkList.clear methode..
        /// The method is exposed to be compatible with compact version
        /// </summary>
        public static void Clear()
        {
            ExecutePendingOperations();  // to be sure our list are uptodate
            AllowLinkDispose = true;
            Manager.nsLinkList.Clear();
            Manager.nsListOfLinksGroup.Clear();
            AllowLinkDispose = false;
        }

        #region pending task execution
        /// <summary>
        /// This Static method is called to execute External operations on links that occured during
        /// project open. The external program is responsible to have given an OnRequestExecutionTask
        /// to execute the task.  Each task has to be called on the main thread
        /// </summary>
        public static void ExecutePendingOperations()
        {
            // The queue is drained until empty, and entries that are not delegate/argument tuples
            // are dropped. An exception from a task propagates and leaves the remaining tasks
            // queued.
            if (_PendingTaskQueue != null)
            {
                while (_PendingTaskQueue.Count > 0)
                {
                    var deleg = (_PendingTaskQueue.Dequeue() as Tuple<Delegate, object[]>);
                    if (deleg != null)
                    {
                        deleg.Item1.DynamicInvoke(deleg.Item2);
                    }
                }
            }
        }
        #endregion



        ///<summary>This method is intend to be used by brick module to report an error. End user 
        ///application should not use it</summary>
        ///<param name="Code">The Error Code</param>
        ///<param name="Message">The message associated to the error</param>
        public static void ForewardError(ErrorCodes Code, string Message)
        {
            if (OnError != null)
            {
                OnError(Code, Message);
            }
        }
#endregion

#region Static Internal

        /// <summary>
        /// Called by internal stuff to know if an Add event should be accepted
        /// allows engine to manage internal cache during restore and build
        /// </summary>
        internal static bool EventsAreSuspended
        {
            get { return _EventsAreSuspended; }
        }

        // Each thread opens and closes its own add and dispose windows, so a background restore and
        // the main thread creating or clearing links do not close each other's.
        [field: ThreadStatic]
        internal static bool AllowLinkAdd { get; set; }

        [field: ThreadStatic]
        internal static bool AllowLinkDispose { get; set; }

        /// <summary>
        /// Create  a virtual link and automatically submit the Link instance to the ReferenceList
        /// it returns the created  Link instance, so that you can change the settings
        /// or connect. Note By default the function creates a link to the first available 
        /// format. See also ListOfSupportedFormat.
        /// 
        /// This method raises a LinkEventHandler if one is assigned
        /// 
        /// </summary>
        /// <param name="LinkFormatID">the ID of the link format</param>
        /// <param name="Context">When a new Link is created it may need a Context to condition the AuthorizedValue that can be applied to the source of Symbol link</param>
        internal static ISymbolsLink AddNewLink(string LinkFormatID, IConnectionTo Context)
        {
            return Manager.nsAddNewLink(LinkFormatID, null, Context);
        }

        /// <summary>
        /// add a new link in the list for engine restore from a serialized project
        /// </summary>
        /// <param name="Link">the Link to recover</param>
        internal static ISymbolsLink AddNewLink(ISymbolsLink Link)
        {
            return Manager.nsAddNewLink(Link);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="TheError"></param>
        /// <param name="Info"></param>
        internal static void SetInternalError(ErrorCodes TheError, String Info)
        {
            // _InternalError ends up true only for ErrorCodes.Undefined. Any other code resets it
            // to false, so the flag reflects only the latest error.
            LogHelper.Error("Internal error with error code: " + ReferencedErrors.GetErrorMessage(TheError) + " Additional info: " + Info);
            _InternalError = (TheError == ErrorCodes.Undefined);
            if (OnError != null)
            {
                OnError(TheError, Info);
            }
        }

        /// <summary>
        /// event to dispatch from module to presentation 
        /// </summary>
        internal static void OnModuleError(IModuleExtension TheModule, ErrorCodes TheError, string Info)
        {
            SetInternalError(TheError, Info);
        }

        internal static ISymbolsLink OnModuleRequestVirtualLinkCreation(String WithID,
                                                                         SymbolsLinkGroup WithSymbolsLinkGroup, String WithFormatID,
                                                                         SymbolsFormatAccess WithAccess)
        {
            return new VirtualLink();
        }

        /// <summary>
        /// instanciate a communication module for the link
        /// </summary>
        /// <param name="TheLink">the SymbolsLinkCreator used to configure the module to instanciate</param>
        internal static void LoadModuleForLink(SymbolsLinkCreator TheLink)
        {
            if (Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - LoadModuleForLink");
                throw new InvalidOperationException(" Not Supposed to Debug that code");
            }
            Manager.nsLoadModuleForLink(TheLink);
        }
        /// <summary>
        /// instanciate a communication module for the link
        /// </summary>
        /// <param name="TheLink">the Link instance to configure the module to instanciate</param>
        internal static void LoadModuleForLink(InternalSymbolsLink TheLink)
        {
            if (Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - LoadModuleForLink");
                throw new InvalidOperationException(" Not Supposed to Debug that code");
            }
            Manager.nsLoadModuleForLink(TheLink);
        }

        internal static void InternalSuspendEvents()
        {
            _InternalSuspendEvents = true;
            RefreshSuspendEvents();
        }

        internal static void InternalResumeEvents()
        {
            _InternalSuspendEvents = false;
            RefreshResumeEvents();
        }

        /// <summary>
        /// This static method checks if the last reference to a module has been lost and perform the dispose
        /// </summary>
        /// <param name="ForModule">IModuleExtension the module instance to work on</param>
        internal static void DetachAndDisposeModuleInstance(IModuleExtension ForModule)
        {
            // The module is closed and its engine handlers are unhooked before its references are
            // cleared and it is disposed. This keeps late module events from reaching the engine
            // during disposal.
            ForModule.Close();
            ForModule.OnError -= OnModuleError;
            ForModule.OnRequestVirtualLinkCreation -= OnModuleRequestVirtualLinkCreation;
            ForModule.AssociatedLink = null;
            ForModule.ListOfDataTypes = null;
            ForModule.ListOfSymbols = null;
            ForModule.ConnectionInfo = null;
            // set all pointont to null
            // remove ref to connection info of the module.
            // no longer referenced by engine, dispose
            ForModule.Dispose();
        }

        /// <summary>
        /// The removal event fires only if the format was visible in the working list. A format
        /// that was already filtered out is removed silently.
        /// </summary>
        internal void InvalidateIncompatibleModule(LinkFormat TheFormat)
        {
            _OriginalListOfSupportedFormats.Remove(TheFormat);
            if (_WorkingListOfSupportedFormats.Contains(TheFormat))
            {
                _WorkingListOfSupportedFormats.Remove(TheFormat);
                if (OnAvailableFormatRemoved != null)
                {
                    OnAvailableFormatRemoved(Manager, TheFormat);
                }
            }
            TheFormat.Dispose();
        }
#endregion

#region Static Shared Public and Internal Implementation
        /// <summary>
        /// This utility method instantiate a new SUS file processor module
        /// </summary>
        /// <param name ="TheFormat"></param>
        /// <param name="AssociateEvents"></param>
        /// <returns></returns>
        internal static IModuleExtension CreateModuleInstance(LinkFormat TheFormat, bool AssociateEvents)
        {
            if (Debugger.IsAttached)
            {
                LogHelper.Error("Try to debug protected code - CreateModuleInstance");
                throw new InvalidOperationException(" Not Supposed to Debug that code");
            }
            if (TheFormat == null)
            {
                throw new ArgumentNullException("Can't create the module instance, TheFormat is null");
            }
            // the module file is found in the same location than the core dll
            string modulePath = Path.Combine(ModuleFolder, TheFormat.DllName);
            LogHelper.Info("> Loading Module : " + modulePath);
            if (File.Exists(modulePath))
            {
                try
                {
                    // The resolve handler is attached before LoadFile so that module dependencies
                    // can be found in the module folder. On the success path it is removed before
                    // returning.
                    AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                    Assembly DynamicallyLoadedModule = Assembly.LoadFile(modulePath);
                    // With uncertified modules allowed, both the key check and the full-trust
                    // check only log. Otherwise either failure throws "Bad Module", which the
                    // outer catch turns into an invalidated format.
                    if (_AllowUncertifiedExtensionModules)
                    {
                        LogHelper.Info("Load of not Brick Compliant Cerficied module " + modulePath);
                    }
                    else
                    {
                        var key = DynamicallyLoadedModule.GetName().GetPublicKey();
                        var moduleCertified = key.SequenceEqual(_ExpectedModuleSignatureKey);
                        if (!moduleCertified)
                        {
                            throw new Exception("Bad Module");
                        }
                    }
                    if (!DynamicallyLoadedModule.IsFullyTrusted)
                    {
                        if (_AllowUncertifiedExtensionModules)
                        {
                            LogHelper.Info("Load of not fully trusted module " + modulePath);
                        }
                        else
                        {
                            throw new Exception("Bad Module");
                        }
                    }

                    // Look For referenced assemblies to make sure they are already loaded
                    AssemblyName[] refName = DynamicallyLoadedModule.GetReferencedAssemblies();
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (AssemblyName reference in refName)
                    {
                        bool found = false;
                        foreach (var assembly in assemblies)
                        {
                            if (assembly.GetName().Name == reference.Name)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            bool error = false;
                            LogHelper.Info("  :> Main resolution Assembly Not found in already loaded for: " + reference.Name + "-> Try to explicitly load the assembly");
                            string path = null;
                            string folderName;
                            bool searchInShareingEngineFolder = false;
                            if (reference.Name.StartsWith("SymbolSharing"))
                            {
                                path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), reference.Name + ".dll");
                                folderName = "Engine";
                                searchInShareingEngineFolder = true;
                            }
                            else
                            {
                                path = Path.Combine(ModuleFolder, reference.Name + ".dll");
                                folderName = "Module";
                            }
                            try
                            {
                                if (File.Exists(path))
                                {
                                    Assembly.LoadFile(path);
                                }
                                else
                                {
                                    Assembly.Load(reference);
                                    LogHelper.Info("  :> Main resolution Assembly for Referenced Assembly: " + reference.FullName + " : File not found in " + folderName + " folder");
                                }
                            }
                            catch (FileNotFoundException)
                            {
                                error = true;
                                // A missing engine-core assembly is reported as an installation
                                // error through OnError. A missing module dependency is only
                                // logged, and loading goes on.
                                if (searchInShareingEngineFolder)
                                {
                                    string message = "Symbols Sharing Brick Installation error ! one of the core SymbolsSharing dll is missing : " + reference.Name;
                                    LogHelper.Error(message);
                                    SetInternalError(ErrorCodes.Undefined, message);
                                }
                                else
                                {
                                    LogHelper.Info("  :> Main resolution Assembly for " + reference.FullName + " : File not found");
                                }
                            }
                            catch (FileLoadException fp)
                            {
                                error = true;
                                LogHelper.Info("  :> Main resolution Assembly for " + reference.FullName + " : File load exception |" + fp.Message);
                            }
                            catch (BadImageFormatException bp)
                            {
                                error = true;
                                LogHelper.Info("  :> Main resolution Assembly for " + reference.FullName + " : Bad Image Format exception |" + bp.Message);
                            }
                            catch (Exception ex)
                            {
                                error = true;
                                LogHelper.Info("  :> Main resolution Assembly for" + reference.FullName + " : Exception |" + ex.GetType() + " " + ex.Message);
                            }
                            finally
                            {
                                if (!error)
                                {
                                    LogHelper.Info("  :> Main resolution Assembly for" + reference.FullName + " resolved; assembly loaded");
                                }
                            }
                        }
                    }

                    // If RootClassName is missing or does not implement IModuleExtension, instance
                    // is null. The next use then throws into the catch below, and the format is
                    // invalidated.
                    object OpaqueInstance = DynamicallyLoadedModule.CreateInstance(TheFormat.RootClassName);
                    var instance = OpaqueInstance as IModuleExtension;
                    if (AssociateEvents)
                    {
                        // Hook events
                        instance.OnError += OnModuleError;
                        instance.OnRequestVirtualLinkCreation += OnModuleRequestVirtualLinkCreation;
                    }
                    instance.Initialize(TheFormat);
                    AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                    return instance;
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Error CreateModuleInstance exception: " + modulePath, ex);
                    SetInternalError(ErrorCodes.ExtentionModuleIncompatible,
                                     "Error while creating module instance for " + TheFormat.ID + " !");
                    // Any failure removes the format from both lists and disposes it, and the
                    // method returns null. That is why callers turn a null result into "Module Not
                    // Compatible".
                    _Manager.InvalidateIncompatibleModule(TheFormat);
                }
            }
            else
            {
                LogHelper.Error("***> Loading Module not found on disk : " + modulePath);
                // Unlike load failures, a missing module file throws and leaves the format
                // registered.
                throw new FileNotFoundException("Module does not exist! Module file name: " + modulePath);
            }
            return null;
        }


#endregion

#region Private Instance methods
        //Private Methods
        //Private, promenueded at instance language level by public method

        private SymbolsLinkGroup nsCreatesSymbolLinkGroup(string GroupName)
        {
            var result = new SymbolsLinkGroup(null, GroupName);
            return result;
        }

        /// <summary>
        /// This private method is use to create a virtual link from a non connected device and automatically register
        ///  it in the reference list
        /// </summary>
        /// <param name="GroupReference">the group to assign this link to </param>
        /// <returns>The newly created link</returns>
        private InternalSymbolsLink nsCreatesInternalSourceLink(SymbolsLinkGroup GroupReference)
        {
            var newLink = new InternalSymbolsLink(UniqueIDGenerator.GetNextSymbolsLinkID(), GroupReference, null, true, false);
            // AllowLinkAdd opens a short window where the list accepts the add. The flag must be
            // reset after every add so that outside code cannot add links.
            AllowLinkAdd = true;
            _ListOfLinks.Add(newLink);
            AllowLinkAdd = false;
            return newLink;
        }

        private ISymbolsLink nsCreatesInternalSourceLink(SymbolsLinkGroup GroupReference, LinkFormat UsingFormat)
        {
            var newLink = new InternalSymbolsLink(UniqueIDGenerator.GetNextSymbolsLinkID(), GroupReference, UsingFormat, true, false);
            AllowLinkAdd = true;
            _ListOfLinks.Add(newLink);
            AllowLinkAdd = false;
            return newLink;
        }

        private ISymbolsLink nsAddNewLink(String LinkFormatID, SymbolsLinkGroup TheGroup, IConnectionTo Context)
        {
            LinkFormat format = _WorkingListOfSupportedFormats.GetByID(LinkFormatID);
            // A link whose format ID is unknown gets a null format and is forced to publisher
            // access.
            bool forcedPublisher = true;
            if (format != null)
            {
                forcedPublisher = (format.FormatAccess == SymbolsFormatAccess.Publisher);
            }
            var result = new InternalSymbolsLink(UniqueIDGenerator.GetNextSymbolsLinkID(), TheGroup, format, forcedPublisher, false);
            // A subscriber link with a connection pulls its symbol content before it is added, so
            // OnLinkAdded sees it populated.
            if (result.Connection != null && !result.IsPublisher)
            {
                // updates the symbols list
                result.GetContent();
            }
            AllowLinkAdd = true;
            _ListOfLinks.Add(result);
            AllowLinkAdd = false;
            return result;
        }

        private ISymbolsLink nsAddNewLink(ISymbolsLink Link)
        {
            // This cast assumes the link is an InternalSymbolsLink. Any other implementation gives
            // null and fails on the next line.
            var result = Link as InternalSymbolsLink;
            if (result.Connection != null && !result.IsPublisher)
            {
                // updates the symbols list
                result.GetContent();
            }
            AllowLinkAdd = true;
            _ListOfLinks.Add(result);
            AllowLinkAdd = false;
            return result;
        }

        /// <summary>
        /// This private method loads a module that is associated 
        /// to the link format. This thing is done in Link instance
        /// </summary>
        /// <param name="TheLink">The link creator</param>
        private void nsLoadModuleForLink(SymbolsLinkCreator TheLink)
        {
            IModuleExtension result = CreateModuleInstance(TheLink.Format, true);
            if (result != null)
            {
                TheLink.AssociatedModule = result;
            }
            else
            {
                throw new SymbolsSharingException("Module Not Compatible");
            }
        }

        /// <summary>
        /// This private method loads a module that is associated 
        /// to the link format. This thing is done in Link instance
        /// </summary>
        /// <param name="TheLink">An ActiveLink</param>
        private void nsLoadModuleForLink(InternalSymbolsLink TheLink)
        {
            IModuleExtension result = CreateModuleInstance(TheLink.Format, true);
            if (result != null)
            {
                TheLink.AssociatedModule = result;
                // The module gets back-references to the link and to the link's own data-type and
                // symbol lists, so it fills those lists directly.
                TheLink.AssociatedModule.AssociatedLink = TheLink;
                TheLink.AssociatedModule.ListOfDataTypes = TheLink.DataTypes;
                TheLink.AssociatedModule.ListOfSymbols = TheLink.Symbols;
            }
            else
            {
                LogHelper.Info("Module Not Compatible");
                throw new SymbolsSharingException("Module Not Compatible");
            }
        }

        /// <summary>
        /// This is a very key method in the process, 
        /// This method automatically creates the correct list of formats for the engine.
        /// </summary>
        /// <param name="FormatIDsToLimitTo">Array list of Fomat ID to Limit this manager two</param>
        /// <returns></returns>
        private LinkFormatList ExtractSupportedFormats(ArrayList FormatIDsToLimitTo)
        {
            // The result shares LinkFormat instances with the original list, and IDs that are not
            // found are skipped. A list with no known IDs therefore leaves the engine with zero
            // working formats.
            var result = new LinkFormatList();

            // Have to copy one by one
            foreach (string formatId in FormatIDsToLimitTo)
            {
                // the LinkFormat instance is Share between the manager list and  OriginalList
                // you must take care of removing only in the Original List or the Manager List
                LinkFormat locFormat = _OriginalListOfSupportedFormats.GetByID(formatId);

                // locFormat CAN be null            
                if (locFormat != null)
                    result.Add(locFormat);
            }
            return result;
        }

        /// <summary>
        /// This method creates the list of available format for the engine at startup
        /// The available module are description of avaiable module file "XXXX.SSMD.xml"
        /// in the same folder than the current executable
        /// </summary>
        private void FindModules()
        {
            // An empty folder falls back to the directory of this engine assembly. A relative
            // folder starting with "." is resolved against that same directory, so "./Modules"
            // becomes "<engine dir>/Modules".
            if (String.IsNullOrEmpty(_ModuleFolder)) _ModuleFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (_ModuleFolder.StartsWith("."))
            {
                _ModuleFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _ModuleFolder);
            }
            // At that point module folder is reset
            X509Certificate certificate = null;

            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();

                // Every trust test here returns early without setting _SecurityPassed and without
                // loading any format, so the engine starts with empty format lists.
                if ((!Assembly.GetExecutingAssembly().IsFullyTrusted) ||
                    (!Assembly.GetCallingAssembly().IsFullyTrusted) ||
                    (!Assembly.GetExecutingAssembly().IsFullyTrusted))
                {
                    SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                    LogHelper.Info("Calling or Executing Assembly not thrusted.");
                    return;
                }
                try
                {
                    // An entry assembly with no Authenticode signature throws here. That case is
                    // logged and handled below as "no certificate", not as a failure.
                    certificate = X509Certificate.CreateFromSignedFile(entryAssembly.Location);
                }
                catch
                {
                    LogHelper.Info("Entry Assembly has no certificate.");
                }
                // Rules for a signed entry assembly. If the subject holds the organisation marker
                // and Authenticode trust succeeds, no unlock code may be supplied. Otherwise an
                // unlock code is required and must match byte for byte.
                if (certificate != null)
                {
                    bool isValidated = false;
                    string subject = certificate.Subject;
                    int index = subject.IndexOf("O=");
                    if (index >= 0)
                    {
                        // A subject with no "O=" part is never validated, even if the marker text
                        // appears elsewhere in it.
                        isValidated = certificate.Subject?.IndexOf("JALDEMEX", StringComparison.OrdinalIgnoreCase) >= 0 
                            && AuthenticodeTools.IsTrusted(entryAssembly.Location);
                    }

                    if (!isValidated)
                    {
                        if (_UnlockPassCodeForUnCertifiedExecutables != null)
                        {
                            if (!_UnlockPassCodeForUnCertifiedExecutables.SequenceEqual(_ExpectedUnlockPassCodeForUnCertifiedExecutables))
                            {
                                SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                                return;
                            }
                        }
                        else
                        {
                            SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                            return;
                        }
                    }
                    else if (_UnlockPassCodeForUnCertifiedExecutables != null)
                    {
                        SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                        return;
                    }
                }
                else if (_UnlockPassCodeForUnCertifiedExecutables != null)
                {
                    if (!_UnlockPassCodeForUnCertifiedExecutables.SequenceEqual(
                             _ExpectedUnlockPassCodeForUnCertifiedExecutables))
                    {
                        SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                        return;
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.Error("Exception in FindModules : Access to features not secured", exp);
                SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                return;
            }

            // The engine's own strong-name key must equal the expected module key. Only after this
            // check, and all the checks above, is _SecurityPassed set and the module folder
            // scanned.
            var key = Assembly.GetExecutingAssembly().GetName().GetPublicKey();
            if (!key.SequenceEqual(_ExpectedModuleSignatureKey))
            {
                SetInternalError(ErrorCodes.Undefined, "Access to features not secured");
                return;
            }
            _SecurityPassed = true;
            // Only files ending in ".SSMD.xml" in the module folder are read as format
            // descriptions.
            string[] filePaths = Directory.GetFiles(_ModuleFolder, "*.SSMD.xml");
            try
            {
                // The first description that throws stops the scan. Formats added before it stay
                // registered and the rest are skipped.
                foreach (var filePath in filePaths)
                {
                    LinkFormat format = CreateLinkFormat(filePath);
                    if (format.IsCompatibleWithEngine)
                    {
                        // A compatible description is registered only if its DLL exists beside it.
                        // The same LinkFormat instance goes into both the original and the working
                        // list.
                        if (File.Exists(Path.Combine(_ModuleFolder, format.DllName)))
                        {
                            _OriginalListOfSupportedFormats.Add(format);
                            _WorkingListOfSupportedFormats.Add(format);
                        }
                    }
                    else if (OnError != null)
                    {
                        OnError(ErrorCodes.ExtentionModuleIncompatible, "Incompatible format :" + format.ToString());
                    }
                }
            }
            catch (FileDescriptionFormatException fmterr)
            {
                SetInternalError(ErrorCodes.InvalidXmlModuleDescription, fmterr.Message);
            }
            catch (Exception ex)
            {
                SetInternalError(ErrorCodes.ExtentionModuleIncompatible, ex.Message);
            }

            // This reports NoModuleFound even when an earlier error was already raised, because
            // SetInternalError always fires OnError again.
            if (_OriginalListOfSupportedFormats.Count == 0)
            {
                // if a error message has already taken place wee must not overwrite it
                SetInternalError(ErrorCodes.NoModuleFound, "No Symbols format supported");
            }
        }

        /// <summary>
        /// This private method creates a link format from the given Module Description File
        /// </summary>
        /// <param name="DescriptionFile">The Formatted XML file</param>
        /// <returns>LinkFormat instance</returns>
        private LinkFormat CreateLinkFormat(string DescriptionFile)
        {
            var result = new LinkFormat();
            result.XmlDescriptionFileName = DescriptionFile;
            result.LoadFileDescription();
            return result;
        }

        private SymbolsLinkGroup CreatesAlinksGroupForEngineContentDump(string WithID, string WithName)
        {
            SymbolsLinkGroup result = null;
            {
                result = new SymbolsLinkGroup(WithID, WithName);
            }
            return result;
        }

        /// <summary>
        /// Enable external coed to modify a connect params value
        /// </summary>
        /// <returns></returns>
        private bool ModifyConnectionParameterValue(ConnectionParametersList ForList, String WithName, object WithValue)
        {
            return ForList.SetValueFor(WithName, WithValue);
        }

        private void EmitSecurityWarning(bool DebugWarning)
        {
            // The warning is written as an HTML page in the temp folder and opened with the
            // shell's default handler for .html files.
            string warningFile = Path.Combine(Path.GetTempPath(), "JaldeMex Security Warning.html");
            string appName = "Unmanaged Exe";
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                AssemblyName name = entry.GetName();
                if (name != null)
                {
                    appName = name.Name;
                }
            }
            using (StreamWriter writer = new StreamWriter(warningFile))
            {
                writer.WriteLine("<Html><body background=\"#FFFFFF\">");
                writer.WriteLine("<center>");
                writer.WriteLine("<p><b><u><font size=\"8\" color=\"#FF0000\">Security Alert</font></u></b></p>");
                if (DebugWarning)
                {
                    writer.WriteLine("<p><font color=\"#009B3E\" size=\"14px\"><b>" + appName + "</b> software is using the JaldeMex component \"Symbols Sharing\" in DEBUG mode.<br/>");
                    writer.WriteLine("The DEBUG version is not intended to be distributed with commercial version</font></p>");
                }
                else
                {
                    writer.WriteLine("<p><font color=\"#009B3E\" size=\"5\"><b>" + appName + "</b> software is using a JaldeMex component without any authorization (Symbols Sharing).</font></p>");
                }
                writer.WriteLine("</center></body></html>");
                writer.Flush();
                writer.Close();
            }
            Process.Start(warningFile);
        }

#endregion
#region Restore Helpers

        /// <summary>
        /// This is the main thread method
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="InGroup"></param>
        private static void RestoreContentFromFileThread(String FileName, SymbolsLinkGroup InGroup, String ForGroup, bool RaiseExceptionOnFail = false)
        {
            InternalSuspendEvents();
            DoRestoreSharingContent(FileName, InGroup, ForGroup, RaiseExceptionOnFail);
            InternalResumeEvents();
        }
        /// <summary>
        /// This is from anthor thread
        /// </summary>
        /// <param name="FromStream"></param>
        /// <param name="InGroup"></param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        private static void RestoreContentFromStreamThread(Stream FromStream, SymbolsLinkGroup InGroup, String ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            InternalSuspendEvents();
            DoRestoreSharingContent(FromStream, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
            InternalResumeEvents();
        }

        /// <summary>
        /// this is from another thread
        /// </summary>
        /// <param name="FromXmlNode"></param>
        /// <param name="InGroup"></param>
        /// <param name="ReferenceLocation"></param>
        /// <param name="RaiseExceptionOnFail"></param>
        private static void RestoreContentFromXmlNodeThread(XmlNode FromXmlNode, SymbolsLinkGroup InGroup, String ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            InternalSuspendEvents();
            DoRestoreSharingContent(FromXmlNode, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
            InternalResumeEvents();
        }
        private static void RestoreContentFromFileAndCheckThread(String FileName, SymbolsLinkGroup InGroup, String ForGroup, bool RaiseExceptionOnFail = false)
        {
            InternalSuspendEvents();
            DoRestoreSharingContent(FileName, InGroup, ForGroup, RaiseExceptionOnFail);
            CheckForNewVersion();
            InternalResumeEvents();
        }
        private static void RestoreContentFromStreamAndCheckThread(Stream FromStream, SymbolsLinkGroup InGroup, String ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            InternalSuspendEvents();
            DoRestoreSharingContent(FromStream, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
            CheckForNewVersion();
            InternalResumeEvents();
        }
        private static void RestoreContentFromXmlNodeAndCheckThread(XmlNode FromXmlNode, SymbolsLinkGroup InGroup, String ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            InternalSuspendEvents();
            DoRestoreSharingContent(FromXmlNode, InGroup, ForGroup, ReferenceLocation, RaiseExceptionOnFail);
            CheckForNewVersion();
            InternalResumeEvents();
        }

        private static void CheckForNewVersion()
        {
            foreach (InternalSymbolsLink link in _ListOfLinks)
            {
                link.CheckIfNewVersion();
            }
        }

        private ISymbolsLink CreatesAlinkForEngineContentDump(String WithID, SymbolsLinkGroup WithSymbolsLinkGroup, String WithFormatID, SymbolsFormatAccess WithAccess)
        {
            InternalSymbolsLink result = null;
            LinkFormat theFormat = null;

            var noFormatAvailable = true;
            if (!String.IsNullOrEmpty(WithFormatID))
            {
                // Restore looks in the original list, not the working list, so saved links keep
                // their format even if the caller restricted formats.
                theFormat = _OriginalListOfSupportedFormats.GetByID(WithFormatID);
                noFormatAvailable = (theFormat == null);
            }
            if (WithSymbolsLinkGroup != null && WithSymbolsLinkGroup.Disposed)
                throw new SymbolsSharingException("Can't add a link in a disposed SymbolsLinkGroup : " + WithSymbolsLinkGroup.ID);

            // because of some text issue, we are forcing Publisher access
            bool forcePublisher = (WithAccess == SymbolsFormatAccess.Publisher);
            result = new InternalSymbolsLink(WithID, WithSymbolsLinkGroup, theFormat, forcePublisher, true);
            if (noFormatAvailable)
            {
                LogHelper.Info("The format " + WithFormatID + "has not been found; a link may not operate");
                result.NotifyFormatNotFound();
            }
            else
            {
                if (!String.IsNullOrEmpty(WithFormatID))
                {
                    try
                    {
                        string modulePath = Path.Combine(_ModuleFolder, result.Format.DllName);
                        // When the module DLL is present, the link is marked BackUp. When it is
                        // absent, the link is marked NoSource. Module load errors are only logged,
                        // and the link is returned without a connection.
                        if (File.Exists(modulePath))
                        {
                            Manager.nsLoadModuleForLink(result);
                            result.Connection = result.AssociatedModule.CreatesNewConnection(WithAccess);
                            result.InternalForceSource(SymbolsLinkSource.BackUp);
                        }
                        else
                        {
                            result.InternalForceSource(SymbolsLinkSource.NoSource);
                        }
                    }
                    catch
                    {
                        LogHelper.Info("Impossible to load module for the format " + WithFormatID +
                                          ", exception occured.");
                    }
                }
            }
            return result;
        }


        private static void DoRestoreSharingContent(string FileName, SymbolsLinkGroup InGroup, String ForGroup, bool RaiseExceptionOnFail = false)
        {
            Stream fileStream = null;
            try
            {
                // The file's directory becomes the reference location for relative connections.
                // This overload passes RaiseExceptionOnFail on, so stream-level failures are
                // rethrown here when the caller asked for it.
                fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                DoRestoreSharingContent(fileStream, InGroup, ForGroup, Path.GetDirectoryName(FileName), RaiseExceptionOnFail);
            }
            catch (Exception exp)
            {
                SetInternalError(ErrorCodes.Undefined, exp.Message);
                if (RaiseExceptionOnFail)
                {
                    throw exp;
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
        private static void DoRestoreSharingContent(Stream FromStream, SymbolsLinkGroup InGroup, String ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            IEngineContentDump content = null;
            try
            {
                content = LoadEngineContentDump();
                if (content == null)
                {
                    SetInternalError(ErrorCodes.ExtentionModuleIncompatible, "Missing Module for Project saving/Restore");
                    return;
                }
                content.QueryLinkCreation += Manager.CreatesAlinkForEngineContentDump;
                content.QueryLinksGroupCreation += Manager.CreatesAlinksGroupForEngineContentDump;
                content.QueryConnectionParameterModification += Manager.ModifyConnectionParameterValue;
                content.OnDumpError += OnModuleError;
                content.ListOfLinkInTheEngine = Manager.nsLinkList;
                content.ListOfLinkGroupInTheEngine = Manager.nsListOfLinksGroup;
                // Link adds are allowed only while the dump restores. Links created through
                // QueryLinkCreation depend on this window.
                AllowLinkAdd = true;
                content.Restore(FromStream, InGroup, ForGroup, ReferenceLocation);
                AllowLinkAdd = false;
            }
            catch (Exception exp)
            {
                SetInternalError(ErrorCodes.LinkDumpError, exp.Message);
                if (RaiseExceptionOnFail)
                {
                    throw exp;
                }
            }
            finally
            {
                if (content != null)
                {
                    content.QueryLinkCreation -= Manager.CreatesAlinkForEngineContentDump;
                    content.QueryLinksGroupCreation -= Manager.CreatesAlinksGroupForEngineContentDump;
                    content.QueryConnectionParameterModification -= Manager.ModifyConnectionParameterValue;
                    content.OnDumpError -= OnModuleError;
                    content = null;
                }
                // The completion event always fires, including after a failure or when no dump
                // module was found.
                if (OnRestoreSharingContentCompleted != null)
                {
                    OnRestoreSharingContentCompleted(Manager, null);
                }
            }
        }
        private static void DoRestoreSharingContent(XmlNode FromElement, SymbolsLinkGroup InGroup, String ForGroup, String ReferenceLocation, bool RaiseExceptionOnFail = false)
        {
            IEngineContentDump content = null;
            try
            {
                content = LoadEngineContentDump();
                if (content == null)
                {
                    SetInternalError(ErrorCodes.ExtentionModuleIncompatible, "Missing Module for Project saving/Restore");
                    return;
                }
                content.QueryLinkCreation += Manager.CreatesAlinkForEngineContentDump;
                content.QueryLinksGroupCreation += Manager.CreatesAlinksGroupForEngineContentDump;
                content.QueryConnectionParameterModification += Manager.ModifyConnectionParameterValue;
                content.OnDumpError += OnModuleError;
                content.ListOfLinkInTheEngine = Manager.nsLinkList;
                content.ListOfLinkGroupInTheEngine = Manager.nsListOfLinksGroup;
                AllowLinkAdd = true;
                content.Restore(FromElement, InGroup, ForGroup, ReferenceLocation);
                AllowLinkAdd = false;
            }
            catch (Exception exp)
            {
                SetInternalError(ErrorCodes.LinkDumpError, exp.Message);
                if (RaiseExceptionOnFail)
                {
                    throw exp;
                }
            }
            finally
            {
                if (content != null)
                {
                    content.QueryLinkCreation -= Manager.CreatesAlinkForEngineContentDump;
                    content.QueryLinksGroupCreation -= Manager.CreatesAlinksGroupForEngineContentDump;
                    content.QueryConnectionParameterModification -= Manager.ModifyConnectionParameterValue;
                    content.OnDumpError -= OnModuleError;
                    content = null;
                }
                if (OnRestoreSharingContentCompleted != null)
                {
                    OnRestoreSharingContentCompleted(Manager, null);
                }
            }
        }

        ///<summary>
        /// This utility method instantiate a new SUS file processor module
        ///</summary> 
        private static IEngineContentDump LoadEngineContentDump()
        {
            // Looking for  SUSFileFormat.dll
            foreach (var format in Manager._WorkingListOfSupportedFormats)
            {
                // Only the format whose DLL is SUSFileFormat.dll can save or restore. It must be
                // in the working list, or the method throws FileNotFoundException.
                if (format.DllName == "SUSFileFormat.dll")
                {
                    // the module file is found in the same location than the core dll
                    string modulePath = Path.Combine(_ModuleFolder, format.DllName);
                    if (File.Exists(modulePath))
                    {
                        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                        Assembly DynamicallyLoadedModule = Assembly.LoadFile(modulePath);
                        var key = DynamicallyLoadedModule.GetName().GetPublicKey();
                        // This module is always held to the signature and full-trust rules, even
                        // when uncertified extension modules are allowed.
                        if (!key.SequenceEqual(_ExpectedModuleSignatureKey) || !DynamicallyLoadedModule.IsFullyTrusted)
                        {
                            throw new InvalidOperationException("Invalid Module signature");
                        }
                        // Look For referenced assemblies to make sure they are already loaded
                        var refName = DynamicallyLoadedModule.GetReferencedAssemblies();
                        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                        foreach (var reference in refName)
                        {
                            bool found = false;
                            foreach (var assembly in assemblies)
                            {
                                if (assembly.GetName().Name == reference.Name)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                LogHelper.Info("  :>Assembly Load for: " + reference.FullName);
                                Assembly.Load(reference);
                            }
                        }
                        // A missing dump type gives null, which the restore methods report as a
                        // missing module.
                        var instance = DynamicallyLoadedModule.CreateInstance("JaldeMex.SymbolSharing.SUS.EngineContentDump") as IEngineContentDump;
                        AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                        return instance;
                    }
                }
            }
            throw new FileNotFoundException("SUSFileFormat.dll is Missing");
        }

        #endregion
    }
    // next pragma is to re enable warning 1591 after the public part
#pragma warning restore 1591
}
