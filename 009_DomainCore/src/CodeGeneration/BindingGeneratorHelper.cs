namespace Domain.Core.CodeGeneration
{
    using Bellero.Shared.Extensions;
    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using Domain.Core.VariableManagement;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Binding generator helper class, which helps to generate characters for the respective elements.
    /// </summary>
    internal static class BindingGeneratorHelper
    {
        /// <summary>
        /// Container binding filter dictionary
        /// </summary>
        private static readonly IDictionary<string, string> ContainerBindingFilter = GetContainerBindingFilter();

        /// <summary>
        /// Checks if the property value is for a container
        /// </summary>
        /// <param name="propertyObject">The PropertyObject instance against which the check needs to be performed</param>
        /// <param name="property">The Property instance to checl</param>
        /// <returns>Returns a boolean indicating the result of the check</returns>
        public static bool IsCurrentValueForContainer(PropertyObject propertyObject, IProperty property)
        {
            // Only element subtypes listed in the filter count, and only for the one property
            // named for that subtype. A null SubType is rejected before the lookup, since
            // Dictionary throws on a null key.
            return propertyObject.SubType != null && ContainerBindingFilter.TryGetValue(propertyObject.SubType, out string propertyName)
                && propertyName == property.Name;
        }

        /// <summary>
        /// Populates the local variable section and gets the variable id.
        /// </summary>
        /// <param name="screenOutput">The screen output</param>
        /// <param name="bindingSourceObjectId">Binding source object Id</param>
        /// <param name="objectFullName">Target object full name</param>
        /// <param name="propertyFullName">Target property full Name</param>
        /// <param name="localVariableService">Local variable service</param>
        /// <param name="codeGenerationContext">Code generation context</param>
        /// <param name="ScreenId">screen id</param>
        /// <returns>returns task</returns>
        public static async Task PopulateLocalVariableSectionAndGetVariableIdAsync(ScreenOutput screenOutput, Guid bindingSourceObjectId, string objectFullName, string propertyFullName, ILocalVariableService localVariableService, CodeGenerationContext codeGenerationContext, Guid? ScreenId)
        {
            LocalVariable localVariable = await localVariableService.GetByFilterAsync<LocalVariable>(r => r.UniqueId == bindingSourceObjectId, new GetOptions { IncludeChildren = true }).FirstOrDefaultAsync().ConfigureAwait(false);
            if (localVariable is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Invalid binding source guid for Local Variable", screenOutput);
            }

            bool isAdded;
            if (localVariable.IsArray)
            {
                // Dimension is a comma-separated list of extents, such as "2,3". int.Parse throws
                // on a non-numeric entry, and an empty list would make First() throw.
                var dimensions = localVariable.Dimension.Split(',').Select(int.Parse).ToList();
                var arrayLocalVariable = new LocalVariableGenerationHelper.ArrayLocalVariable(objectFullName) { Type = "ARRAY", SubType = localVariable.DataType, Dimension = dimensions };
                var arrayLocalVariables = new object[dimensions.First()];

                // The returned index path is ignored here because no child name is passed, so no
                // single element is being located.
                PopulateChildrenInfoRecursiveAndReturnChildIndex(arrayLocalVariables, localVariable, 0, dimensions);
                arrayLocalVariable.Value = arrayLocalVariables;
                isAdded = screenOutput.LocalVariables.Add(arrayLocalVariable);
            }
            else
            {
                // A non-array variable that has a parent is an element of an array variable. The
                // whole parent array is emitted, plus an element entry that points into it by
                // index path.
                if (localVariable.ParentId.HasValue)
                {
                    var parentVariable = await localVariableService.GetByIdAsync<LocalVariable>(localVariable.ParentId.Value, new GetOptions { IncludeChildren = true }).ConfigureAwait(false);
                    if (parentVariable is null)
                    {
                        throw new ObjectNotFoundException(localVariable.ParentId.Value, ObjectType.LocalVariable);
                    }

                    var dimensions = parentVariable.Dimension.Split(',').Select(int.Parse).ToList();
                    var parentArrayLocalVariable = new LocalVariableGenerationHelper.ArrayLocalVariable(((PropertyObject)parentVariable).Name)
                    {
                        Type = "ARRAY",
                        SubType = parentVariable.DataType,
                        Dimension = dimensions,
                    };

                    var parentArrayLocalVariables = new object[dimensions.First()];
                    // Only here is the child name passed, so the walk also records the element's
                    // position in the parent's flattened children.
                    var index = PopulateChildrenInfoRecursiveAndReturnChildIndex(parentArrayLocalVariables, parentVariable, 0, dimensions, localVariable.Name);

                    parentArrayLocalVariable.Value = parentArrayLocalVariables;

                    var elemLocalVariable = new LocalVariableGenerationHelper.ArrayElementLocalVariable(objectFullName)
                    {
                        Target = $"{"LocalVariables"}['{parentVariable.Name}']",
                        Index = index,
                    };

                    // The parent array must be registered too, or the element's Target would point
                    // at nothing. Its Add result is ignored, so a parent already present from
                    // another binding is acceptable.
                    screenOutput.LocalVariables.Add(parentArrayLocalVariable);
                    // isAdded follows only the element entry, so the binding below is emitted only
                    // the first time this element is added.
                    isAdded = screenOutput.LocalVariables.Add(elemLocalVariable);
                }
                else
                {
                    isAdded = screenOutput.LocalVariables.Add(LocalVariableGenerationHelper.GetLocalVariable(localVariable, false));
                }
            }

            // A binding is added only for a newly added entry whose own value is a binding that
            // does not already feed the target property. This keeps a variable from binding to
            // itself twice or being emitted twice.
            if (isAdded && HasValidBinding(localVariable, propertyFullName))
            {
                await codeGenerationContext.BindingGenerator.AddBindingToScreenOutputAsync(localVariable.GetProperty("Value"), localVariable, screenOutput, ScreenId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Checks whether the local variable holds a binding value that is not yet bound to the given property
        /// </summary>
        /// <param name="localVariable">Local variable instance</param>
        /// <param name="propertyFullName">Target property full name</param>
        /// <returns>Returns a boolean indicating the result of the check</returns>
        private static bool HasValidBinding(LocalVariable localVariable, string propertyFullName)
        {
            // The cast assumes every binding source is a BindingParticipant, and it throws
            // otherwise.
            return localVariable.Value is BindingValue value && !value.BindingSources.Any(binding => binding.ObjectId == localVariable.UniqueId && ((BindingParticipant)binding).PropertyFullName == propertyFullName);
        }

        /// <summary>
        /// Populates indirect local variable section
        /// </summary>
        /// <param name="indirectValues">indirect values dictionary to be populated</param>
        /// <param name="screenOutput"> The Screen output instance</param>
        /// <param name="bindingSourceObjectId">binding source object id</param>
        /// <param name="objectFullName">objectFullName</param>
        /// <param name="localVariableService">Local variable service object</param>
        /// <param name="list">list of dimensions</param>
        public static async Task PopulateIndirectLocalVariableSectionAsync(
            IDictionary<string, object> indirectValues,
            ScreenOutput screenOutput,
            Guid bindingSourceObjectId,
            string objectFullName,
            ILocalVariableService localVariableService,
            IList<object> list)
        {
            var localVariable = await localVariableService.GetByIdAsync<LocalVariable>(bindingSourceObjectId, new GetOptions { IncludeChildren = true }).ConfigureAwait(false);
            if (localVariable is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Invalid binding source guid for Local Variable", screenOutput);
            }

            if (localVariable.IsArray)
            {
                var listDimensions = localVariable.Dimension.Split(',').Select(int.Parse).ToList();
                var arrayLocalVariable = new LocalVariableGenerationHelper.ArrayLocalVariable(objectFullName)
                {
                    Type = "ARRAY",
                    SubType = localVariable.DataType,
                    Dimension = listDimensions,
                };

                var arrayLocalVariables = new object[listDimensions.First()];
                PopulateChildrenInfoRecursiveAndReturnChildIndex(arrayLocalVariables, localVariable, 0, listDimensions);

                arrayLocalVariable.Value = arrayLocalVariables;
                screenOutput.LocalVariables.Add(arrayLocalVariable);
            }
            else
            {
                if (localVariable.ParentId.HasValue)
                {
                    var parentLocalVariable = await localVariableService.GetByIdAsync<LocalVariable>(localVariable.ParentId.Value, new GetOptions { IncludeChildren = true }).ConfigureAwait(false);
                    if (parentLocalVariable is null)
                    {
                        throw CodeGenerationExceptionHelper.CreateException("Invalid binding source guid for Local Variable", screenOutput);
                    }

                    var parentListDimensions = parentLocalVariable.Dimension.Split(',').Select(int.Parse).ToList();
                    var parentArrayLocalVariable = new LocalVariableGenerationHelper.ArrayLocalVariable(parentLocalVariable.Name)
                    {
                        Type = "ARRAY",
                        SubType = parentLocalVariable.DataType,
                        Dimension = parentListDimensions,
                    };

                    var parentArrayLocalVariables = new object[parentListDimensions.First()];
                    // The computed index is discarded here, and the walk only fills the parent's
                    // values.
                    PopulateChildrenInfoRecursiveAndReturnChildIndex(parentArrayLocalVariables, parentLocalVariable, 0, parentListDimensions, localVariable.Name);
                    parentArrayLocalVariable.Value = parentArrayLocalVariables;

                    // The name comes from the current entry count, so it is only unique if no
                    // entries are removed. It is computed before the two Adds below.
                    var indirectVariable = FormattableString.Invariant($"IndirectVariable{screenOutput.LocalVariables.Count + 1}");
                    var elemLocalVariable = new LocalVariableGenerationHelper.ArrayElementLocalVariable(indirectVariable)
                    {
                        Target = $"{"LocalVariables"}['{parentLocalVariable.Name}']",
                        Index = list,
                    };

                    screenOutput.LocalVariables.Add(parentArrayLocalVariable);
                    screenOutput.LocalVariables.Add(elemLocalVariable);

                    // These keys tell the caller to resolve the indirect binding through the
                    // generated element entry instead of the variable itself.
                    indirectValues["ObjectType"] = "LocalVariables";
                    indirectValues["ObjectName"] = indirectVariable;
                }
                else
                {
                    screenOutput.LocalVariables.Add(LocalVariableGenerationHelper.GetLocalVariable(localVariable, false));
                }
            }
        }

        /// <summary>
        /// Populates Array, ArrayElement and other variable types info and returns child index
        /// </summary>
        /// <param name="collection">collection of LocalVariables</param>
        /// <param name="parentVariable">LocalVariable instance</param>
        /// <param name="flatChildOrder">local variable child order</param>
        /// <param name="dimensions">list of dimensions</param>
        /// <param name="childVariableName">child variable name</param>
        /// <returns>flat list index</returns>
        private static IList<object> PopulateChildrenInfoRecursiveAndReturnChildIndex(object[] collection, LocalVariable parentVariable, int flatChildOrder, List<int> dimensions, string childVariableName = null)
        {
            // The list ends up holding one index per dimension for the named child, outermost
            // first, and stays empty when no child name is given or none matches. For a [2,3]
            // array whose matching child is the fifth in flat order, it comes back as [1,1].
            IList<object> levelIndices = new List<object>(dimensions.Count);
            bool isIndexObtained = false;
            PopulateChildrenInfo(collection, parentVariable, dimensions, ref flatChildOrder, levelIndices, ref isIndexObtained, childVariableName);

            return levelIndices;
        }

        /// <summary>
        /// Populates Array, ArrayElement and other variable types info
        /// </summary>
        /// <param name="childValues">childValues array </param>
        /// <param name="parentVariable">LocalVariables instance</param>
        /// <param name="dimensions">list of dimensions of the array</param>
        /// <param name="flatChildOrder">local variable child order which increments after generation</param>
        /// <param name="levelIndices">list of indexes at all the dimensions</param>
        /// <param name="isIndexObtained">whether the child variable index is completely obtained</param>
        /// <param name="childVariableName">child variable name</param>
        private static void PopulateChildrenInfo(object[] childValues, LocalVariable parentVariable, IList<int> dimensions, ref int flatChildOrder, IList<object> levelIndices, ref bool isIndexObtained, string childVariableName = null)
        {
            // Children are matched by flat Order, counted in row-major order. A [2,3] array visits
            // Orders 0..5 as [0][0], [0][1], [0][2], [1][0] and so on. flatChildOrder is passed by
            // ref so the count carries across sibling sub-arrays.
            for (int index = 0; index < dimensions.First(); index++)
            {
                if (dimensions.Count == 1)
                {
                    var order = flatChildOrder;
                    var localVariable = parentVariable.Children.FirstOrDefault(child => child.Order == order);
                    // With no child name given, childVariableName is null, so any Order with no
                    // matching child also passes this check. A null entry is then handed on as the
                    // element value.
                    if (localVariable?.Name == childVariableName)
                    {
                        // This is the innermost level, so adding the index here completes the path
                        // that the outer levels pushed on their way down.
                        levelIndices.Add(index);
                        isIndexObtained = true;
                    }

                    childValues[index] = LocalVariableGenerationHelper.GetLocalVariable(localVariable, true);
                    flatChildOrder++;
                }
                else
                {
                    // The outer index is pushed before the recursion so the inner level can
                    // complete the path. Once the index is found, later siblings must not push or
                    // pop, or they would corrupt the finished path.
                    if (!isIndexObtained)
                    {
                        levelIndices.Add(index);
                    }

                    // Each nested level is an array sized by the next dimension. A "2,3" dimension
                    // string yields two object[3] arrays inside an object[2].
                    var secondInnerCollection = new object[dimensions.Skip(1).ToList().First()];

                    PopulateChildrenInfo(secondInnerCollection, parentVariable, dimensions.Skip(1).ToList(), ref flatChildOrder, levelIndices, ref isIndexObtained, childVariableName);
                    childValues[index] = secondInnerCollection;

                    // Nothing matched in this sub-array, so the tentative index is popped before
                    // the next sibling is tried. Without this, stale indices would pile up ahead
                    // of the real ones.
                    if (!isIndexObtained)
                    {
                        levelIndices.RemoveAt(levelIndices.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Binding Generator context
        /// </summary>
        /// <param name="serviceFactory">Service factory</param>
        /// <param name="targetProperty">Target property</param>
        /// <param name="targetPropertyObject">Target property object</param>
        /// <param name="codeGenerationContext">Code generation context</param>
        /// <param name="bindingValue">Binding system value</param>
        /// <param name="screenId">Screen id</param>
        /// <returns>BindingGenerator context</returns>
        public static BindingGeneratorContext GetBindingGeneratorContext(IServiceFactory serviceFactory, IProperty targetProperty, PropertyObject targetPropertyObject, CodeGenerationContext codeGenerationContext, BindingValue bindingValue, Guid? screenId = null)
        {
            return new BindingGeneratorContext(serviceFactory, codeGenerationContext, targetProperty.FullName, bindingValue, targetPropertyObject)
            {
                BindingText = bindingValue.BindingText,
                ScreenId = screenId,
                BindingMode = bindingValue.BindingMode,
            };
        }

        /// <summary>
        /// Gets the Binding Generator context
        /// </summary>
        /// <param name="serviceFactory">Service factory</param>
        /// <param name="binding">Binding</param>
        /// <param name="codeGenerationContext">Code generation context</param>
        /// <param name="objectType">Object type</param>
        /// <returns>BindingGenerator context</returns>
        public static BindingGeneratorContext GetBindingGeneratorContext(IServiceFactory serviceFactory, Binding binding, CodeGenerationContext codeGenerationContext, ObjectType objectType)
        {
            // The target must be a BindingParticipant for the name and subtype casts to succeed.
            return new BindingGeneratorContext(serviceFactory, binding.BindingTarget.PropertyFullName, binding.BindingSources, binding.ConverterId, codeGenerationContext, ((BindingParticipant)binding.BindingTarget).ObjectFullName, objectType, binding.BindingTarget.ObjectId, ((BindingParticipant)binding.BindingTarget).SubType)
            {
                BindingText = binding.BindingText,
                BindingMode = binding.Mode,
            };
        }

        /// <summary>
        /// Gets the variable information
        /// </summary>
        /// <param name="bindingSourceObjectId">binding source object id</param>
        /// <param name="variableName">variable name</param>
        /// <param name="objectType">object type</param>
        /// <param name="codeGenerationContext">code generation context</param>
        /// <param name="screenId">screen id</param>
        /// <returns>returns VariableInfo</returns>
        public static async Task<VariableInfo> GetVariableInfoAsync(Guid bindingSourceObjectId, string variableName, ObjectType objectType, CodeGenerationContext codeGenerationContext, Guid? screenId)
        {
            var properties = await codeGenerationContext.PropertyValueCache.GetPropertiesAsync(objectType, bindingSourceObjectId, screenId).ConfigureAwait(false);
            if (properties is null)
            {
                throw new ObjectNotFoundException(bindingSourceObjectId, objectType);
            }

            // The numeric Id goes into VariableInfo together with the type code, so a missing or
            // non-long Id is fatal.
            if (!properties.TryGetPropertyValue<long>("Id", out long variableId))
            {
                throw new KeyNotFoundException("Id");
            }

            if (!properties.TryGetValue("DataType", out PropertyInfo propertyInfo))
            {
                throw new KeyNotFoundException("DataType");
            }

            string variableType;
            // A DataType that is not a primitive VariableTypes value means a compound type.
            // IsArray then decides between ARRAY and STRUCTURE.
            if (!PrimitiveValueConverter.TryConvert(propertyInfo.Value, out VariableTypes valueAsType))
            {
                if (!properties.TryGetValue("IsArray", out PropertyInfo listPropertyInfo) || !PrimitiveValueConverter.TryConvert(listPropertyInfo.Value, out bool isArray))
                {
                    throw new InvalidOperationException("IsArray property is not present or is not of the required type");
                }

                variableType = isArray ? "ARRAY" : "STRUCTURE";
            }
            else
            {
                variableType = valueAsType.ToString();
            }

            // Every type name, including the ARRAY and STRUCTURE fallbacks, must have an entry in
            // the hex mapper, or generation fails here.
            if (!CodeGeneratorHelper.VariableTypeHexValueMapper.TryGetValue(variableType, out uint variableTypeHexCode))
            {
                throw new InvalidOperationException("Invalid variable type");
            }

            return new VariableInfo(variableName, variableId, variableTypeHexCode);
        }

        /// <summary>
        /// Used in Generator event triggers; triggered when any Generator passed an element is generated
        /// </summary>
        /// <param name="objectName"> The Object name corresponding to the Generating item</param>
        /// <param name="isPropertyHidden"> The boolean flag which indicates the Element generation status</param>
        /// <returns> Returns the boolean flag</returns>
        public static bool IsGenerate(string objectName, bool isPropertyHidden = false)
        {
            // This is true only for a NumericDisplay whose property is hidden. Every other element
            // returns false.
            return (objectName == "NumericDisplay") && isPropertyHidden;
        }

        /// <summary>
        /// Used to detect whether the given property of the Object is elligible for the current operation
        /// </summary>
        /// <param name="objName">The Object name corresponding to the Generating item</param>
        /// <param name="propName">The Property name corresponding to the Generating item</param>
        /// <returns>Returns the boolean flag</returns>
        public static bool IsPropertyGenerate(string objName, string propName)
        {
            // Only the listed element and property pairs are generated, and unknown elements
            // return false.
            return objName switch
            {
                "BlockTrend" => propName == "Variable",
                "TrendGraph" => propName == "GroupName" || propName == "Variable",
                "N-StateLamp" => propName == "Variable",
                "AlarmSummary" => propName == "AlarmGroups",
                _ => false,
            };
        }

        /// <summary>
        /// Gets the container binding filter dictionary object
        /// </summary>
        /// <returns>returns ContainerBinding named dictionary object</returns>
        private static IDictionary<string, string> GetContainerBindingFilter()
        {
            // Keys are exact, case-sensitive element subtype names. Most map to CurrentValue, and
            // WebBrowser maps to URLPath.
            return new Dictionary<string, string>
            {
                { "DateTimeDisplay", "CurrentValue" },
                { "AddressDisplay", "CurrentValue" },
                { "N-StateLamp", "CurrentValue" },
                { "Pipe", "CurrentValue" },
                { "TimeDisplay", "CurrentValue" },
                { "StringDisplay", "CurrentValue" },
                { "WebBrowser", "URLPath" },
                { "CheckBox", "CurrentValue" },
                { "Lamp", "CurrentValue" },
                { "RadioButton", "CurrentValue" },
                { "ToggleSwitch", "CurrentValue" },
                { "SimpleLamp", "CurrentValue" },
            };
        }
    }
}
