using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Core.PropertyInspector;
using Bellero.Core.UndoRedo;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// An editor of one store's objects: the application context applies property patches through
    /// the current editor and asks it to select the objects a command changed.
    /// </summary>
    public interface IEditable : IStoreAssociated
    {
        bool IsSelectionInProgress { get; }

        Task<UndoCommand> CreatePatchCommandAsync(ApplyPatchParamsBase patchParams);

        Task<IList<PropertyObject>> GetPropertyObjectsAsync(IList<ObjectInfo> objectInfo, CancellationToken cancellationToken = default(CancellationToken));

        IPropertyEditorProvider GetPropertyEditorProvider();

        void OnUserActivatedNotification();

        Task<bool> DoesObjectsExistAsync(ObjectType objectType, IList<Guid> ids);

        Task SelectObjectsAsync(ObjectSelectionArg selectionArg, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// An editor that also sets values on models that are not property objects.
    /// </summary>
    public interface IObjectEditable : IEditable
    {
        Task<UndoCommand> SetValue(object model, string propertyFullName, object value);
    }

    /// <summary>
    /// Implemented by views and view models that belong to one screen.
    /// </summary>
    public interface IScreenAssociated
    {
        Guid ScreenUniqueId { get; }
    }
}
