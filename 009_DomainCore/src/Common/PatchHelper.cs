/*
 * Applies a patch to a model, records which properties changed, and turns patch operations that
 * involve a BindingValue into binding creations and removals. ApplyPatches first lets
 * PreparePatchesForBindings drop or rewrite binding operations. It then applies the operations
 * that remain and groups their paths into change entries. The other helpers parse paths whose last
 * segment looks like "2-4", queue binding and resource removals for list items from a start index
 * onward, and build BindingInfo records. Each of these methods appends its results to the
 * ChangeResult it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common
{
    /// <summary>
    /// This methods should only be used in tests.
    /// Executing patches manually on models does not apply the id cache together with the transaction executor which will lead to id conflicts later on.
    /// Therefore you have to manually apply the id cache with the <see cref="IPatch.ApplyTo"/> method.
    /// It is normally applied in TransactionExecutor.ExecutePatchScriptAsync.
    /// </summary>
    internal static class PatchHelper
    {


        public static void ApplyPatches<TModel>(TModel model, IPatch<TModel> patch, Func<ChangeInfo> changeFactory, ChangeResult<TModel> patchResults) where TModel : class
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }

            if (changeFactory == null)
            {
                throw new ArgumentNullException(nameof(changeFactory));
            }


            if (patchResults == null)
            {
                throw new ArgumentNullException(nameof(patchResults));
            }


            // Bindings are prepared before ApplyTo because the preparation reads each property's
            // current value to find an old binding. It also removes binding operations from the
            // patch so ApplyTo does not store BindingValue objects directly. Only PropertyObject
            // models go through this step.
            if (model is PropertyObject propertyObject)
            {
                PreparePatchesForBindings(propertyObject, patch, patchResults);
            }

            patch.ApplyTo(model);


            // One shared change collects every ordinary property path, while each Name operation
            // gets its own change. For example, operations on "Name" and "Width" give one
            // ModelNameChanged change holding Name and one PropertyChanged change holding Width.
            var propertyChangedChange = changeFactory();
            // The operations are read after preparation, so operations dropped for bindings are
            // not reported as property changes.
            var propertyPathChanges = patch.Operations.Select(p => p.Path);
            foreach (var propertyPathChange in propertyPathChanges)
            {
                if (propertyPathChange == nameof(PropertyObject.Name))
                {
                    var nameChange = changeFactory();
                    nameChange.PropertyFullNames.Add(nameof(PropertyObject.Name));
                    patchResults.Changes.Add(ChangeType.ModelNameChanged, nameChange);
                    continue;
                }

                propertyChangedChange.PropertyFullNames.Add(propertyPathChange);
            }

            // A patch that has only Name operations, or no operations at all, adds no
            // PropertyChanged entry.
            if (propertyChangedChange.PropertyFullNames.Count > 0)
            {
                patchResults.Changes.Add(ChangeType.PropertyChanged, propertyChangedChange);
            }
        }

        /// <summary>
        /// The optional callback lets a caller replace the BindingInfo built for a new binding.
        /// When it is null, the default from CreateBindingInfo is used.
        /// </summary>
        public static void PreparePatchesForBindings<TModel>(
            PropertyObject propertyObject,
            IPatch<TModel> patch,
            ChangeResult<TModel> patchResults,
            Func<BindingValue, PropertyObject, PatchOperation, BindingInfo> updateBindingInfoCallback = null
        ) where TModel : class
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }


            if (patchResults == null)
            {
                throw new ArgumentNullException(nameof(patchResults));
            }

            PreparePatchesForBindingsCore(propertyObject, patch, patchResults, updateBindingInfoCallback);
        }

        private static void PreparePatchesForBindingsCore<TModel>(
            PropertyObject propertyObject,
            IPatch<TModel> patch,
            ChangeResult<TModel> patchResults,
            Func<BindingValue, PropertyObject, PatchOperation, BindingInfo> updateBindingInfoCallback = null
        ) where TModel : class
        {
            // The index advances only when an operation is kept. RemoveOperationAt(i) shifts the
            // next operation into slot i, so incrementing there would skip it. For example, with
            // [A(binding), B], A is removed, B moves to slot 0 and is examined next.
            for (var i = 0; i < patch.Operations.Count;)
            {
                var operation = patch.Operations[i];
                var property = propertyObject.GetValue(operation.Path);
                var oldBinding = property as BindingValue;
                var newBinding = operation.Value as BindingValue;
                // A binding replaced by another binding drops the operation and queues a creation
                // for the new binding. No removal id is added in this branch.
                if (oldBinding != null && newBinding != null)
                {
                    var bindingInfoOldDefault = CreateBindingInfo(newBinding, propertyObject, operation.Path, patchResults.Changes.ScreenUniqueId);
                    var bindingInfoNew = updateBindingInfoCallback != null ? updateBindingInfoCallback(newBinding, propertyObject, operation) : bindingInfoOldDefault;
                    patchResults.BindingsToCreate.Add(bindingInfoNew);
                    patch.RemoveOperationAt(i);
                }
                else if (oldBinding != null)
                {
                    // A binding replaced by a plain value queues the old binding id for removal.
                    // The operation stays, so ApplyTo writes the plain value.
                    patchResults.BindingIdsToRemove.Add(oldBinding.BindingId);
                    i++;
                }
                else if (newBinding != null)
                {
                    var bindingInfoOldDefault = CreateBindingInfo(newBinding, propertyObject, operation.Path, patchResults.Changes.ScreenUniqueId);
                    var bindingInfoNew = updateBindingInfoCallback != null ? updateBindingInfoCallback(newBinding, propertyObject, operation) : bindingInfoOldDefault;
                    // A plain value replaced by a binding uses the binding's own FallbackValue, or
                    // the property's current value when that is null. This fallback is written
                    // straight into the property, so the model holds a plain value instead of the
                    // BindingValue.
                    bindingInfoNew.FallbackValue = newBinding.FallbackValue ?? property;
                    patchResults.BindingsToCreate.Add(bindingInfoNew);
                    propertyObject.SetValue(operation.Path, bindingInfoNew.FallbackValue);
                    patch.RemoveOperationAt(i);
                }
                else
                {
                    // Neither value is a binding, so the operation is kept unchanged.
                    i++;
                }
            }
        }

        /// <summary>
        /// Parses the last dot-separated segment of a path. For "Items.2-4", the last dot is at 5,
        /// the segment is "2-4" and the dash is at 1, so newIndex is 4 and listIndex is 2, giving
        /// (2, 4, "Items"). A path with no dot, or whose last segment has no dash, returns (-1, 0,
        /// null).
        /// </summary>
        internal static (int listIndex, int newIndex, string listPropertyPath) ParseListPatch(string patchOperationPath)
        {
            var lastIndexOf = patchOperationPath.LastIndexOf('.');
            if (lastIndexOf == -1)
            {
                return (-1, 0, null); // Type1 : Patch is a property change of the list object like Type, ParentId or Id itself
            }

            var index = patchOperationPath.Substring(lastIndexOf + 1);
            // IndexOf finds the first dash. So "2-4-1" leaves "4-1" as the new index text, which
            // fails to parse and throws. "-3" leaves an empty list index text, which also throws.
            var indexOfDash = index.IndexOf('-');
            if (indexOfDash == -1)
            {
                return (-1, 0, null); // Type2: Patch is a property change of list item, does not care
            }

            var newIndexText = index.Substring(indexOfDash + 1);
            var listIndexText = index.Substring(0, indexOfDash);
            // Both parts must parse as non-negative integers, otherwise an invalid-argument
            // exception is thrown.
            if (!newIndexText.TryParseToInt32(out var newIndex) || newIndex < 0)
            {
                throw Exceptions.ArgumentInvalid(nameof(patchOperationPath), ServiceErrorMessages.InvalidType(nameof(patchOperationPath)));
            }

            if (!listIndexText.TryParseToInt32(out var listIndex) || listIndex < 0)
            {
                throw Exceptions.ArgumentInvalid(nameof(patchOperationPath), ServiceErrorMessages.InvalidType(nameof(patchOperationPath)));
            }

            return (listIndex, newIndex, patchOperationPath.Substring(0, lastIndexOf));
        }

        /// <summary>
        /// For each item from startIndex to the end of the list, this queues the binding ids of all
        /// bound properties and all resource values for removal. It then records one ListChange for
        /// the list. When startIndex is at or past Count, no items are visited, but the ListChange
        /// is still recorded.
        /// </summary>
        internal static void PrepareListChangeResults<TModel>(ChangeResult<TModel> changeResult, TModel propertyObject, string propertyName, int startIndex) where TModel : PropertyObject
        {
            if (!(propertyObject.GetProperty(propertyName) is IListProperty listProperty))
            {
                throw new NotSupportedException("Property must be of IListProperty.");
            }
            for (var i = startIndex; i < listProperty.Count; i++)
            {
                changeResult.BindingIdsToRemove.AddRange(
                    listProperty[i].EnumerateAllBoundProperties()
                        .Select(b => b.boundValue.BindingId)
                );
                changeResult.ResourcesToRemove.AddRange(
                    listProperty[i].EnumerateAllResourceProperties()
                        .Select(r => r.resourceValue)
                );
            }

            changeResult.ListChanges.Add(new ListChange(propertyObject.UniqueId, propertyName, startIndex));
        }

        /// <summary>
        /// Queues a BindingInfo for every bound property of the model. When removeExisting is set,
        /// the object's id is first added to ObjectIdsToRemoveBindings, so its old bindings are
        /// listed for removal alongside the new ones.
        /// </summary>
        internal static void PrepareBindingInfos(object model, ChangeResult results, bool removeExisting)
        {
            var propertyObject = model.Cast<PropertyObject>();
            if (removeExisting)
            {
                results.ObjectIdsToRemoveBindings.Add(propertyObject.UniqueId);
            }
            results.BindingsToCreate.AddRange(
                propertyObject.EnumerateAllBoundProperties().Select(
                    p => p.boundValue.CreateBindingInfo(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, propertyObject.FullName, p.property.FullName, propertyObject.ParentIds, results.Changes.ScreenUniqueId)
                )
            );
        }

        /// <summary>
        ///   Creates base binding info familiy.
        /// </summary>
        public static BindingInfo CreateBindingInfo(BindingValue bindingValue, PropertyObject model, string targetPropertyName, Guid? screenUniqueId = null)
        {
            if (bindingValue == null)
            {
                throw new ArgumentNullException(nameof(bindingValue));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (targetPropertyName == null)
            {
                throw new ArgumentNullException(nameof(targetPropertyName));
            }


            // FallbackValue is copied from the binding. Callers may overwrite it afterwards, as
            // PreparePatchesForBindingsCore does for plain values replaced by bindings.
            return new BindingInfo
            {
                TargetId = model.UniqueId,
                BindingText = bindingValue.BindingText,
                ConverterName = bindingValue.ConverterName,
                FallbackValue = bindingValue.FallbackValue,
                Mode = bindingValue.BindingMode,
                ObjectType = model.Type,
                SubType = model.SubType,
                TargetObjectFullName = model.FullName,
                TargetPropertyFullName = targetPropertyName,
                Type = bindingValue.BindingType,
                TargetParentIds = CombineScreenIdWithParentIds(screenUniqueId, model.ParentIds)
            };
        }

        /// <summary>
        /// Places the screen id ahead of the parent ids. Screen S with parents [P1, P2] gives [S,
        /// P1, P2], and null parents give [S]. Without a screen id, parentIds is returned as it is,
        /// even when it is null. ToList copies the list, so the model's own parent list is not
        /// changed by the Insert.
        /// </summary>
        private static IList<Guid> CombineScreenIdWithParentIds(Guid? screenUniqueId, IList<Guid> parentIds)
        {
            if (!screenUniqueId.HasValue)
            {
                return parentIds;
            }

            if (parentIds == null)
            {
                return new Guid[] { screenUniqueId.Value };
            }

            var result = parentIds.ToList();
            result.Insert(0, screenUniqueId.Value);
            return result;
        }
    }
}
