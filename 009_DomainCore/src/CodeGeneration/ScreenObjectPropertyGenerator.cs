/*
 * Turns one screen object's property tree into PropertyOutput maps for code generation and records
 * the object's bindings and variable references in the shared ScreenOutput. GenerateAsync walks
 * the top-level properties. For each one it first lets WriteBindingToScreenOutputAsync register or
 * fully write a binding. It then lets the virtual GeneratePropertyOutputOverride claim the
 * property, and otherwise asks NeedGenerate whether a value is worth emitting. Properties that get
 * through are dispatched by shape: single values, lists and structs, with structs recursing
 * through GeneratePropertiesAsync. Block trend channels also resolve their bound variable array to
 * a starting element through the PropertyValueCache and the variable services. PropertyObject,
 * CodeGenerationContext and ScreenId are shared by every step and decide most special cases
 * through the object's SubType and its parent's Type.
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
using Domain.Core.ConverterManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using static Domain.Core.CodeGeneration.CodeGeneratorHelper;
using ObjectType = Domain.Core.Common.ObjectType;
using static Domain.Core.CodeGeneration.ContainerConstants;
using static Domain.Core.CodeGeneration.NumericDisplayConstants;
using static Domain.Core.CodeGeneration.PropertyOutputHelper;
using static Domain.Core.CodeGeneration.ResourceGenerator;
using static Domain.Core.CodeGeneration.ShadowPropertyConstants;
using static Domain.Core.PropertySystem.BindingValue;
using static Domain.Core.PropertySystem.BrushTypes;
using static Domain.Core.PropertySystem.GraphicObjectDefaultValueManager;

namespace Domain.Core.CodeGeneration
{
    internal partial class ScreenObjectPropertyGenerator
    {
        /// <summary>
        /// Object whose Properties are walked; every full-name lookup (GetValue, GetProperty,
        /// TryGetValue) goes against it, and its SubType and Parent.Type select most of the special
        /// cases below.
        /// </summary>
        protected readonly PropertyObject PropertyObject;
        private readonly IResourceProviderFactory _resourceProviderFactory;
        /// <summary>
        /// Full property names, taken from the object's subtype, that NeedGenerate drops before any
        /// other rule; a name listed here is skipped even when ForceGenerate would keep it.
        /// </summary>
        private readonly HashSet<string> _excludedProperties;
        /// <summary>
        /// Used only by GenerateScrollAreaValueAsync to fill unset scroll sizes from the current
        /// target's resolution.
        /// </summary>
        private readonly ITargetService _targetService;
        /// <summary>
        /// Queried for the child elements of variable arrays when a block trend channel is bound to
        /// a variable.
        /// </summary>
        private readonly IVariableService _variableService;
        /// <summary>
        /// Lazy, so the local variable service is resolved only when a block trend channel binds a
        /// local variable; it is created for the context's store and the screen id given to the
        /// constructor.
        /// </summary>
        private readonly Lazy<ILocalVariableService> _localVariableService;

        /// <summary>
        /// A null propertyObject, serviceFactory or codeGenerationContext throws, and a missing
        /// IResourceProviderFactory throws InvalidOperation; the target and variable services are
        /// stored as returned, without checks.
        /// </summary>
        public ScreenObjectPropertyGenerator(PropertyObject propertyObject, IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, Guid? screenId)
        {
            PropertyObject = propertyObject ?? throw Exceptions.ArgumentNull(nameof(propertyObject));
            ServiceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
            CodeGenerationContext = codeGenerationContext ?? throw new ArgumentNullException(nameof(codeGenerationContext));
            ScreenId = screenId;

            _resourceProviderFactory = serviceFactory.GetService<IResourceProviderFactory>() ?? throw Exceptions.InvalidOperation("ResourceProviderFactory is not initialized");
            _excludedProperties = propertyObject.SubType.GetExcludePropertyNames();
            _targetService = serviceFactory.GetService<ITargetService>();
            _variableService = serviceFactory.GetService<IVariableService>(codeGenerationContext.StoreInfo);
            _localVariableService = new Lazy<ILocalVariableService>(() => serviceFactory.GetService<ILocalVariableService>(codeGenerationContext.StoreInfo, screenId));
        }

        protected IServiceFactory ServiceFactory { get; }

        protected CodeGenerationContext CodeGenerationContext { get; }

        protected Guid? ScreenId { get; }

        /// <summary>
        /// Entry point and the only call that passes needToGenerateBinding true, so only top-level
        /// properties go through WriteBindingToScreenOutputAsync; nested structs recurse with false
        /// and get their bindings registered by WriteBindingForPropertyCollectionAsync instead.
        /// </summary>
        public virtual async Task<PropertyOutput> GenerateAsync(ScreenOutput screenOutput)
        {
            return await GeneratePropertiesAsync(PropertyObject.Properties, screenOutput, true).ConfigureAwait(false);
        }

        /// <summary>
        /// For each property the order is: binding handling, then the override hook, then
        /// NeedGenerate, then shape-based output; a property that drops out at any step adds no key
        /// to the result.
        /// </summary>
        private async Task<PropertyOutput> GeneratePropertiesAsync(IPropertyCollection properties, ScreenOutput screenOutput, bool needToGenerateBinding = false)
        {
            var result = new PropertyOutput();
            foreach (var property in properties)
            {
                // True means the binding's output is complete, written into result or into
                // screenOutput, so running the normal value output as well would emit the property
                // twice.
                if (needToGenerateBinding && await WriteBindingToScreenOutputAsync(screenOutput, property, result).ConfigureAwait(false))
                {
                    continue;
                }

                var (handled, ignore, propertyName, value) = await GeneratePropertyOutputOverride(property, screenOutput).ConfigureAwait(false);
                // When the override claims the property or returns a value, NeedGenerate is not
                // consulted; an unclaimed override with a non-null value still goes on to
                // GenerateOutputAsync, which does not use that value.
                if (!(handled || value != null) && !await NeedGenerate(property).ConfigureAwait(false))
                {
                    continue;
                }

                // The override may rename the output key; a null name keeps the property's own
                // name.
                propertyName ??= property.Name;
                if (handled)
                {
                    // Claimed but ignored means the property is consumed with no output, for
                    // example an ImagePath left at its default.
                    if (!ignore)
                    {
                        result.Add(propertyName, value);
                    }

                    continue;
                }

                await GenerateOutputAsync(property, result, screenOutput).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Reads one field of a struct column by joining the column's full name and the field name,
        /// e.g. column "Columns[0]" with "Header" reads "Columns[0].Header". A LanguageTableText
        /// binding whose first source ObjectFullName parses as Int64 yields that number. Any other
        /// value is returned unchanged. Such a binding must have at least one source, since First
        /// throws on an empty sequence.
        /// </summary>
        protected object GetValueFromStructProperty(string propertyName, IStructProperty column)
        {
            var fullName = $"{column.FullName}.{propertyName}";
            var value = PropertyObject.GetValue(fullName);

            if (value is BindingValue bindingValue &&
                IsLanguageTableText(bindingValue.BindingType) &&
                bindingValue.BindingSources.First().ObjectFullName.TryParseToInt64(out var result))
            {
                return result;
            }

            return value;
        }

        /// <summary>
        /// Returns true only when the property is finished and the caller must skip it; false lets
        /// the property continue through the override and NeedGenerate, even after a binding was
        /// registered here.
        /// </summary>
        private async Task<bool> WriteBindingToScreenOutputAsync(ScreenOutput screenOutput, IProperty property, PropertyOutput result)
        {
            var propertyValue = property.GetValue();
            // LanguageTableText bindings are not registered as screen bindings;
            // GenerateBindingToContainerAsync later turns them into a numeric text id in the
            // property value.
            if (propertyValue is BindingValue && IsLanguageTableText(((BindingValue)propertyValue).BindingType))
            {
                return false;
            }

            // Binding To Container is handled in base object.
            if (ContainerBindingPropertyTypes.Contains(property.Type))
            {
                return false;
            }

            switch (property)
            {
                case ISingleValueProperty singleValueProperty when propertyValue is BindingValue propertyBindingValue:
                    // For a container's current value, the generated binding source (with its
                    // expression) becomes the property's output value instead of a separate screen
                    // binding.
                    if (BindingGeneratorHelper.IsCurrentValueForContainer(PropertyObject, singleValueProperty))
                    {
                        result.Add(property.Name, await GetBindingDataAsync(singleValueProperty, screenOutput, false).ConfigureAwait(false));
                        return true;
                    }

                    // Every other bound single value is registered in screenOutput here; whether a
                    // plain value is also emitted is decided by the checks below and by
                    // NeedGenerate.
                    await CodeGenerationContext.BindingGenerator.AddBindingToScreenOutputAsync(property, PropertyObject, screenOutput, ScreenId)
                                               .ConfigureAwait(false);

                    // handle SubType ones here(in Trend Graph it's BlockBinding) , this one is NumericDisplay and it's for trend entries in numeric display (current value)
                    if (PropertyObject.SubType == NumericDisplayType && singleValueProperty.Name == "CurrentValue")
                    {
                        result.Add("BindingSource", await GetBindingDataAsync(singleValueProperty, screenOutput, true).ConfigureAwait(false));
                        return true;
                    }

                    switch (PropertyObject.SubType)
                    {
                        // A bound Width or Height of a group object still gets a literal size: the
                        // binding's fallback value, else the desired width or height. It returns
                        // true even when PropertyObject is not a GraphicObject, in which case no
                        // size key is added.
                        case GroupObjectType when singleValueProperty.Name is "Width" or "Height":
                            if (PropertyObject is GraphicObject graphicObject)
                            {
                                result.Add(singleValueProperty.Name,
                                           propertyBindingValue.FallbackValue ?? (singleValueProperty.Name == "Width"
                                                                                      ? graphicObject.DesiredWidth
                                                                                      : graphicObject.DesiredHeight));
                            }

                            return true;
                    }

                    // Remaining bound single values return false, and NeedGenerate's
                    // CanGenerateBindingToContainer then drops them unless they are language-text
                    // or container bindings, forced, or root alignment properties.
                    break;
                // For a struct, only its nested bindings are registered; returning false lets its
                // unbound members be emitted normally by GenerateOutputAsync.
                case IPropertyCollection structProperty:
                    await WriteBindingForPropertyCollectionAsync(screenOutput, structProperty).ConfigureAwait(false);
                    break;
            }

            return false;
        }

        /// <summary>
        /// Registers every bound single-value leaf at any depth, descending through each nested
        /// IPropertyCollection, whether a struct or a list.
        /// </summary>
        private async Task WriteBindingForPropertyCollectionAsync(ScreenOutput screenOutput, IPropertyCollection structProperty)
        {
            foreach (var innerProperty in structProperty)
            {
                switch (innerProperty)
                {
                    case ISingleValueProperty _ when innerProperty.GetValue() is BindingValue:
                        await CodeGenerationContext.BindingGenerator.AddBindingToScreenOutputAsync(innerProperty, PropertyObject, screenOutput, ScreenId)
                                                   .ConfigureAwait(false);
                        break;
                    case IPropertyCollection innerStructProperty:
                        await WriteBindingForPropertyCollectionAsync(screenOutput, innerStructProperty).ConfigureAwait(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatches on the property's shape; properties that are none of the three shapes produce
        /// no output.
        /// </summary>
        private async Task GenerateOutputAsync(IProperty property, PropertyOutput result, ScreenOutput screenOutput)
        {
            switch (property)
            {
                case ISingleValueProperty singleValueProperty:
                    await GetSingleValuePropertyOutputAsync(singleValueProperty, result, screenOutput).ConfigureAwait(false);
                    break;
                case IListProperty listProperty:
                    result.Add(property.Name, await GenerateListPropertiesAsync(listProperty, screenOutput).ConfigureAwait(false));
                    break;
                case IStructProperty structProperty:
                    // Brush structs are emitted as one brush value rather than field by field;
                    // other structs recurse without binding registration.
                    if (IsBrush(structProperty.Type))
                    {
                        result.Add(property.Name, structProperty.GenerateBrushOutput());
                    }
                    else
                    {
                        result.Add(property.Name, await GeneratePropertiesAsync(structProperty, screenOutput).ConfigureAwait(false));
                    }

                    break;
            }
        }

        private async Task GetSingleValuePropertyOutputAsync(ISingleValueProperty singleValueProperty, PropertyOutput result, ScreenOutput screenOutput)
        {
            // Root scroll sizes are written only under the ScrollAreaWidth/ScrollAreaHeight keys,
            // never under their own name.
            if (IsRootScrollAreaProperty(singleValueProperty))
            {
                await GenerateScrollAreaValueAsync(singleValueProperty, screenOutput, result).ConfigureAwait(false);
                return;
            }

            var propertyValue = singleValueProperty.Value;

            // Bindings become a generated source or a numeric id, Text resources collapse to their
            // inner Value, and Image and other resources pass through as the ResourceValue itself.
            var value = propertyValue switch
            {
                BindingValue bindingValue => await GenerateBindingToContainerAsync(singleValueProperty, screenOutput, bindingValue)
                    .ConfigureAwait(false),
                ResourceValue resourceValue => resourceValue.Type == ResourceType.Text ? resourceValue.Value : propertyValue,
                _ => propertyValue
            };

            propertyValue = value;

            // For an object placed directly in a Canvas, ContentContainer or ScrollGrid,
            // Horizontal and Vertical alignment are emitted as Stretch regardless of the stored or
            // bound value.
            if (IsObjectAlignmentForRoot(singleValueProperty))
            {
                switch (singleValueProperty.FullName)
                {
                    case "ObjectAlignment.Horizontal":
                        result.Add(singleValueProperty.Name, ScreenDesign.Internals.ObjectAlignmentH.Stretch);
                        return;
                    case "ObjectAlignment.Vertical":
                        result.Add(singleValueProperty.Name, ScreenDesign.Internals.ObjectAlignmentV.Stretch);
                        return;
                }
            }

            // Note(88892)
            if (!IsContentRootGridSizeProperty(singleValueProperty))
            {
                result.Add(singleValueProperty.Name, propertyValue);
            }
        }

        /// <summary>
        /// An unset size falls back to the current target's resolution; with a resolution of 800 by
        /// 480, an unset Width gives ScrollAreaWidth 800. A binding is converted as in
        /// GenerateBindingToContainerAsync, and names other than Width and Height add nothing.
        /// </summary>
        private async Task GenerateScrollAreaValueAsync(ISingleValueProperty singleValueProperty, ScreenOutput screenOutput, PropertyOutput result)
        {
            var propertyValue = singleValueProperty.Value;

            switch (propertyValue)
            {
                case null:
                    // The returned target and its device info are used without null checks.
                    var currentTarget = await _targetService.GetCurrentTargetAsync().ConfigureAwait(false);
                    propertyValue = singleValueProperty.Name switch
                    {
                        WidthPropertyName => currentTarget.TargetDeviceInfo.Resolution.ResolutionX,
                        HeightPropertyName => currentTarget.TargetDeviceInfo.Resolution.ResolutionY,
                        _ => null
                    };
                    break;
                case BindingValue bindingValue:
                    propertyValue = await GenerateBindingToContainerAsync(singleValueProperty, screenOutput, bindingValue)
                        .ConfigureAwait(false);
                    break;
            }

            switch (singleValueProperty.Name)
            {
                case WidthPropertyName:
                    result.Add("ScrollAreaWidth", propertyValue);
                    break;
                case HeightPropertyName:
                    result.Add("ScrollAreaHeight", propertyValue);
                    break;
            }
        }

        /// <summary>
        /// Converts a binding into the value placed in the property output rather than into a
        /// screen binding.
        /// </summary>
        private async Task<object> GenerateBindingToContainerAsync(IProperty singleValueProperty, ScreenOutput screenOutput,
            BindingValue bindingValue)
        {
            // A LanguageTableText binding whose first source name is numeric yields that number,
            // e.g. source name "42" gives 42L.
            if (IsLanguageTableText(bindingValue.BindingType) &&
                bindingValue.BindingSources.First().ObjectFullName.TryParseToInt64(out var result))
            {
                return result;
            }

            if (IsLanguageTableId(bindingValue.BindingType) || IsLanguageTableLocalId(bindingValue.BindingType) ||
                await HasLanguageTextConverter(bindingValue).ConfigureAwait(false))
            {
                return 0; // This is for not ignoring float source
            }

            // Trend graph Variable/GroupName bindings become a name or an "ID…" string; everything
            // else becomes a BindingPointItem from the binding generator, including its
            // expression.
            return IsTrendGraph(singleValueProperty)
                ? await TendGraphBindingDataAsync(bindingValue).ConfigureAwait(false)
                : await GetBindingDataAsync(singleValueProperty, screenOutput, false).ConfigureAwait(false);
        }

        /// <summary>
        /// getSourceWithoutExpression is true only for the numeric display CurrentValue case; other
        /// callers pass false.
        /// </summary>
        private Task<BindingPointItem> GetBindingDataAsync(IProperty singleValueProperty, ScreenOutput screenOutput, bool getSourceWithoutExpression)
        {
            return
                CodeGenerationContext.BindingGenerator.GenerateSourceAsync(singleValueProperty, PropertyObject, screenOutput, ScreenId, getSourceWithoutExpression);
        }

        /// <summary>
        /// A GroupName binding yields its first source's ObjectFullName, or null without sources.
        /// Otherwise the first source's ObjectId is looked up as a CustomVariableArray, and an Id
        /// of 7 gives "ID7". A missing source id returns null, and an id absent from the cache
        /// throws ObjectNotFoundException. A missing Id property reads as the int default, 0,
        /// giving "ID0".
        /// </summary>
        private async Task<object> TendGraphBindingDataAsync(BindingValue bindingValue)
        {
            if (bindingValue.BindingType == BindingType.GroupName)
            {
                return bindingValue.BindingSources?.FirstOrDefault()?.ObjectFullName;
            }

            var objectId = bindingValue.BindingSources?.FirstOrDefault()?.ObjectId;

            if (!objectId.HasValue)
            {
                return null;
            }

            var properties = await CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(ObjectType.CustomVariableArray, objectId.Value).ConfigureAwait(false);

            if (properties is null)
            {
                throw new ObjectNotFoundException(objectId.Value, ObjectType.CustomVariableArray);
            }

            var id = properties.GetPropertyValueOrDefault<int>(Id);

            return $"ID{id}";
        }

        /// <summary>
        /// Produces one list entry per item; a list property that is not an IPropertyCollection
        /// yields an empty list.
        /// </summary>
        protected virtual async Task<object> GenerateListPropertiesAsync(IListProperty listProperty, ScreenOutput screenOutput)
        {
            var result = new List<object>();

            if (listProperty is not IPropertyCollection collectionProperty)
            {
                return result;
            }

            foreach (var property in collectionProperty)
            {
                switch (property)
                {
                    // Variable entries of block trend lists are skipped here; the channel's
                    // variable is resolved by WriteSourceForBlockTrend through its full name.
                    case ISingleValueProperty _ when PropertyObject.SubType == BlockTrendSubType && property.Name == "Variable":
                        break;
                    case ISingleValueProperty singleValueProperty:
                        // Single-value items become a one-key PropertyOutput whose key comes from
                        // the mapper, looked up by object type, subtype and the list's full name;
                        // an unmapped list throws NotImplementedException.
                        if (!ListItemPropertyNameMapper.TryListPropertyItemName(new ListItemPropertyName(PropertyObject.Type, PropertyObject.SubType, listProperty.FullName),
                                                                                out var expectedName))
                        {
                            throw new NotImplementedException("this property is List property but expectedName is not added in mapper");
                        }

                        result.Add(new PropertyOutput
                        {
                            [expectedName] = singleValueProperty.Value
                        });
                        break;
                    case IPropertyCollection structProperty:
                        var listOutput = await GeneratePropertiesAsync(structProperty, screenOutput).ConfigureAwait(false);
                        // Items of a block trend's Channels list get Source and StartElement
                        // entries added after their own properties are generated.
                        if (PropertyObject.SubType == BlockTrendSubType && property.Parent?.Name == "Channels")
                        {
                            await WriteSourceForBlockTrend(screenOutput, property, listOutput)
                                .ConfigureAwait(false);
                        }

                        result.Add(listOutput);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the channel's Variable value by full name, e.g. "Channels[1].Variable". Only a
        /// binding whose first source has an ObjectId resolves a source: Variable and LocalVariable
        /// bindings are supported, and any other binding type throws.
        /// </summary>
        private async Task WriteSourceForBlockTrend(ScreenOutput screenOutput, IProperty property, PropertyOutput listOutput)
        {
            if (PropertyObject.GetValue($"{property.FullName}.Variable") is BindingValue bindingValue && bindingValue.BindingSources.FirstOrDefault()?.ObjectId is {} objectId)
            {
                switch (bindingValue.BindingType)
                {
                    case BindingType.Variable:
                        // A comma in the binding text marks a multi-dimensional array: "Arr[1,2]"
                        // splits into two parts, "Arr[3]" into one.
                        var isMultiDimensionalArray = bindingValue.BindingText.Split(',').Length > 1;
                        await PopulateVariableAsync(screenOutput, objectId, listOutput, isMultiDimensionalArray).ConfigureAwait(false);
                        break;
                    case BindingType.LocalVariable:
                        await PopulateLocalVariableAsync(screenOutput, listOutput, objectId).ConfigureAwait(false);
                        break;
                    default:
                        throw CodeGenerationExceptionHelper.CreateException($"Invalid binding type: {bindingValue.BindingType}",
                                                                            screenOutput);
                }
            }

            // StartElement is written for every channel, even when no source was resolved, and the
            // indexer overwrites any value already generated under that key.
            listOutput[StartElementPropertyName] = PropertyObject.GetValue($"{property.FullName}.{StartElementPropertyName}");
        }

        /// <summary>
        /// Resolves a local-variable binding to the element the channel source starts from. If the
        /// bound object has no ParentId, its first child is written when IsArray is set; otherwise
        /// nothing is written. With a ParentId, the code walks back from the bound element among
        /// its siblings.
        /// </summary>
        private async Task PopulateLocalVariableAsync(ScreenOutput screenOutput, PropertyOutput listOutput, Guid objectId)
        {
            var properties = await CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(ObjectType.LocalVariableArray, objectId, ScreenId)
                                                        .ConfigureAwait(false);
            if (properties is null)
            {
                throw new ObjectNotFoundException(objectId, ObjectType.LocalVariableArray);
            }

            // First access here resolves the lazy service; a null service aborts generation with
            // an exception.
            var localVariableService = _localVariableService.Value;

            if (localVariableService is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("LocalVariableService cannot be null", screenOutput);
            }

            if (!properties.TryGetPropertyValue("ParentId", out string lvParentId))
            {
                if (properties.TryGetPropertyValue("IsArray", out bool isArray) && isArray)
                {
                    await FindFirstChildAndWriteAsync(screenOutput, localVariableService, objectId, listOutput).ConfigureAwait(false);
                }

                return;
            }

            properties.TryGetPropertyValue(nameof(IProperty.Name), out string name);
            // The bound element's index is taken from its name, e.g. "Arr[3]" gives 3.
            var lastIndex = GetLastIndex(name);

            // Guid.Parse throws on a ParentId string that is not a valid Guid.
            var lvAllChildren = await localVariableService.GetByFilterAsync<LocalVariable>(v => v.ParentId == Guid.Parse(lvParentId),
                                                                                           new GetOptions { IncludeChildren = true }, CancellationToken.None)
                                                          .ToListAsync().ConfigureAwait(false);
            var boundChild = lvAllChildren.FirstOrDefault(c => c.Name == name);

            if (boundChild is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Child cannot be null", screenOutput);
            }

            // Counts back lastIndex places from the bound element: with siblings of Order 0 to 4
            // and "Arr[3]" at Order 3, the filtered descending sequence is 3,2,1,0 and skipping 3
            // leaves Order 0. Skipping past every candidate gives null, and nothing is written.
            var child = lvAllChildren.OrderByDescending(c => c.Order).Where(o => o.Order <= boundChild.Order).Skip(lastIndex)
                                     .FirstOrDefault();

            if (child is null)
            {
                return;
            }

            // Source is a two-part path of section name and child Name, and the child's local
            // variable section is then added to screenOutput.
            listOutput.Add(SourcePropertyName, new[] { "LocalVariables", child.Name });
            await BindingGeneratorHelper.PopulateLocalVariableSectionAndGetVariableIdAsync(screenOutput, child.UniqueId, child.Name, null, localVariableService,
                                                                                           CodeGenerationContext, ScreenId)
                                        .ConfigureAwait(false);
        }

        /// <summary>
        /// Chooses the element the channel starts from, based on the bound variable's IsUdtArray,
        /// IsPrimitiveType and ParentId values and the parent's IsUdtArray flag.
        /// </summary>
        private async Task PopulateVariableAsync(ScreenOutput screenOutput, Guid objectId, PropertyOutput listOutput, bool isMultiDimensionalArray)
        {
            var properties = await CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(ObjectType.CustomVariableArray, objectId, ScreenId)
                                                        .ConfigureAwait(false);

            if (properties is null)
            {
                throw new ObjectNotFoundException(objectId, ObjectType.CustomVariableArray);
            }

            var isArray = properties.TryGetPropertyValue("IsUdtArray", out bool isUdtArray) && isUdtArray;

            if (!isArray)
            {
                var parentId = properties.TryGetPropertyValue(nameof(VariableBase.ParentId), out Guid? pId);

                if (parentId && pId.HasValue)
                {
                    var parent = await CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(ObjectType.CustomVariableArray, pId.Value, ScreenId)
                                                            .ConfigureAwait(false);
                    if (parent is null)
                    {
                        throw new ObjectNotFoundException(pId.Value, ObjectType.CustomVariableArray);
                    }

                    parent.TryGetPropertyValue("IsUdtArray", out bool parentIsUdtArray);
                    // A parent that is a UDT array, bound with a single-dimension binding, starts
                    // at the parent's first element; otherwise the code walks back among the bound
                    // variable's siblings.
                    if (parentIsUdtArray && !isMultiDimensionalArray)
                    {
                        await FindFirstChildAndWriteAsync(screenOutput, pId.Value, listOutput).ConfigureAwait(false);
                    }
                    else
                    {
                        await FindFirstChildForNonUdtArrayAndWriteAsync(screenOutput, listOutput, properties, pId).ConfigureAwait(false);
                    }
                }
                else
                {
                    // A non-UDT-array variable without a parent starts at its own first child.
                    await FindFirstChildAndWriteAsync(screenOutput, objectId, listOutput).ConfigureAwait(false);
                }
            }
            else
            {
                // A primitive UDT array starts at its parent's first child and writes nothing
                // without a parent; a non-primitive one starts at its own first child.
                var isPrimitiveType = properties.TryGetPropertyValue("IsPrimitiveType", out bool isPrimitive) && isPrimitive;

                if (isPrimitiveType)
                {
                    var parentId = properties.TryGetPropertyValue(nameof(VariableBase.ParentId), out Guid? pId);
                    if (parentId && pId.HasValue)
                    {
                        await FindFirstChildAndWriteAsync(screenOutput, pId.Value, listOutput).ConfigureAwait(false);
                    }
                }
                else
                {
                    await FindFirstChildAndWriteAsync(screenOutput, objectId, listOutput).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Same sibling walk as the local variable version, but over Variables, without child
        /// elements, and writing FullName rather than Name. parentId must have a value, which its
        /// only caller checks first.
        /// </summary>
        private async Task FindFirstChildForNonUdtArrayAndWriteAsync(ScreenOutput screenOutput, PropertyOutput listOutput, PropertyInfoCollection properties,
            Guid? parentId)
        {
            properties.TryGetPropertyValue(nameof(PropertyObject.Name), out string name);
            var lastIndex = GetLastIndex(name);

            var allChildren = await _variableService.GetByFilterAsync<Variable>(v => v.ParentId == parentId.Value, new GetOptions { IncludeChildren = false }, CancellationToken.None)
                                                    .ToListAsync().ConfigureAwait(false);
            var boundChild = allChildren.FirstOrDefault(c => c.Name == name);

            if (boundChild is null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Child cannot be null", screenOutput);
            }

            var child = allChildren.OrderByDescending(c => c.Order).Where(o => o.Order <= boundChild.Order).Skip(lastIndex)
                                   .FirstOrDefault();

            if (child is null)
            {
                return;
            }

            listOutput.Add(SourcePropertyName, new[] { "Variables", child.FullName });

            await PopulateVariableSectionAndGetVariableIdAsync(screenOutput, CodeGenerationContext.PropertyValueCache, child.UniqueId, child.FullName)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the last bracket or comma token of a name as an int: "Arr[3]" gives 3,
        /// "Arr[1,2]" gives 2, and a null or empty name gives 0.
        /// </summary>
        private static int GetLastIndex(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            return name.Split(new[] { ',', '[', ']' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault().TryParseToInt32OrDefault();
        }

        /// <summary>
        /// Writes the child of objectId with the lowest Order, or nothing when it has no children;
        /// the Source entry is added before the variable section is populated in screenOutput.
        /// </summary>
        private async Task FindFirstChildAndWriteAsync(ScreenOutput screenOutput, Guid objectId, PropertyOutput listOutput)
        {
            var variable =
                (await _variableService.GetByFilterAsync<Variable>(v => v.ParentId == objectId, new GetOptions { IncludeChildren = false }, CancellationToken.None)
                                       .ToListAsync().ConfigureAwait(false)).OrderBy(c => c.Order)
                                                                            .FirstOrDefault();
            if (variable is null)
            {
                return;
            }

            listOutput.Add(SourcePropertyName, new[] { "Variables", variable.FullName });

            await PopulateVariableSectionAndGetVariableIdAsync(screenOutput, CodeGenerationContext.PropertyValueCache, variable.UniqueId, variable.FullName)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Local counterpart of the lookup above: it includes children in the query and passes the
        /// service's own ScreenId rather than this generator's ScreenId.
        /// </summary>
        private async Task FindFirstChildAndWriteAsync(ScreenOutput screenOutput, ILocalVariableService localVariableService, Guid lvParentId, PropertyOutput listOutput)
        {
            var allChildren = await localVariableService.GetByFilterAsync<LocalVariable>(v => v.ParentId == lvParentId, new GetOptions { IncludeChildren = true }, CancellationToken.None)
                                                        .ToListAsync()
                                                        .ConfigureAwait(false);

            var child = allChildren.OrderBy(c => c.Order).FirstOrDefault();

            if (child is null)
            {
                return;
            }

            listOutput.Add(SourcePropertyName, new[] { "LocalVariables", child.Name });

            await BindingGeneratorHelper.PopulateLocalVariableSectionAndGetVariableIdAsync(screenOutput, child.UniqueId, child.Name, null, localVariableService,
                                                                                           CodeGenerationContext, localVariableService.ScreenId)
                                        .ConfigureAwait(false);
        }

        /// <summary>
        /// Hook returning (handled, ignore, propertyName, value): handled means value replaces
        /// normal output, or nothing is emitted when ignore is set, while (false, false, name,
        /// null) defers to NeedGenerate and GenerateOutputAsync. Dispatch is by name, with Shadow
        /// only for the shadow type and BackColor only inside a FillLevel struct of primitive
        /// subtypes.
        /// </summary>
        protected virtual Task<(bool handled, bool ignore, string propertyName, object value)> GeneratePropertyOutputOverride(IProperty property,
            ScreenOutput screenOutput)
        {
            if (property is null)
            {
                // A null property throws instead of returning a tuple.
                throw CodeGenerationExceptionHelper.CreateException("Argument cannot be null. Property: " + nameof(property), screenOutput);
            }

            return Task.FromResult(property.Name switch
            {
                ImagePath => GetImagePathOutput(property),
                RuntimeImagePath => GetRuntimeImagePathOutput(property),
                Icon => GetIconOutput(property),
                Shadow when property.Type == ShadowPropertyType => GetShadowPropertyOutput(property),
                BackColor when property.Parent is { Type: FillLevelType } && PrimitivePropertyObjects.Contains(PropertyObject.SubType) =>
                    GetFillLevelColorOutput(property),
                _ => (false, false, property.Name, null)
            });
        }

        /// <summary>
        /// Claimed only for image subtypes; the value comes from GetImagePathValue and is dropped
        /// when the property is at its default.
        /// </summary>
        private (bool handled, bool ignore, string propertyName, object value) GetImagePathOutput(IProperty property)
        {
            if (!ImagePropertyObjects.Contains(PropertyObject.SubType))
            {
                return (false, false, property.Name, null);
            }

            var value = GetImagePathValue();

            return (true, property.IsDefault(), property.Name, value);
        }

        /// <summary>
        /// Ignored only when GetRuntimeImagePath returns null; an empty string is still emitted.
        /// </summary>
        private (bool handled, bool ignore, string propertyName, object value) GetRuntimeImagePathOutput(IProperty property)
        {
            if (!ImagePropertyObjects.Contains(PropertyObject.SubType))
            {
                return (false, false, property.Name, null);
            }

            // Note(72893)
            var value = GetRuntimeImagePath(property);

            return (true, value == null, property.Name, value);
        }

        /// <summary>
        /// The Icon output is computed from the object's top-level RuntimeImagePath property, not
        /// from the icon property itself, and is left unclaimed when that property does not exist.
        /// </summary>
        private (bool handled, bool ignore, string propertyName, object value) GetIconOutput(IProperty property)
        {
            var runtimeImagePath = PropertyObject.Properties.GetDirectProperty(RuntimeImagePath);
            if (!ImagePropertyObjects.Contains(PropertyObject.SubType) || runtimeImagePath == null)
            {
                return (false, false, property.Name, null);
            }

            // Note(72893)
            var value = GetRuntimeImagePath(runtimeImagePath);

            return (true, value == null, property.Name, value);
        }

        /// <summary>
        /// A missing Enabled property or a default shadow consumes the property with no output.
        /// </summary>
        protected virtual (bool handled, bool ignore, string propertyName, object value) GetShadowPropertyOutput(IProperty property)
        {
            var shadowEnabledProp = PropertyObject.GetProperty($"{ShadowPropertyType}.Enabled");
            if (shadowEnabledProp is null || property.IsDefault())
            {
                return (true, true, property.Name, null);
            }

            // A null or unconvertible Enabled value counts as false, and a disabled shadow emits
            // only Enabled false.
            var isShadowEnabled = PrimitiveValueConverter.TryConvertToBool(shadowEnabledProp.GetValue()) ?? default;
            var output = new PropertyOutput()
            {
                { "Enabled", isShadowEnabled }
            };

            if (isShadowEnabled == false)
            {
                return (true, false, property.Name, output);
            }

            // Thickness keys are added only when the value can be read as an int.
            if (PropertyObject.TryGetValue($"{ShadowPropertyType}.{ShadowSystemPropertyNames.HorizontalThickness}", out int horizontalThickness))
            {
                output["HorizontalThickness"] = horizontalThickness;
            }

            if (PropertyObject.TryGetValue($"{ShadowPropertyType}.{ShadowSystemPropertyNames.VerticalThickness}", out int verticalThickness))
            {
                output["VerticalThickness"] = verticalThickness;
            }

            // If the preset cannot be read it stays 0 and is still passed to
            // GetShadowPresetValues, so an enabled shadow always gets both alignment keys.
            PropertyObject.TryGetValue($"{ShadowPropertyType}.{ShadowSystemPropertyNames.Shadow}", out int shadowPreset);
            (int horizontalAlignment, int verticalAlignment) = shadowPreset.GetShadowPresetValues();
            output["HorizontalAlignment"] = horizontalAlignment;
            output["VerticalAlignment"] = verticalAlignment;

            output["Color"] = (property as IStructProperty).GenerateColorOutput("Color");

            return (true, false, property.Name, output);
        }

        /// <summary>
        /// Builds the color from the parent struct using this property's name and wraps it under a
        /// "Color" key.
        /// </summary>
        protected virtual (bool handled, bool ignore, string propertyName, object value) GetFillLevelColorOutput(IProperty property)
        {
            var output = new PropertyOutput()
            {
                { "Color", (property.Parent as IStructProperty).GenerateColorOutput(property.Name) }
            };

            return (true, false, property.Name, output);
        }

        /// <summary>
        /// Finds the matching ImagePath by replacing RuntimeImagePath with ImagePath in this
        /// property's full name. It returns null when that property is absent or default, or for a
        /// NavigationSwitch whose icon flag is off (read with default false). It returns an empty
        /// string when the value is not an Image resource. Otherwise the path is the Image
        /// constant, separator, resource key and ".png".
        /// </summary>
        protected virtual object GetRuntimeImagePath(IProperty property)
        {
            if (property is null)
            {
                throw Exceptions.ArgumentNull(nameof(property));
            }

            var imagePathFullName = property.FullName.Replace(RuntimeImagePath, ImagePath);
            var imagePath = PropertyObject.GetProperty(imagePathFullName);
            if (imagePath == null || imagePath.IsDefault())
            {
                return null;
            }

            if (PropertyObject.SubType == NavigationSwitchType && !PropertyObject.GetValueOrDefault(IconPropertyName, false))
            {
                return null;
            }

            // Note(72893)
            var imagePathValue = string.Empty;
            if (imagePath.GetValue() is ResourceValue resourceValue && resourceValue.Type == ResourceType.Image)
            {
                imagePathValue = Image + PictureDisplayPropertyOutput.ForwardSlash + GetResourceValueAssociatedKey(resourceValue) + ".png";
            }

            return imagePathValue;
        }

        /// <summary>
        /// Looks up the key through the store's resource provider; a provider that is not an
        /// IResourceProviderInternalService throws InvalidOperation.
        /// </summary>
        protected string GetResourceValueAssociatedKey(ResourceValue resourceValue)
        {
            if (resourceValue is null)
            {
                throw Exceptions.ArgumentNull(nameof(resourceValue));
            }

            return (_resourceProviderFactory.GetProvider(CodeGenerationContext.StoreInfo)
                                           as IResourceProviderInternalService ?? throw Exceptions.InvalidOperation(
                                               "resourceProviderService is not initialized")).GetAssociatedKey(resourceValue);
        }

        /// <summary>
        /// The base version leaves ImagePath output empty; overrides supply the value used by
        /// GetImagePathOutput.
        /// </summary>
        protected virtual object GetImagePathValue()
        {
            return string.Empty;
        }

        /// <summary>
        /// Check order matters: exclusion beats every other rule, the grid size rule beats forcing,
        /// and only properties past the first four checks reach ShouldGenerateProperty.
        /// </summary>
        protected virtual async Task<bool> NeedGenerate(IProperty property)
        {
            if (_excludedProperties.Contains(property.FullName))
            {
                return false;
            }

            // Top-level Width/Height of a grid placed directly in a Canvas or ScrollGrid are never
            // emitted.
            if (PropertyObject.SubType == GridType &&
                PropertyObject.Parent?.Type is ObjectType.Canvas or ObjectType.ScrollGrid &&
                property.Name is WidthPropertyName or HeightPropertyName &&
                property.Parent is null)
            {
                return false;
            }

            if (IsObjectAlignmentForRoot(property))
            {
                return true;
            }

            if (ForceGenerate(PropertyObject.SubType, property.Name))
            {
                return true;
            }

            return await ShouldGenerateProperty(property).ConfigureAwait(false);
        }

        /// <summary>
        /// True for the ObjectAlignment property or its Horizontal/Vertical children, and only when
        /// the object's parent is a Canvas, ContentContainer or ScrollGrid.
        /// </summary>
        private bool IsObjectAlignmentForRoot(IProperty property)
        {
            if (PropertyObject.Parent?.Type is not (
                ObjectType.Canvas or ObjectType.ContentContainer or ObjectType.ScrollGrid))
            {
                return false;
            }

            if (property.Name != "ObjectAlignment" && (property.Parent?.Name != "ObjectAlignment" || property.FullName != "ObjectAlignment.Horizontal" && property.FullName != "ObjectAlignment.Vertical"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first three cases fall through to one return, so each listed subtype/name pair is
        /// always generated, even at its default value.
        /// </summary>
        private static bool ForceGenerate(string subType, string propertyName)
        {
            switch (subType)
            {
                case TrendGraphType when propertyName is GroupName or VariablePropertyName:
                case NumericDisplayType when AlarmModeFlags.Contains(propertyName):
                case ContentDisplayType when propertyName is IsSystemPropertyName:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A property is emitted when it is non-default, a root scroll size or a value filled from
        /// the screen folder, and also when any binding it carries is allowed.
        /// </summary>
        private async Task<bool> ShouldGenerateProperty(IProperty property)
        {
            return (!property.IsDefault() || IsRootScrollAreaProperty(property) || IsPropertyValueFromOtherObject(property))
                   && await CanGenerateBindingToContainer(property).ConfigureAwait(false);
        }

        /// <summary>
        /// A binding is allowed only for language-text bindings or container binding property
        /// types; non-bound values always pass.
        /// </summary>
        private async Task<bool> CanGenerateBindingToContainer(IProperty property)
        {
            return property.GetValue() is not BindingValue ||
                   await IsValidTextBinding(property).ConfigureAwait(false) ||
                   ContainerBindingPropertyTypes.Contains(property.Type);
        }

        /// <summary>
        /// Applies only to system GraphicObjects whose subtype has entries in
        /// PropertiesFromScreenFolder.
        /// </summary>
        private bool IsPropertyValueFromOtherObject(IProperty property)
        {
            if (!(PropertyObject is GraphicObject
                 {
                     IsSystem: true
                 }
                 graphicObject))
            {
                return false;
            }

            if (PropertyObject.SubType == null || !PropertiesFromScreenFolder.TryGetValue(PropertyObject.SubType, out var properties))
            {
                return false;
            }

            // We don't need to generate default values from config file when they are from screen folder
            var propertyFromScreenFolder = properties.Any(x => property.FullName.StartsWith(x, StringComparison.InvariantCulture) || property.FullName.Equals(x, StringComparison.Ordinal));
            // StartsWith also covers equality, so an entry "Rows" matches "Rows" and
            // "Rows[0].Height".
            if (propertyFromScreenFolder && TryGetDefaultValue(PropertyObject, property.FullName, out _, out var sourceComposite))
            {
                // With a source composite found, its non-default state or membership in
                // NeedToGenerateSystemProperties decides, and the grid check below is skipped.
                if (sourceComposite is not null)
                {
                    return !sourceComposite.IsDefault() || NeedToGenerateSystemProperties.ContainsValue(PropertyObject.SubType, property.FullName);
                }

                // Without a composite, fixed pairs are kept: Blank1 row 0 and row 2 heights, every
                // matched property of HeaderCanvas, and FooterCanvas visibility.
                var isKnownSystemProperty = (PropertyObject.Name, property.FullName) switch
                {
                    (Blank1Name, "Rows[0].Height") or (Blank1Name, "Rows[2].Height") => true,
                    (HeaderCanvasName, _) or (FooterCanvasName, VisibilityPropertyName) => true,
                    _ => false
                };

                if (isKnownSystemProperty)
                {
                    return true;
                }
            }

            // The fallback keeps the named grids' row, column and margin properties even at their
            // defaults.
            return PropertyObject.SubType == GridType && ValidateGridRowsAndColumns(property);
        }

        private bool ValidateGridRowsAndColumns(IProperty property)
        {
            // LeftGrid keeps Columns and Margin, Blank1 keeps Rows, and every other grid keeps
            // none.
            return (PropertyObject.Name switch
                   {
                       LeftGridName => property.FullName is ColumnsPropertyName or MarginPropertyName,
                       Blank1Name => property.FullName is RowsPropertyName,
                       _ => false,
                   });
        }

        private bool IsRootScrollAreaProperty(IProperty property)
        {
            // Only top-level size properties of a scrollable root object count; sizes inside
            // structs do not.
            return IsScrollableRootObject(PropertyObject) &&
                   SizePropertyNames.Contains(property.Name) &&
                   property.Parent is null;
        }

        private static bool IsScrollableRootObject(PropertyObject propertyObject)
        {
            // The object must sit directly in a Canvas, ContentContainer or ScrollGrid and be a
            // scroll canvas, scroll grid or zoom canvas.
            return propertyObject?.Parent?.Type is ObjectType.Canvas or ObjectType.ContentContainer or ObjectType.ScrollGrid &&
                   propertyObject.SubType is ScrollCanvasType or ScrollGridType or ZoomCanvasType;
        }

        private async Task<bool> IsValidTextBinding(IProperty property)
        {
            if (!(property.GetValue() is BindingValue bindingValue))
            {
                return false;
            }

            return IsLanguageTableText(bindingValue.BindingType) ||
                   IsLanguageTableId(bindingValue.BindingType) ||
                   IsLanguageTableLocalId(bindingValue.BindingType) ||
                   await HasLanguageTextConverter(bindingValue);
        }

        /// <summary>
        /// A missing converter id or cache entry gives false, and a cached converter without
        /// ConverterType throws. Scale, Unit and Expression converters give false, while Range
        /// gives true only when its ToType is LanguageText. Any other converter type throws
        /// NotSupportedException and stops generation.
        /// </summary>
        private async Task<bool> HasLanguageTextConverter(BindingValue bindingValue)
        {
            if (!bindingValue.ConverterId.HasValue)
            {
                return false;
            }

            var properties =
                await CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(ObjectType.Converter, bindingValue.ConverterId.Value).ConfigureAwait(false);
            if (properties is null)
            {
                return false;
            }

            if (!properties.TryGetPropertyValue($"{nameof(Converter.ConverterType)}", out string converterType) || string.IsNullOrEmpty(converterType))
            {
                throw new InvalidOperationException("PropertyInfoCollection does not contain the property or the property is not of the required type");
            }

            return converterType switch
            {
                ScaleType => false,
                UnitType => false,
                ExpressionType => false,
                RangeType => properties.TryGetPropertyValue($"{nameof(RangeConverter.ToType)}", out int toType) && toType == (int)RangeDataType.LanguageText,
                _ => throw new NotSupportedException("Unsupported converter type")
            };
        }

        private static bool IsLanguageTableText(BindingType bindingType)
        {
            return bindingType == BindingType.LanguageTableText;
        }

        private static bool IsLanguageTableId(BindingType bindingType)
        {
            return bindingType == BindingType.LanguageTableId;
        }

        private static bool IsLanguageTableLocalId(BindingType bindingType) => bindingType == BindingType.LanguageTableLocalId;

        /// <summary>
        /// Checks the property's own owning object (ParentPropertyObject), not PropertyObject: the
        /// full name is a size name, the owner is a grid, and its parent is a ContentContainer.
        /// </summary>
        private static bool IsContentRootGridSizeProperty(ISingleValueProperty property)
        {
            var isGridSize = SizePropertyNames.Contains(property.FullName);
            var isContainerGird = property.ParentPropertyObject.Parent != null &&
                                  property.ParentPropertyObject.Parent.Type == ObjectType.ContentContainer;
            var isGridProperty = property.ParentPropertyObject.SubType == GridType;

            return isGridSize && isContainerGird && isGridProperty;
        }

        private bool IsTrendGraph(IProperty property)
        {
            // Limits trend graph handling to the Variable and GroupName properties; other trend
            // graph properties take the normal binding path.
            return PropertyObject.SubType == TrendGraphType && property.Name is VariablePropertyName or GroupName;
        }
    }
}
