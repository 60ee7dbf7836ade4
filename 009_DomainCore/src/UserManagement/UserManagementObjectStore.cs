/*
 * Keeps the user settings as one object in an in-memory store, found by the UserSetting object
 * type and a fixed file name, and changes that object through patches. ApplyPatches runs each
 * patch through ApplyPatchAsyncInternal and ApplyPatchCoreAsync, which fetch the settings object,
 * apply the patch to it and mark the store dirty. It then adds one Updated change per patch.
 * Whatever TModel is, the object patched is the UserSettings one. A change to PasswordComplexity
 * also reports every user the service returns.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Domain.Core.UserManagement;

internal partial class UserManagementObjectStore
{
    #region Constants

    private const string UserSettingFileName = "UserSettings.dat";
    #endregion

    #region Fields

    private readonly IInMemoryObjectStoreFactory _storeFactory;
    private readonly StoreInfo _storeInfo;
    private readonly IUserManagementService _userManagementService;
    #endregion

    #region Constructors

    public UserManagementObjectStore(IInMemoryObjectStoreFactory storeFactory,
        StoreInfo storeInfo,
        IUserManagementService userManagementService)
    {
        _storeFactory = storeFactory ?? throw Exceptions.ArgumentNull(nameof(storeFactory));
        _storeInfo = storeInfo ?? throw Exceptions.ArgumentNull(nameof(storeInfo));
        _userManagementService = userManagementService ?? throw Exceptions.ArgumentNull(nameof(userManagementService));
    }
    #endregion

    #region Methods

    public Task<UserSettings> GetUserSettingsAsync(CancellationToken cancellationToken = default)
    {
        return _storeFactory.GetStore(_storeInfo).GetOrAddAsync<UserSettings>(ObjectType.UserSetting, UserSettingFileName, null, cancellationToken);
    }

    public async Task<ChangeResult<TModel>> ApplyPatches<TModel>(ICollection<IPatch<TModel>> patches, CancellationToken cancellationToken = default)
        where TModel : class
    {
        if (patches == null)
        {
            throw Exceptions.ArgumentNull(nameof(patches));
        }

        // One result collects every change made in this call, with each patch adding its
        // ChangeInfo as Updated.
        var patchResult = new ChangeResult<TModel>(_storeInfo, null);
        await patches.ForEachAsync(
                                 async p =>
                                 {
                                     var info = await ApplyPatchAsyncInternal(p, patchResult, cancellationToken).ConfigureAwait(false);
                                     patchResult.Changes.Add(ChangeType.Updated, info);
                                 },
                                 false,
                                 cancellationToken)
                         .ConfigureAwait(false);
        // Matching is ordinal on the whole path, so only an operation whose path is exactly
        // "PasswordComplexity" triggers this. The service is then queried with null filter
        // arguments, and each user it returns is also reported as Updated.
        if (patches.Any(patch => patch.Operations.Any(operation => string.CompareOrdinal("PasswordComplexity", operation.Path) == 0)))
        {
            var changeInfos = _userManagementService.GetByFilterAsync<User>(null, null, cancellationToken).ConfigureAwait(false);
            await foreach(var item in changeInfos)
            {
                patchResult.Changes.Add(ChangeType.Updated, ChangeInfo.FromPropertyObject(item));
            }
        }

        return patchResult;
    }

    private async Task<ChangeInfo> ApplyPatchAsyncInternal<TModel>(IPatch<TModel> patch, ChangeResult<TModel> patchResults, CancellationToken cancellationToken)
        where TModel : class
    {
        var info = await ApplyPatchCoreAsync(patch, patchResults, UserSettingFileName, cancellationToken).ConfigureAwait(false);

        // A non-null info gets the paths of all the patch's operations as its changed property
        // names; for example, operations on Foo and Bar add both names.
        if (info is not null)
        {
            info.PropertyFullNames.AddRange(patch.Operations.Select(o => o.Path));
        }

        return info;
    }

    private async Task<ChangeInfo> ApplyPatchCoreAsync<TModel>(IPatch<TModel> patch, ChangeResult<TModel> patchResults, string fileName, CancellationToken cancellationToken)
        where TModel : class
    {
        var store = _storeFactory.GetStore(_storeInfo);
        var propertyObject = await store.GetOrAddAsync<UserSettings>(ObjectType.UserSetting, fileName, null, cancellationToken).ConfigureAwait(false);
        // Stops with InvalidOperationException when the store hands back no settings object,
        // instead of patching null.
        if (propertyObject == null)
        {
            throw new InvalidOperationException();
        }

        // Bindings are prepared against the object before ApplyTo changes it. Marking the
        // UserSetting type dirty afterwards tells the store that the object has changed.
        PatchHelper.PreparePatchesForBindings<TModel>(propertyObject, patch, patchResults);
        patch.ApplyTo(propertyObject);
        await store.MarkAsDirtyAsync(ObjectType.UserSetting, cancellationToken).ConfigureAwait(false);

        return ChangeInfo.FromPropertyObject(propertyObject);
    }
    #endregion
}
