/*
 * Reads and patches the single AllDataLogging object held in an in-memory store under the file
 * name AllDataLogging.dat. Each patch fetches the store and object again, prepares binding-related
 * patches, applies the patch, marks the object dirty and reports a change that lists the touched
 * property paths. All per-patch changes are gathered into one ChangeResult tagged with this
 * store's info.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;

using Domain.Core.Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.DataLoggingManagement
{
	class LoggingCommonObjectStore
	{
		private readonly IInMemoryObjectStoreFactory _storeFactory;
		private readonly StoreInfo _storeInfo;

		private const string AllLoggingFileName = "AllDataLogging.dat";

		public LoggingCommonObjectStore(IInMemoryObjectStoreFactory storeFactory, StoreInfo storeInfo)
		{
			_storeFactory = storeFactory ?? throw new ArgumentNullException(nameof(storeFactory));
			_storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
		}

		/// <summary>
		/// Returns the existing object for ObjectType.AllDataLogging, or has the store add one when
		/// none is present.
		/// </summary>
		public Task<AllDataLogging> GetAllLoggingAsync(CancellationToken cancellationToken = default)
		{
			return _storeFactory.GetStore(_storeInfo).GetOrAddAsync<AllDataLogging>(
				ObjectType.AllDataLogging,
				AllLoggingFileName,
				default,
				cancellationToken);
		}

		/// <summary>
		/// Apply patches to the data logging model.
		/// </summary>
		/// <param name="patches">
		/// Patches to be applied to the data logging model.
		/// </param>
		/// <returns>The application result.</returns>
		public async Task<ChangeResult<TModel>> ApplyPatches<TModel>(ICollection<IPatch<TModel>> patches, CancellationToken cancellationToken = default) where TModel : class
		{
			if (patches == null)
			{
				throw Exceptions.ArgumentNull(nameof(patches));
			}

			// One result collects every patch's change, and each entry is recorded as Modified
			// whatever the patch does.
			var patchResult = new ChangeResult<TModel>(_storeInfo, null);

			await patches.ForEachAsync(async p => patchResult.Changes.Add(ChangeType.Modified, await ApplyPatchCoreAsync(p, patchResult, cancellationToken).ConfigureAwait(false)), cancellationToken: cancellationToken).ConfigureAwait(false);

			return patchResult;
		}

		/// <summary>
		/// Apply a patch to the data logging model.
		/// </summary>
		/// <param name="patch">
		/// Patch to be applied to the data logging model.
		/// </param>
		/// <returns>Application result.</returns>
		private async Task<ChangeInfo> ApplyPatchCoreAsync<TModel>(IPatch<TModel> patch, ChangeResult<TModel> patchResults, CancellationToken cancellationToken) where TModel : class
		{
			var store = _storeFactory.GetStore(_storeInfo);
			var model = await store.GetOrAddAsync<AllDataLogging>(ObjectType.AllDataLogging, AllLoggingFileName, cancellationToken: cancellationToken).ConfigureAwait(false) ?? throw new InvalidOperationException();
			// Binding preparation runs before ApplyTo, against the model as it stands before this
			// patch, and is given the shared result.
			PatchHelper.PreparePatchesForBindings(model, patch, patchResults);

			patch.ApplyTo(model);
			// Marking the object dirty after ApplyTo flags the in-memory object as changed in the
			// store.
			await store.MarkAsDirtyAsync(ObjectType.AllDataLogging, cancellationToken).ConfigureAwait(false);

			var changeInfo = ChangeInfo.FromPropertyObject(model);

			// The change names the path of every patch operation, so a patch with two operations
			// reports two property names.
			changeInfo.PropertyFullNames.AddRange(patch.Operations.Select(p => p.Path));

			return changeInfo;
		}
	}
}
