/*
 * Hosts a WebView2 browser that loads the text script editor from a local folder and exchanges
 * JSON TextScriptMessage objects with it. The constructor starts an asynchronous setup that
 * creates the control, parks it in a shared hidden grid, creates the browser environment and
 * navigates. Once navigation succeeds, the control leaves that grid and is exposed through
 * BrowserControl. Messages posted before then are queued and sent when HandleEditorLoaded is
 * called. Incoming web messages are filtered by store, forwarded to the script message manager,
 * and also used to complete pending InvokeAsync calls matched by message Id.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Bellero.Shared.Serialization;
using Bellero.TextScriptAgent.Internals;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bellero.Logging.Services;
using Bellero.UI.Shared;
using Domain.Core;
using Domain.Core.Common;
using Domain.Core.TextScripting;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Bellero.TextScriptAgent.Control
{
    public sealed class WebViewWrapper : IWebViewWrapper, ICommunicationManager, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Started in the constructor and awaited by InvokeCoreAsync and
        /// WaitForInitializationAsync.
        /// </summary>
        private readonly Task _initializationTask;
        /// <summary>
        /// Per-instance profile folder, a GUID-named subfolder of the WebViews temp folder, so no
        /// two wrappers share browser data and Dispose can delete it as a whole.
        /// </summary>
        private readonly string _userDataFolder;
        private const string WebViewTempFolder = "WebViews";
        private WebView2 _browserControl;
        private readonly IScriptMessageManager _scriptMessageManager;
        /// <summary>
        /// Holds messages posted before navigation completes, in posting order; drained by
        /// HandleEditorLoaded.
        /// </summary>
        private readonly ConcurrentQueue<TextScriptMessage> _sendMessagesOnNavigationCompleted = new ConcurrentQueue<TextScriptMessage>();
        private readonly IAppEnvService _appEnvService;
        /// <summary>
        /// The document-created script reports each page URL as a web message, and
        /// OnMessageReceived drops the one equal to this address; its host is the virtual host
        /// mapped in OnInitializationCompleted.
        /// </summary>
        private readonly string _editorLink = "https://se.jseditor/index.html";
        /// <summary>
        /// Set by Dispose; after that SetWebViewFocus does nothing.
        /// </summary>
        private bool _isDisposed;

        public WebViewWrapper([NotNull]IUIServiceProvider uiServiceProvider)
        {
            if (uiServiceProvider is null)
            {
                throw Exceptions.ArgumentNull(nameof(uiServiceProvider));
            }
            var domainServiceProvider = uiServiceProvider.Resolve<IDomainServiceProvider>();
            _appEnvService = domainServiceProvider.GetService<IAppEnvService>();
            var webViewFolderName = Path.Combine(_appEnvService.ApplicationTempDataRootPath, WebViewTempFolder);
            Directory.CreateDirectory(webViewFolderName);
            _userDataFolder = Path.Combine(webViewFolderName, Guid.NewGuid().ToString());
            _scriptMessageManager = uiServiceProvider.Resolve<IScriptMessageManager>();
            // The WebView2 control is created synchronously inside this call, so the constructor
            // must run on a thread that can create WPF controls; the later setup steps resume on
            // that context because they use ConfigureAwait(true).
            _initializationTask = AddBrowserAsync();
        }

        /// <summary>
        /// Pending InvokeAsync requests keyed by the request message Id; an entry is removed when a
        /// reply carrying the same Id arrives.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, InvokeWorkItem> _invokeItems = new ConcurrentDictionary<Guid, InvokeWorkItem>();

        /// <summary>
        /// Static, so the browsers of all wrappers sit in this one hidden grid from creation until
        /// their own navigation completes.
        /// </summary>
        public static Grid WebViewInitialHost { get; } = new Grid { Visibility = Visibility.Hidden };

        /// <summary>
        /// Null until navigation succeeds, so a consumer bound to it only receives the control
        /// after it has left WebViewInitialHost.
        /// </summary>
        public WebView2 BrowserControl => IsNavigated == false ? null : _browserControl;

        public bool IsNavigated { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task<bool> PostMessageAsync(TextScriptMessage message)
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // Before navigation the message is only queued, and true means accepted rather than
            // delivered.
            if (IsNavigated == false)
            {
                _sendMessagesOnNavigationCompleted.Enqueue(message);
                return Task.FromResult(true);
            }

            var jsonMessage = Serializer.Serialize(message);
            var result = false;
            try
            {
                _browserControl.CoreWebView2.PostWebMessageAsString(jsonMessage);
                result = true;
            }
            catch (Exception e)
            {
                // A posting failure is logged and reported as false instead of propagating.
                LogService.LogFatal(e.Message);
            }

            return Task.FromResult(result);
        }

        public Task<TextScriptMessage<T>> InvokeAsync<T>([NotNull] TextScriptMessage message) where T : class
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // The null check runs synchronously here, so a null message throws at the call rather
            // than inside the returned task.
            return InvokeCoreAsync<T>(message);
        }

        private async Task<TextScriptMessage<T>> InvokeCoreAsync<T>([NotNull] TextScriptMessage message) where T : class
        {
            var taskCompletion = new TaskCompletionSource<TextScriptMessage<T>>();

            // Waiting for initialization first guarantees the browser control has a dispatcher; after
            // that the work runs on the UI thread that owns the browser. (BrowserControl itself stays
            // null until navigation completes; until then PostMessageAsync queues the message.)
            await _initializationTask.ConfigureAwait(true);
            // The dispatcher operation completes once the async lambda reaches its first await, so
            // the real outcome is carried back through taskCompletion.
            await _browserControl.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    var invokeResult = new InvokeWorkItem<TextScriptMessage<T>>();
                    // Registered before posting so that a fast reply already finds the entry.
                    _invokeItems.TryAdd(message.Id, invokeResult);
                    await PostMessageAsync(message).ConfigureAwait(false);
                    // Completed by OnMessageReceived when a reply with message.Id arrives; for a
                    // message queued before navigation, that can only happen after
                    // HandleEditorLoaded sends it.
                    var result = await invokeResult.GetResultAsync().ConfigureAwait(false);
                    taskCompletion.SetResult(result);
                }
                catch (TaskCanceledException)
                {
                    taskCompletion.TrySetCanceled();
                }
                catch (Exception e)
                {
                    taskCompletion.TrySetException(e);
                }
            });
            return await taskCompletion.Task.ConfigureAwait(false);
        }

        public Task WaitForInitializationAsync()
        {
            return _initializationTask;
        }

        private async Task AddBrowserAsync()
        {
            _browserControl = new WebView2();
            _browserControl.KeyDown += OnKeyDown;
            _browserControl.SizeChanged += OnSizeChanged;
            _browserControl.Loaded += OnLoaded;
            _browserControl.GotFocus += OnGotFocus;
            // Parks the control in the shared hidden grid before initialization starts;
            // OnNavigationCompleted takes it out again.
            AddBrowserToInitialHost();
            await InitializeAsync().ConfigureAwait(true);
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            _scriptMessageManager.SetFocusToEditor(this);
        }

        private void AddBrowserToInitialHost()
        {
            WebViewInitialHost.Children.Add(_browserControl);
        }

        private void RemoveBrowserFromInitialHost()
        {
            WebViewInitialHost.Children.Remove(_browserControl);
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            WebViewOverlappingController.UpdateWebViewRegion();
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            WebViewOverlappingController.UpdateWebViewRegion();
        }

        /// <summary>
        /// Maps Home, End and some Ctrl shortcuts to TextScriptShortcut values and hands them to
        /// the script message manager instead of the browser.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            var shortcut = TextScriptShortcut.None;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                switch (e.Key)
                {
                    // The guarded cases must come before the plain Home and End cases, because a
                    // switch takes the first case that matches. Ctrl+Shift+Home yields
                    // InsertStartOfDocumentSelection and Ctrl+Home falls through to the next case.
                    // Shift is not checked for F and H, so Ctrl+Shift+F also opens search and
                    // replace.
                    case Key.Home when Keyboard.Modifiers.HasFlag(ModifierKeys.Shift):
                        shortcut = TextScriptShortcut.InsertStartOfDocumentSelection;
                        break;
                    case Key.Home:
                        shortcut = TextScriptShortcut.InsertStartOfDocument;
                        break;
                    case Key.End when Keyboard.Modifiers.HasFlag(ModifierKeys.Shift):
                        shortcut = TextScriptShortcut.InsertEndOfDocumentSelection;
                        break;
                    case Key.End:
                        shortcut = TextScriptShortcut.InsertEndOfDocument;
                        break;
                    case Key.F:
                        shortcut = TextScriptShortcut.OpenSearchReplace;
                        break;
                    case Key.H:
                        shortcut = TextScriptShortcut.OpenSearchReplaceExtended;
                        break;
                }
            }
            else
            {
                // Without Control, only Home and End are translated; for example, Shift+End yields
                // InsertEndOfLineSelection.
                switch (e.Key)
                {
                    case Key.Home:
                        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                        {
                            shortcut = TextScriptShortcut.InsertStartOfLineSelection;
                        }
                        else
                        {
                            shortcut = TextScriptShortcut.InsertStartOfLine;
                        }

                        break;
                    case Key.End:
                        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                        {
                            shortcut = TextScriptShortcut.InsertEndOfLineSelection;
                        }
                        else
                        {
                            shortcut = TextScriptShortcut.InsertEndOfLine;
                        }

                        break;
                }
            }

            // Unmapped keys leave e.Handled false, so the browser handles them normally.
            if (shortcut is TextScriptShortcut.None)
            {
                return;
            }

            // The returned task is not awaited; the key is marked handled right away.
            _scriptMessageManager.SendTextScriptShortCutMessageAsync(this, shortcut);

            // prevent webview to process shortcut, embedded textscript editor will process it internally
            e.Handled = true;
        }

        private async Task InitializeAsync()
        {
            // Subscribed before EnsureCoreWebView2Async so that OnInitializationCompleted, which
            // performs the navigation, receives the completion event.
            _browserControl.CoreWebView2InitializationCompleted += OnInitializationCompleted;
            _browserControl.WebMessageReceived += OnMessageReceived;

            var options = new CoreWebView2EnvironmentOptions
            {
                AdditionalBrowserArguments = "--disable-features=msWebOOUI"
            };
            // A null browser folder selects the installed WebView2 runtime; profile data goes to
            // this instance's own folder.
            var environment = await CoreWebView2Environment.CreateAsync(null, _userDataFolder, options)
                .ConfigureAwait(true);

            await _browserControl.EnsureCoreWebView2Async(environment).ConfigureAwait(true);

            // Every new document posts its URL back as a plain string; OnMessageReceived discards
            // it when it equals _editorLink.
            await _browserControl.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                    "window.chrome.webview.postMessage(window.document.URL);")
                .ConfigureAwait(true);

            _browserControl.CoreWebView2.PermissionRequested += HandlePermissionRequested;
            _browserControl.NavigationCompleted += OnNavigationCompleted;
            // Exposes CommunicationInterop to the page as the "dotnet" host object so the editor
            // can call BelleroResponseCallback.
            _browserControl.CoreWebView2.AddHostObjectToScript("dotnet", new CommunicationInterop(_scriptMessageManager));
        }

        /// <summary>
        /// Checks run in this order: empty payload, editor URL report, missing or closed store.
        /// Only messages that pass all of them reach the message manager and the pending-invoke
        /// lookup.
        /// </summary>
        private void OnMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (e.WebMessageAsJson == null)
            {
                return;
            }

            var message = e.TryGetWebMessageAsString();
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (message.Equals(_editorLink))
            {
                return;
            }

            // Messages whose Context has no StoreInfo, or whose store is not open, are dropped
            // entirely, including replies to pending InvokeAsync calls.
            var storeInfo = GetMessageStoreInfo(message);
            if (storeInfo is null)
            {
                return;
            }

            if (_appEnvService.IsStoreOpened(storeInfo) is false)
            {
                return;
            }

            // Forwarded without awaiting, so matching against pending invokes proceeds
            // immediately.
            _ = _scriptMessageManager.ProcessMessageAsync(this, message);

            // Skips Id parsing when nothing is pending.
            if (_invokeItems.Any() is false)
            {
                return;
            }

            var messageId = GetMessageId(message);
            // A message whose Id has no pending entry, such as an unsolicited one, ends here.
            if (_invokeItems.TryRemove(messageId, out var invokeResult) is false)
            {
                return;
            }

            // Deserialized to the type recorded in the work item, which is TextScriptMessage<T>
            // for the T passed to InvokeAsync.
            var output = Serializer.Deserialize(invokeResult.GetInvokeWorkItemType(), message);
            invokeResult.SetResult(output);
        }

        private static Guid GetMessageId(string jsonMessage)
        {
            // Guid.Parse throws FormatException if the Id text is not a GUID.
            return Guid.Parse(Serializer.GetValueFromJsonString<string>(jsonMessage, nameof(TextScriptMessage.Id)));
        }

        [CanBeNull]
        private static StoreInfo GetMessageStoreInfo(string jsonMessage)
        {
            var context = Serializer.GetValueFromJsonString<Context>(jsonMessage, nameof(TextScriptMessage.Context));
            return context?.StoreInfo;
        }

        private void OnInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // On failure no navigation happens, so IsNavigated stays false and posted messages
            // keep queueing.
            if (e.IsSuccess is false || _browserControl.CoreWebView2 == null)
            {
                return;
            }

            // The assembly folder is the base for the relative TextAppPath setting; GetFullPath
            // then normalizes segments such as "..".
            var editorFolder = Path.GetDirectoryName(GetType().Assembly.Location);
            
            if (string.IsNullOrEmpty(editorFolder))
            {
                throw new InvalidOperationException("not able to get directory path for assembly location for WebViewWrapper)");
            }
            var folderPath = Path.GetFullPath(Path.Combine(editorFolder, ConfigurationManager.AppSettings["TextAppPath"]));
            // Requests to the se.jseditor host are served from that folder, which is how
            // _editorLink resolves to local files.
            _browserControl.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "se.jseditor", folderPath,
                CoreWebView2HostResourceAccessKind.Allow);
            _browserControl.CoreWebView2.Navigate(ConfigurationManager.AppSettings["TextAppURL"]);
            _browserControl.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        }

        private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess == false)
            {
                return;
            }

            // Removed from the shared grid before BrowserControl is exposed, because a WPF element
            // can have only one parent and a consumer placing it elsewhere would otherwise fail.
            RemoveBrowserFromInitialHost();

            IsNavigated = true;

            // Notifies bindings that BrowserControl has changed from null to the control.
            OnPropertyChanged(nameof(BrowserControl));

            await _scriptMessageManager.HandleNavigationCompletedAsync(this)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Sends the queued messages in posting order. Each one goes through PostMessageAsync,
        /// which posts directly only while IsNavigated is true. TryDequeue can return false if
        /// another caller emptied the queue between the Count check and the dequeue.
        /// </summary>
        public async Task HandleEditorLoaded()
        {
            while (_sendMessagesOnNavigationCompleted.Count > 0)
            {
                var ret = _sendMessagesOnNavigationCompleted.TryDequeue(out var message);
                if (ret)
                {
                    await PostMessageAsync(message).ConfigureAwait(true);
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Other permission kinds keep their default state.
        /// </summary>
        private static void HandlePermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            // always allow clipboard read operations
            if (e.PermissionKind == CoreWebView2PermissionKind.ClipboardRead)
            {
                e.State = CoreWebView2PermissionState.Allow;
            }
        }

        public void SetWebViewFocus()
        {
            if (_isDisposed)
            {
                return;
            }

            if (_browserControl is null)
            {
                return;
            }

            if (_browserControl.IsFocused is false)
            {
                _browserControl.Focus();
            }
        }

        public void Dispose()
        {
            _isDisposed = true;

            // Stays 0 when the core browser was never created, and DeleteUserDataFolder then
            // returns without doing anything.
            var browserProcessId = (uint)0;
            if (_browserControl.CoreWebView2 is { })
            {
                _browserControl.CoreWebView2.PermissionRequested -= HandlePermissionRequested;
                // Read before the control is disposed, since the value comes from the control's
                // CoreWebView2.
                browserProcessId = _browserControl.CoreWebView2.BrowserProcessId;
            }
            _browserControl.Dispose();
            DeleteUserDataFolder(browserProcessId);
        }

        private void DeleteUserDataFolder(uint processId)
        {
            if (processId == 0)
            {
                return;
            }
            // Copied into a local for the background task.
            var directory = _userDataFolder;
            // Not awaited, so Dispose returns before the deletion finishes.
            Task.Run(() =>
            {
                return DeleteUserDataFolderCore(processId, directory);
            });
        }

        /// <summary>
        /// Delete user data folder in 5 second after browser process exited
        /// </summary>
        private static async Task DeleteUserDataFolderCore(uint processId, string directory)
        {
            try
            {
                // GetProcessById throws ArgumentException when the process has already ended, and
                // the catch then attempts the deletion immediately.
                using (var process = Process.GetProcessById(Convert.ToInt32(processId)))
                {
                    if (!process.HasExited)
                    {
                        // Waits at most 2000 ms, and the 5000 ms delay follows in either case; for
                        // a process still running, deletion starts about 5 to 7 seconds after
                        // Dispose.
                        process.WaitForExit(2000);
                    }

                    //Wait 5 seconds and to try release browser process resources
                    await Task.Delay(5000).ConfigureAwait(false);
                }

                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch
            {
                TryDeleteDirectory(directory);
            }
        }

        /// <summary>
        /// Last attempt at deletion; any failure is swallowed.
        /// </summary>
        private static void TryDeleteDirectory(string directory)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch
            {
                //ignored. If it fails for 5 seconds, it probably won't clean up.
            }
        }
    }
}
