using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.Events;
using Bellero.Core.TabManagement;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.UndoRedo
{
    /// <summary>
    /// Base for every undoable edit; subclasses put the real undo and redo work in the Override
    /// methods.
    /// </summary>
    public abstract class UndoCommand : BindableBase
    {
        protected readonly UndoableAction UndoActionType;
        protected IServiceBase ServiceBase;

        /*
        *        |  add new objs |  delete objs |  update objs  | 
        * Undo   |   delete      |   insert     |   property revert to old values    |      
        * ____________________________________________________________________________________
        * Redo   |   insert      |   delete      |   property revert to new values   |                
        */

        /// <summary>
        /// Description of the command. This is used when showing the description of the command in UI.
        /// </summary>
        public abstract string CommandDescription { get; }

        public StoreInfo StoreInfo { get; set; }

        /// <summary>
        /// Indicates whether executed for the very first time or it is redo.
        /// </summary>
        public bool IsInitialExecution { get; private set; } = true;

        protected UndoCommand(IServiceBase serviceBase, UndoableAction actionType, StoreInfo storeInfo = null)
        {
            ServiceBase = serviceBase;
            UndoActionType = actionType;
            // When no store is given, the command binds to the store current at creation time, not
            // at undo time.
            StoreInfo = storeInfo ?? AppContextProvider.CurrentContext.CurrentStoreInfo;
        }

        /// <summary>
        /// Leaves ServiceBase, StoreInfo and UndoActionType unset; used by NonUndoCommand, whose
        /// members all throw.
        /// </summary>
        protected UndoCommand()
        {
        }

        public bool IsPiVisible { get; set; }

        /// <summary>
        /// Description of the object type that this command represents (may be different from ObjectType as a single command may represent multiple commands).
        /// This is used when showing the description of the command in UI. 
        /// </summary>
        protected virtual string ModuleDescriptionSingular => string.Empty;

        /// <summary>
        /// Description of the object type that this command represents in plural(may be different from ObjectType as a single command may represent multiple commands).
        /// This is used when showing the description of the command in UI.
        /// </summary>
        protected virtual string ModuleDescriptionPlural => string.Empty;

        protected abstract Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default(CancellationToken));

        public Task<bool> UndoAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return UndoOverrideAsync(cancellationToken);
        }

        protected abstract Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// The first RedoAsync call is the initial execution; IsInitialExecution turns false only
        /// after it completes, so selection logic run inside that call still sees true.
        /// </summary>
        public async Task<bool> RedoAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(true) resumes on the captured context, so the flag change and its
            // effects stay on the UI thread.
            var result = await RedoOverrideAsync(cancellationToken).ConfigureAwait(true);
            IsInitialExecution = false;
            return result;
        }

        protected abstract NavigateToViewEventArgs GetViewToNavigateOverride();

        /// <summary>
        /// Returns the navigation info to take to this undo command's location.
        /// </summary>
        /// <returns></returns>
        public NavigateToViewEventArgs GetViewToNavigate()
        {
            var navigateArgs = GetViewToNavigateOverride();
            if (navigateArgs != null)
            {
                // Marks the navigation as coming from undo/redo so handlers can tell it apart from
                // user navigation.
                navigateArgs.IsFromUndoCommand = true;
            }

            return navigateArgs;
        }

        /// <summary>
        /// CommandDescription is computed per language, so bindings are told to re-read it.
        /// </summary>
        public void OnApplicationLanguageChanged()
        {
            OnPropertyChanged(nameof(CommandDescription));
        }

        protected abstract ObjectType ObjectType { get; }

        public virtual void CleanUp()
        {
            ServiceBase = null;
        }

        protected virtual ICollection<Guid> ChangedIds => null;

        protected virtual Task PerformObjectSelectionAsync(ChangeType changeType, ChangeInfoCollection changes, CancellationToken cancellationToken = default(CancellationToken))
        {
            // With no current editor this returns null rather than a task, so awaiting callers
            // must allow for that.
            return AppContextProvider.CurrentEditor?.SelectObjectsAsync(PrepareSelectionArgs(changeType, changes), cancellationToken);
        }

        protected virtual ObjectSelectionArg PrepareSelectionArgs(ChangeType changeType, ChangeInfoCollection changes)
        {
            return UndoCommandHelper.CreateObjectSelectionArg(ObjectType, changeType, changes, IsInitialExecution, ChangedIds);
        }
    }

    /// <summary>
    /// A placeholder command whose members all throw NotSupportedException; it must never be pushed
    /// for undo or redo.
    /// </summary>
    public class NonUndoCommand : UndoCommand
    {
        public override string CommandDescription => throw new NotSupportedException();

        protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException();
        }

        protected override NavigateToViewEventArgs GetViewToNavigateOverride()
        {
            throw new NotSupportedException();
        }

        protected override ObjectType ObjectType => throw new NotSupportedException();
    }
}
