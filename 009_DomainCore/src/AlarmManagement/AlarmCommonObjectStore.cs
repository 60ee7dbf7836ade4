/*
 * Gives access to three shared alarm objects, AllAlarm, OperationLog and SystemErrorGroup, held in
 * the in-memory store that the StoreInfo selects. Each object is found by its ObjectType and a
 * fixed file name. The getters fetch or create an object through GetOrAddAsync and fill its
 * binding values when it is a PropertyObject. Patching runs from ApplyPatches or ApplyPatch into
 * ApplyPatchAsyncInternal, which picks the object by TModel. The private core then loads the
 * object, prepares binding patches, applies the patch, marks the object dirty and returns its
 * ChangeInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Shared;
using Bellero.Shared.Extensions;

namespace Domain.Core.AlarmManagement;

internal class AlarmCommonObjectStore
{
    /// <summary>
    /// Each file name is paired with one ObjectType and one model type wherever the store is
    /// called.
    /// </summary>
    private const string AllAlarmFileName = "AllAlarm.dat";
    private const string OperationLogFileName = "OperationLog.dat";
    private const string SystemErrorGroupFileName = "SystemErrorGroup.dat";
        private readonly IInMemoryObjectStoreFactory _storeFactory;
    private readonly IServiceFactory _serviceFactory;
    private readonly StoreInfo _storeInfo;

    /// <summary>
    /// All three dependencies are required, and a null one throws ArgumentNullException at
    /// construction.
    /// </summary>
    public AlarmCommonObjectStore(IInMemoryObjectStoreFactory storeFactory, IServiceFactory serviceFactory, StoreInfo storeInfo)
        {
            _storeFactory = storeFactory ?? throw new ArgumentNullException(nameof(storeFactory));
        _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
    }

    public async Task<ChangeResult<TModel>> ApplyPatches<TModel>(
        ICollection<IPatch<TModel>> patches,
        CancellationToken cancellationToken = default)
        where TModel : class
    {
        if (patches == null)
        {
            throw Exceptions.ArgumentNull(nameof(patches));
        }

        // One result is shared by every patch, so binding preparation and each returned ChangeInfo
        // collect in one place; the second argument is passed as null.
        var patchResult = new ChangeResult<TModel>(_storeInfo, null);
        await patches.ForEachAsync(async p =>
        {
            // Each patch's ChangeInfo is recorded under ChangeType.Update, including a null result
            // for an unmatched model type.
            patchResult.Changes.Add(ChangeType.Update,
                await ApplyPatchAsyncInternal(p, patchResult, cancellationToken).ConfigureAwait(false));
        }, cancellationToken: cancellationToken).ConfigureAwait(false);

        return patchResult;
    }

    public Task<ChangeInfoCollection> ApplyPatch<TModel>(
        IPatch<TModel> patch,
        ChangeResult<TModel> patchResult,
        CancellationToken cancellationToken = default)
        where TModel : class
    {
        if (patch == null)
        {
            throw Exceptions.ArgumentNull(nameof(patch));
        }

        if (patchResult == null)
        {
            throw new ArgumentNullException(nameof(patchResult));
        }

        // Arguments are checked before the async core starts, so a null patch or result throws to
        // the caller directly rather than inside the returned task.
        return ApplyPatchCoreAsync(patch, patchResult, cancellationToken);
    }

    private async Task<ChangeInfoCollection> ApplyPatchCoreAsync<TModel>(
        IPatch<TModel> patch,
        ChangeResult<TModel> patchResult,
        CancellationToken cancellationToken = default)
        where TModel : class
    {
        ChangeInfo changeInfo = await ApplyPatchAsyncInternal(patch, patchResult, cancellationToken)
            .ConfigureAwait(false);
        // The single change is wrapped in a new collection for this store instead of being added
        // to patchResult.Changes.
        return new ChangeInfoCollection(_storeInfo, null)
        {
            {ChangeType.Update, changeInfo},
        };
    }

    public Task<AllAlarm> GetAllAlarmAsync(CancellationToken cancellationToken = default)
    {
        return GetPropertyObjectAsync<AllAlarm>(ObjectType.AllAlarm, AllAlarmFileName, cancellationToken);
    }

    public Task<OperationLog> GetOperationLogAsync(CancellationToken cancellationToken = default)
    {
        return GetPropertyObjectAsync<OperationLog>(ObjectType.OperationLog, OperationLogFileName, cancellationToken);
    }

    public Task<SystemErrorGroup> GetSystemErrorGroupAsync(CancellationToken cancellationToken = default)
    {
        return GetPropertyObjectAsync<SystemErrorGroup>(ObjectType.SystemErrorGroup, SystemErrorGroupFileName, cancellationToken);
    }

    private async Task<ChangeInfo> ApplyPatchAsyncInternal<TModel>(
        IPatch<TModel> patch,
        ChangeResult<TModel> patchResult,
        CancellationToken cancellationToken)
        where TModel : class
    {
        ChangeInfo changeInfo = null;
        // Dispatch uses an exact type match; for any other TModel no object is loaded and null is
        // returned.
        if (typeof(TModel) == typeof(AllAlarm))
        {
            changeInfo = await ApplyPatchCoreAsync(patch, ObjectType.AllAlarm, AllAlarmFileName, patchResult, cancellationToken).ConfigureAwait(false);
        }
        else if (typeof(TModel) == typeof(SystemErrorGroup))
        {
            changeInfo = await ApplyPatchCoreAsync(patch, ObjectType.SystemErrorGroup, SystemErrorGroupFileName, patchResult, cancellationToken).ConfigureAwait(false);
        }
        else if (typeof(TModel) == typeof(OperationLog))
        {
            changeInfo = await ApplyPatchCoreAsync(patch, ObjectType.OperationLog, OperationLogFileName, patchResult, cancellationToken).ConfigureAwait(false);
        }

        // Example: a patch with operations at paths A and B adds A and B to the property names
        // that FromPropertyObject already put there.
        changeInfo?.PropertyFullNames.AddRange(patch.Operations.Select(o => o.Path));
        return changeInfo;
    }

    private async Task<TModel> GetPropertyObjectAsync<TModel>(ObjectType objectType, string filePath, CancellationToken cancellationToken = default)
        where TModel : class
    {
        // The callback given to GetOrAddAsync fills binding values from the binding service when
        // the object is a PropertyObject; other objects come back as stored.
        return await _storeFactory.GetStore(_storeInfo).GetOrAddAsync<TModel>(objectType, filePath, async obj =>
        {
            if (obj is PropertyObject propertyObject)
            {
                await ServiceHelper.FillBindingValuesAsync(_serviceFactory.GetService<IBindingServiceInternal>(_storeInfo), propertyObject, cancellationToken).ConfigureAwait(false);
            }
        }, cancellationToken).ConfigureAwait(false);
    }

    private async Task<ChangeInfo> ApplyPatchCoreAsync<TModel>(
        IPatch<TModel> patch,
        ObjectType objectType,
        string fileName,
        ChangeResult<TModel> patchResult,
        CancellationToken cancellationToken)
        where TModel : class
    {
        IInMemoryObjectStore store = _storeFactory.GetStore(_storeInfo);
        var propertyObject = (await store.GetOrAddAsync<TModel>(objectType, fileName, cancellationToken: cancellationToken).ConfigureAwait(false)) as PropertyObject;
        // A missing object, or one that is not a PropertyObject, throws, because binding
        // preparation and ChangeInfo both need a PropertyObject.
        if (propertyObject == null)
        {
            throw new InvalidOperationException();
        }

        // Binding preparation runs before ApplyTo, so it sees the object as it was before this
        // patch.
        PatchHelper.PreparePatchesForBindings(propertyObject, patch, patchResult);
        patch.ApplyTo(propertyObject);
        // The object is marked dirty only after the patch has been applied without throwing.
        await store.MarkAsDirtyAsync(objectType, cancellationToken).ConfigureAwait(false);

        return ChangeInfo.FromPropertyObject(propertyObject);
    }
}
