/*
 * Pairs one object's identity with the property changes to apply to it, and turns a batch of these
 * records into typed patches made by an IPatchFactory. The Create helpers take the type and unique
 * id from a PropertyObject, and the single-property helper captures the old value through
 * PatchPropertyInfo.Create. ConvertToPatches can replay either the new or the old values, so the
 * same records serve both redo and undo.
 */
using System.Collections.Generic;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.UndoRedo
{
    public class PatchInfo
    {
        public PatchInfo(ObjectInfoBase objectInfo, IList<PatchPropertyInfo> patchPropertyInfos)
        {
            ObjectInfo = objectInfo;
            PatchPropertyInfos = patchPropertyInfos;
        }

        public ObjectInfoBase ObjectInfo { get; private set; }

        public IList<PatchPropertyInfo> PatchPropertyInfos { get; private set; }

        /// <summary>
        /// Clears the list that was passed to the constructor, which is the caller's own list
        /// object. Afterwards PatchPropertyInfos is null, so call this at most once.
        /// </summary>
        public void CleanUp()
        {
            ObjectInfo = null;
            PatchPropertyInfos.Clear();
            PatchPropertyInfos = null;
        }

        public static PatchInfo Create(PropertyObject model, IList<PatchPropertyInfo> propertyInfos)
        {

            return new PatchInfo(new ObjectInfo(model.Type, model.UniqueId), propertyInfos);
        }

        public static PatchInfo Create(PropertyObject model, string propertyFullName, object value)
        {

            return new PatchInfo(new ObjectInfo(model.Type, model.UniqueId), new List<PatchPropertyInfo>
            {
                PatchPropertyInfo.Create(model, propertyFullName, value)
            });
        }

        public static IList<IPatch<TModel>> ConvertToPatches<TModel>(IList<PatchInfo> patchInfos, [NotNull] IPatchFactory patchFactory, bool useOldValue = false ) where TModel : class
        {
            if (patchInfos == null)
            {
                throw new System.ArgumentNullException(nameof(patchInfos));
            }

            if (patchFactory == null)
            {
                throw new System.ArgumentNullException(nameof(patchFactory));
            }

            // One patch is built per record, in input order, and every property is written with
            // Replace. Example: a change to Name from "A" to "B" gives Replace("Name", "B"), or
            // Replace("Name", "A") when useOldValue is true.
            var patches = new List<IPatch<TModel>>(patchInfos.Count);

            foreach (var patchInfo in patchInfos)
            {
                var patch = patchFactory.CreatePatch<TModel>(patchInfo.ObjectInfo.UniqueId);

                foreach (PatchPropertyInfo patchPropertyInfo in patchInfo.PatchPropertyInfos)
                {
                    patch.Replace(patchPropertyInfo.PropertyInfo.PropertyFullName, useOldValue
                                      ? patchPropertyInfo.OldValue
                                      : patchPropertyInfo.NewValue);
                }

                patches.Add(patch);
            }

            return patches;
        }
    }
}
