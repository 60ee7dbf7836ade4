/*
 * Replaces non-binding references on screens and the objects on them. Targets are grouped, each
 * target in a group gets one patch, and each group's patches go to a screen service in a single
 * call. Graphic objects are grouped under their first parent id, and screens, contents and master
 * screens under their own id, so a screen and the objects on it share one call. Groups whose type
 * string does not parse to ObjectType are skipped. The result is the sum of the change counts the
 * services report.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    internal class GraphicObjectNonBindingReplacer : NonBindingReplacerBase<PropertyObject>
    {
        protected override ObjectType ObjectType => ObjectType.GraphicObject;

        /// <summary>
        /// No single service fits these objects, so ReplaceAsync picks a service for each group
        /// instead.
        /// </summary>
        protected override IServiceBase GetService()
        {
            return null;
        }

        /// <summary>
        /// Screen-like types that act as their own group key and go to the per-screen service.
        /// </summary>
        private readonly IList<ObjectType> _screenTypeObjectTypes = new List<ObjectType>
            { ObjectType.Screen, ObjectType.Content, ObjectType.MasterScreen };

        public GraphicObjectNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory, IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        {
        }

        public override async Task<int> ReplaceAsync(NonBindingReplaceInfo replaceInfo)
        {
            PatchFactory patchFactory = new PatchFactory();
            int count = 0;

            // Fetched once, before the loop, and used only for groups whose type is not a screen
            // kind.
            var screenDesignService = ServiceFactory.GetService<IScreenDesignService>();

            // Example: two graphic objects whose first parent id is screen S, and screen S itself,
            // all get key S and form one group.
            var groupsByParentId = replaceInfo.TargetInfo.GroupBy(GetGroupKey);
            foreach (var group in groupsByParentId)
            {
                // Only the first item's type is parsed, so the whole group is routed by that
                // item's type.
                if (group.First().TargetType.TryParseToEnum<ObjectType>(out var type))
                {
                    List<IPatch<PropertyObject>> patches = new List<IPatch<PropertyObject>>();
                    foreach (var referenceInfo in group)
                    {
                        IPatch<PropertyObject> patch = patchFactory.CreatePatch<PropertyObject>(referenceInfo.TargetId);
                        patch.Replace(referenceInfo.TargetPropertyName, replaceInfo.ReplaceText);
                        patches.Add(patch);
                    }

                    ChangeInfoCollection patchingInfo;
                    // Screens, contents, master screens and objects on them go to a screen service scoped
                    // to the group key; other types go to the shared screen design service.
                    if (type == ObjectType.GraphicObject || _screenTypeObjectTypes.Contains(type))
                    {
                        patchingInfo = await ServiceFactory.GetService<IScreenService>(StoreInfo, group.Key).ApplyPatchesAsync(patches).ConfigureAwait(false);
                    }
                    else
                    {
                        patchingInfo = await screenDesignService.ApplyPatchesAsync(patches, type).ConfigureAwait(false);
                    }

                    // Adds the count from the service's change info, not the number of patches
                    // sent.
                    count += patchingInfo.Count;
                }
            }
            return count;
        }

        /// <summary>
        /// Unparseable types, and parsed types other than graphic object and the screen kinds, are
        /// keyed by their own TargetId, so each forms its own group.
        /// </summary>
        private Guid GetGroupKey(NonBindingReferenceItem referenceItem)
        {
            if (referenceItem.TargetType.TryParseToEnum<ObjectType>(out var objectType))
            {
                if (objectType == ObjectType.GraphicObject)
                    return referenceItem.ParentIds.First();

                if (_screenTypeObjectTypes.Contains(objectType))
                    return referenceItem.TargetId;
            }
            return referenceItem.TargetId;
        }
    }
}
