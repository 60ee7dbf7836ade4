/*
 * Applies a batch of patches to screen-design property objects and records the resulting changes,
 * bindings and models in one shared ChangeResult. ApplyPatchesAsync checks its arguments and then
 * works through the patches one at a time, loading each target object through the caller's
 * callback. For each patch, the custom handling for column and AlarmMode operations runs first and
 * rewrites the operation list. Rename and property changes are recorded next, then bindings are
 * prepared and the remaining operations applied. The last step renumbers DataSource values on
 * trend objects whose Channels list changed. The static helpers UpdateResourceValue and
 * PrepareBindingInfoFromObjects work separately on objects the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    internal class ScreenObjectPatcher
    {
        /// <summary>
        /// Used only to build the ChangeResult that collects the output of a whole batch.
        /// </summary>
        private readonly StoreInfo _storeInfo;
        /// <summary>
        /// Supplies column definitions for the AlarmMode handling and is passed to each
        /// ColumnsPropertyPatcher.
        /// </summary>
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        /// <summary>
        /// Consulted only when checking renames of objects that are not GraphicObject instances.
        /// </summary>
        private readonly IScreenDesignService _screenDesignService;

        public ScreenObjectPatcher(StoreInfo storeInfo, IPropertyDefinitionStore propertyDefinitionStore, IScreenDesignService screenDesignService)
        {
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _propertyDefinitionStore = propertyDefinitionStore ?? throw new ArgumentNullException(nameof(propertyDefinitionStore));
            _screenDesignService = screenDesignService ?? throw new ArgumentNullException(nameof(screenDesignService));
        }

        /// <summary>
        /// The null checks sit outside the async method, so a null patches or getObjectCallback
        /// throws from this call itself rather than being stored in the returned task.
        /// </summary>
        public Task<ChangeResult<PropertyObject>> ApplyPatchesAsync(ICollection<IPatch<PropertyObject>> patches, Guid? screenId, Func<Guid, Task<PropertyObject>> getObjectCallback, CancellationToken cancellationToken = default)
        {
            if (patches == null)
            {
                throw new ArgumentNullException(nameof(patches));
            }

            if (getObjectCallback == null)
            {
                throw new ArgumentNullException(nameof(getObjectCallback));
            }

            return ApplyPatchesCoreAsync(patches, screenId, getObjectCallback, cancellationToken);
        }

        private async Task<ChangeResult<PropertyObject>> ApplyPatchesCoreAsync(ICollection<IPatch<PropertyObject>> patches, Guid? screenId, Func<Guid, Task<PropertyObject>> getObjectCallback, CancellationToken cancellationToken)
        {
            // A single result accumulates models, changes and bindings from every patch in the
            // batch.
            var patchResults = new ChangeResult<PropertyObject>(_storeInfo, screenId);

            foreach (var patch in patches)
            {
                // Cancellation is checked only between patches, so a patch already started runs to
                // completion; on cancellation the partly filled result is not returned.
                cancellationToken.ThrowIfCancellationRequested();

                // Patches are awaited one after another, so several patches for the same object
                // apply in collection order.
                await ApplyPatchAsync(patch, screenId, getObjectCallback, patchResults).ConfigureAwait(false);
            }
            return patchResults;
        }

        private async Task ApplyPatchAsync(IPatch<PropertyObject> patch, Guid? screenId, Func<Guid, Task<PropertyObject>> getObjectCallback, ChangeResult<PropertyObject> patchResults)
        {
            // A missing object aborts the whole batch with an exception, and later patches are not
            // attempted.
            var graphicObject = await getObjectCallback(patch.ObjectId).ConfigureAwait(false);
            if (graphicObject == null)
            {
                throw Exceptions.InvalidOperation("Patch cannot be applied as no object with same Id is found");
            }

            // Keyed by UniqueId, so several patches for one object share a single entry.
            patchResults.Models[graphicObject.UniqueId] = graphicObject;

            // Must run before the loop below, because it removes the $Available… and AlarmMode
            // operations and appends a Sort.ColumnName replace. The recording loop and ApplyTo
            // therefore see only the rewritten list.
            ApplyCustomPatches(graphicObject, patch, screenId, patchResults);

            var handledList = new List<string>(patch.Operations.Count);
            var changedList = new List<string>();
            foreach (var item in patch.Operations)
            {
                // A Name operation is validated and recorded as an Update carrying the new name.
                // It is not added to handledList, but it stays in the operation list, so ApplyTo
                // still applies it.
                if (item.Path == "Name")
                {
                    ValidateRenamePatch(graphicObject, item.Value.ToString());
                    var changeInfo = CreateChangeInfo(graphicObject, screenId);
                    changeInfo.ObjectFullName = item.Value.ToString();
                    changeInfo.PropertyFullNames.Add("Name");
                    patchResults.Changes.Add(ChangeType.Update, changeInfo);
                    continue;
                }

                handledList.Add(item.Path);
                // A non-null property name marks a list operation; its name is kept for the
                // channel fix-up after ApplyTo, and list change results are prepared with the
                // parsed count.
                var (count, _, propertyName) = PatchHelper.ParseListPatch(item.Path);
                if (propertyName != null)
                {
                    changedList.Add(propertyName);
                    PatchHelper.PrepareListChangeResults(patchResults, graphicObject, propertyName, count);
                }
            }

            // Every other path in this patch is reported together in one PropertyDefinition change
            // for the object.
            if (handledList.Any())
            {
                var changedProperty = CreateChangeInfo(graphicObject, screenId);
                changedProperty.PropertyFullNames.AddRange(handledList);
                patchResults.Changes.Add(ChangeType.PropertyDefinition, changedProperty);
            }

            // Bindings are derived before ApplyTo, while the object still holds its pre-patch
            // values; the callback adds the screen id to the binding's parent ids.
            PatchHelper.PreparePatchesForBindings(graphicObject, patch, patchResults, (bindingValue, model, operation) => CreateBindingInfoCallBack(bindingValue, model, operation, screenId));
            // This touches every binding collected so far in the shared result, including those
            // from earlier patches, which were given the same screenId.
            patchResults.BindingsToCreate.ForEach(b => b.ScreenId = screenId);
            patch.ApplyTo(graphicObject);
            // Must follow ApplyTo, since the DataSource fix-up reads the already-updated lists.
            ApplyAdditionalListPatches(graphicObject, changedList, patchResults);
        }


        /// <summary>
        /// A HashSet merges the model's parents with the screen id, so a screen that is already a
        /// parent appears only once in TargetParentIds.
        /// </summary>
        private static BindingInfo CreateBindingInfoCallBack(BindingValue bindingValue, PropertyObject model, PatchOperation operation, Guid? screenId)
        {
            var parentIds = new HashSet<Guid>();
            if (model.ParentIds != null)
            {
                parentIds.AddRange(model.ParentIds);
            }
            if (screenId != null)
            {
                parentIds.Add((Guid)screenId);
            }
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
                       TargetPropertyFullName = operation.Path,
                       Type = bindingValue.BindingType,
                       TargetParentIds = parentIds.ToList(),
                       ScreenId = screenId
                   };
        }

        /// <summary>
        /// Only a Channels list on a TrendGraph or BlockTrend object triggers the DataSource
        /// fix-up. If Channels appears twice in changedLists, the second run finds every value
        /// already corrected and changes nothing.
        /// </summary>
        private static void ApplyAdditionalListPatches(PropertyObject propertyObject, IList<string> changedLists, ChangeResult<PropertyObject> changeResult)
        {
            if (changedLists.Count == 0)
            {
                return;
            }

            foreach (var listPropertyName in changedLists)
            {
                // Lists that are not Channels on a trend object are skipped, and the later list
                // names are still checked.
                if (!IsChannelsProperty(propertyObject, listPropertyName))
                {
                    continue;
                }

                UpdateChannelsDataSourceProperty(propertyObject, changeResult);
            }
        }

        /// <summary>
        /// DataScalesDivide items are renumbered 1, 2, 3… in list order. For example, values 1, 3,
        /// 3 become 1, 2, 3, and the second and third items each add a change entry. Items that
        /// already match are left alone and add no entry.
        /// </summary>
        private static void UpdateChannelsDataSourceProperty(PropertyObject propertyObject, ChangeResult<PropertyObject> changeResult)
        {
            if (propertyObject.GetProperty("DataScalesDivide") is IListProperty dataScalesDivideProp)
            {
                var itemNumber = 0;
                foreach (var property in dataScalesDivideProp.OfType<IStructProperty>())
                {
                    if (property.GetValueOrDefault<int>("DataSource") != ++itemNumber)
                    {
                        property.SetValue("DataSource", itemNumber);
                        changeResult.Changes.Add(ChangeType.PropertyDefinition, propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, propertyObject.FullName);
                    }
                }
            }

            // Without a DataScalesFull list, the Channels-based reset below is skipped.
            if (!(propertyObject.GetProperty("DataScalesFull") is IListProperty dataScalesFullProp))
            {
                return;
            }

            var channelsCount = propertyObject.GetProperty("Channels")?.Cast<IListProperty>().Count;
            // A missing Channels property leaves DataScalesFull untouched.
            if (channelsCount == null)
            {
                return;
            }

            foreach (var property in dataScalesFullProp.OfType<IStructProperty>())
            {
                // A DataSource beyond the channel count is reset to 0. With 3 channels, a value of
                // 4 becomes 0, while 3 is kept.
                if (property.GetValueOrDefault<int>("DataSource") > channelsCount)
                {
                    property.SetValue("DataSource", 0);
                    changeResult.Changes.Add(ChangeType.PropertyDefinition, propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, propertyObject.FullName);
                }
            }
        }

        /// <summary>
        /// Both checks use exact ordinal string equality.
        /// </summary>
        private static bool IsChannelsProperty(PropertyObject propertyObject, string listPropertyFullName)
        {
            return (propertyObject.SubType == "TrendGraph" || propertyObject.SubType == "BlockTrend") &&
                   listPropertyFullName == "Channels";
        }

        /// <summary>
        /// For graphic objects the new name is compared, case-sensitively, against every descendant
        /// of the root. The object itself is among them unless it is the root, so renaming a child
        /// to its current name is rejected. The root's own name is not compared.
        /// </summary>
        private void ValidateRenamePatch(PropertyObject propertyObject, string newName)
        {
            if (propertyObject is GraphicObject graphicObject)
            {
                var rootParent = GetRootParent(graphicObject);
                if (rootParent.Children.EnumerateHierarchy(e => e.Children).Any(p => newName.Equals(p.Name, StringComparison.Ordinal)))
                {
                    throw new InvalidNameException("Duplicate Name");
                }
            }
            else
            {
                // Uniqueness for non-graphic objects is decided by the service, per object type.
                if (_screenDesignService.IsNavigationObjectExist(propertyObject.Type, newName))
                {
                    throw new InvalidNameException("Duplicate Name");
                }
            }
        }


        /// <summary>
        /// Follows Parent links until one is null. An object without a parent is returned as its
        /// own root, and a null argument yields null.
        /// </summary>
        public static PropertyObject GetRootParent(GraphicObject graphicObject)
        {
            PropertyObject retVal = graphicObject;
            while (true)
            {
                var parent = retVal?.Parent;
                if (parent == null)
                {
                    return retVal;
                }

                retVal = parent;
            }
        }

        /// <summary>
        /// The index advances only when an operation is kept. After a removal, the next operation
        /// has shifted into position i, and Count is re-read on each pass.
        /// </summary>
        private void ApplyCustomPatches(PropertyObject propertyObject, IPatch<PropertyObject> patch, Guid? screenId, ChangeResult<PropertyObject> patchResults)
        {
            var i = 0;
            // Evaluated once; SetValue below changes only AlarmMode, not SubType.
            var isAlarmSummary = propertyObject.SubType == "AlarmSummary";
            while (i < patch.Operations.Count)
            {
                var operation = patch.Operations[i];
                if (operation.Path.StartsWith("$Available", StringComparison.Ordinal))
                {
                    var columnsProperty = new ColumnsPropertyPatcher(_propertyDefinitionStore);
                    columnsProperty.ApplySelectedColumnsPatch(propertyObject, operation, screenId, patchResults);
                    patch.RemoveOperationAt(i);
                }
                else if (isAlarmSummary && operation.Path.Equals("AlarmMode", StringComparison.Ordinal))
                {
                    // AlarmMode is set directly and its operation removed, so ApplyTo does not set
                    // it a second time.
                    propertyObject.SetValue("AlarmMode", operation.Value);
                    var changeInfo = CreateChangeInfo(propertyObject, screenId);
                    changeInfo.PropertyFullNames.Add(operation.Path);
                    patchResults.Changes.Add(ChangeType.PropertyDefinition, changeInfo);

                    var columnsProperty = new ColumnsPropertyPatcher(_propertyDefinitionStore);
                    var availableColumnPatch = CreateAvailableColumnsPatch(propertyObject, operation.Value);
                    columnsProperty.ApplySelectedColumnsPatch(propertyObject, availableColumnPatch, screenId, patchResults);
                    patch.RemoveOperationAt(i);

                    // The appended Sort.ColumnName operation matches neither branch, so the loop
                    // steps past it and ApplyTo applies it.
                    var sortColumnPatch = CreateSortColumnPatchOperation(propertyObject, operation.Value);
                    patch.AddOperation(sortColumnPatch);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Mode 1 selects ColumnsActive, mode 2 ColumnsHistorical, and any other integer selects
        /// Columns. If no column in that list has a Name default equal to the current sort column,
        /// the sort is cleared to an empty string. An empty column list also clears it, because All
        /// is true on no items.
        /// </summary>
        private PatchOperation CreateSortColumnPatchOperation(PropertyObject propertyObject, object operationValue)
        {
            var listName = (int)operationValue switch
            {
                1 => "ColumnsActive",
                2 => "ColumnsHistorical",
                _ => "Columns"
            };
            propertyObject.TryGetValue("Sort.ColumnName", out string sortValue);
            if (_propertyDefinitionStore.GetPropertyDefinition(propertyObject.Type, propertyObject.SubType, listName).Children.All(x => x.Children["Name"].DefaultValue?.ToString() != sortValue))
            {
                sortValue = string.Empty;
            }

            return new PatchOperation(PatchOperationType.Replace, "Sort.ColumnName", sortValue);
        }

        /// <summary>
        /// Mode 1, for example, reads the default of "$AvailableColumnsActive" and replays it as a
        /// "$AvailableColumns" replace. A missing definition throws instead of producing an empty
        /// patch.
        /// </summary>
        private PatchOperation CreateAvailableColumnsPatch(PropertyObject propertyObject, object operationValue)
        {
            var listName = (int)operationValue switch
            {
                1 => "ColumnsActive",
                2 => "ColumnsHistorical",
                _ => "Columns"
            };
            var definitionName = "$Available" + listName;
            var definition = _propertyDefinitionStore.GetPropertyDefinition(propertyObject.Type, propertyObject.SubType, definitionName);
            if (definition == null)
            {
                throw new PropertyDefinitionNotFoundException(propertyObject.Type, propertyObject.SubType, definitionName);
            }

            return new PatchOperation(PatchOperationType.Replace, "$AvailableColumns", definition.DefaultValue?.ToString());
        }

        /// <summary>
        /// Only graphic objects carry the screen id; other object types get a null ScreenId.
        /// </summary>
        private static ChangeInfo CreateChangeInfo(PropertyObject propertyObject, Guid? screenId)
        {
            return new ChangeInfo(
                propertyObject.Type,
                propertyObject.SubType,
                propertyObject.UniqueId,
                propertyObject.Name,
                propertyObject.Type == ObjectType.GraphicObject ? screenId : default);
        }


        /// <summary>
        /// NavigationSwitch objects are skipped entirely, and Update or PropertyDefinition changes
        /// do nothing. On Add, resources are created and registered; any other change type removes
        /// the object's ResourceValue resources.
        /// </summary>
        internal static void UpdateResourceValue(IResourceProviderService resourceProviderService, ChangeType changeType, PropertyObject graphicObject)
        {
            if (graphicObject.SubType == "NavigationSwitch")
            {
                return;
            }

            switch (changeType)
            {
                case ChangeType.Add:
                    // Runs before the property walk, so a ClipArt path converted here is
                    // registered by AddResource below in the same call.
                    CreateResourceOnAdd(graphicObject);
                    break;
                case ChangeType.Update:
                case ChangeType.PropertyDefinition:
                    return;
            }

            graphicObject.EnumerateLeafProperties().OfType<ISingleValueProperty>().ForEach(
                (property =>
                {
                    // Properties still at their default value are never registered or removed.
                    if (property.IsDefault())
                    {
                        return;
                    }

                    object value = property.GetValue();
                    if (!(value is ResourceValue resourceValue))
                    {
                        // A file map is handled only on Add, where it is replaced by whatever
                        // AddFile returns; on other change types it is left as is.
                        if (!(value is ResourceFileNameMap fileMap))
                        {
                            return;
                        }

                        if (changeType == ChangeType.Add)
                        {
                            property.SetValue(resourceProviderService.AddFile(fileMap.ActualFilePath, fileMap.UserFilePath));
                        }

                        return;
                    }

                    if (changeType == ChangeType.Add)
                    {
                        resourceProviderService.AddResource(resourceValue);
                    }
                    else
                    {
                        resourceProviderService.RemoveResource(resourceValue);
                    }
                })
            );
        }

        /// <summary>
        /// Only ClipArt graphic objects whose ImagePath is a plain, non-empty value are converted
        /// to a local ResourceValue. Values that are already resources or file maps are left
        /// unchanged.
        /// </summary>
        private static void CreateResourceOnAdd(PropertyObject graphicObject)
        {
            if (graphicObject.Type != ObjectType.GraphicObject)
            {
                return;
            }

            if (graphicObject.SubType != "ClipArt")
            {
                return;
            }

            var value = graphicObject.GetValue("ImagePath");
            if (value is ResourceValue || value is ResourceFileNameMap)
            {
                return;
            }

            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return;
            }

            graphicObject.SetValue("ImagePath", new ResourceValue(PrimitiveValueConverter.ConvertToString(value), null, ResourceType.Local));
        }

        /// <summary>
        /// For each model, every non-default bound property yields a binding to recreate, and the
        /// model's id is queued so its existing bindings can be removed.
        /// </summary>
        internal static (IList<BindingInfo> bindingsToUpdate, RemoveBindingArgs bindingsToRemove) PrepareBindingInfoFromObjects(ICollection<PropertyObject> models, Guid? screenId)
        {
            var listToCreate = new List<BindingInfo>();
            var listToDelete = new List<Guid>();

            foreach (var po in models)
            {
                listToDelete.Add(po.UniqueId);
                listToCreate.AddRange(
                    po.EnumerateAllBoundProperties()
                      .Where(p => !p.property.IsDefault())
                      .Select(p =>
                      {
                          BindingInfo bindingInfo = p.boundValue.CreateBindingInfo(po.Type, po.SubType, po.UniqueId, po.FullName, p.property.FullName, po.ParentIds, screenId);
                          // Overwritten after creation with the short Name rather than FullName.
                          bindingInfo.TargetObjectFullName = po.Name;
                          return bindingInfo;
                      })
                );
            }

            // An empty models collection yields null removal args and an empty list of bindings to
            // create.
            var removeBindingArgs = listToDelete.Count > 0 ? new RemoveBindingArgs(null, listToDelete) : null;
            return (listToCreate, removeBindingArgs);
        }
    }
}
