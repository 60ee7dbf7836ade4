/*
 * Per-screen persistence of script sections, keyed by screen Guid plus StoreInfo: fetch or add,
 * mark dirty, save and remove.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Serialization;

namespace Domain.Core.Scripting
{
	internal interface IScriptBlockRepository
	{
		/// <summary>
		/// The callback takes and returns a ScriptSectionCollection, matching this method's result
		/// type.
		/// </summary>
		Task<ScriptSectionCollection> GetOrAddSectionsAsync(
			Guid screenUniqueId, StoreInfo storeInfo,
			Func<ScriptSectionCollection, Task<ScriptSectionCollection>> loadedCallback,
			ScriptOpenOptions options = null,
            CancellationToken cancellationToken = default);

		Task MarkSectionsAsDirtyAsync(
			Guid screenUniqueId, StoreInfo storeInfo);

		Task<bool> SaveSectionsAsync(
			Guid screenUniqueId, StoreInfo storeInfo,
			ScriptSaveOptions options = null, CancellationToken cancellationToken = default);

		Task<bool> RemoveSectionsAsync(
			Guid screenUniqueId, StoreInfo storeInfo,
			CancellationToken cancellationToken = default);

		/// <summary>
		/// This SaveSectionsAsync overload takes the sections directly and returns no bool.
		/// </summary>
		Task SaveSectionsAsync(Guid screenId, StoreInfo storeInfo, ScriptSectionCollection sections);
	}
}
