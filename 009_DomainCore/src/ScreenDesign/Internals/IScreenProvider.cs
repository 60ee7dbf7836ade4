/*
 * Base contract for opening and saving one screen by Guid with optional option objects, marking an
 * object dirty by ObjectType and an untyped identifier, and changing a layout type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
	internal interface IScreenProvider
	{
		Task<PropertyObject> GetScreenAsync(
			Guid screenUniqueId,
			ScreenOpenOptions options = null,
			CancellationToken cancellationToken = default);

		Task<bool> SaveScreenAsync(
			Guid screenUniqueId,
			ScreenSaveOptions options = null,
			CancellationToken cancellationToken = default);

		Task MarkObjectAsDirtyAsync(ObjectType objectType, object objectIdentifier);

		void ChangeScreenOrContentType(Guid objectId, LayoutType newLayoutType);
	}
}
