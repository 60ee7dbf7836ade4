/*
 * Reshapes a Variable and its tree of child variables so that it matches either a VariableType
 * definition or a set of patch operations. Every add, modify, rename and delete, and every binding
 * to create or remove, is recorded into an IVariableChangeResult; the variables themselves are
 * only mutated in memory. For a type change, the top-level properties are updated first. Next, the
 * expected child tree is computed as UdtChild nodes under a count limit. The existing children are
 * then reconciled against that tree by reusing, creating or deleting them. Finally, Source and
 * ScanRate bindings and device addresses are pushed down to the descendants. ApplyPatch runs
 * operations in the order given but holds IsArray and Dimension back to the end. The static
 * _maxArrayCount is set by the constructor and read by the static child-expansion code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Every method changes the Variable objects it is given directly. Side effects that belong
    /// elsewhere are only queued in the change result: new variables, deleted ids, and bindings to
    /// create or remove.
    /// </summary>
    internal class VariablePatcher
    {
        /// <summary>
        /// Dimension given to an array variable whose Dimension is empty, both when array elements
        /// are rebuilt by a patch and when an array variable is added.
        /// </summary>
        private const string DefaultDimension = "3";
        private readonly IServiceDependencies _serviceDependencies;
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        /// <summary>
        /// Static, so it holds the MaxArrayElements of the most recently constructed instance and
        /// is shared by the static GetChildrenInfo path; before any instance exists it is zero.
        /// </summary>
        private static int _maxArrayCount;
        public VariablePatcher(IServiceDependencies serviceDependencies, IPropertyObjectFactory propertyObjectFactory)
        {
            _serviceDependencies = serviceDependencies;
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
            // serviceDependencies is not null-checked, so a null value fails here on the Limits
            // access.
            _maxArrayCount = _serviceDependencies.Limits.MaxArrayElements;
        }
        /// <summary>
        /// Entry point for a full type change. Children are matched to the new structure by name
        /// (isRename false), so a child whose name still fits keeps its identity and bindings.
        /// </summary>
        internal void UpdateVariablesOnVariableTypeChange(Variable model, VariableType variableType, IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableChangeResult)
        {
            // The root is queued for update up front because the core always records a Modify for
            // it, at least for DataType.
            variableChangeResult.VariablesToUpdate[model.UniqueId] = model;
            UpdateVariablesOnVariableTypeChangeCore(model, variableType, false, existingVariableTypeAndDriverInfo, variableChangeResult);
        }
        /// <summary>
        /// Same as the type-change entry, except that isRename makes UpdateUdtChildElements pair
        /// existing children with the new structure by position instead of by name.
        /// </summary>
        internal void UpdateVariablesOnVariableTypePatch(Variable model, VariableType variableType, bool isRename, IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableChangeResult)
        {
            variableChangeResult.VariablesToUpdate[model.UniqueId] = model;
            UpdateVariablesOnVariableTypeChangeCore(model, variableType, isRename, existingVariableTypeAndDriverInfo, variableChangeResult);
        }
        /// <summary>
        /// Order matters: properties come first. The child tree is built from the current
        /// model.Name. Reconciliation must finish before PostUpdateArrayElements walks the rebuilt
        /// children to push bindings and addresses.
        /// </summary>
        private void UpdateVariablesOnVariableTypeChangeCore(Variable model, VariableType variableType, bool isRename, IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableChangeResult)
        {
            UpdateVariablePropertiesFromVariableType(model, variableType, variableChangeResult);
            // If the expanded type exceeds the variable limit, ApplicationLimitExceededException
            // is thrown here, after the model's own properties have already been overwritten in
            // the previous step.
            var childrenInfo = GetChildrenInfo(model.Name, variableType, existingVariableTypeAndDriverInfo.AllExistingVariableTypes, VariableHelper.GetVariableMaxLimit(_serviceDependencies.Limits));
            // Order numbering starts at 0 and the root's own id becomes the root parent id of
            // every descendant.
            UpdateUdtChildElements(model.UniqueId, model, childrenInfo, 0, isRename, variableChangeResult);
            PostUpdateArrayElements(model, existingVariableTypeAndDriverInfo, variableChangeResult);
        }
        /// <summary>
        /// DataType is always reported as changed; Dimension, IsArray and IsSymbolVariable are
        /// reported only when they actually differ.
        /// </summary>
        private static void UpdateVariablePropertiesFromVariableType(Variable model, VariableType variableType, IVariableChangeResult variableChangeResult)
        {
            // Capacity 4 matches the most property names this method can add.
            var propertyChanged = new List<string>(4) { nameof(Variable.DataType) };
            model.DataType = variableType.FullName;
            if (model.Dimension != variableType.Dimension)
            {
                model.Dimension = variableType.Dimension;
                propertyChanged.Add(nameof(Variable.Dimension));
            }
            if (model.IsArray != variableType.IsUdtArray)
            {
                model.IsArray = variableType.IsUdtArray;
                propertyChanged.Add(nameof(Variable.IsArray));
            }
            // IsSymbolVariable can only go from true to false: it becomes true AND the type's
            // flag. A symbol variable moved onto a non-symbol type loses the flag, while a
            // non-symbol variable never gains it.
            if (model.IsSymbolVariable != (model.IsSymbolVariable && variableType.IsSymbolType))
            {
                model.IsSymbolVariable = model.IsSymbolVariable && variableType.IsSymbolType;
                propertyChanged.Add(nameof(Variable.IsSymbolVariable));
            }
            variableChangeResult.Changes.Add(ChangeType.Modify, GetChangeInfo(model, propertyChanged.ToArray()));
        }
        /// <summary>
        /// Expands variableType into a tree whose single root node is named parentName and returns
        /// that root's children. The type must not be a structure element: the recursion adds
        /// nothing for one, and First() on the empty list then throws InvalidOperationException.
        /// Example for parent "V" with members A (primitive) and B (a known structure with X, Y):
        /// the result is nodes "V.A" and "V.B", and "V.B" has children "V.B.X" and "V.B.Y". The
        /// counted total is 3 leaves.
        /// </summary>
        internal static IList<UdtChild> GetChildrenInfo(string parentName, VariableType variableType, IDictionary<string, VariableType> allExistingItems, int maxAllowedVariableCount)
        {
            var childNameAndDataTypes = new List<UdtChild>();
            // Running count of leaf nodes, shared by reference across the whole recursion so the
            // limit applies to the complete tree, not per level.
            var itemsCount = 0;
            CheckLimitAndFillUdtChildNamesRecursively(variableType, allExistingItems, parentName, childNameAndDataTypes, ref itemsCount, maxAllowedVariableCount);
            return childNameAndDataTypes.First().Children;
        }
        private static void CheckLimitAndFillUdtChildNamesRecursively(VariableType variableType, IDictionary<string, VariableType> allExistingItems, string namePrefix, IList<UdtChild> childNameAndDataTypes, ref int noOfPrimitiveChildren, int maxAllowedVariableCount)
        {
            // Structure element types add nothing, not even a node, so their prefix does not
            // appear in the result.
            if (variableType.IsUdtStructureElement)
            {
                return;
            }
            var udtChild = new UdtChild(namePrefix, variableType.FullName, variableType.Dimension, variableType.StringLength, variableType.ElementTypeName);
            childNameAndDataTypes.Add(udtChild);
            // A structure expands into its members; anything else is treated as an array and
            // expands into one child per element suffix.
            if (variableType.IsUdtStructure)
            {
                FillStructureElementNames(variableType, allExistingItems, namePrefix, ref noOfPrimitiveChildren, udtChild, maxAllowedVariableCount);
            }
            else
            {
                FillArrayElementNames(variableType, allExistingItems, namePrefix, ref noOfPrimitiveChildren, udtChild, maxAllowedVariableCount);
            }
            // Checked after every node is filled, so an oversized tree aborts as soon as the
            // running total passes the cap. Reaching exactly maxAllowedVariableCount is still
            // allowed.
            if (noOfPrimitiveChildren > maxAllowedVariableCount)
            {
                throw new ApplicationLimitExceededException("APPLICATION_LIMIT_VARIABLE", maxAllowedVariableCount);
            }
        }
        /// <summary>
        /// Element suffixes come from VariableHelper using the array's Dimension and the static
        /// _maxArrayCount. They are appended directly to namePrefix with no separator.
        /// </summary>
        private static void FillArrayElementNames(VariableType variableType, IDictionary<string, VariableType> allExistingItems, string namePrefix, ref int noOfPrimitiveChildren, UdtChild parent, int maxAllowedVariableCount)
        {
            var arrayElementSuffixes = VariableHelper.EnumerateElementNames(string.Empty, variableType.Dimension, _maxArrayCount);
            var elementDataType = variableType.ElementTypeName;
            // When the element type is a known non-primitive type, each element becomes a whole
            // subtree of that type; otherwise each element is a leaf.
            if (!VariableType.IsPrimitiveType(elementDataType) && allExistingItems.TryGetValue(elementDataType, out var childVariableType))
            {
                foreach (var suffix in arrayElementSuffixes)
                {
                    var childPrefix = namePrefix + suffix;
                    CheckLimitAndFillUdtChildNamesRecursively(childVariableType, allExistingItems, childPrefix, parent.Children, ref noOfPrimitiveChildren, maxAllowedVariableCount);
                }
            }
            else
            {
                // Primitive elements carry the element type, no dimension, the array's
                // StringLength and no element type name. Each one counts as one leaf.
                parent.Children.AddRange(arrayElementSuffixes.Select(e => new UdtChild(namePrefix + e, elementDataType, null, variableType.StringLength, null)));
                noOfPrimitiveChildren += arrayElementSuffixes.Count;
            }
        }
        /// <summary>
        /// Members are expanded in their declared Order and named prefix + '.' + member name.
        /// </summary>
        private static void FillStructureElementNames(VariableType variableType, IDictionary<string, VariableType> allExistingItems, string namePrefix, ref int noOfPrimitiveChildren, UdtChild parent, int maxAllowedVariableCount)
        {
            foreach (var child in variableType.Children.OrderBy(x => x.Order))
            {
                var childPrefix = namePrefix + '.' + child.Name;
                // A member is expanded recursively only when the first test passes and the
                // member's element type is found in allExistingItems; otherwise it becomes a leaf
                // that keeps its own dimension and string length and counts once.
                if (!VariableType.IsPrimitiveType(variableType.ElementTypeName) && allExistingItems.TryGetValue(child.ElementTypeName, out var childVariableType))
                {
                    CheckLimitAndFillUdtChildNamesRecursively(childVariableType, allExistingItems, childPrefix, parent.Children, ref noOfPrimitiveChildren, maxAllowedVariableCount);
                }
                else
                {
                    parent.Children.Add(new UdtChild(childPrefix, child.ElementTypeName, child.Dimension, child.StringLength, null));
                    noOfPrimitiveChildren++;
                }
            }
        }
        /// <summary>
        /// Reconciles model.Children with the target list and returns the last order number used.
        /// Order is one counter threaded depth-first through the whole tree. Example: targets A
        /// (with A1, A2) then B get orders A=1, A1=2, A2=3, B=4. Reused children are updated in
        /// place, missing ones are created, and unmatched existing ones are reported deleted.
        /// </summary>
        private int UpdateUdtChildElements(System.Guid rootParentId, Variable model, IList<UdtChild> childNames, int order, bool isRenameUpdate, IVariableChangeResult variableChangeResult)
        {
            var orderedIndex = 0;
            // Existing children are keyed by name before the collection is cleared. ToDictionary
            // throws if two children share a name.
            var existingChildren = model.Children.ToDictionary(x => x.Name);
            // Starts as every existing name; names are struck off as they are reused, and whatever
            // remains at the end is deleted.
            var existingChildrenNames = existingChildren.Keys.ToList();
            model.Children.Clear();
            foreach (var eachChildName in childNames)
            {
                order++;
                Variable existingChildVariable = null;
                // In rename mode, the n-th target takes the n-th existing child in the
                // dictionary's enumeration order, whatever its name. Once existing children run
                // out, the remaining targets are created new.
                if (isRenameUpdate)
                {
                    if (orderedIndex < existingChildren.Count)
                    {
                        existingChildVariable = existingChildren.ElementAt(orderedIndex++).Value;
                    }
                }
                else
                {
                    // Outside rename mode, an existing child is reused only on an exact name
                    // match.
                    existingChildren.TryGetValue(eachChildName.Name, out existingChildVariable);
                }
                if (existingChildVariable != null)
                {
                    existingChildrenNames.Remove(existingChildVariable.Name);
                    UpdateExistingUdtChildVariable(order, existingChildVariable, eachChildName, variableChangeResult);
                    model.Children.Add(existingChildVariable);
                }
                else
                {
                    // A new child gets a fresh id and is attached under this model with the shared
                    // root id, its computed order and its data type.
                    var createdVariableModel = (Variable)_propertyObjectFactory.CreatePropertyObject(ObjectType.Variable, null, null, null);
                    createdVariableModel.UniqueId = System.Guid.NewGuid();
                    existingChildVariable = VariableModelFactory.CreateOrUpdateChildModel(model, createdVariableModel, rootParentId, eachChildName.Name, order, eachChildName.DataType);
                    existingChildVariable.Dimension = eachChildName.Dimension;
                    // A child counts as an array exactly when its node carries a non-empty
                    // dimension.
                    existingChildVariable.IsArray = !string.IsNullOrEmpty(eachChildName.Dimension);
                    if (existingChildVariable.DataType == PropertyTypeMapper.String || existingChildVariable.DataType == PropertyTypeMapper.WString)
                    {
                        // For String and WString a size of zero or less falls back to the type's
                        // default size; other types keep whatever size the factory gave them.
                        existingChildVariable.Size = eachChildName.Size <= 0 ? VariableHelper.GetDefaultSize(existingChildVariable.DataType) : eachChildName.Size;
                    }

                    existingChildVariable.UdtType = eachChildName.ElementTypeName;
                    model.Children.Add(existingChildVariable);
                    // The cast requires the change result to be the concrete ChangeResult; any
                    // other implementation fails here with InvalidCastException.
                    PatchHelper.PrepareBindingInfos(existingChildVariable, (ChangeResult)variableChangeResult, false);

                    variableChangeResult.Changes.Add(ChangeType.Add, GetChangeInfo(existingChildVariable));
                    variableChangeResult.VariablesToAdd.Add(existingChildVariable.UniqueId, existingChildVariable);
                }
                // Recursion continues into both reused and new children, so the order counter
                // keeps counting through the subtree before the next sibling.
                if (eachChildName.Children.Count > 0)
                {
                    order = UpdateUdtChildElements(rootParentId, existingChildVariable, eachChildName.Children, order, isRenameUpdate, variableChangeResult);
                }
            }
            // Only direct children not reused at this level are deleted here; their descendants
            // are reported by AddDeletedChildrenToCollection.
            AddDeletedChildrenToCollection(existingChildrenNames.Select(name => existingChildren[name]), variableChangeResult);
            return order;
        }
        /// <summary>
        /// Each child gets a Delete change for itself and for every descendant under it. Only the
        /// child's own id goes into VariablesIdsToDelete.
        /// </summary>
        private static void AddDeletedChildrenToCollection(IEnumerable<Variable> children, IVariableChangeResult changeResult)
        {
            foreach (var child in children)
            {
                changeResult.Changes.Add(ChangeType.Delete, GetChangeInfo(child));
                foreach (var grandChild in child.Children.EnumerateHierarchy(c => c.Children))
                {
                    changeResult.Changes.Add(ChangeType.Delete, GetChangeInfo(grandChild));
                }
                changeResult.VariablesIdsToDelete.Add(child.UniqueId);
            }
        }
        /// <summary>
        /// With no property names, the ChangeInfo is returned as FromPropertyObject built it; given
        /// names are appended to its PropertyFullNames.
        /// </summary>
        private static ChangeInfo GetChangeInfo(Variable model, params string[] changedPropertyNames)
        {
            var result = ChangeInfo.FromPropertyObject(model);
            if (changedPropertyNames != null && changedPropertyNames.Length > 0)
            {
                result.PropertyFullNames.AddRange(changedPropertyNames);
            }
            return result;
        }
        /// <summary>
        /// Brings one reused child in line with its UdtChild node and records the outcome. A leaf
        /// target also deletes any children the existing variable still had.
        /// </summary>
        private static void UpdateExistingUdtChildVariable(int order, Variable child, UdtChild udtChild, IVariableChangeResult variableModifyResult)
        {
            var changed = false;
            // On rename, the old name is stripped from the end of FullName and the new one
            // appended. Example: FullName ending "Old.A" with new name "New.A" ends in "New.A". A
            // Rename change is recorded at once.
            if (!child.Name.Equals(udtChild.Name, StringComparison.Ordinal))
            {
                var oldChildName = child.Name;
                child.Name = udtChild.Name;
                child.SetFullName(child.FullName.RemoveIfEndsWith(oldChildName, StringComparison.Ordinal) + child.Name);
                changed = true;
                variableModifyResult.Changes.Add(ChangeType.Rename, ChangeInfo.FromPropertyObject(child));
            }

            // Built after the rename so that it describes the child under its new name.
            var childChangeInfo = ChangeInfo.FromPropertyObject(child);

            if (child.Order != order)
            {
                child.Order = order;
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.Order));
            }

            // A data type change resets InitialValue to the new type's default. Size becomes the
            // default for String and WString and 0 otherwise, and UdtType follows the node.
            // InputRange, Min and Max are listed even though SetDataTypeAndMinMax only touches Min
            // and Max when InputRange is on.
            if (child.DataType != udtChild.DataType)
            {
                SetDataTypeAndMinMax(udtChild.DataType, child);
                child.InitialValue = VariableHelper.GetDefaultInitialValue(udtChild.DataType);
                child.Size = (child.DataType == PropertyTypeMapper.String || child.DataType == PropertyTypeMapper.WString) ? VariableHelper.GetDefaultSize(child.DataType) : (int?)0;
                child.UdtType = udtChild.ElementTypeName;
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.DataType));
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.InitialValue));
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.Size));
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.InputRange));
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.Min));
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.Max));
            }

            // Dimensions are compared only when at least one side is non-empty, so null against an
            // empty string does not count as a change.
            if (!string.IsNullOrEmpty(child.Dimension) || !string.IsNullOrEmpty(udtChild.Dimension))
            {
                if (child.Dimension != udtChild.Dimension)
                {
                    child.Dimension = udtChild.Dimension;
                    child.IsArray = !string.IsNullOrEmpty(udtChild.Dimension);
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.Dimension));
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.IsArray));
                }
            }

            // A zero size on the node means no size is prescribed. A non-zero size is applied
            // after the data type step, so it overrides the default size set there.
            if (child.Size != udtChild.Size && udtChild.Size != 0)
            {
                child.Size = udtChild.Size;
                childChangeInfo.PropertyFullNames.Add(nameof(Variable.Size));
            }

            if (childChangeInfo.PropertyFullNames.Any())
            {
                changed = true;
            }

            if (changed)
            {
                variableModifyResult.VariablesToUpdate[child.UniqueId] = child;
            }

            // When the target node is a leaf, any existing grandchildren are deleted and cleared
            // here. Otherwise the caller recurses to reconcile them.
            if (udtChild.Children.Count == 0)
            {
                AddDeletedChildrenToCollection(child.Children, variableModifyResult);
                child.Children.Clear();
            }

            // The same ChangeInfo is recorded both as Add and as Modify for every reused child,
            // even when no property changed.
            variableModifyResult.Changes.Add(ChangeType.Add, childChangeInfo);
            variableModifyResult.Changes.Add(ChangeType.Modify, childChangeInfo);
        }
        /// <summary>
        /// Pushes the root's Source and ScanRate bindings down to every descendant after the tree
        /// has been rebuilt. It does nothing when the root has neither binding.
        /// </summary>
        private void PostUpdateArrayElements(Variable model, IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableChangeResult)
        {
            var bindingSource = model.GetValueOrDefault<BindingValue>(nameof(Variable.Source));
            var bindingScanRate = model.GetValueOrDefault<BindingValue>(nameof(Variable.ScanRate));

            if (bindingSource == null && bindingScanRate == null)
            {
                return;
            }

            // Device addresses are recalculated before the walk, and only when there is a Source
            // binding and the root has its own DeviceAddress.
            if (bindingSource != null && !string.IsNullOrEmpty(model.DeviceAddress))
            {
                GetEquipmentAndUpdateDeviceAddressForChildren(model, existingVariableTypeAndDriverInfo, variableChangeResult, false);
            }

            foreach (var child in FlattenAllChildrenVariables(model))
            {
                // BaseAddress is copied to every descendant, including intermediate ones, but only
                // non-intermediate ones get bindings and change records.
                child.BaseAddress = model.BaseAddress;
                if (VariableHelper.IsIntermediateVariable(child))
                {
                    continue;
                }
                var childChangeInfo = GetChangeInfo(child);

                if (bindingSource != null)
                {
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.BaseAddress));
                    var variableSource = child.GetValueOrDefault<BindingValue>(nameof(Variable.Source));
                    if (variableSource != null)
                    {
                        // A child's previous binding is removed before the root's binding is
                        // re-created on it, so each child ends with exactly one Source binding
                        // from the root.
                        variableChangeResult.BindingIdsToRemove.Add(variableSource.BindingId);
                    }
                    variableChangeResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingSource, child, nameof(Variable.Source)));
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.Source));
                }

                if (bindingScanRate != null)
                {
                    var childScanrate = child.GetValueOrDefault<BindingValue>(nameof(Variable.ScanRate));
                    if (childScanrate != null)
                    {
                        variableChangeResult.BindingIdsToRemove.Add(childScanrate.BindingId);
                    }
                    variableChangeResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingScanRate, child, nameof(Variable.ScanRate)));
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.ScanRate));
                }

                // Whenever the root has a Source or ScanRate binding, every non-intermediate child
                // gets at least one name here, so all of them end up queued for update.
                if (childChangeInfo.PropertyFullNames.Any())
                {
                    variableChangeResult.VariablesToUpdate[child.UniqueId] = child;
                    variableChangeResult.Changes.Add(ChangeType.Modify, childChangeInfo);
                }
            }
        }
        /// <summary>
        /// Returns the net number of variables the patches would add, or a negative number for
        /// removals. This combines array element changes and UDT child changes across all patches,
        /// so the caller can compare it with a limit before applying anything.
        /// </summary>
        internal static long ValidatePatchAndGetChildCountToAdd(VariableExistingInfoForPatch patchEntityInfo,
            ICollection<IPatch<Variable>> patches, int maxAllowedVariableCount)
        {
            if (patchEntityInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(patchEntityInfo));
            }

            if (patches == null)
            {
                throw Exceptions.ArgumentNull(nameof(patches));
            }

            return patches.Sum(patch => ValidatePatchAndGetChildCountToAdd(patchEntityInfo.Models[patch.ObjectId].Model, patch)) +
                   GetUdtChildCountToAdd(patchEntityInfo, patches, maxAllowedVariableCount);
        }

        /// <summary>
        /// Validates one patch and returns how many array elements it adds (or removes, when
        /// negative). Only IsArray and Dimension operations affect the count; any other patch
        /// returns 0 once it passes validation.
        /// </summary>
        protected static long ValidatePatchAndGetChildCountToAdd(Variable variable, IPatch patch)
        {
            if (patch.Operations.Count == 0)
            {
                throw Exceptions.InvalidOperation(ErrorMessages.PatchHasNoOperation);
            }

            // Operations are grouped by Path; fewer groups than operations means a path repeats.
            // Example: two Name operations give 1 group for 2 operations and are rejected.
            if (patch.Operations.GroupBy(d => d.Path).Count() != patch.Operations.Count)
            {
                throw Exceptions.InvalidOperation(ErrorMessages.PatchHasDuplicateOperations);
            }

            var dimensionOperation = patch.Operations.FirstOrDefault(o => o.Path == nameof(Variable.Dimension));
            var patchOperation = patch.Operations.FirstOrDefault(o => o.Path == nameof(Variable.IsArray));

            if (dimensionOperation == null && patchOperation == null)
            {
                return 0;
            }

            var isArray = variable.IsArray;

            if (patchOperation != null)
            {
                // An IsArray value that cannot be converted to bool leaves the current IsArray in
                // force.
                isArray = patchOperation.Value.TryConvertToBool() ?? isArray;
            }

            // A non-empty Dimension is rejected when the variable is not, or will not be, an
            // array. A Dimension-only patch on a scalar variable fails here.
            if (!isArray && !string.IsNullOrEmpty(dimensionOperation?.Value?.ToString()))
            {
                throw Exceptions.InvalidOperation(ErrorMessages.CannotHaveDimensionForNonArray);
            }

            var existingChildrenCount = variable.Children.Count;

            // Turning an array into a scalar removes every existing direct child.
            if (!isArray && variable.IsArray)
            {
                return -existingChildrenCount;
            }

            if (!isArray)
            {
                return 0;
            }

            var dimension = dimensionOperation?.Value?.ToString() ?? variable.Dimension;
            var expectedElementCount = VariableHelper.GetArrayElementCount(dimension);
            // When the variable has no children yet, one fewer element is counted. Example: an
            // element count of 5 gives 4 with no existing children, 0 with 5 existing children and
            // 3 with 2.
            if (expectedElementCount > 0 && existingChildrenCount == 0)
            {
                expectedElementCount -= 1;
            }

            return expectedElementCount - existingChildrenCount;
        }

        /// <summary>
        /// For each patch, compares the primitive leaves of the resulting data type's expanded tree
        /// with the variable's existing children. Expanding can throw
        /// ApplicationLimitExceededException.
        /// </summary>
        private static int GetUdtChildCountToAdd(VariableExistingInfoForPatch patchEntityInfo, ICollection<IPatch<Variable>> patches, int maxAllowedVariableCount)
        {
            var itemsToAdd = 0;
            patches.ForEach(patch =>
            {
                var patchObj = patchEntityInfo.Models[patch.ObjectId].Model;
                // The data type is taken from the patch when it has a DataType operation,
                // otherwise the variable keeps its current one.
                var dataType = patch.Operations.FirstOrDefault(d => d.Path == nameof(Variable.DataType))?.Value?.ToString() ?? patchObj.DataType;
                var noOfElements = 0;
                if (patchEntityInfo.AllExistingVariableTypes.TryGetValue(dataType, out var variableType))
                {
                    noOfElements = GetUdtChildCount(GetChildrenInfo(patchObj.Name, variableType, patchEntityInfo.AllExistingVariableTypes, maxAllowedVariableCount));
                    if (patchObj.IsPrimitiveType)
                    {
                        // A primitive variable turning into a UDT counts one leaf fewer. Example:
                        // a childless primitive patched to a type with 4 leaves adds 4 - 1 - 0 =
                        // 3.
                        noOfElements -= 1;
                    }
                }
                else
                {
                    // An unknown data type contributes nothing for a non-UDT variable. For a UDT
                    // variable the count stays 0, so its existing children are subtracted below.
                    if (!patchObj.IsUdtType)
                    {
                        return;
                    }
                }
                noOfElements -= VariableHelper.GetAllChildrenCount(patchObj); //Variable may have existing children which is now going to be deleted, hence subtracting those
                itemsToAdd += noOfElements;
            });

            return itemsToAdd;
        }

        /// <summary>
        /// Counts every node, at any depth, whose DataType is primitive. Non-primitive nodes
        /// contribute only through their descendants.
        /// </summary>
        private static int GetUdtChildCount(IList<UdtChild> children)
        {
            return children.Count(x => VariableType.IsPrimitiveType(x.DataType)) + children.Sum(x => GetUdtChildCount(x.Children));
        }
        /// <summary>
        /// Applies the operations in the order the patch lists them, acting on each path at once
        /// except IsArray and Dimension. Those two are collected and applied last. Paths not listed
        /// in the switch are ignored. Because order matters, a DataType operation builds children
        /// from the name current at that moment; a later Name operation then renames them.
        /// </summary>
        internal bool ApplyPatch(Variable variable, IPatch patch, IExistingVariableTypeAndDriverInfo existingInfoForPatch, IVariableChangeResult patchResult)
        {
            if (variable == null)
            {
                throw Exceptions.ArgumentNull(nameof(variable));
            }

            if (patch == null)
            {
                throw Exceptions.ArgumentNull(nameof(patch));

            }

            // If either path appears more than once, the last occurrence wins here;
            // ValidatePatchAndGetChildCountToAdd rejects such patches.
            PatchOperation isArrayOperation = null;
            PatchOperation dimensionOperation = null;

            foreach (var operation in patch.Operations)
            {
                switch (operation.Path)
                {
                    case nameof(Variable.IsArray):
                        isArrayOperation = operation;
                        break;
                    case nameof(Variable.Dimension):
                        dimensionOperation = operation;
                        break;
                    case nameof(Variable.Name):
                        ApplyNamePatch(operation, variable, patchResult);
                        break;
                    case nameof(Variable.DataType):
                        ApplyDataTypePatch(operation.Value.ConvertToString(), variable, existingInfoForPatch, patchResult);
                        break;
                    case nameof(Variable.Value):
                        ApplyValuePatch(variable, operation.Value, patchResult);
                        break;
                    case nameof(Variable.Source):
                        ApplySourcePatch(variable, operation.Value, patchResult);
                        break;
                    case nameof(Variable.ScanRate):
                        ApplyScanRatePatch(variable, operation.Value, patchResult);
                        break;
                    case nameof(Variable.DeviceAddress):
                        variable.DeviceAddress = operation.Value.ConvertToString();
                        GetEquipmentAndUpdateDeviceAddressForChildren(variable, existingInfoForPatch, patchResult, true);
                        break;
                    case nameof(Variable.Size):
                        ApplySizeChangePatch(variable, existingInfoForPatch, patchResult, operation);
                        break;
                    case nameof(Variable.BaseAddress):
                        // A direct unboxing cast: the operation value must be a boxed bool or this
                        // throws InvalidCastException.
                        ApplyBaseAddressPatch(variable, (bool)operation.Value, patchResult);
                        break;
                    case nameof(Variable.DataSharing):
                        ApplyDataSharingPatch(variable, operation.Value.ConvertToString(), patchResult);
                        break;
                }
            }

            if (isArrayOperation != null || dimensionOperation != null)
            {
                // With an array operation present, the return value comes from the array handler
                // and can be false; NoOfElements is then recomputed there instead of below.
                return ApplyArrayDimensionChangePatch(variable, isArrayOperation, dimensionOperation, patchResult, existingInfoForPatch);
            }

            var noOfElements = VariableHelper.GetAllChildrenCount(variable);
            variable.NoOfElements = noOfElements;

            return true; // patch should be applies to child entities as well
        }

        /// <summary>
        /// Sets the size on the matching variable found inside its root's flattened tree in the
        /// patch models, which may be a different instance from the one passed in. A top-level
        /// variable without RootParentId, or one whose root is not in Models, is left unchanged.
        /// The cast requires a VariableExistingInfoForPatch.
        /// </summary>
        private void ApplySizeChangePatch(Variable variable, IExistingVariableTypeAndDriverInfo existingInfoForPatch, IVariableChangeResult patchResult, PatchOperation operation)
        {
            var variableExistingInfoForPatch = (VariableExistingInfoForPatch)existingInfoForPatch;
            if (variable.RootParentId != null && variableExistingInfoForPatch.Models.TryGetValue(variable.RootParentId.Value, out var model))
            {
                var variableToModify = FlattenChildrenExcludingIntermediateVariables(model.Model).
                    FirstOrDefault(v => v.UniqueId == variable.UniqueId);
                if (variableToModify != null)
                {
                    variableToModify.Size = (int)operation.Value;
                    // Sizes feed the address calculation, so non-symbol variables have the whole
                    // root's child addresses recalculated.
                    if (!variableToModify.IsSymbolVariable)
                    {
                        GetEquipmentAndUpdateDeviceAddressForChildren(model.Model, existingInfoForPatch, patchResult, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when IsArray is sent with the value it already has. In that case any
        /// Dimension in the same patch is not applied either.
        /// </summary>
        private bool ApplyArrayDimensionChangePatch(Variable variable, PatchOperation arrayPatch, PatchOperation dimensionPatch, IVariableChangeResult patchResult, IExistingVariableTypeAndDriverInfo existingInfoForPatch)
        {
            if (arrayPatch != null && (bool)arrayPatch.Value == variable.IsArray)
            {
                return false;
            }

            var isArray = arrayPatch?.Value.TryConvertToBool() ?? variable.IsArray;

            // Becoming, or staying, an array rebuilds the element children for the possibly new
            // dimension.
            if (isArray)
            {
                variable.Dimension = dimensionPatch?.Value?.ToString() ?? variable.Dimension;
                PrepareArrayElements(variable, patchResult, existingInfoForPatch);
            }
            else if (variable.IsArray)
            {
                UpdateInitialValues(variable);

                // Must be captured before DeleteChildren clears the collection; the first element
                // becomes the template for the scalar.
                var oldChild = variable.Children.FirstOrDefault(); //First Child as refrence for creating new child
                DeleteChildren(variable, patchResult);

                if (oldChild != null)
                {
                    // The first element's Value binding is re-created on the now scalar variable.
                    var valueBindingForFirstChild = oldChild.Value as BindingValue; //Binding to retain over Value change
                    if (valueBindingForFirstChild != null)
                    {
                        patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(valueBindingForFirstChild, variable,
                            nameof(Variable.Value)));
                    }

                    // The first element's device address is carried back only when the variable
                    // has a Source binding.
                    if (!string.IsNullOrEmpty(oldChild.DeviceAddress) && variable.Source is BindingValue)
                    {
                        variable.DeviceAddress = oldChild.DeviceAddress;
                    }

                    // String and WString take the first element's size, or the default size when
                    // it has none; other types get a null size.
                    variable.Size = variable.DataType == PropertyTypeMapper.String || variable.DataType == PropertyTypeMapper.WString ? oldChild.Size ?? VariableHelper.GetDefaultSize(variable.DataType) : (int?)null;
                }
            }
            else
            {
                // Reached only when a Dimension is patched without IsArray on a variable that is
                // not an array.
                throw new InvalidOperationException("Dimension cannot be set when IsArray is false");
            }

            variable.IsArray = isArray;
            
            var noOfElements = VariableHelper.GetAllChildrenCount(variable);
            variable.NoOfElements = noOfElements;
            return true;
        }
        /// <summary>
        /// Rebuilds the element children from the dimension, reusing children whose names still
        /// match and creating the rest. Each new element copies bindings and values from a
        /// reference variable.
        /// </summary>
        private void PrepareArrayElements(Variable parent, IVariableChangeResult patchResult,
            IExistingVariableTypeAndDriverInfo existingInfoForPatch)
        {
            if (string.IsNullOrEmpty(parent.Dimension))
            {
                parent.Dimension = DefaultDimension;
            }

            var elementNames = VariableHelper.EnumerateElementNames(parent.Name, parent.Dimension, _serviceDependencies.Limits.MaxArrayElements);
            var existingChildren = parent.Children.ToDictionary(x => x.Name);
            // The reference is the last existing element, or the parent itself when there are
            // none. Turning a scalar into an array therefore copies its bindings and values to
            // every element.
            var existingChild = parent.Children.LastOrDefault() ?? parent;
            parent.Children.Clear();
            parent.Children.EnsureCapacity(elementNames.Count);

            var index = 0;
            foreach (var name in elementNames)
            {
                index++;

                if (existingChildren.TryGetValue(name, out var existingVariable))
                {
                    // A reused element is renumbered to its position; Order starts at 1.
                    patchResult.VariablesToUpdate[existingVariable.UniqueId] = existingVariable;
                    existingVariable.Order = index;
                    existingChildren.Remove(name);
                    patchResult.Changes.Add(ChangeType.Modify, ChangeInfo.FromPropertyObject(existingVariable));
                }
                else
                {
                    existingVariable = _propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable);
                    existingVariable.UniqueId = Guid.NewGuid();

                    VariableModelFactory.CreateOrUpdateChildModel(parent, existingVariable, parent.UniqueId,
                        name, index, parent.DataType);
                    CopyValues(existingChild, existingVariable, patchResult);

                    patchResult.VariablesToAdd.Add(existingVariable.UniqueId, existingVariable);
                }

                // Every element, new or reused, is also recorded as an Add; reused ones then carry
                // both Modify and Add entries.
                patchResult.Changes.Add(ChangeType.Add, ChangeInfo.FromPropertyObject(existingVariable));
                UpdateInitialValues(existingVariable);
                parent.Children.Add(existingVariable);
            }

            // Existing children whose names are not in the new element list are reported deleted.
            AddDeletedChildrenToCollection(existingChildren.Values, patchResult);
            // Must run after the loop: when the parent is the copy reference, clearing its values
            // earlier would give the new elements nothing to copy.
            ApplyParentProperties(parent, patchResult);
            ApplyDeviceAddressForChildrenOnArrayOrDimensionChange(parent, patchResult, existingInfoForPatch);
        }
        /// <summary>
        /// When the parent has a Source binding and at least one descendant, sets BaseAddress on
        /// the parent and all descendants and recalculates their device addresses. The flag passed
        /// on makes the addresses get assigned without extra change records.
        /// </summary>
        private void ApplyDeviceAddressForChildrenOnArrayOrDimensionChange(Variable variable, IVariableChangeResult patchResult,
            IExistingVariableTypeAndDriverInfo existingInfoForPatch)
        {
            var variableSource = variable.GetValueOrDefault<BindingValue>(nameof(Variable.Source));
            if (variableSource == null)
            {
                return;
            }
            var variableChildren = FlattenAllChildrenVariables(variable).ToList();
            if (!variableChildren.Any())
            {
                return;
            }

            variable.BaseAddress = true;
            variableChildren.ForEach(c => c.BaseAddress = true);

            GetEquipmentAndUpdateDeviceAddressForChildren(variable, existingInfoForPatch, patchResult, false, true);
        }
        /// <summary>
        /// Strips the values that belong to the elements from an array parent: removes its Value
        /// binding, nulls Min, Max, Value and InitialValue, and turns off variable length and input
        /// range.
        /// </summary>
        private static void ApplyParentProperties(Variable parent, IVariableChangeResult patchResult)
        {
            if (parent.Value is BindingValue bindingValue)
            {
                patchResult.BindingIdsToRemove.Add(bindingValue.BindingId);
            }
            parent.Min = parent.Max = parent.Value = parent.InitialValue = null;
            // Size survives only for String and WString; other types get 0.
            parent.Size = GetParentSize(parent);
            parent.EnableVariableLength = false;
            parent.InputRange = false;
            parent.Value = null;
        }
        /// <summary>
        /// Re-creates each Value, Source and ScanRate binding of the source on the target, and
        /// copies the plain value, range, size, retentive and device address settings.
        /// </summary>
        private static void CopyValues(Variable source, Variable target, IVariableChangeResult patchResult)
        {
            if (source.Value is BindingValue valueBinding)
            {
                patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(valueBinding, target, nameof(Variable.Value)));
            }
            if (source.Source is BindingValue sourceBinding)
            {
                patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(sourceBinding, target, nameof(Variable.Source)));
            }
            if (source.ScanRate is BindingValue scanRateBinding)
            {
                patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(scanRateBinding, target, nameof(Variable.ScanRate)));
            }
            target.EnableVariableLength = source.EnableVariableLength;
            target.InitialValue = source.InitialValue;
            target.InputRange = source.InputRange;
            target.Min = source.Min;
            target.Max = source.Max;
            target.Size = source.Size;
            target.Retentive = source.Retentive;
            target.DeviceAddress = source.DeviceAddress;
        }

        /// <summary>
        /// A value that does not parse as a DataSharing member is silently ignored. The parent's
        /// own change is not recorded here, only each descendant's.
        /// </summary>
        private static void ApplyDataSharingPatch(Variable variable, string value, IVariableChangeResult patchResults)
        {
            if (!Enum.TryParse<DataSharing>(value, out var dataSharing))
            {
                return;
            }

            variable.DataSharing = dataSharing;
            foreach (var child in FlattenAllChildrenVariables(variable))
            {
                child.DataSharing = dataSharing;
                patchResults.Changes.Add(ChangeType.Modify, GetChangeInfo(child, nameof(Variable.DataSharing)));
                patchResults.VariablesToUpdate[child.UniqueId] = child;
            }
        }

        /// <summary>
        /// Sets BaseAddress on the variable and all descendants. It clears device addresses and
        /// removes Source and ScanRate bindings on the variable and every non-intermediate
        /// descendant.
        /// </summary>
        private static void ApplyBaseAddressPatch(Variable variable, bool baseAddress, IVariableChangeResult patchResult)
        {
            variable.BaseAddress = baseAddress;
            RemoveBindingsOnBaseAddressChange(variable, patchResult);

            // Intermediate descendants receive the new BaseAddress but are neither stripped of
            // bindings nor queued for update.
            foreach (var child in FlattenAllChildrenVariables(variable))
            {
                child.BaseAddress = baseAddress;
                if (VariableHelper.IsIntermediateVariable(child))
                {
                    continue;
                }
                RemoveBindingsOnBaseAddressChange(child, patchResult);
                patchResult.VariablesToUpdate[child.UniqueId] = child;
            }

            // The variable itself therefore gets two Modify entries: one from
            // RemoveBindingsOnBaseAddressChange and this one.
            patchResult.Changes.Add(ChangeType.Modify, GetChangeInfo(variable, nameof(Variable.BaseAddress), nameof(Variable.DeviceAddress)));
        }

        /// <summary>
        /// The Modify entry is added before Source and ScanRate are appended to its name list; the
        /// names added afterwards appear in that same entry.
        /// </summary>
        private static void RemoveBindingsOnBaseAddressChange(Variable variable, IVariableChangeResult patchResult)
        {
            variable.DeviceAddress = null;
            var variableChangeInfo = GetChangeInfo(variable, nameof(Variable.BaseAddress), nameof(Variable.DeviceAddress));
            patchResult.Changes.Add(ChangeType.Modify, variableChangeInfo);

            var variableSourceBinding = variable.GetValueOrDefault<BindingValue>(nameof(Variable.Source));
            if (variableSourceBinding != null)
            {
                patchResult.BindingIdsToRemove.Add(variableSourceBinding.BindingId);
                variableChangeInfo.PropertyFullNames.Add(nameof(Variable.Source));
            }

            var variableScanRate = variable.GetValueOrDefault<BindingValue>(nameof(Variable.ScanRate));
            if (variableScanRate != null)
            {
                patchResult.BindingIdsToRemove.Add(variableScanRate.BindingId);
                variableChangeInfo.PropertyFullNames.Add(nameof(Variable.ScanRate));
            }
        }

        /// <summary>
        /// A binding value creates a Value binding without removing an existing one. An empty value
        /// removes the current Value binding. Any other value, including a plain literal, is
        /// rejected.
        /// </summary>
        private static void ApplyValuePatch(Variable variable, object value, IVariableChangeResult patchResult)
        {
            var bindingFromValue = value as BindingValue;
            if (bindingFromValue != null)
            {
                patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingFromValue, variable, nameof(Variable.Value)));
                return;
            }
            
            if (value.IsEmpty())
            {
                var variableValue = variable.Value as BindingValue;
                if (variableValue != null)
                {
                    patchResult.BindingIdsToRemove.Add(variableValue.BindingId);
                }
                return;
            }
            throw Exceptions.InvalidOperation("Wrong input for Variable value");
        }

        /// <summary>
        /// Replaces the Source binding on the variable and on every non-intermediate descendant. A
        /// non-binding value, such as null, just removes them all.
        /// </summary>
        private static void ApplySourcePatch(Variable variable, object value, IVariableChangeResult patchResult)
        {
            var variableSource = variable.Source as BindingValue;
            if (variableSource != null)
            {
                patchResult.BindingIdsToRemove.Add(variableSource.BindingId);
            }

            var bindingFromSource = value as BindingValue;
            if (bindingFromSource != null)
            {
                patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingFromSource, variable, nameof(Variable.Source)));

                // Setting a Source binding also removes an existing Value binding on the variable
                // itself, but not on its descendants.
                var variableValue = variable.Value as BindingValue;
                if (variableValue != null)
                {
                    patchResult.BindingIdsToRemove.Add(variableValue.BindingId);
                }
            }

            foreach (var variableChild in FlattenChildrenExcludingIntermediateVariables(variable))
            {
                var childChangeInfo = GetChangeInfo(variableChild);
                var childSource = variableChild.GetValueOrDefault<BindingValue>(nameof(Variable.Source));
                if (childSource != null)
                {
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.Source));
                    patchResult.BindingIdsToRemove.Add(childSource.BindingId);
                }

                if (bindingFromSource != null)
                {
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.Source));
                    patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingFromSource, variableChild, nameof(Variable.Source)));
                }

                // A descendant is recorded only if it lost an old binding or gained the new one.
                if (childChangeInfo.PropertyFullNames.Any())
                {
                    patchResult.Changes.Add(ChangeType.Modify, childChangeInfo);
                    patchResult.VariablesToUpdate[variableChild.UniqueId] = variableChild;
                }
            }
        }

        /// <summary>
        /// Same replacement as for Source, applied to ScanRate, without touching any Value binding.
        /// </summary>
        private static void ApplyScanRatePatch(Variable variable, object value, IVariableChangeResult patchResult)
        {
            var variableScanRate = variable.ScanRate as BindingValue;
            if (variableScanRate != null)
            {
                patchResult.BindingIdsToRemove.Add(variableScanRate.BindingId);
            }

            var bindingFromScanRate = value as BindingValue;
            if (bindingFromScanRate != null)
            {
                patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingFromScanRate, variable, nameof(Variable.ScanRate)));
            }

            foreach (var variableChild in FlattenChildrenExcludingIntermediateVariables(variable))
            {
                var childChangeInfo = GetChangeInfo(variableChild);
                var childScanRate = variableChild.GetValueOrDefault<BindingValue>(nameof(Variable.ScanRate));
                if (childScanRate != null)
                {
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.ScanRate));
                    patchResult.BindingIdsToRemove.Add(childScanRate.BindingId);
                }
                if (bindingFromScanRate != null)
                {
                    childChangeInfo.PropertyFullNames.Add(nameof(Variable.ScanRate));
                    patchResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(bindingFromScanRate, variableChild, nameof(Variable.ScanRate)));
                }
                if (childChangeInfo.PropertyFullNames.Any())
                {
                    patchResult.Changes.Add(ChangeType.Modify, childChangeInfo);
                    patchResult.VariablesToUpdate[variableChild.UniqueId] = variableChild;
                }
            }
        }

        /// <summary>
        /// Used when a patch moves a variable onto a UDT type. The root properties are overwritten
        /// without Modify records and the children are rebuilt by name. The root's Source and Value
        /// bindings are then spread before the usual binding propagation.
        /// </summary>
        internal void UpdateVariablesOnVariableDataTypeChange(Variable model, VariableType variableType, IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableModifyResult)
        {
            model.DataType = variableType.FullName;
            model.Dimension = variableType.Dimension;
            model.IsArray = variableType.IsUdtArray;
            model.IsSymbolVariable = model.IsSymbolVariable && variableType.IsSymbolType;
            model.UdtType = variableType.ElementTypeName;
            var childrenInfo = GetChildrenInfo(model.Name, variableType, existingVariableTypeAndDriverInfo.AllExistingVariableTypes, VariableHelper.GetVariableMaxLimit(_serviceDependencies.Limits));
            UpdateUdtChildElements(model.UniqueId, model, childrenInfo, 0, false, variableModifyResult);
            if (model.Source is BindingValue)
            {
                // A Source binding forces BaseAddress on so that PostUpdateArrayElements copies it
                // to every descendant.
                model.BaseAddress = true;
            }
            CopyValueBindingToChildren(model, variableModifyResult);
            PostUpdateArrayElements(model, existingVariableTypeAndDriverInfo, variableModifyResult);
        }

        /// <summary>
        /// Copies the parent's Value binding onto direct children only, replacing any Value binding
        /// they had.
        /// </summary>
        private static void CopyValueBindingToChildren(Variable variable, IVariableChangeResult variableModifyResult)
        {
            var variableValue = variable.Value as BindingValue;

            if (variableValue == null) { return; }

            foreach (var child in variable.Children)
            {
                var childValueBinding = child.GetValueOrDefault<BindingValue>(nameof(Variable.Value));
                if (childValueBinding != null)
                {
                    variableModifyResult.BindingIdsToRemove.Add(childValueBinding.BindingId);
                }
                variableModifyResult.BindingsToCreate.Add(PatchHelper.CreateBindingInfo(variableValue, child, nameof(Variable.Value)));
            }
        }

        /// <summary>
        /// Renames the variable by replacing its name at the end of FullName, then renames its
        /// whole subtree. The variable's own rename is not recorded in the change result here.
        /// </summary>
        private static void ApplyNamePatch(PatchOperation operation, Variable variable, IVariableChangeResult patchResults)
        {
            var newName = operation.Value.ConvertToString();
            var oldName = variable.Name;

            variable.Name = newName;
            variable.SetFullName(variable.FullName.RemoveIfEndsWith(oldName, StringComparison.Ordinal) + variable.Name);
            if (variable.Children.Count == 0)
            {
                return;
            }

            RenameChildren(variable.Children, newName, patchResults);

        }

        /// <summary>
        /// Each level computes the cut point once, from its first child, and rebuilds every name as
        /// the root's new name plus the rest. Example: "Old[0].X" with the cut at 3 becomes
        /// "New[0].X". Every level receives the root's name, not its parent's. A first child with
        /// no '.' or '[' gives -1, and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        private static void RenameChildren(ICollection<Variable> children, string parentName, IVariableChangeResult patchResults)
        {
            int? currentChildStartIndex = null;
            foreach (var child in children)
            {
                if (currentChildStartIndex == null)
                {
                    currentChildStartIndex = GetChildNameStartIndex(child.Name);
                }

                var childOldName = child.Name;
                child.Name = parentName + child.Name.Substring(currentChildStartIndex.Value);
                child.SetFullName(child.FullName.RemoveIfEndsWith(childOldName, StringComparison.Ordinal) + child.Name);

                patchResults.VariablesToUpdate[child.UniqueId] = child;
                patchResults.Changes.Add(ChangeType.Rename, ChangeInfo.FromPropertyObject(child));

                if (child.Children.Count > 0)
                {
                    RenameChildren(child.Children, parentName, patchResults);
                }
            }
        }

        /// <summary>
        /// Three cases. UDT to primitive drops the array and all children. Primitive to primitive
        /// retypes the variable and its direct children in place. Anything to a known UDT rebuilds
        /// the tree; an unknown UDT name changes nothing.
        /// </summary>
        private void ApplyDataTypePatch(string dataType, Variable variable, IExistingVariableTypeAndDriverInfo existingInfoForPatch, IVariableChangeResult patchResult)
        {
            var oldDataTypeIsUdtType = VariableType.IsUdtType(variable.DataType);
            var newDataTypeIsUdtType = VariableType.IsUdtType(dataType);

            if (oldDataTypeIsUdtType && !newDataTypeIsUdtType)
            {
                variable.IsArray = false;
                variable.Dimension = null;
                DeleteChildren(variable, patchResult);
                SetDataTypeAndMinMax(dataType, variable);
                return;
            }

            // Only the empty-name check guards this path. Direct children are retyped without
            // Min/Max adjustment or change records.
            if (!newDataTypeIsUdtType)
            {
                if (string.IsNullOrEmpty(dataType))
                {
                    throw Exceptions.InvalidOperation(ErrorMessages.DataTypeCannotBeEmpty);
                }
                SetDataTypeAndMinMax(dataType, variable);

                if (variable.Children.Count == 0)
                {
                    return;
                }

                foreach (var child in variable.Children)
                {
                    child.DataType = dataType;
                }
            }
            else if (!string.IsNullOrEmpty(dataType) && existingInfoForPatch.AllExistingVariableTypes.TryGetValue(dataType, out var variableType))
            {
                UpdateVariablesOnVariableDataTypeChange(variable, variableType, existingInfoForPatch, patchResult);
            }
        }
        /// <summary>
        /// Min and Max are adjusted only when InputRange is on. They are kept if they fit the new
        /// type, otherwise reset to that type's full range.
        /// </summary>
        private static void SetDataTypeAndMinMax(string dataType, Variable variable)
        {
            var min = variable.Min;
            var max = variable.Max;
            variable.DataType = dataType;
            if (!variable.InputRange)
            {
                return;
            }

            if (Utils.IsMinAndMaxInRange(dataType, min, max))
            {
                variable.Min = min;
                variable.Max = max;
            }
            else
            {
                variable.Min = Utils.GetMinValue(dataType);
                variable.Max = Utils.GetMaxValue(dataType);
            }
        }

        /// <summary>
        /// Reports the children and all their descendants as deleted, then detaches them.
        /// </summary>
        private static void DeleteChildren(Variable variable, IVariableChangeResult patchResult)
        {
            AddDeletedChildrenToCollection(variable.Children, patchResult);
            variable.Children.Clear();
        }
        /// <summary>
        /// Finishes a UDT variable being added. If the caller already supplied children, they are
        /// validated against the type and updated in place without change records. Otherwise the
        /// children are generated and recorded as additions, and bindings are propagated.
        /// </summary>
        internal void UpdateVariableModelOnAdd(Variable model, VariableType variableType, AddOperationOption addOperation,IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableChangeResult)
        {
            model.IsArray = variableType.IsUdtArray;
            model.Dimension = variableType.Dimension;
            // String and WString keep a size already given, otherwise take the type's
            // StringLength; other types keep their size unchanged.
            model.Size = model.DataType == PropertyTypeMapper.String || model.DataType == PropertyTypeMapper.WString ? model.Size ?? variableType.StringLength : model.Size;
            model.UdtType = variableType.ElementTypeName;
            var childrenInfo = GetChildrenInfo(model.Name, variableType, existingVariableTypeAndDriverInfo.AllExistingVariableTypes, VariableHelper.GetVariableMaxLimit(_serviceDependencies.Limits));

            if (model.Children.Count > 0)
            {
                ValidateAndUpdateUdtChildren(model, addOperation,model.UniqueId, childrenInfo, 0);
                // For supplied children, addresses are recalculated only when BaseAddress is on,
                // Source is a binding and a DeviceAddress is set.
                if (model.BaseAddress && model.Source is BindingValue && !string.IsNullOrEmpty(model.DeviceAddress))
                {
                    GetEquipmentAndUpdateDeviceAddressForChildren(model, existingVariableTypeAndDriverInfo, variableChangeResult, false);
                }
            }
            else
            {
                UpdateUdtChildElements(model.UniqueId, model, childrenInfo, 0, false, variableChangeResult);
                PostUpdateArrayElements(model, existingVariableTypeAndDriverInfo, variableChangeResult);
            }
        }
        /// <summary>
        /// Requires the supplied children to match the type exactly: same count at each level, and
        /// for each node a child with the same name suffix and data type. Otherwise it throws
        /// UdtTypeMismatchException. Order runs depth-first as in UpdateUdtChildElements.
        /// </summary>
        private static int ValidateAndUpdateUdtChildren(Variable model, AddOperationOption addOperation,Guid rootParentId, IList<UdtChild> childNames, int order)
        {
            if (childNames.Count != model.Children.Count)
            {
                throw new UdtTypeMismatchException("Child count not matching");
            }

            foreach (var udtChild in childNames)
            {
                order++;

                // Matching ignores the leading root name: "Copy.A" matches the expected "Var1.A"
                // because both suffixes are ".A". Names without '.' or '[' make Substring throw.
                var existingChildVariable = model.Children.FirstOrDefault(m => m.Name.Substring(GetChildNameStartIndex(m.Name)) == udtChild.Name.Substring(GetChildNameStartIndex(udtChild.Name)));

                if (existingChildVariable == null || existingChildVariable.DataType != udtChild.DataType)
                {
                    throw new UdtTypeMismatchException("No matching Element found " + udtChild.Name.Substring(GetChildNameStartIndex(udtChild.Name)));
                }

                // An empty id is always replaced; the NextGenerationOperation option replaces
                // every id.
                if (existingChildVariable.UniqueId == Guid.Empty || addOperation == AddOperationOption.NextGenerationOperation)
                {
                    existingChildVariable.UniqueId = Guid.NewGuid();
                }

                existingChildVariable = VariableModelFactory.CreateOrUpdateChildModel(model, existingChildVariable, rootParentId, udtChild.Name, order, udtChild.DataType);
                existingChildVariable.Dimension = udtChild.Dimension;
                existingChildVariable.UdtType = udtChild.ElementTypeName;

                if (udtChild.Children.Count > 0)
                {
                    order = ValidateAndUpdateUdtChildren(existingChildVariable,addOperation, rootParentId, udtChild.Children, order);
                }
            }

            return order;
        }
        
        /// <summary>
        /// Index of the first '.' or '[', where a child's own part of the name begins; -1 when
        /// neither occurs.
        /// </summary>
        private static int GetChildNameStartIndex(string childName)
        {
            return childName.IndexOfAny(new[] { '.', '[' });
        }

        /// <summary>
        /// Prepares a non-UDT variable being added. A scalar gets default initial values and loses
        /// any children. An array gets an empty parent InitialValue and its element children
        /// rebuilt from the dimension. No change records are written here.
        /// </summary>
        internal void PrepareParentAndChildrenWithChangesForIsArrayAdd(Variable model, AddOperationOption addOperation)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }
            if (VariableType.IsUdtType(model.DataType))
            {
                // UDT variables are handled by UpdateVariableModelOnAdd.
                return; //New children would be created and bindings would have been updated in UpdateVariableModelOnAdd
            }

            if (!model.IsArray)
            {
                UpdateInitialValues(model);
                model.Children.Clear();
                return;
            }

            model.InitialValue = string.Empty;
            model.Size = GetParentSize(model);

            var dimension = model.Dimension;
            if (string.IsNullOrEmpty(dimension))
            {
                dimension = DefaultDimension;
            }

            var elementNames = VariableHelper.EnumerateElementNames(model.Name, dimension, _serviceDependencies.Limits.MaxArrayElements);
            UpdateIsArrayChildren(model, elementNames,addOperation);
        }

        /// <summary>
        /// Rebuilds the element list by matching existing children on the part from the first '['.
        /// Unmatched existing children are dropped without delete records. A name without '[' makes
        /// Substring throw.
        /// </summary>
        private void UpdateIsArrayChildren(Variable variable, IReadOnlyCollection<string> childNames, AddOperationOption addOperation)
        {
            var existingChildren = variable.Children.ToList();
            variable.Children.Clear();
            variable.Children.EnsureCapacity(childNames.Count);

            var index = 0;
            foreach (var childName in childNames)
            {
                index++;

                var existingChildVariable =
                    existingChildren.FirstOrDefault(
                        m => m.Name.Substring(m.Name.IndexOf('[')) == childName.Substring(childName.IndexOf('[')));

                if (existingChildVariable != null)
                {
                    // An empty id is always replaced; the NextGenerationOperation option replaces
                    // every reused id.
                    if (existingChildVariable.UniqueId == Guid.Empty || addOperation == AddOperationOption.NextGenerationOperation)
                    {
                        existingChildVariable.UniqueId = Guid.NewGuid();
                    }
                }
                else
                {
                    existingChildVariable = (Variable)_propertyObjectFactory.CreatePropertyObject(ObjectType.Variable);
                    existingChildVariable.UniqueId = Guid.NewGuid();
                }
                
                existingChildVariable = VariableModelFactory.CreateOrUpdateChildModel(
                    variable, existingChildVariable, variable.UniqueId, name: childName, order: index,
                    dataType: variable.DataType);

                variable.Children.Add(existingChildVariable);
            }
        }
        /// <summary>
        /// String and WString parents keep their own size, which may be null; all other types get
        /// 0.
        /// </summary>
        private static int? GetParentSize(Variable parent)
        {
            return parent.DataType == PropertyTypeMapper.String || parent.DataType == PropertyTypeMapper.WString ? parent.Size : 0;
        }

        /// <summary>
        /// Only fills gaps: an empty InitialValue gets the type default, and a null Size on String
        /// or WString gets the default size.
        /// </summary>
        private static void UpdateInitialValues(Variable variable)
        {
            if (PrimitiveValueConverter.IsEmpty(variable.InitialValue))
            {
                variable.InitialValue = VariableHelper.GetDefaultInitialValue(variable.DataType);
            }
            if (variable.DataType == PropertyTypeMapper.String || variable.DataType == PropertyTypeMapper.WString)
            {
                if(variable.Size == null)
                {
                    variable.Size = VariableHelper.GetDefaultSize(variable.DataType);
                }
            }
        }
        /// <summary>
        /// Resolves the equipment named in the variable's Source binding text and hands off the
        /// address calculation. It does nothing when there is no Source binding or the equipment is
        /// not found by name.
        /// </summary>
        private void GetEquipmentAndUpdateDeviceAddressForChildren(Variable model, IExistingVariableTypeAndDriverInfo existingVariableTypeAndDriverInfo, IVariableChangeResult variableModifyResult, bool byDeviceAddressPatch, bool isArrayOrDimensionPatch = false)
        {

            var variableSource = model.GetValueOrDefault<BindingValue>(nameof(Variable.Source));
            if (variableSource == null)
            {
                return;
            }
            var bindingNameWithTickerPath = BindingHelper.TrimEquipmentNameFromBinding(variableSource.BindingText);

            if (!existingVariableTypeAndDriverInfo.EquipmentsByName.TryGetValue(bindingNameWithTickerPath, out var equipment)) { return; }

            // The driver is the equipment's parent, looked up by ParentId.
            var driver = existingVariableTypeAndDriverInfo.DriversById[equipment.ParentId];

            ApplyDeviceAddressForChildren(model, driver, equipment, variableModifyResult, byDeviceAddressPatch, isArrayOrDimensionPatch);
        }

        /// <summary>
        /// Gives device addresses to the non-intermediate descendants. Either the parent's address
        /// is copied down to each of them, or one address per descendant is computed from the
        /// driver.
        /// </summary>
        private void ApplyDeviceAddressForChildren(Variable model, Driver driver, Equipment equipment, IVariableChangeResult variableModifyResult, bool byDeviceAddressPatch, bool isArrayOrDimensionPatch = false)
        {
            var variableChildren = FlattenChildrenExcludingIntermediateVariables(model).ToList();
            if (!variableChildren.Any())
            {
                return;
            }

            if (byDeviceAddressPatch)
            {
                // A device address patch that empties the parent's address clears the address on
                // every descendant.
                if (string.IsNullOrEmpty(model.DeviceAddress))
                {
                    variableChildren.ForEach(c =>
                    {
                        c.DeviceAddress = null;
                        variableModifyResult.VariablesToUpdate[c.UniqueId] = c;
                        variableModifyResult.Changes.Add(ChangeType.Modify, GetChangeInfo(c, nameof(Variable.DeviceAddress)));
                    });
                    return;
                }

                if (equipment == null || driver == null)
                {
                    return;
                }
            }

            // The decision is based on the first descendant's data type only.
            var isTagNode = IsTagNode(driver, equipment, variableChildren.First().DataType);
            if (isTagNode)
            {
                // For tag nodes, the parent's address moves to every descendant unchanged and the
                // parent's own address is cleared.
                if (!string.IsNullOrWhiteSpace(model.DeviceAddress))
                {
                    variableChildren.ForEach(c =>
                    {
                        c.DeviceAddress = model.DeviceAddress;
                        variableModifyResult.VariablesToUpdate[c.UniqueId] = c;
                        variableModifyResult.Changes.Add(ChangeType.Modify, GetChangeInfo(c, nameof(Variable.DeviceAddress)));
                    });
                    model.DeviceAddress = null;
                    variableModifyResult.VariablesToUpdate[model.UniqueId] = model;
                    variableModifyResult.Changes.Add(ChangeType.Modify, GetChangeInfo(model, nameof(Variable.DeviceAddress)));
                }

                return;
            }

            var variableTypes = new VariableTypes[variableChildren.Count];
            var sizes = new uint[variableChildren.Count];

            // types and sizes are parallel arrays in descendant order; a missing size counts as 0.
            // A data type that is not a VariableTypes name throws.
            for (int index = 0; index < variableChildren.Count; index++)
            {
                if (variableChildren[index].DataType.TryParseToEnum<VariableTypes>(out var type))
                {
                    variableTypes[index] = type;
                }
                else
                {
                    throw new InvalidOperationException("Type should be primitive type");
                }

                sizes[index] = (uint)(variableChildren[index].Size ?? 0);
            }

            // The driver manager receives the first type separately as well as the full arrays.
            // Its addresses are assigned back by position.
            var addresses = _serviceDependencies.ServiceProvider.GetService<IDriverManagerInterface>().GetAllMemberAddress(equipment, 
                model.DeviceAddress, variableTypes.FirstOrDefault(), variableTypes, sizes, driver);
            AssignAddressToChildren(variableChildren, addresses, variableModifyResult, isArrayOrDimensionPatch);
        }

        /// <summary>
        /// Pairs descendants with addresses by position and stops at the shorter list. Example: 4
        /// descendants and 3 addresses leave the fourth unchanged. During array or dimension
        /// patches, values are set without separate change records.
        /// </summary>
        private static void AssignAddressToChildren(List<Variable> variableChildren, string[] addresses,
            IVariableChangeResult variableModifyResult, bool isArrayOrDimensionPatch)
        {
            using (var enumerator = variableChildren.GetEnumerator())
            {
                var stringEnumerator = addresses.GetEnumerator();
                while (enumerator.MoveNext() && stringEnumerator.MoveNext())
                {
                    var variable = enumerator.Current;
                    if (variable == null)
                    {
                        continue;
                    }
                    variable.DeviceAddress = stringEnumerator.Current?.ToString();
                    if (isArrayOrDimensionPatch)
                    {
                        continue;
                    }
                    variableModifyResult.VariablesToUpdate[variable.UniqueId] = variable;
                    variableModifyResult.Changes.Add(ChangeType.Modify, GetChangeInfo(variable, nameof(Variable.DeviceAddress)));
                }
            }
        }

        /// <summary>
        /// True when the device address property definitions for this driver, equipment and data
        /// type include the Tag property; a null definition list counts as false.
        /// </summary>
        private bool IsTagNode(Driver driver, Equipment equipment, string variableDataType)
        {
            return _serviceDependencies.ServiceProvider
                .GetService<IDeviceAddressPropertyDefinitionReader>()
                .GetDeviceAddressPropertyDefinition(driver.ModuleName, driver.Id, equipment.Id, equipment.UniqueId, variableDataType)
                ?.Any(x => x.PropertyFullName == PropertyNames.Tag) ?? false;
        }

        /// <summary>
        /// Orders all descendants by Order and drops intermediate ones. Within trees built by
        /// UpdateUdtChildElements, Order is numbered depth-first across the whole tree, so this
        /// sequence is the one the address arrays line up with.
        /// </summary>
        private static IEnumerable<Variable> FlattenChildrenExcludingIntermediateVariables(Variable variable)
        {
            return variable.Children.OrderBy(v => v.Order).EnumerateHierarchy
                (p => p.Children).Where(x => !VariableHelper.IsIntermediateVariable(x)).OrderBy(v => v.Order);
        }

        /// <summary>
        /// Same ordering as FlattenChildrenExcludingIntermediateVariables, but intermediate
        /// variables are kept.
        /// </summary>
        private static IEnumerable<Variable> FlattenAllChildrenVariables(Variable variable)
        {
            return variable.Children.OrderBy(v => v.Order).EnumerateHierarchy
                (p => p.Children).OrderBy(v => v.Order);
        }
    }
}
