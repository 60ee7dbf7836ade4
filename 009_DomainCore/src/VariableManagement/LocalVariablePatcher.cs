#pragma warning disable CS1591
namespace Domain.Core.VariableManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Bellero.Shared.Extensions;
    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using static Bellero.Shared.Exceptions;

    /// <summary>
    /// Checks and applies patches to one screen's local variables. An array variable is a parent
    /// whose Children are generated elements. Every add, remove, rename and value change is
    /// recorded in the result so clients can follow it.
    /// </summary>
    internal class LocalVariablePatcher
    {
        private readonly Guid _screenId;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        private readonly IApplicationLimits _applicationLimits;
        /// <summary>
        /// A parent that is or becomes an array may only change its shape, name and comments.
        /// Value-related properties live on the elements.
        /// </summary>
        private static readonly HashSet<string> AllowedPatchesArrayVariable = new HashSet<string>(StringComparer.Ordinal)
            {
                "Name",
                "DataType",
                "IsArray",
                "Dimension",
                "Comments"
            };

        private static readonly HashSet<string> AllowedPatchesForNonArrayVariable = new HashSet<string>(StringComparer.Ordinal)
            {
                "Name",
                "DataType",
                "IsArray",
                "Dimension",
                "InitialValue",
                "InputRange",
                "Min",
                "Max",
                "Value",
                "Comments",
                "EnableVariableLength",
                "Size",
            };

        /// <summary>
        /// Elements cannot be renamed, retyped or reshaped. Those properties always follow the
        /// parent.
        /// </summary>
        private static readonly HashSet<string> AllowedPatchesForChildren = new HashSet<string>(StringComparer.Ordinal)
            {
                "InitialValue",
                "InputRange",
                "Min",
                "Max",
                "Value",
                "Comments",
                "EnableVariableLength",
                "Size",
            };

        /// <summary>
        /// Used whenever an array has no dimension, so an array with an empty dimension still gets
        /// elements.
        /// </summary>
        private const string DefaultDimension = "3";

        public LocalVariablePatcher(Guid screenId,
                                    IPropertyObjectFactory propertyObjectFactory,
                                    IApplicationLimits applicationLimits)
        {
            _screenId = screenId;
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
            _applicationLimits = applicationLimits ?? throw new ArgumentNullException(nameof(applicationLimits));
        }

        // used for add variable with change array using 'changes' key
        internal void PrepareParentAndChildrenWithChangesForAdd(LocalVariable parent, AddOperationOption operationOption, ChangeResult<LocalVariable> results)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            if (parent == null)
            {
                throw ArgumentNull(nameof(parent));
            }

            // Non-array variable
            if (!parent.IsArray)
            {
                // A non-array variable carries its own initial value and keeps no elements.
                UpdateInitialValues(parent);
                parent.Children.Clear();
                return;
            }

            // An array parent holds no initial value. Its elements do.
            parent.InitialValue = null;
            parent.Size = GetParentSize(parent);
            var dimension = parent.Dimension;
            if (string.IsNullOrEmpty(dimension))
            {
                dimension = DefaultDimension;
            }

            // A user-defined limit set replaces the default set entirely. The per-screen count
            // also caps how many element names are enumerated.
            var maxNumberOfItemsAllowed = (_applicationLimits.UserDefinedLimits ?? _applicationLimits.DefaultLimits).LocalVariablesPerScreen;
            var expectedNames = VariableHelper.EnumerateElementNames(parent.Name, dimension, maxNumberOfItemsAllowed);
            var propertyObjects = parent.Children.ToList();
            parent.Children.Clear();

            // Now parent.Children is empty, add items with proper expected name
            // First use existing items and preserve Array(0) to let client see "element change" in lieu of create/delete pair
            // After using existing items, if more children need to be added, create and add to 'result.ChangedPropertyObjects'
            var index = 0;
            parent.Children.EnsureCapacity(expectedNames.Count);
            foreach (var expectedName in expectedNames)
            {
                // Existing children are reused by position, and only the surplus names get new
                // objects. When there are fewer names than children, the extra children are
                // dropped without a Removed change.
                var child = (index < propertyObjects.Count) ? propertyObjects[index] : _propertyObjectFactory.CreatePropertyObject<LocalVariable>(ObjectType.LocalVariable, null, expectedName, null);

                // Use newly created guid when new complex object comes with children containing guid.Empty
                // or Refresh operation asks new guid to all new complex/children
                if (child.UniqueId == Guid.Empty ||
                    operationOption == AddOperationOption.WithNewUniqueId)
                {
                    child.UniqueId = Guid.NewGuid();
                }

                // Set required properties
                child.DataType = parent.DataType;
                child.ParentId = parent.UniqueId;
                child.Name = expectedName;
                // Order follows the enumeration position, so it always runs 0..n-1 with no gaps.
                child.Order = index++;
                UpdateInitialValues(child);

                parent.Children.Add(child);

                // The child is already attached to the parent here, so binding infos see its final
                // name and parent.
                PatchHelper.PrepareBindingInfos(child, results, false);

                // Add child to result
                // IndexInCollection is left empty, client should handle initial values of 'Variables.Children' and 'LocalVariables.Children'
                results.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(child, _screenId));
            }
        }

        /// <summary>
        /// Rejects a patch batch before anything is applied. Each object may appear once, must
        /// exist, and may only change allowed properties. The batch must not push the screen over
        /// its variable limit.
        /// </summary>
        public void ValidatePatches(PatchEntityInfo<LocalVariableEntity, LocalVariable> existingEntityInfo, ICollection<IPatch<LocalVariable>> patches)
        {
            var processPatchIds = new HashSet<Guid>();
            var newChildrenToCreate = 0;
            foreach (var patch in patches)
            {
                if (!processPatchIds.Add(patch.ObjectId))
                {
                    throw NotSupported("Multiple patch for same object is not supported.");
                }

                // Verify patch not for non-existing property objects
                var varModel = existingEntityInfo.Models.GetValueOrDefault(patch.ObjectId);
                if (varModel == null)
                {
                    throw new ObjectNotFoundException(patch.ObjectId, ObjectType.LocalVariable);
                }

                // Estimate number of items to add and remove for parent
                var elementCount = varModel.Model.Children.Count == 0 ? 1 : varModel.Model.Children.Count;
                var info = ValidateOperationsAndGetArrayInfo(patch, varModel.Model, existingEntityInfo);
                var isArray = info.isArray;
                var dimension = info.dimension;
                if (!isArray)
                {
                    // could be an element in an existing LocalVariable
                    newChildrenToCreate -= varModel.Model.Children.Count;
                    continue;
                }

                if (dimension == null)
                {
                    // parent is already an array type or will be array and parent will not provide dimension. Let use default value
                    dimension = DefaultDimension;
                }

                var elementsToCreate = VariableHelper.GetArrayElementCount(dimension);
                newChildrenToCreate += (elementsToCreate - elementCount);
            }

            // A net decrease or no change skips the limit check completely.
            if (newChildrenToCreate > 0)
            {
                ThrowIfExceedsTheLimit(newChildrenToCreate, existingEntityInfo.ExistingCount);
            }
        }

        private void ThrowIfExceedsTheLimit(long newItemsToAdd, int existingCount)
        {
            var maxNumberOfLocalVariablesAllowed = (_applicationLimits.UserDefinedLimits ?? _applicationLimits.DefaultLimits).LocalVariablesPerScreen;
            // existingCount is an int and newItemsToAdd is a long, so the sum is computed as a
            // long and cannot overflow.
            if (existingCount + newItemsToAdd > maxNumberOfLocalVariablesAllowed)
            {
                throw new ApplicationLimitExceededException("LOCAL_VARIABLES_PER_SCREEN", maxNumberOfLocalVariablesAllowed);
            }
        }

        /// <summary>
        /// Returns the array state and dimension the variable will have after the patch. A missing
        /// Dimension operation falls back to the model's current dimension, which may be null.
        /// </summary>
        private static (bool isArray, string? dimension) ValidateOperationsAndGetArrayInfo(
            IPatch<LocalVariable> patch,
            LocalVariable model,
            PatchEntityInfo<LocalVariableEntity, LocalVariable> existingEntityInfo)
        {
            // We need to check 'IsArray' patch first to determine applicable patch properties
            var arrayPatch = patch.Operations.FirstOrDefault(op => op.Path == "IsArray");
            // The IsArray value is a plain cast, so a patch value that is not a bool throws
            // InvalidCastException.
            var isArray = arrayPatch == null ? model.IsArray : (bool)arrayPatch.Value;
            bool hasArrayChange = false;
            bool hasNameChange = false;
            string? dimension = null;

            // A variable with no ParentId is a parent. Anything else is an array element.
            var isParent = !model.ParentId.HasValue;
            foreach (var operation in patch.Operations)
            {
                if (!IsApplicable(operation.Path, isParent, isArray))
                {
                    throw NotSupported("Changes not supported for array parent/element.");
                }

                switch (operation.Path)
                {
                    case "Name":
                        hasNameChange = true;
                        var newName = operation.Value as string;
                        ValidateNamePatch(newName, existingEntityInfo);
                        break;
                    case "IsArray":
                        hasArrayChange = true;
                        break;
                    case "Dimension":
                        hasArrayChange = true;
                        dimension = operation.Value as string;
                        break;
                }
            }

            // Renaming regenerates element names, and array changes regenerate the elements
            // themselves. Both are refused in the same patch so the two paths never overlap.
            if (hasArrayChange && hasNameChange)
            {
                throw NotSupported("Single patch request does not support both rename and array change.");
            }

            return (isArray, dimension ?? model.Dimension);
        }

        private static bool IsApplicable(string property, bool isParent, bool isArray)
        {
            HashSet<string> expectedAllowedPatches;
            if (isParent)
            {
                expectedAllowedPatches = isArray ? AllowedPatchesArrayVariable : AllowedPatchesForNonArrayVariable;
            }
            else
            {
                // Child item is always updated
                expectedAllowedPatches = AllowedPatchesForChildren;
            }

            return expectedAllowedPatches.Contains(property);
        }

        private static void ValidateNamePatch(string? name, PatchEntityInfo<LocalVariableEntity, LocalVariable> existingEntityInfo)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw NotSupported("Empty name not supported.");
            }

            // The name is checked against every existing name, including the variable's own
            // current name.
            if (existingEntityInfo.ExistingNames.Contains(name))
            {
                throw new InvalidNameException($"Another object with name '{name}' already exists for Type '{nameof(ObjectType.LocalVariable)}'.");
            }
        }

        /// <summary>
        /// Old values are captured before the patch is applied, so the follow-up work can see what
        /// actually changed.
        /// </summary>
        internal void ApplyPatches(LocalVariable variable, IPatch patch, LocalVariablePatchResult patchResult)
        {
            var oldIsArray = variable.IsArray;
            var oldDimension = variable.Dimension;
            var oldName = variable.Name;
            var oldDataType = variable.DataType;
            var oldValue = variable.Value;

            patch.ApplyTo(variable);

            if (variable.ParentId == null)
            {
                // This is parent variable
                var isArrayOrDimensionChanged = oldIsArray != variable.IsArray || oldDimension != variable.Dimension;
                var isNameChanged = oldName != variable.Name;
                // An array or dimension change rebuilds the elements with the parent's data type.
                // Because of that, the separate data type propagation is skipped in this case.
                if (isArrayOrDimensionChanged)
                {
                    // Array is also changed or array changed to non-array or vice versa
                    ApplyArrayAndDimension(variable, patchResult);
                }
                else if (variable.DataType != oldDataType)
                {
                    ApplyDataTypeToChildren(variable, patchResult);
                }

                // This runs after any rebuild, so element names are regenerated from the new
                // parent name.
                if (isNameChanged)
                {
                    ApplyNameChangesToChildren(variable, patchResult);
                }
            }

            var changeForParent = ChangeInfo.FromPropertyObject(variable, _screenId);
            foreach (var pathOperation in patch.Operations)
            {
                if (pathOperation.Path == "Name")
                {
                    // Since output is a flat structure, notify parent's name change as changed 'FullName'
                    var changeInfo = ChangeInfo.FromPropertyObject(variable, _screenId);
                    changeInfo.PropertyFullNames.Add("Name");
                    patchResult.Changes.Add(ChangeType.Renamed, changeInfo);
                }
                else if (pathOperation.Path == "Value")
                {
                    // Take special care of value
                    ApplyValuePatch(variable, oldValue, pathOperation.Value, patchResult);
                }
                else
                {
                    // Collect all patch items and changes
                    changeForParent.PropertyFullNames.Add(pathOperation.Path);
                }
            }

            // All plain property changes are reported as one ValueChanged entry per variable.
            if (changeForParent.PropertyFullNames.Count > 0)
            {
                patchResult.Changes.Add(ChangeType.ValueChanged, changeForParent);
            }
        }

        private void ApplyValuePatch(LocalVariable variable, object? oldValue, object? newValue, LocalVariablePatchResult patchResult)
        {
            // Prepare to add 'Value' binding
            if (newValue is BindingValue bindingValue)
            {
                var bindingInfo = PatchHelper.CreateBindingInfo(bindingValue, variable, nameof(variable.Value), _screenId);
                bindingInfo.ScreenId = _screenId;
                patchResult.BindingsToCreate.Add(bindingInfo);
                return;
            }

            // Clearing the value only drops an existing binding. Any value that is neither a
            // binding nor empty is rejected.
            if (PrimitiveValueConverter.IsEmpty(newValue))
            {
                // We don't want to add any "NameChange" changes to result when old value is null and new value is set to null

                if (oldValue is BindingValue oldBindingValue)
                {
                    // Since variable has existing binding and since variable with no binding can never become bindable, it is safe to remove the binding only
                    patchResult.BindingIdsToRemove.Add(oldBindingValue.BindingId);
                }

                return;
            }

            throw InvalidOperation("Wrong input for Variable value");
        }

        internal void ApplyArrayAndDimension(LocalVariable parent, LocalVariablePatchResult patchResult)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (patchResult == null)
            {
                throw new ArgumentNullException(nameof(patchResult));
            }

            if (!parent.IsArray)
            {
                // Don't assume there should be a Children collection available, a connector may produce this patch in the same transaction
                ChangeToNonArrayVariableAndPrepareChanges(parent, patchResult);
            }
            else
            {
                // Either dimension changed or Non array converted to array
                // Now, a new array should be created with dimension and all existing child/element should be deleted
                PrepareArrayElements(parent, patchResult);
            }
        }

        private void ChangeToNonArrayVariableAndPrepareChanges(LocalVariable parent, LocalVariablePatchResult patchResult)
        {
            // An empty dimension marks the variable as non-array for later checks.
            parent.Dimension = string.Empty;
            UpdateInitialValues(parent);

            // Either no 'Children' in memory or Children collection is dummy created and empty then safely return
            if (parent.Children.Count == 0)
            {
                return;
            }

            // First child can be used where, if it exists, value binding can be preserved
            // Other array elements should be removed
            CopyValues(parent.Children[0], parent, patchResult, false);
            patchResult.ChildrenIdsToDelete.EnsureCapacity(parent.Children.Count);
            foreach (var child in parent.Children)
            {
                patchResult.ChildrenIdsToDelete.Add(child.UniqueId);
                patchResult.Changes.Add(ChangeType.Removed, ChangeInfo.FromPropertyObject(child, _screenId));
            }

            parent.Children.Clear();
        }

        private void PrepareArrayElements(LocalVariable parent, LocalVariablePatchResult patchResult)
        {
            // The default dimension is written back to the parent, so the stored variable matches
            // its generated elements.
            var dimension = parent.Dimension;
            if (string.IsNullOrEmpty(dimension))
            {
                dimension = DefaultDimension;
                parent.Dimension = dimension;
            }

            var maxNumberOfItemsAllowed = (_applicationLimits.UserDefinedLimits ?? _applicationLimits.DefaultLimits).LocalVariablesPerScreen;
            var expectedNames = VariableHelper.EnumerateElementNames(parent.Name, dimension, maxNumberOfItemsAllowed);

            // Existing items - File may arrive with all array elements.
            var existingItems = parent.Children.ToDictionary(c => c.Name);

            // Might need to copy values from existing or new item
            var template = parent.Children.LastOrDefault() ?? parent;

            // Prepare parent and children before ApplyPatches is called where array and dimension are applied.
            // At this point, the entity should be ready to have all changes for update.
            // Parent should preserve binding, children should be removed.
            var index = 0;
            parent.Children.Clear();
            parent.Children.EnsureCapacity(expectedNames.Count);
            foreach (var expectedName in expectedNames)
            {
                bool children_ElementCreated = false;

                // Use existing unless 'Order' changes
                if (existingItems.TryGetValue(expectedName, out var child))
                {
                    // Existing, reuse or create/remove pair?
                    // File may arrive with all array elements.
                    existingItems.Remove(expectedName);

                    // An element whose position changes gets a new id, and a Removed change is
                    // reported for the old id. Clients therefore see a delete followed by an add,
                    // not an in-place move.
                    if (child.Order != index)
                    {
                        // Order has been changed, guid should NOT match. Change guid and copy values
                        patchResult.ChildrenIdsToDelete.Add(child.UniqueId);
                        patchResult.Changes.Add(ChangeType.Removed, ChangeInfo.FromPropertyObject(child, _screenId));

                        child.UniqueId = Guid.NewGuid();
                        // While unmatched old elements remain, the template binding is not copied.
                        // Any existing binding on the target is dropped instead.
                        CopyValues(template, child, patchResult, existingItems.Count != 0);
                        // New guid is a new Child, will be added as new key
                    }
                    else
                    {
                        // Existing guid, same 'Order'
                        children_ElementCreated = true;
                    }
                }
                else
                {
                    // New element
                    child = _propertyObjectFactory.CreatePropertyObject<LocalVariable>(ObjectType.LocalVariable, null, expectedName, null);
                    child.UniqueId = Guid.NewGuid(); // Must not be an empty guid
                    child.ParentId = parent.UniqueId;
                    CopyValues(template, child, patchResult, existingItems.Count != 0);
                    // File may arrive with all array elements. Both value and child's guid from file will be copied.
                }

                // NOTE: Updated if child element matches, new guid otherwise. Both cases set required properties.
                child.DataType = parent.DataType;
                child.Name = expectedName;
                child.Order = index++;
                UpdateInitialValues(child);

                parent.Children.Add(child);

                // Element matches but some other property could have been changed or not?
                // Prepare diff and set as update
                if (children_ElementCreated)
                {
                    // Update and narrow down element changes
                    patchResult.Changes.Add(ChangeType.ValueChanged, ChangeInfo.FromPropertyObject(child, _screenId));

                    patchResult.ChildrenToUpdate.Add(child);
                }
                else
                {
                    patchResult.Changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(child, _screenId));

                    patchResult.ChildrenToAdd.Add(child);
                }
            }

            // Remaining...
            foreach (var child in existingItems.Values)
            {
                // Extra, no more used
                patchResult.ChildrenIdsToDelete.Add(child.UniqueId);
                patchResult.Changes.Add(ChangeType.Removed, ChangeInfo.FromPropertyObject(child, _screenId));
            }

            // Parent
            ApplyParentProperties(parent, patchResult);
        }

        private static void ApplyParentProperties(LocalVariable parent, LocalVariablePatchResult patchResult)
        {
            // An array parent cannot hold a binding, so any value binding it had is scheduled for
            // removal.
            if (parent.Value is BindingValue bindingValue)
            {
                // Now it is an array variable, there could not be any binding present
                patchResult.BindingIdsToRemove.Add(bindingValue.BindingId);
            }

            parent.InitialValue = null;
            parent.Min = parent.Max = parent.Value = null;
            parent.Size = GetParentSize(parent);
            parent.EnableVariableLength = false;
            parent.InputRange = false;
            parent.Value = null;
        }

        private static void CopyValues(LocalVariable source, LocalVariable target, LocalVariablePatchResult patchResult, bool ignoreValueBinding)
        {
            // A bound source gives the target a new binding for the target's own id. This takes
            // priority over clearing the target's existing binding.
            if (!ignoreValueBinding && source.Value is BindingValue bindingValue)
            {
                // Source is bind, make a copy for Target.Value
                patchResult.BindingsToCreate.Add(CreateBindingInfo(bindingValue, target, patchResult.ScreenUniqueId));
            }
            else if (target.Value is BindingValue old)
            {
                // Target is bind, remove its binding
                // Target.Value - Due to previous patch, change to dimension and array can potentially make this variable to non-array
                target.Value = null;
                patchResult.BindingIdsToRemove.Add(old.BindingId);
            }

            // Copy all other properties from source to target
            target.EnableVariableLength = source.EnableVariableLength;
            target.InitialValue = source.InitialValue;
            target.InputRange = source.InputRange;
            target.Min = source.Min;
            target.Max = source.Max;
            target.Size = source.Size;
        }

        private static BindingInfo CreateBindingInfo(BindingValue bindingValue, LocalVariable variable, Guid screenUniqueId)
        {
            return new BindingInfo
            {
                TargetId = variable.UniqueId,
                BindingText = bindingValue.BindingText,
                ConverterName = bindingValue.ConverterName,
                FallbackValue = bindingValue.FallbackValue,
                Mode = bindingValue.BindingMode,
                ObjectType = variable.Type,
                SubType = variable.SubType,
                ScreenId = screenUniqueId,
                TargetObjectFullName = variable.Name,
                TargetPropertyFullName = nameof(LocalVariable.Value),
                Type = bindingValue.BindingType,
                TargetParentIds = !variable.ParentId.HasValue
                                    ? new[] { screenUniqueId }
                                    : new[] { screenUniqueId, variable.ParentId.Value },
            };
        }

        private void ApplyNameChangesToChildren(LocalVariable variable, LocalVariablePatchResult patchResult)
        {
            // The names are assigned by position. This assumes Children is ordered and that the
            // count matches the enumeration, otherwise the indexer throws.
            if (variable.Children.Count == 0 || !variable.IsArray)
            {
                return;
            }

            var maxNumberOfItemsAllowed = (_applicationLimits.UserDefinedLimits ?? _applicationLimits.DefaultLimits).LocalVariablesPerScreen;
            var expectedNames = VariableHelper.EnumerateElementNames(variable.Name, variable.Dimension, maxNumberOfItemsAllowed);
            var index = 0;
            foreach (var name in expectedNames)
            {
                var child = variable.Children[index++];
                child.Name = name;
                patchResult.ChildrenToUpdate.Add(child);
                patchResult.Changes.Add(ChangeType.Renamed, new ChangeInfo(ObjectType.LocalVariable, null, child.UniqueId, child.Name, variable.UniqueId).WithScreen(_screenId));
            }
        }

        private void ApplyDataTypeToChildren(LocalVariable variable, LocalVariablePatchResult patchResult)
        {
            var dateType = variable.DataType;
            foreach (var child in variable.Children)
            {
                child.DataType = dateType;
                patchResult.ChildrenToUpdate.Add(child);
                patchResult.Changes.Add(ChangeType.ValueChanged, new ChangeInfo(child.Type, child.SubType, child.UniqueId, child.FullName, variable.UniqueId).WithScreen(_screenId));
            }
        }

        /// <summary>
        /// Only string arrays keep a size on the parent. Every other data type gets 0.
        /// </summary>
        private static int? GetParentSize(LocalVariable parent)
        {
            return parent.DataType == Common.PrimitiveValueConverter.ConvertToString(VariableTypes.String)
                       ? parent.Size
                       : 0;
        }

        private static void UpdateInitialValues(LocalVariable variable)
        {
            // The following lines update data before adding in the DB.
            if (PrimitiveValueConverter.IsEmpty(variable.InitialValue))
            {
                variable.InitialValue = VariableHelper.GetDefaultInitialValue(variable.DataType);
            }

            // String variable gets a default size when none is set.
            if (variable.DataType == VariableTypes.String.ToString())
            {
                if (variable.Size == null)
                {
                    variable.Size = 32;
                }
            }
        }
    }
}
