/*
 * Sets a new integer security level on every graphic object or screen-like object found by a
 * search. It parses the replacement text once, then builds one patch per reference item and
 * applies it at once. Graphic objects are patched through the service of their containing screen.
 * Every other type goes through the screen design service. The result is the total of the counts
 * reported by the services.
 */
namespace Domain.Core.CrossReferenceManagement;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

internal class GraphicObjectSecurityLevelReplacer : NonBindingReplacerBase<PropertyObject>
{
    protected override ObjectType ObjectType => ObjectType.GraphicObject;

    /// <summary>
    /// Returns null because ReplaceAsync gets its services directly from ServiceFactory.
    /// </summary>
    protected override IServiceBase GetService()
    {
        return null;
    }

    /// <summary>
    /// These types get their own id as parent id when patched through the screen design service.
    /// </summary>
    private readonly IList<ObjectType> _screenTypeObjectTypes = new List<ObjectType> { ObjectType.Screen, ObjectType.Content, ObjectType.MasterScreen };

    public GraphicObjectSecurityLevelReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory)
        : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
    {
    }

    public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
    {
        var patchFactory = new PatchFactory();
        var count = 0;
        var screenDesignService = ServiceFactory.GetService<IScreenDesignService>();
        // The text is parsed with invariant culture, so non-numeric text throws FormatException
        // before any patch is applied.
        var securityLevel = int.Parse(replaceInfo.ReplaceText, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
        foreach (var referenceInfo in replaceInfo.TargetInfo)
        {
            var patch = patchFactory.CreatePatch<PropertyObject>(referenceInfo.TargetId);
            patch.Replace(referenceInfo.TargetPropertyName, securityLevel);

            // A target type that is not an ObjectType name ends the whole replacement with 0, even
            // if earlier items were already patched.
            if (!referenceInfo.TargetType.TryParseToEnum<ObjectType>(out var type))
            {
                return 0;
            }

            if (referenceInfo.TargetType == ObjectType.GraphicObject.ToString())
            {
                // Relies on the first parent id being the containing screen, as
                // SearchSecurityLevelProperty records it; an empty ParentIds list makes First
                // throw.
                var screenId = referenceInfo.ParentIds.First();
                var screenService = ServiceFactory.GetService<IScreenService>(this.StoreInfo, screenId);
                var patches = new List<IPatch<PropertyObject>> { patch };
                var result = await screenService.ApplyPatchesAsync(patches).ConfigureAwait(false);
                Interlocked.Add(ref count, result.Count);
            }
            else
            {
                // Example: a Screen target with id S is patched with parent id S, while a Folder
                // target is patched with a null parent.
                var parentId = this._screenTypeObjectTypes.Contains(type) ? (Guid?)referenceInfo.TargetId : null;
                var result = await screenDesignService.ApplyPatchesAsync(new List<IPatch<PropertyObject>> { patch }, type, parentId).ConfigureAwait(false);
                Interlocked.Add(ref count, result.Count);
            }
        }

        return count;
    }
}
