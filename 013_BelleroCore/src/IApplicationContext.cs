using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.Annotations;
using Bellero.Core.TabManagement;
using Bellero.Core.UndoRedo;
using Domain.Core.Common;

namespace Bellero.Core
{
    /// <summary>
    /// See <see cref="IPropertyChangeListener"/> for details on when and how the interface is managed and consumed.
    /// </summary>
    public interface IApplicationContext
    {       
        /// <summary>
        /// Get the active editor that is currently in focus and can accept data from a clipboard for a paste operation.
        /// </summary>
        IEditable CurrentEditor { get; }

        /// <summary>
        /// Store that the current editor belongs to; it scopes per-store operations such as
        /// ClearUndoRedoStack.
        /// </summary>
        StoreInfo CurrentStoreInfo { get;  }

        /// <summary>
        /// Null when no screen is active, for example when the focused editor is not a screen.
        /// </summary>
        Guid? CurrentScreenId { get; }

        /// <summary>
        ///     Gets the selection context for the current selected object.
        /// </summary>
        /// <value>
        ///     The selection context.
        /// </value>
        ISelectionContext SelectionContext { get; }

        /// <summary>
        /// Gets the property change listener.
        /// </summary>
        /// <value> The property change listener. </value>
        IPropertyChangeListener PropertyChangeListener { get; }

        /// <summary>
        ///     Gets an enumeration of undo stack items
        /// </summary>
        /// <value> The undo stack items. </value>
        IEnumerable<UndoCommand> UndoStackItems { get; }

        /// <summary>
        ///     Gets an enumeration of redo stack items
        /// </summary>
        /// <value> The redo stack items. </value>
        IEnumerable<UndoCommand> RedoStackItems { get; }

        /// <summary>
        /// Clear undo and redo stack for the given store
        /// </summary>
        /// <param name="storeInfo">The store information.</param>
        void ClearUndoRedoStack([NotNull] StoreInfo storeInfo);

        /// <summary>
        /// Push the <paramref name="undoableCommand"/> on the undo stack
        /// </summary>
        /// <param name="undoableCommand"> The undoable command: <see cref="UndoCommand"/>. </param>
        /// <param name="showProgress">if set to <c>true</c> [show progress].</param>
        /// <param name="progressMessage">The progress message.</param>
        Task<bool> AddToUndoStack(UndoCommand undoableCommand, bool showProgress = false, string progressMessage = null);

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="undoableCommand">The undoable command.</param>
        /// <param name="showProgress">if set to <c>true</c> [show progress].</param>
        /// <param name="progressMessage">The progress message.</param>
        /// <returns></returns>
        Task<bool> ExecuteCommand(UndoCommand undoableCommand, bool showProgress = false, string progressMessage = null);

        /// <summary>
        /// Push the <paramref name="undoableCommand"/> on the undo stack
        /// </summary>
        /// <param name="undoableCommand"> The undoable command: <see cref="UndoCommand"/>. </param>
        /// <remarks>NOTE: SHOULD NOT USED. ONLY FOR LEGACY CODE.</remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void PushToUndoStack(UndoCommand undoableCommand);

        /// <summary>
        /// Determines whether [can undo].
        /// </summary>
        /// <returns></returns>
        bool CanUndo();

        /// <summary>
        /// Undoes this instance.
        /// </summary>
        Task Undo(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Determines whether this instance can redo.
        /// </summary>
        /// <returns></returns>
        bool CanRedo();

        /// <summary>
        /// Redoes this instance.
        /// </summary>
        Task Redo(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Set the <paramref name="currentEditor"/> as active.
        /// </summary>
        /// <param name="currentEditor"> The active editor for the current focused document window. </param>
        void SetCurrentEditor(IEditable currentEditor);

        /// <summary>
        ///     Change the status of Cut/Copy/Paste/GoBack/GoForward
        /// </summary>
        void ReevaluateGlobalCommands();

        /// <summary>
        /// ReevaluateGlobalCommands
        /// </summary>
        void ReevaluateGlobalCommandsOnScriptProcessingStateChanged();

        /// <summary>
        /// Sets the current property change listener.
        /// </summary>
        /// <param name="propertyChangeListener">The property change listener.</param>
        void SetCurrentPropertyChangeListener(IPropertyChangeListener propertyChangeListener);

        /// <summary>
        ///     To show tools in SampleScreensExplorer based on screen design
        /// </summary>
        /// <param name="isVisible">   Flag for show/hide </param>
        void SetToolVisibility(string toolId, bool isVisible);
    }
}
