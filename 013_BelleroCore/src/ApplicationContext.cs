/*
 * Tracks which editor and which store are active, keeps one undo stack and one redo stack per
 * store, and runs undoable commands under a shared async lock. SetCurrentEditor switches the
 * active store, and that store decides which stacks UndoStackItems, CanUndo, Undo and Redo see.
 * Commands come in through AddToUndoStack or ExecuteCommand, are applied with RedoAsync under the
 * undo lock, and are recorded only when they succeed. PushToUndoStack records a command that was
 * already applied, without running it or locking. Each stack change raises property-changed
 * notices and publishes an UndoRedoStackChangedEventArgs through the event manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Core.Localization;
using Bellero.Core.TextScripting;
using Bellero.Core.UndoRedo;
using Bellero.Core.ViewManagement;
using Bellero.Shared;
using BelleRo.ScreenDesigner.Core.Editor;

using Bellero.UI.Shared.Common;

using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Core.ApplicationServices;
using Bellero.Shared.Extensions;
using Bellero.Core.TabManagement;

namespace Bellero.Core
{
    public sealed class ApplicationContext : BindableBase, IApplicationContext
    {
        private readonly IEventManager _eventManager;
        private readonly IProgressService _progressService;
        private readonly IUIServiceProvider _uiServiceProvider;
        private IGlobalViewNavigationService? _globalViewNavigationService;
        /// <summary>
        /// Holds the last reported visibility for each tool id, set through SetToolVisibility. Only
        /// the "Properties" entry is read, to record whether the property view was open when a
        /// command ran.
        /// </summary>
        private readonly Dictionary<string, bool> _visibleToolsByToolId = new();
        /// <summary>
        /// Holds one undo/redo pair per store. A pair is created on the first push for that store
        /// and dropped by ClearUndoRedoStack, and keys match by store id and type rather than by
        /// reference.
        /// </summary>
        private readonly ConcurrentDictionary<StoreInfo, (UndoRedoStack undoStack, UndoRedoStack redoStack)> _undoRedoStacks = CreateStacksStore();

        public ApplicationContext(IEventManager eventManager, IProgressService progressService, IUIServiceProvider uiServiceProvider)
        {
            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
            _progressService = progressService ?? throw new ArgumentNullException(nameof(progressService));
            _uiServiceProvider = uiServiceProvider ?? throw new ArgumentNullException(nameof(uiServiceProvider));
            this.SelectionContext = new SelectionContext(eventManager);
        }

        public IEditable? CurrentEditor { get; private set; }

        public StoreInfo? CurrentStoreInfo { get; private set; }

        /// <summary>
        /// Null when there is no editor or the editor does not implement IScreenAssociated.
        /// </summary>
        public Guid? CurrentScreenId => (CurrentEditor as IScreenAssociated)?.ScreenUniqueId;

        /// <summary>
        /// Empty rather than null when there is no editor, when the editor has no store, or when
        /// nothing has been pushed for its store yet.
        /// </summary>
        public IEnumerable<UndoCommand> UndoStackItems => GetCurrentUndoRedoStack().undoStack?.Items ?? Array.Empty<UndoCommand>();

        public IEnumerable<UndoCommand> RedoStackItems => GetCurrentUndoRedoStack().redoStack?.Items ?? Array.Empty<UndoCommand>();

        public ISelectionContext SelectionContext { get; }

        public IPropertyChangeListener? PropertyChangeListener { get; private set; }

        public void SetCurrentEditor(IEditable? currentEditor)
        {
            // Runs even when the editor is unchanged, so every call clears any pending
            // advanced-edit executor while keeping the chosen tool.
            ClearExecutorAndRestoreTool();
            // Returns early only when both the editor and its store match. The same editor with a
            // changed store id or type still goes through the full switch.
            if (object.Equals(CurrentEditor, currentEditor) && IsSameStore(CurrentStoreInfo, currentEditor?.StoreInfo))
            {
                return;
            }

            // Pending property edits are committed while the old editor is still current, before
            // the reference changes. Nothing is committed when nothing is selected.
            if (CurrentEditor is not null && SelectionContext.SelectedObjects.Any())
            {
                PropertyChangeCommitHelper.CommitChanges(false);
            }

            CurrentEditor = currentEditor;
            OnPropertyChanged(nameof(CurrentEditor));
            OnPropertyChanged(nameof(CurrentScreenId));

            // The store event fires only when the store type or id differs. Example: moving from
            // an editor on store (A, 1) to another editor on (A, 1) keeps the same stacks, leaves
            // CurrentStoreInfo as it is and publishes no ActiveStoreChangedEventArgs.
            var oldState = this.CurrentStoreInfo;
            var newState = this.CurrentEditor?.StoreInfo;
            if (oldState?.StoreType != newState?.StoreType || oldState?.StoreId != newState?.StoreId)
            {
                this.CurrentStoreInfo = newState;
                OnPropertyChanged(nameof(CurrentStoreInfo));
                _eventManager.Publish(new ActiveStoreChangedEventArgs());
            }

            // Published on every call that gets past the early return, whether or not the store
            // changed.
            ReevaluateGlobalCommands();
        }

        
        /// <summary>
        /// Reads the tool name before ClearExecutor and writes it back afterwards, so the tool name
        /// is the same after clearing as it was before.
        /// </summary>
        private static void ClearExecutorAndRestoreTool()

        {

            var toolName = AdvancedEditManager.Instance.ToolName;

            AdvancedEditManager.Instance.ClearExecutor();

            AdvancedEditManager.Instance.ToolName = toolName;

        }

        /// <summary>
        /// Compares by StoreType and StoreId and handles nulls: two nulls match, while a null and a
        /// non-null do not.
        /// </summary>
        private static bool IsSameStore(StoreInfo? store1, StoreInfo? store2)
        {
            if (store1 == null && store2 == null)
            {
                return true;
            }

            if (store1 == null || store2 == null)
            {
                return false;
            }

            return store1.StoreType == store2.StoreType && store1.StoreId == store2.StoreId;
        }

        /// <summary>
        /// The comparer matches keys that are the same reference or that have equal StoreId and
        /// StoreType. The hash combines StoreId alone, so keys with the same id but different types
        /// share a hash and are told apart only by the equality check.
        /// </summary>
        private static ConcurrentDictionary<StoreInfo, (UndoRedoStack undoStack, UndoRedoStack redoStack)> CreateStacksStore()
        {
            return new(new DynamicEqualityComparer<StoreInfo>(
                (a, b) => a is not null && b is not null &&
                          (ReferenceEquals(a, b) || (a.StoreId == b.StoreId && a.StoreType == b.StoreType)),
                a => HashCode.Combine(a.StoreId, a.StoreId)));
        }

        /// <summary>
        /// reset is true when a store's pair was created or removed, and false for an ordinary
        /// push, undo or redo.
        /// </summary>
        private void OnUndoRedoStackChanged(bool reset)
        {
            // Raise events for notifying UI
            OnPropertyChanged(nameof(UndoStackItems));
            OnPropertyChanged(nameof(RedoStackItems));
            _eventManager.Publish(new UndoRedoStackChangedEventArgs(reset));
        }

        /// <summary>
        /// Looks up the pair by the current editor's store, not by CurrentStoreInfo. Returns two
        /// nulls when there is no editor, its store is null, or nothing has been pushed for that
        /// store yet.
        /// </summary>
        private (UndoRedoStack? undoStack, UndoRedoStack? redoStack) GetCurrentUndoRedoStack()
        {
            if (this.CurrentEditor?.StoreInfo is not null && this._undoRedoStacks.TryGetValue(this.CurrentEditor.StoreInfo, out var stacks))
            {
                return stacks;
            }

            return (null, null);
        }

        /// <summary>
        /// Removes the pair before clearing it, so the next push for that store starts a new pair
        /// and reports a reset. An unknown store returns without publishing any event.
        /// </summary>
        public void ClearUndoRedoStack(StoreInfo storeInfo)
        {
            if (!this._undoRedoStacks.TryRemove(storeInfo, out var stacks))
            {
                return;
            }

            stacks.redoStack.Clear();
            stacks.undoStack.Clear();
            OnUndoRedoStackChanged(true);
        }

        /// <summary>
        /// Validates before entering the async core, so a null command or a missing store throws at
        /// the call instead of inside the returned task. A command may carry its own StoreInfo,
        /// which lets it be recorded while no editor is active.
        /// </summary>
        public Task<bool> AddToUndoStack(UndoCommand undoableCommand, bool showProgress = false, string? progressMessage = null)
        {
            if (undoableCommand == null)
            {
                throw new ArgumentNullException(nameof(undoableCommand));
            }

            if (this.CurrentEditor is null && undoableCommand.StoreInfo is null)
            {
                throw new InvalidOperationException($"Unable to identify active view model.");
            }

            return AddToUndoStackCore(undoableCommand, showProgress, progressMessage);
        }

        /// <summary>
        /// Runs the command the same way as AddToUndoStack but never records it, so both stacks
        /// stay untouched. It also requires an active editor.
        /// </summary>
        public Task<bool> ExecuteCommand(UndoCommand undoableCommand, bool showProgress = false, string? progressMessage = null)
        {
            if (undoableCommand is null)
            {
                throw new ArgumentNullException(nameof(undoableCommand));
            }

            if (this.CurrentEditor is null)
            {
                throw new InvalidOperationException($"Unable to identify active view model.");
            }

            return AddToUndoStackCore(undoableCommand, showProgress, progressMessage, false);
        }

        /// <summary>
        /// Returns true only when RedoAsync finishes with true and no signature failure occurs;
        /// only then is the command pushed, and only if addToStack is set.
        /// </summary>
        private async Task<bool> AddToUndoStackCore(UndoCommand undoableCommand, bool showProgress, string? progressMessage, bool addToStack = true)
        {
            // Takes the undo-command semaphore until the method returns, so only one command at a
            // time passes through here. Disposing the using variable releases the lock, including
            // when an exception is thrown.
            using var _ = await GetCommandLock(true).ConfigureAwait(true);
            // This check runs again after the lock wait, because the editor can be cleared while
            // waiting. A command-supplied store is enough only when the command is recorded.
            if (this.CurrentEditor is null && (!addToStack || undoableCommand.StoreInfo is null))
            {
                throw new InvalidOperationException($"Unexpected invocation.");
            }

            // The active editor's store takes priority over the command's own store. The command's
            // store is used only when no editor is active, which the check above allows only for
            // recorded commands.
            StoreInfo storeInfo = this.CurrentEditor?.StoreInfo ?? undoableCommand.StoreInfo!;

            // Records whether the property view is open right now, so a later undo or redo can
            // reopen it through ShowPi.
            undoableCommand.IsPiVisible = this.IsPiVisible();

            // The task is already running before the progress service receives it, so the progress
            // display follows work in flight.
            var redoTask = undoableCommand.RedoAsync();

            if (showProgress)
            {
                _progressService.ShowTaskWithProgress(redoTask, progressMessage, true);
            }

            try
            {
                // On a false result the command is not recorded and the redo stack is kept.
                if (!await redoTask.ConfigureAwait(true))
                {
                    return false;
                }
            }
            catch (SignatureValidationFailedException)
            {
                // Shows the error dialog and shuts the application down; the command is not
                // recorded.
                HandleSignatureValidationException();
                return false;
            }

            if (addToStack)
            {
                // Handle undo/redo stacks
                PushToUndoStackCore(storeInfo, undoableCommand);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the "Properties" tool has never reported its visibility.
        /// </summary>
        private bool IsPiVisible()
        {
            if (this._visibleToolsByToolId.TryGetValue("Properties", out var isVisible))
            {
                return isVisible;
            }
            return false;
        }

        /// <summary>
        /// Records a command the caller has already applied. It is not run, no lock is taken, and
        /// it is filed only under the current editor's store.
        /// </summary>
        public void PushToUndoStack(UndoCommand undoableCommand)
        {
            if (undoableCommand == null)
            {
                throw new ArgumentNullException(nameof(undoableCommand));
            }

            if (this.CurrentEditor is null)
            {
                throw new InvalidOperationException($"Unable to identify active view model.");
            }

            undoableCommand.IsPiVisible = this.IsPiVisible();
            PushToUndoStackCore(this.CurrentEditor.StoreInfo, undoableCommand);
        }

        /// <summary>
        /// Every push clears the redo stack, because redo entries no longer follow from the new
        /// state. added is true only when this call's factory created the pair, so the first push
        /// for a store publishes reset true and later pushes publish false.
        /// </summary>
        private void PushToUndoStackCore(StoreInfo storeInfo, UndoCommand undoableCommand)
        {
            var added = false;
            var stacks = this._undoRedoStacks.GetOrAdd(storeInfo, _ =>
            {
                added = true;
                return (new UndoRedoStack(), new UndoRedoStack());
            });

            var (undoStack, redoStack) = stacks;

            undoStack.Push(undoableCommand);
            redoStack.Clear();

            OnUndoRedoStackChanged(added);
        }

        /// <summary>
        /// Returns false while a text script is being processed, when the current store has no
        /// stacks, or when its undo stack is empty.
        /// </summary>
        public bool CanUndo()
        {
            if (TextScriptProcessingStatus.IsProcessingScript)
            {
                // Ignore undo when processing script
                return false;
            }

            var (undoStack, _) = GetCurrentUndoRedoStack();
            if (undoStack is null)
            {
                return false;
            }

            return undoStack.Items.Any();
        }

        public async Task Undo(CancellationToken cancellationToken = default)
        {
            // Clears the advanced-edit executor without restoring the tool name, unlike
            // SetCurrentEditor. No command lock is taken here.
            AdvancedEditManager.Instance.ClearExecutor();
            var (undoStack, redoStack) = GetCurrentUndoRedoStack();
            var command = undoStack?.Pop();
            // With nothing to undo, both stacks stay as they are and no event is raised.
            if (command is null || redoStack is null)
            {
                return;
            }

            // Before undoing, this reopens the property view if it was open when the command ran,
            // and publishes the command's navigation payload.
            ShowPi(command);
            _eventManager.Publish(command.GetViewToNavigate());
            try
            {
                await command.UndoAsync(cancellationToken).ConfigureAwait(true);
            }
            catch (SignatureValidationFailedException)
            {
                // After a signature failure the dialog and shutdown run, but the command still
                // moves to the redo stack below. Redo instead returns without pushing.
                HandleSignatureValidationException();
            }
            // Handle undo/redo stacks
            redoStack.Push(command);
            OnUndoRedoStackChanged(false);
        }

        /// <summary>
        /// Shows a localized error dialog through the resolved dialog service, then calls Shutdown
        /// on the running WPF application once the dialog call returns.
        /// </summary>
        private void HandleSignatureValidationException()
        {
            var messageDialogService = _uiServiceProvider.Resolve<IMessageDialogService>();
            messageDialogService.ShowMessageDialog(
                new MessageDialogInfo
                {
                    Message = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "MSG_INVALID_SIGNATURE_OPERATION_EXIT"),
                    DialogButtons = MessageDialogButtonGroup.OK,
                    Image = MessageDialogImage.Error,
                    Title = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization",
                    ProjectLocalizationKeys.ErrorMessage)

                }, new MessageDialogOptions());
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Mirrors CanUndo, but for the redo stack of the current store.
        /// </summary>
        public bool CanRedo()
        {
            if (TextScriptProcessingStatus.IsProcessingScript)
            {
                // Ignore redo when processing script
                return false;
            }

            var (_, redoStack) = GetCurrentUndoRedoStack();
            if (redoStack is null)
            {
                return false;
            }

            return redoStack.Items.Any();
        }

        public async Task Redo(CancellationToken cancellationToken = default)
        {
            AdvancedEditManager.Instance.ClearExecutor();
            var (undoStack, redoStack) = GetCurrentUndoRedoStack();
            var command = redoStack?.Pop();
            // With nothing to redo, both stacks stay as they are and no event is raised.
            if (command is null || undoStack is null)
            {
                return;
            }

            ShowPi(command);
            _eventManager.Publish(command.GetViewToNavigate());
            try
            {
                await command.RedoAsync(cancellationToken).ConfigureAwait(true);
            }
            catch (SignatureValidationFailedException)
            {
                HandleSignatureValidationException();
                // The popped command is not pushed back here, so after a signature failure it is
                // gone from both stacks.
                return;
            }

            // Handle undo/redo stacks
            undoStack.Push(command);
            OnUndoRedoStackChanged(false);
        }

        /// <summary>
        /// Opens the Properties global view when the command was recorded with it visible and it is
        /// hidden now. The navigation service is resolved on first need and then cached in the
        /// field.
        /// </summary>
        private void ShowPi(UndoCommand command)
        {
            if (command.IsPiVisible && !this.IsPiVisible())
            {
                if (this._globalViewNavigationService is null)
                {
                    this._globalViewNavigationService = _uiServiceProvider.Resolve<IGlobalViewNavigationService>();
                }

                _globalViewNavigationService.ShowGlobalView(GlobalView.Properties);
            }
        }

        /// <summary>
        /// SetCurrentEditor also sends this same payload after every editor switch.
        /// </summary>
        public void ReevaluateGlobalCommands()
        {
            _eventManager.Publish(new CurrentEditorChangedEventArgs());
        }

        /// <summary>
        /// The payload carries no state. CanUndo and CanRedo read
        /// TextScriptProcessingStatus.IsProcessingScript themselves.
        /// </summary>
        public void ReevaluateGlobalCommandsOnScriptProcessingStateChanged()
        {
            _eventManager.Publish(new TextScriptProcessingStateChangedEventArgs());
        }


        /// <summary>
        /// Stores the given listener, including null, and replaces any earlier one.
        /// </summary>
        public void SetCurrentPropertyChangeListener(IPropertyChangeListener? propertyChangeListener)
        {
            this.PropertyChangeListener = propertyChangeListener;
        }

        /// <summary>
        /// Keeps only the last value for each tool id, so a repeated id overwrites the earlier
        /// value.
        /// </summary>
        public void SetToolVisibility(string toolId, bool isVisible)
        {
            if (toolId is null)
            {
                throw new ArgumentNullException(nameof(toolId));
            }

            this._visibleToolsByToolId[toolId] = isVisible;
        }

        /// <summary>
        /// Both semaphores are static, so all instances share them, and each lets one holder in at
        /// a time. Because the undo lock and the global lock are separate, an undo-recording
        /// command and a global command can run at the same time.
        /// </summary>
        private static readonly SemaphoreSlim UndoCommandSemaphore = new(1, 1);
        private static readonly SemaphoreSlim GlobalCommandSemaphore = new(1, 1);

        /// <summary>
        /// The returned object must be disposed to release the semaphore. The lock is not
        /// reentrant: awaiting a second lock of the same kind before disposing the first waits
        /// forever.
        /// </summary>
        public static async Task<IDisposable> GetCommandLock(bool isUndoCommand = false)
        {
            var @lock = new CommandLock(isUndoCommand);
            await @lock.AcquireLockAsync().ConfigureAwait(true);
            return @lock;
        }

        /// <summary>
        /// Also true while a caller is still waiting, because the in-progress flag is set before
        /// the semaphore wait starts.
        /// </summary>
        public static bool IsExecutingCommand => CommandLock.IsCommandInProgress;

        /// <summary>
        /// Pairs one semaphore wait with one release. isUndoCommand selects the undo semaphore;
        /// otherwise the global one is used.
        /// </summary>
        private sealed class CommandLock : IDisposable
        {
            private readonly bool _isUndoCommand;
            private bool _isInitialized;
            private static bool _undoCommandInProgress;
            private static bool _uiCommandInProgress;

            public CommandLock(bool isUndoCommand)
            {
                _isUndoCommand = isUndoCommand;
            }

            public async Task AcquireLockAsync()
            {
                // Marked before the wait, so Dispose releases only locks whose acquisition was
                // started. A lock disposed without AcquireLockAsync releases nothing.
                this._isInitialized = true;
                await AcquireUiCommandLock(this._isUndoCommand).ConfigureAwait(true);
            }

            public static bool IsCommandInProgress => _undoCommandInProgress || _uiCommandInProgress;

            private static Task AcquireUiCommandLock(bool isUndoCommand = false)
            {
                if (isUndoCommand)
                {
                    _undoCommandInProgress = true;
                }
                else
                {
                    _uiCommandInProgress = true;
                }

                return isUndoCommand ? ApplicationContext.UndoCommandSemaphore.WaitAsync() : ApplicationContext.GlobalCommandSemaphore.WaitAsync();
            }

            /// <summary>
            /// Releases the semaphore first and then clears the in-progress flag of that kind.
            /// </summary>
            private static void ReleaseUiCommandLock(bool isUndoCommand = false)
            {
                if (isUndoCommand)
                {
                    ApplicationContext.UndoCommandSemaphore.Release();
                }
                else
                {
                    ApplicationContext.GlobalCommandSemaphore.Release();
                }

                if (isUndoCommand)
                {
                    _undoCommandInProgress = false;
                }
                else
                {
                    _uiCommandInProgress = false;
                }
            }

            public void Dispose()
            {
                if (_isInitialized)
                {
                    ReleaseUiCommandLock(_isUndoCommand);
                }
            }
        }

    }
}
