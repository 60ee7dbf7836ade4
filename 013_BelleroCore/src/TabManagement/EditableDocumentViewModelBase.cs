/*
 * Each public IEditable member is non-virtual and forwards to a protected virtual Override method,
 * so subclasses change behaviour only through the Override methods. The defaults make a document
 * that edits nothing: no patch command, no property objects, no objects found, and a selection
 * that does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.PropertyInspector;
using Bellero.Core.UndoRedo;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// A document that edits the objects of its store: the public IEditable members check their
    /// arguments and hand on to the Override methods.
    /// </summary>
    public abstract class EditableDocumentViewModelBase : DocumentViewModelBase, IEditable
    {
        protected EditableDocumentViewModelBase(IUIServiceProvider uiServiceProvider) : base(uiServiceProvider)
        {
        }

        /// <summary>
        /// Only subclasses set this; the base leaves it false.
        /// </summary>
        public bool IsSelectionInProgress { get; protected set; }

        public Task<UndoCommand> CreatePatchCommandAsync(ApplyPatchParamsBase patchParams)
        {
            // A null argument throws at once, before any override runs, rather than as a faulted
            // task.
            if (patchParams == null)
            {
                throw new ArgumentNullException(nameof(patchParams));
            }

            return CreatePatchCommandOverrideAsync(patchParams);
        }

        protected virtual Task<UndoCommand> CreatePatchCommandOverrideAsync(ApplyPatchParamsBase patchParams)
        {
            // Default: no undo command for any patch.
            return Task.FromResult<UndoCommand>(null);
        }

        public Task<IList<PropertyObject>> GetPropertyObjectsAsync(IList<ObjectInfo> objectInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (objectInfo == null)
            {
                // Thrown synchronously, like the patch check above, so the override always gets a
                // list.
                throw new ArgumentNullException(nameof(objectInfo));
            }

            return GetPropertyObjectsOverrideAsync(objectInfo, cancellationToken);
        }

        protected virtual Task<IList<PropertyObject>> GetPropertyObjectsOverrideAsync(IList<ObjectInfo> objectInfo, CancellationToken cancellationToken)
        {
            // An empty list rather than null, so by default the result can be enumerated without a
            // null check.
            return Task.FromResult<IList<PropertyObject>>(Array.Empty<PropertyObject>());
        }

        /// <summary>
        /// Null by default: the document supplies no custom editor provider.
        /// </summary>
        public virtual IPropertyEditorProvider GetPropertyEditorProvider()
        {
            return null;
        }

        public Task<bool> DoesObjectsExistAsync(ObjectType objectType, IList<Guid> ids)
        {
            // Arguments go to the override as they are; checking them, if needed, is the
            // override's task.
            return DoesObjectsExistOverrideAsync(objectType, ids);
        }

        protected virtual Task<bool> DoesObjectsExistOverrideAsync(ObjectType objectType, IList<Guid> ids)
        {
            // By default the document reports the objects as not existing.
            return Task.FromResult(false);
        }

        public Task SelectObjectsAsync(ObjectSelectionArg selectionArg, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SelectObjectsOverrideAsync(selectionArg, cancellationToken);
        }

        protected virtual Task SelectObjectsOverrideAsync(ObjectSelectionArg selectionArg, CancellationToken cancellationToken = default(CancellationToken))
        {
            // By default selection does nothing and completes at once.
            return Task.CompletedTask;
        }
    }
}
