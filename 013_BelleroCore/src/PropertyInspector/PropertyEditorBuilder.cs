/*
 * Builds property-inspector editor items for one or more selected objects, using the
 * first-listed-as-primary object's properties as the template. BuildAsync first loads validation
 * data and condition actions for every selected object into the shared PropertyEditorContext, then
 * walks the primary object's properties. For each property it resolves the definition, applies
 * condition-driven visibility and editability, and creates a typed editor-item context from the
 * primary property. It then merges each other selected object's property of the same full name
 * into that context: common type, intermediate value, binding types and mode, and error level. A
 * custom editor provider or the item factory then produces the editor item, and child properties
 * are built recursively. BuildEditors and BuildEditor run the same pipeline for a single object,
 * taking validation data from the options and fetching no condition actions.
 */
namespace Bellero.Core.PropertyInspector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Bellero.Core.Localization;
    using Bellero.Shared.Extensions;
    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.Modules.ScreenDesign;
    using Domain.Core.PropertySystem;
    using Domain.Core.ValidationSystem;

    public class PropertyEditorBuilder : IPropertyEditorBuilder
    {
        /// <summary>
        /// Marker written into a merged binding value's ConverterId when the selected objects use
        /// different non-null converters; HasDifferentConverter tests for it. Guid.NewGuid makes it
        /// a fresh value each time the type is initialized, so it is not expected to equal any
        /// converter id stored in a binding.
        /// </summary>
        private static readonly Guid IntermediateConverterId = Guid.NewGuid();

        /// <summary>
        /// Some properties should be disabled when the values are different in the selected objects
        /// </summary>
        private static readonly HashSet<string> PropertiesToDisableWhenValueIsDifferent = new HashSet<string>
        {
            "NumberOfStates", "NumberOfContent",
        };

        /// <summary>
        /// Supplies definitions for the primary property when no definition collection is passed,
        /// and for every other selected object's property, looked up by that object's own type and
        /// subtype.
        /// </summary>
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;

        /// <summary>
        /// Used only by the async path to fetch the condition actions that GetEditAndVisibleFlags
        /// later reads from context.Actions.
        /// </summary>
        private readonly IConditionChecker _conditionChecker;

        /// <summary>
        /// Used only by the async path; the single-object entry points take their validation data
        /// from PropertyItemBuildOptions instead.
        /// </summary>
        private readonly IValidationDataProviderService _validationDataProvider;

        /// <summary>
        /// Consulted only when a property type string does not parse as a PrimitiveType, to decide
        /// whether the property gets an enum editor context.
        /// </summary>
        private readonly IEnumDefinitionStore _enumDefinitionStore;

        /// <summary>
        /// Produces the default editor when no custom provider is set, the provider returns no
        /// info, or its info carries no editor item.
        /// </summary>
        private readonly IPropertyEditorItemFactory _propertyEditorItemFactory;

        public PropertyEditorBuilder(
            IDomainServiceProvider domainServiceProvider,
            IPropertyEditorItemFactory propertyEditorItemFactory)
        {
            if (domainServiceProvider == null)
            {
                throw new ArgumentNullException(nameof(domainServiceProvider));
            }

            // Services are resolved once here and reused for every build; only the provider itself
            // is null-checked.
            this._propertyDefinitionStore = domainServiceProvider.GetService<IPropertyDefinitionStore>();
            this._conditionChecker = domainServiceProvider.GetService<IConditionChecker>();
            this._validationDataProvider = domainServiceProvider.GetService<IValidationDataProviderService>();
            this._enumDefinitionStore = domainServiceProvider.GetService<IEnumDefinitionStore>();
            this._propertyEditorItemFactory = propertyEditorItemFactory ?? throw new ArgumentNullException(nameof(propertyEditorItemFactory));
        }

        /// <summary>
        /// The argument check runs synchronously because this method is not async, so a null
        /// context throws at the call site rather than inside the returned task.
        /// </summary>
        public Task<PropertyEditorItemBuildResult> BuildAsync(PropertyEditorContext propertyEditorContext)
        {
            if (propertyEditorContext == null)
            {
                throw new ArgumentNullException(nameof(propertyEditorContext));
            }

            // With an empty selection no service is called and the result carries null validation
            // models and no editor items.
            return propertyEditorContext.PropertyObjects.Count is 0
                ? Task.FromResult(new PropertyEditorItemBuildResult(validationModels: null))
                : this.BuildCoreAsync(propertyEditorContext);
        }

        private async Task<PropertyEditorItemBuildResult> BuildCoreAsync(PropertyEditorContext context)
        {
            // Object ids feed the validation lookup; ObjectInfo entries feed the condition checker
            // and carry the screen id only when the context has one.
            List<Guid> objectIds = context.PropertyObjects.Select(c => c.UniqueId).ToList(context.PropertyObjects.Count);
            List<ObjectInfo> objInfo = context.PropertyObjects.Select(p => CreateObjectInfo(p, context.ScreenId)).ToList();

            // Must be stored on the context before any editor is built, because
            // PrepareItemEditorContext and SetErrorLevel read validation models from it.
            context.ValidationModels = await this._validationDataProvider.GetValidationDataByObjectIdsAsync(objectIds, context.StoreInfo);

            // Actions are keyed by object id so GetEditAndVisibleFlags can look them up by each
            // object's UniqueId and then by property full name.
            context.Actions = await this._conditionChecker.GetActionsToPerformAsync(objInfo, context.StoreInfo)
                .ToDictionaryAsync(p => p.ObjectId);

            // Only the primary object's properties drive the walk; other selected objects
            // contribute through matching full names. A null definition collection makes every
            // definition come from the store.
            var editors = this.BuildEditorsCore(context.PrimaryObject.Properties, context, null);
            var result = new PropertyEditorItemBuildResult(context.ValidationModels);
            // AddRange enumerates the deferred query, so all editors are built here, after
            // validation data and actions are in place.
            result.PropertyEditorItems.AddRange(editors);
            return result;
        }

        /// <summary>
        /// Actions are not assigned on this context; while they are null, GetEditAndVisibleFlags
        /// treats every property as visible and editable. Each enumeration of the returned sequence
        /// builds the editors again, because Select is deferred.
        /// </summary>
        public IEnumerable<PropertyEditorItem> BuildEditors(PropertyObject propertyObject, PropertyItemBuildOptions options)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // A single-element selection means the primary object is the only object, so no
            // cross-object merging takes place.
            var context = new PropertyEditorContext(
                new[]
                {
                    propertyObject,
                },
                options.StoreInfo,
                screenId: null,
                localizationProvider: options.LocalizationProvider ?? LocalizationTextProvider.Default)
            {
                CustomEditorProvider = options.CustomEditorProvider,
                ValidationModels = options.ValidationData,
            };

            // Properties that are hidden or skipped come back as null and are dropped by OfType.
            return propertyObject.Properties.Select(
                    property => this.BuildPropertyEditor(property, context, options.PropertyDefinitions))
                .OfType<PropertyEditorItem>();
        }

        /// <summary>
        /// Returns null when the property is hidden by its definition or condition actions, or when
        /// the editor info asks to skip it.
        /// </summary>
        public PropertyEditorItem BuildEditor(PropertyObject propertyObject, IProperty property, PropertyItemBuildOptions options)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            return this.BuildEditorCore(propertyObject, property, options);
        }

        /// <summary>
        /// Builds a one-object context like BuildEditors but passes no definition collection, so
        /// the definition always comes from the property definition store.
        /// </summary>
        private PropertyEditorItem BuildEditorCore(
            PropertyObject propertyObject,
            IProperty property,
            PropertyItemBuildOptions options)
        {
            var context = new PropertyEditorContext(
                new[]
                {
                    propertyObject,
                },
                options.StoreInfo,
                screenId: null,
                localizationProvider: options.LocalizationProvider ?? LocalizationTextProvider.Default)
            {
                CustomEditorProvider = options.CustomEditorProvider,
                ValidationModels = options.ValidationData,
            };

            return this.BuildPropertyEditor(property, context, null);
        }

        /// <summary>
        /// Deferred like BuildEditors; nulls for hidden or skipped properties are filtered out.
        /// Callers enumerate it once, through AddRange.
        /// </summary>
        private IEnumerable<PropertyEditorItem> BuildEditorsCore(IEnumerable<IProperty> properties, PropertyEditorContext context, PropertyDefinitionCollection propertyDefinitions)
        {
            return properties.Select(property => this.BuildPropertyEditor(property, context, propertyDefinitions)).OfType<PropertyEditorItem>();
        }

        /// <summary>
        /// Runs the per-property pipeline: shared context (null means hidden), editor info (Skip
        /// means omitted), then child editors when the item can hold children. Children recurse
        /// through BuildEditorsCore, so each child is also merged across all selected objects by
        /// its own full name.
        /// </summary>
        private PropertyEditorItem BuildPropertyEditor(IProperty property, PropertyEditorContext context, PropertyDefinitionCollection propertyDefinitions)
        {
            PropertyEditorItemContext propertyItemContext = this.BuildCommonEditorContext(property, context, propertyDefinitions);

            if (propertyItemContext == null)
            {
                return null;
            }

            PropertyEditorInfo propertyEditorInfo = this.CreateEditorInfo(propertyItemContext, context);

            if (propertyEditorInfo.Skip)
            {
                return null;
            }

            // Children are built only when the info allows it, the property is a collection, and
            // the editor item is a PropertyEditorItemWithChildren; otherwise the item is returned
            // as a leaf.
            if (propertyEditorInfo.SkipBuildingChildren
                || !(property is IPropertyCollection propertyCollection)
                || !(propertyEditorInfo.PropertyEditorItem is PropertyEditorItemWithChildren propertyEditorItemsWithChildern))
            {
                return propertyEditorInfo.PropertyEditorItem;
            }

            // The editor info can exclude individual children by name, for example when a custom
            // provider hides parts of a struct.
            var properties = propertyCollection.Where(p => !propertyEditorInfo.ShouldSkipChild(p.Name));

            if (property is IListProperty listProperty)
            {
                // For a list the context Value is its element count, and SetIntermediateValue sets
                // it to null when selected objects have different lengths. For example, lists of 3
                // and 2 elements leave Value null, so no child editors are built for mismatched
                // lists.
                if (propertyItemContext.Value == null)
                {
                    return propertyEditorInfo.PropertyEditorItem;
                }

                // A list whose struct elements each wrap one single value is flattened. For
                // example, three structs with one value each give three child editors for those
                // values instead of three struct editors.
                if (IsStructListWithSingleStructChild(listProperty)
                    && propertyEditorInfo.PropertyEditorItem is ListPropertyEditorItem listPropertyEditorItem)
                {
                    listPropertyEditorItem.IsSingleStructElementHost = true;
                    properties = listProperty.OfType<IStructProperty>().SelectMany(s => s);
                }
            }

            propertyEditorItemsWithChildern.Children.AddRange(this.BuildEditorsCore(properties, context, propertyDefinitions));
            return propertyEditorItemsWithChildern;
        }

        /// <summary>
        /// Checks if the provided list property is a list of structs, each with only one child, which is a single value property.
        /// Used to determine if the child property should be used to create an editor rather than the struct wrapper.
        /// </summary>
        /// <param name="listProperty">List property to check.</param>
        /// <returns>True if the list is a list of struct with a single single value property, false otherwise.</returns>
        private static bool IsStructListWithSingleStructChild(IListProperty listProperty)
        {
            // Only the first element is inspected before deciding how the whole list is presented.
            if (!listProperty.IsStructList())
            {
                return false;
            }

            if (listProperty[0] is not IStructProperty structProperty)
            {
                return false;
            }

            return structProperty.Count == 1 && structProperty[0] is ISingleValueProperty;
        }

        /// <summary>
        /// A custom provider takes precedence; without one, or when it returns null, the factory
        /// result is used unchanged. When custom info is returned, its own SkipBuildingChildren and
        /// ShouldSkipChild settings govern the child build in BuildPropertyEditor.
        /// </summary>
        private PropertyEditorInfo CreateEditorInfo(PropertyEditorItemContext propertyItemContext, PropertyEditorContext builderContext)
        {
            PropertyEditorInfo propertyEditorInfo =
                builderContext.CustomEditorProvider?.GetPropertyEditorInfo(propertyItemContext);

            if (propertyEditorInfo != null)
            {
                if (propertyEditorInfo.Skip)
                {
                    return propertyEditorInfo;
                }

                // Custom info may supply only templates or child filtering and leave the editor
                // itself to the factory.
                if (propertyEditorInfo.PropertyEditorItem == null)
                {
                    PropertyEditorInfo defaultEditorInfo = this.CreateDefaultEditorInfo(propertyItemContext);

                    if (defaultEditorInfo.Skip)
                    {
                        // The factory's skip is carried over onto the custom info, so the caller
                        // sees Skip and drops the property.
                        propertyEditorInfo.Skip = defaultEditorInfo.Skip;
                        return propertyEditorInfo;
                    }

                    propertyEditorInfo.PropertyEditorItem = defaultEditorInfo.PropertyEditorItem;
                }

                // Reached only when both the custom info and the factory produced no editor item.
                if (propertyEditorInfo.PropertyEditorItem == null)
                {
                    throw new NotSupportedException("Ad default editor is expected.");
                }

                // Custom templates override whatever the editor item got from the factory or the
                // provider.
                if (propertyEditorInfo.ViewTemplate != null)
                {
                    propertyEditorInfo.PropertyEditorItem.ViewTemplate = propertyEditorInfo.ViewTemplate;
                }

                if (propertyEditorInfo.PropertyNameTemplate != null)
                {
                    propertyEditorInfo.PropertyEditorItem.NameTemplate = propertyEditorInfo.PropertyNameTemplate;
                }

                return propertyEditorInfo;
            }
            else
            {
                propertyEditorInfo = this.CreateDefaultEditorInfo(propertyItemContext);
            }

            return propertyEditorInfo;
        }

        private PropertyEditorInfo CreateDefaultEditorInfo(PropertyEditorItemContext propertyItemContext)
        {
            return this._propertyEditorItemFactory.CreateEditor(propertyItemContext);
        }

        /// <summary>
        /// The screen id is included only when present; the single-object entry points never reach
        /// this method.
        /// </summary>
        private static ObjectInfo CreateObjectInfo(PropertyObject propertyObject, Guid? screenId)
        {
            return screenId.HasValue
                ? new ObjectInfo(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId, screenId.Value)
                : new ObjectInfo(propertyObject.Type, propertyObject.SubType, propertyObject.UniqueId);
        }

        private PropertyEditorItemContext BuildCommonEditorContext(IProperty primaryObjectProperty, PropertyEditorContext context, PropertyDefinitionCollection propertyDefinitions)
        {
            string fullName = primaryObjectProperty.FullName;

            // Definitions are always resolved for the primary object's type and subtype; other
            // objects are checked against theirs in PreparePropertyForNextObject.
            PropertyDefinition definition = this.GetDefinition(fullName, propertyDefinitions, context);

            // The pattern also matches a null definition, so a property without a definition is
            // hidden.
            if (definition is not { ShowAtInstance: true })
            {
                // If the definition is ShowAtInstance=false, we do not want to build the context.
                return null;
            }

            (bool isEditable, bool isVisible) = GetEditAndVisibleFlags(fullName, context.PrimaryObject.UniqueId, context);

            // Condition actions can only hide here; multi-selection additionally hides column-list
            // presentations, while a single selection shows everything that is visible.
            if (isVisible)
            {
                // If there are multiple properties being prepared for editing,
                // check definition if we need to show it even if the object is not the first one.
                isVisible = context.PropertyObjects.Count == 1 || ShouldDisplayPropertyForMultiSelect(definition);
            }

            if (!isVisible)
            {
                // If the editor should not be visible, return null.
                // There is no need to prepare the context if it should not be visible.
                return null;
            }

            // The context starts from the primary property alone; values and flags from other
            // objects are merged into it below.
            PropertyEditorItemContext propertyEditorItemContext =
                CreatePropertyEditorItemContext(primaryObjectProperty, fullName, definition, context);

            // Condition actions can only lower editability: a context created as non-editable
            // stays so even when the conditions say Enable.
            if (propertyEditorItemContext.IsEditable)
            {
                // Set override editability value.
                propertyEditorItemContext.IsEditable = isEditable;
            }

            // Starts as the primary definition's sources minus None; PreparePropertyForNextObject
            // narrows this same set in place with each object's sources.
            HashSet<BindingType> bindingTypes = definition.SupportedBindingSources
                .Where(bt => bt != BindingType.None).ToHashedSet();

            //// For the rest of objects, prepare the context and do additional checks.
            for (int i = 0; i < context.PropertyObjects.Count; i++)
            {
                // The primary object may be at any position in the selection, so it is skipped by
                // reference while every other object is merged.
                PropertyObject propertyObject = context.PropertyObjects[i];

                if (propertyObject == context.PrimaryObject)
                {
                    // Skip the primary object if we've reached it in the array.
                    continue;
                }

                // A single object that cannot share the editor hides it for the whole selection,
                // since the method returns null at once.
                if (!this.PreparePropertyForNextObject(propertyObject, propertyEditorItemContext, bindingTypes, context))
                {
                    // If the context is prepared for editing incorrectly, return null because the item should not be visible.
                    return null;
                }
            }

            //// Prepare binding types.
            //// The binding types are initialized with all supported binding types from the definition of the primary property.
            //// However, multiple objects can share an editor.
            //// At this stage the binding types, common for all objects are calculated and filtered.
            //// E.g. if the editor is created for X and Y, and X supports [Normal, Code, Mock], and Y supports [Normal, FluentDesign],
            //// only [Normal] will be supported.
            propertyEditorItemContext.DefaultValue = primaryObjectProperty.GetDefaultValue();

            // Decided by the primary object alone; for CPU objects the merged binding types are
            // not added, so SupportedBindingTypes keeps whatever the context was created with.
            if (ShouldDisplayBindingMarkers(context.PrimaryObject))
            {
                propertyEditorItemContext.SupportedBindingTypes.AddRange(bindingTypes);
            }

            return propertyEditorItemContext;
        }

        /// <summary>
        /// Determines whether binding markers should be displayed for the specified property object.
        /// </summary>
        /// <param name="propertyObject">The property object to check.</param>
        /// <returns>True if binding markers should be displayed, false otherwise.</returns>
        private static bool ShouldDisplayBindingMarkers(PropertyObject propertyObject)
        {
            return propertyObject.Type != ObjectType.CPU;
        }

        /// <summary>
        /// Merges one non-primary object into the shared context. Returns false, hiding the editor,
        /// when that object lacks the property, its definition differs or is not shown at instance
        /// level, its type has no common type with the context, or conditions hide it. Every later
        /// step narrows the context toward what all objects share.
        /// </summary>
        private bool PreparePropertyForNextObject(PropertyObject nextObject, PropertyEditorItemContext propertyEditorItemContext, ISet<BindingType> bindingTypes, PropertyEditorContext context)
        {
            string fullName = propertyEditorItemContext.FullName;

            // Properties are matched across objects by full name only.
            IProperty nextProperty = nextObject.GetProperty(fullName);

            if (nextProperty == null)
            {
                return false;
            }

            // Uses the next object's own type and subtype, so objects of different kinds can share
            // an editor when their definitions agree.
            PropertyDefinition nextPropertyDefinition = this._propertyDefinitionStore.GetPropertyDefinition(nextObject.Type, nextObject.SubType, fullName, context.StoreInfo);

            // Compared against the values PrepareItemEditorContext copied from the primary
            // definition, not against another definition.
            if (nextPropertyDefinition == null || !IsDefinitionMatching(propertyEditorItemContext, nextPropertyDefinition))
            {
                return false;
            }

            if (nextPropertyDefinition is not { ShowAtInstance: true })
            {
                // If the definition is ShowAtInstance=false, we do not want to build the context.
                return false;
            }

            // Prepare next property type.
            // NumericDisplay has numeric value that depends on the format. The format is handled later.
            string propertyType = nextProperty.Type;

            // For this case the declared type is replaced by one that depends on the object's
            // Format value, which defaults to 0 when absent. Formats below FloatFixed count as
            // Integer and the rest as Double, so the type comparison sees the numeric kind
            // actually displayed.
            if (nextObject.SubType == "NumericDisplay" && fullName == "CurrentValue")
            {
                var format = nextObject.GetValueOrDefault<int>("Format", 0);
                propertyType = (format < (int)NumberFormat.FloatFixed ? PrimitiveType.Integer : PrimitiveType.Double).ToString();
            }

            (bool isSameType, string superType) = IsSameType(propertyEditorItemContext, nextProperty, propertyType);

            // When the types match, SetType stores the common type, which may be wider than the
            // primary's own type after super-typing.
            if (!isSameType)
            {
                // If the property type of the next object is different from the current editor's type, return.
                // The item editor cannot be shared between more than 1 objects if they have different property type.
                return false;
            }

            // The next property has the same type, so override the editor type with a super type.
            // This doesn't have any meaning for the property that requires a strict type.
            propertyEditorItemContext.SetType(superType);

            (bool isEditable, bool isVisible) = GetEditAndVisibleFlags(fullName, nextObject.UniqueId, context);

            // Visibility must hold for every object; one hidden object hides the shared editor.
            if (!isVisible)
            {
                // If the editor should not be visible return, because the editor context cannot be shared.
                return false;
            }

            // Editability is only ever lowered, so one disabled object disables the shared editor.
            if (!isEditable)
            {
                // Although the editor context can be shared, we want to make it disabled.
                propertyEditorItemContext.IsEditable = false;
            }

            // Set average/intermediate value based on the manner of interaction.
            // Intermediate value is returned from this function:
            // normal input (sliders, spinners, color pickers): AverageValue
            // enums, bool: IntermediateValue
            // strings: Value
            SetIntermediateValue(propertyEditorItemContext, nextProperty);

            // The primary was prepared with true in PrepareItemEditorContext; each other object
            // passes false here.
            if (!propertyEditorItemContext.CheckAndPrepareForObject(nextObject, context, false))
            {
                // If the editor context is not prepared for editing because the properties contain inconsistent values return.
                // The item editor cannot be shared.
                return false;
            }

            // Override supported binding types with a common set.
            bindingTypes.IntersectWith(nextPropertyDefinition.SupportedBindingSources);

            // Keeps the lowest binding mode seen across objects; this relies on the ordering of
            // the mode enum values.
            if (nextPropertyDefinition.SupportedBindingMode < propertyEditorItemContext.SupportedBindingMode)
            {
                // Override supported binding mode with minimal original supported binding mode.
                propertyEditorItemContext.SupportedBindingMode = nextPropertyDefinition.SupportedBindingMode;
            }

            // Runs after the definition match above, whose binding metadata check has already
            // compared the flags on both definitions.
            SetShowBindingMarker(nextPropertyDefinition, propertyEditorItemContext);

            SetErrorLevel(nextObject, propertyEditorItemContext, context);
            return true;
        }

        /// <summary>
        /// Combines the flag like a logical AND across objects. For example, true for the primary
        /// and false for the next gives false, and once false a later true also differs, so it
        /// stays false.
        /// </summary>
        private static void SetShowBindingMarker(PropertyDefinition nextPropertyDefinition, PropertyEditorItemContext propertyEditorItemContext)
        {
            // Determine whether the editor context can show binding markers in runtime based on the metadata.
            // If there are objects with different configurations, disable binding markers.
            bool nextCanShowMarkerValue = nextPropertyDefinition.BindingMetadata?.CanShowBindingMarker ?? true;
            if (propertyEditorItemContext.CanShowBindingMarker != nextCanShowMarkerValue)
            {
                propertyEditorItemContext.CanShowBindingMarker = false;
            }
        }

        private PropertyDefinition GetDefinition(string fullName, PropertyDefinitionCollection propertyDefinitions, PropertyEditorContext context)
        {
            return propertyDefinitions != null
                ? propertyDefinitions[fullName]
                : this._propertyDefinitionStore.GetPropertyDefinition(context.PrimaryObject.Type, context.PrimaryObject.SubType, fullName, context.StoreInfo);
        }

        /// <summary>
        /// Keeps the error level only while every object yields the same indicator. For example,
        /// Error, Error, Warning ends as None, and a None level stays None afterwards because later
        /// objects either match it or reset it to None again.
        /// </summary>
        private static void SetErrorLevel(PropertyObject propertyObject, PropertyEditorItemContext propertyEditorItemContext, PropertyEditorContext context)
        {
            // Objects without validation data give a null collection, and the indicator is
            // computed from a null entry.
            var validationModels = (context.ValidationModels?.TryGetValue(propertyObject.UniqueId, out ValidationModelCollection models) ?? false ? models : null);
            if (PropertyItemValidationHelper.GetErrorLevelIndicator(validationModels?[propertyEditorItemContext.FullName]) != propertyEditorItemContext.ErrorLevel)
            {
                // If an object is not for editing or has different configuration, clear the error level.
                // This typically set when called for the primary object, or the object will be handled first.
                propertyEditorItemContext.ErrorLevel = ErrorLevel.None;
            }
        }

        /// <summary>
        /// Folds an object's condition actions for one property into editable and visible flags; a
        /// missing actions map, object entry or property entry means both are true.
        /// </summary>
        private static (bool isEditable, bool isVisible) GetEditAndVisibleFlags(
            string propertyFullName,
            Guid objectId,
            PropertyEditorContext context)
        {
            // Each null-conditional step guards one missing level: no actions loaded, no entry for
            // the object, or no actions for this property.
            PropertyConditionActions availableConditionActions =
                (context.Actions?.GetValueOrDefault(objectId)?.TryGetValue(propertyFullName, out PropertyConditionActions actions) ?? false
                    ? actions
                    : null)!;

            if (availableConditionActions == null)
            {
                return (true, true);
            }

            bool isEditable = true;
            bool isVisible = true;

            // Actions apply in order and the last one wins for each flag. For example, Hide then
            // Show ends visible, and Disable then Enable ends editable.
            foreach (ConditionAction availableConditionAction in availableConditionActions)
            {
                switch (availableConditionAction.ActionType)
                {
                    case ConditionActionType.Disable:
                        isEditable = false;
                        break;

                    case ConditionActionType.Enable:
                        isEditable = true;
                        break;

                    case ConditionActionType.Show:
                        isVisible = true;
                        break;

                    case ConditionActionType.Hide:
                        isVisible = false;
                        break;

                    // ControlVisibility always hides, and a later Show can make the property
                    // visible again.
                    case ConditionActionType.ControlVisibility:
                        isVisible = false;
                        break;
                }
            }

            return (isEditable, isVisible);
        }

        /// <summary>
        /// Checks whether the property should be displayed when multiple properties
        /// are about to create and share an editor.
        /// </summary>
        /// <param name="propertyDefinition">Property definition.</param>
        /// <returns>True if the property should be displayed, false otherwise.</returns>
        private static bool ShouldDisplayPropertyForMultiSelect(PropertyDefinition propertyDefinition)
        {
            var presentationType = propertyDefinition.PresentationType;

            return presentationType != "ColumnListEditor"
                   && presentationType != "ColumnListReadOnlyEditor";
        }

        /// <summary>
        /// Chooses the context type: a custom provider's context first, then enum, font-attribute
        /// and color contexts for non-primitive types, a color-stops context by presentation type,
        /// a numeric context for numeric primitives, and otherwise the plain context.
        /// </summary>
        private PropertyEditorItemContext CreatePropertyEditorItemContext(
            IProperty primaryObjectProperty,
            string fullName,
            PropertyDefinition propertyDefinition,
            PropertyEditorContext context)
        {
            // Enum.TryParse is case-sensitive here, so the type string must match a PrimitiveType
            // member name exactly; anything else becomes None.
            PrimitiveType primitiveType = Enum.TryParse(primaryObjectProperty.Type, out PrimitiveType type) ? type : PrimitiveType.None;

            // A custom context still receives the standard preparation, with the parsed primitive
            // type kept.
            PropertyEditorItemContext customContext =
                context.CustomEditorProvider?.CreateCustomContext(primaryObjectProperty, fullName, propertyDefinition, context);

            if (customContext != null)
            {
                PrepareItemEditorContext(customContext, primaryObjectProperty, fullName, propertyDefinition, context, primitiveType);
                return customContext;
            }

            // Non-primitive types that are neither enums, FontAttribute nor Color fall through to
            // the checks below.
            if (primitiveType == PrimitiveType.None)
            {
                EnumDefinition enumDefinition = this._enumDefinitionStore.GetEnumDefinition(primaryObjectProperty.Type);

                if (enumDefinition != null)
                {
                    return CreateEnumPropertyEditorItemContext(primaryObjectProperty, fullName, propertyDefinition, context, enumDefinition);
                }
                else if (primaryObjectProperty.Type == "FontAttribute")
                {
                    return CreateFontAttributePropertyEditorItemContext(primaryObjectProperty, fullName, propertyDefinition, context);
                }
                else if (primaryObjectProperty.Type == "Color")
                {
                    return CreateColorPropertyEditorItemContext(primaryObjectProperty, fullName, propertyDefinition, context);
                }
            }

            // Chosen by presentation type regardless of the property's primitive type.
            if (propertyDefinition.PresentationType == "GradientBrushColorStops")
            {
                return CreateColorStopsPropertyEditorItemContext(primaryObjectProperty, fullName, propertyDefinition, context);
            }

            if (primitiveType is
                PrimitiveType.Byte or PrimitiveType.Char
                or PrimitiveType.Decimal or PrimitiveType.Double or PrimitiveType.Float
                or PrimitiveType.Integer or PrimitiveType.Long
                or PrimitiveType.SByte
                or PrimitiveType.Int16
                or PrimitiveType.UInt32 or PrimitiveType.UInt64
                or PrimitiveType.UInt16)
            {
                // These contexts keep the parsed primitive type, which lets IsSameType widen mixed
                // numeric types and GetIntermediateValue compare numerically.
                return CreateNumericValuePropertyEditorItemContext(primaryObjectProperty, fullName, propertyDefinition, context, primitiveType);
            }

            return CreateDefaultItemEditorContext(primaryObjectProperty, fullName, propertyDefinition, context, primitiveType);
        }

        private static PropertyEditorItemContext CreateEnumPropertyEditorItemContext(
            IProperty primaryObjectProperty,
            string fullName,
            PropertyDefinition propertyDefinition,
            PropertyEditorContext context,
            EnumDefinition enumDefinition)
        {
            var enumPropertyEditorItemContext = new EnumPropertyEditorItemContext(
                primaryObjectProperty.Name,
                fullName,
                primaryObjectProperty.Type,
                context.PropertyObjects,
                propertyDefinition,
                enumDefinition);

            // PrimitiveType.None makes IsSameType require an identical type string from every
            // other selected object, since super-typing needs a primitive type.
            PrepareItemEditorContext(enumPropertyEditorItemContext, primaryObjectProperty, fullName, propertyDefinition, context, PrimitiveType.None);

            return enumPropertyEditorItemContext;
        }

        private static PropertyEditorItemContext CreateFontAttributePropertyEditorItemContext(IProperty primaryObjectProperty, string fullName, PropertyDefinition propertyDefinition, PropertyEditorContext context)
        {
            var textStylesPropertyEditorItemContext =
                new FontAttributePropertyEditorItemContext(
                    primaryObjectProperty.Name,
                    fullName,
                    primaryObjectProperty.Type,
                    context.PropertyObjects,
                    propertyDefinition);

            PrepareItemEditorContext(textStylesPropertyEditorItemContext, primaryObjectProperty, fullName, propertyDefinition, context, PrimitiveType.None);

            return textStylesPropertyEditorItemContext;
        }

        private static PropertyEditorItemContext CreateColorPropertyEditorItemContext(IProperty primaryObjectProperty, string fullName, PropertyDefinition propertyDefinition, PropertyEditorContext context)
        {
            var colorPropertyEditorItemContext =
                new ColorPropertyEditorItemContext(primaryObjectProperty.Name, fullName, primaryObjectProperty.Type, context.PropertyObjects, propertyDefinition);

            PrepareItemEditorContext(colorPropertyEditorItemContext, primaryObjectProperty, fullName, propertyDefinition, context, PrimitiveType.None);

            return colorPropertyEditorItemContext;
        }

        private static PropertyEditorItemContext CreateColorStopsPropertyEditorItemContext(IProperty primaryObjectProperty, string fullName, PropertyDefinition propertyDefinition, PropertyEditorContext context)
        {
            var gradientBrushColorStopsPropertyEditorItemContext =
                new GradientBrushColorStopsPropertyEditorItemContext(primaryObjectProperty.Name, fullName, primaryObjectProperty.Type, context.PropertyObjects, propertyDefinition);

            // Passes None even when the property type parsed as a primitive, so the gradient
            // context is also never super-typed.
            PrepareItemEditorContext(gradientBrushColorStopsPropertyEditorItemContext, primaryObjectProperty, fullName, propertyDefinition, context, PrimitiveType.None);

            return gradientBrushColorStopsPropertyEditorItemContext;
        }

        private static PropertyEditorItemContext CreateNumericValuePropertyEditorItemContext(
            IProperty primaryObjectProperty,
            string fullName,
            PropertyDefinition propertyDefinition,
            PropertyEditorContext context,
            PrimitiveType primitiveType)
        {
            var numericValuePropertyEditorItemContext = new NumericValuePropertyEditorItemContext(
                primaryObjectProperty.Name,
                fullName,
                primaryObjectProperty.Type,
                context.PropertyObjects,
                propertyDefinition);

            PrepareItemEditorContext(numericValuePropertyEditorItemContext, primaryObjectProperty, fullName, propertyDefinition, context, primitiveType);

            return numericValuePropertyEditorItemContext;
        }

        private static PropertyEditorItemContext CreateDefaultItemEditorContext(IProperty primaryObjectProperty, string fullName, PropertyDefinition propertyDefinition, PropertyEditorContext context, PrimitiveType primitiveType)
        {
            // Used for primitives outside the numeric list and for non-primitive types without a
            // dedicated context.
            var propertyEditorItemContext = new PropertyEditorItemContext(primaryObjectProperty.Name, fullName, primaryObjectProperty.Type, context.PropertyObjects, propertyDefinition);

            PrepareItemEditorContext(propertyEditorItemContext, primaryObjectProperty, fullName, propertyDefinition, context, primitiveType);

            return propertyEditorItemContext;
        }

        /// <summary>
        /// Fills a fresh context from the primary property and its definition. The resulting fields
        /// are the baseline that IsDefinitionMatching, IsSameType and the merge steps in
        /// PreparePropertyForNextObject compare other objects against.
        /// </summary>
        private static void PrepareItemEditorContext(
            PropertyEditorItemContext editorItemContext,
            IProperty primaryObjectProperty,
            string fullName,
            PropertyDefinition propertyDefinition,
            PropertyEditorContext context,
            PrimitiveType primitiveType)
        {
            // Error level is taken from the primary object's validation models; other objects
            // adjust it through SetErrorLevel.
            var validationModels = (context.ValidationModels?.TryGetValue(context.PrimaryObject.UniqueId, out ValidationModelCollection models) ?? false ? models : null);

            editorItemContext.PresentationType = propertyDefinition.PresentationType;
            editorItemContext.LocalizationKey = propertyDefinition.LocalizationKey;
            editorItemContext.DescriptionLocalizationKey = propertyDefinition.DescriptionLocalizationKey;
            editorItemContext.AltDescriptionLocalizationKey = propertyDefinition.AltDescriptionLocalizationKey;
            editorItemContext.FirstLevelCategory = propertyDefinition.FirstLevelCategory;
            editorItemContext.SecondLevelCategory = propertyDefinition.SecondLevelCategory;
            editorItemContext.IsList = propertyDefinition.IsList;
            // A non-list definition with child definitions counts as a struct.
            editorItemContext.IsStruct = !propertyDefinition.IsList && propertyDefinition.Children.Count > 0;
            editorItemContext.ListStartIndex = propertyDefinition.ListStartIndex;
            editorItemContext.WriteMode = propertyDefinition.WriteMode;
            editorItemContext.CanSetAsFavorite = CanSetAsFavorite(propertyDefinition);

            editorItemContext.BindingMetadata = propertyDefinition.BindingMetadata;

            // The same default of true is used in SetShowBindingMarker, so objects without
            // metadata compare consistently.
            editorItemContext.CanShowBindingMarker = propertyDefinition.BindingMetadata?.CanShowBindingMarker ?? true;
            editorItemContext.SupportedBindingMode = propertyDefinition.SupportedBindingMode;

            // GetValue clones binding values, so the in-place edits made by
            // GetIntermediateBindingValue during merging do not touch the primary property's own
            // BindingValue.
            editorItemContext.Value = GetValue(primaryObjectProperty);
            // These flags start false for the primary and only become true while other objects are
            // merged in.
            editorItemContext.HasDifferentValue = false;
            editorItemContext.HasBindingValue = false;
            editorItemContext.IsValueDefault = primaryObjectProperty.IsDefault();

            editorItemContext.ErrorLevel = PropertyItemValidationHelper
                .GetErrorLevelIndicator(validationModels?[fullName]);

            editorItemContext.PrimitiveType = primitiveType;

            // Passing true marks this as the primary object's preparation; the merge step calls
            // the same method with false.
            editorItemContext.CheckAndPrepareForObject(context.PrimaryObject, context, true);

            editorItemContext.Errors = context.ValidationModels;
            editorItemContext.LocalizationProvider = context.LocalizationProvider;
            editorItemContext.IsValueBinding = editorItemContext.Value is BindingValue;
        }

        /// <summary>
        /// Gives the value the editor shows and compares: a single value, a list's element count,
        /// or null for anything else such as a struct.
        /// </summary>
        private static object GetValue(IProperty property)
        {
            return property switch
            {
                ISingleValueProperty singleValueProperty => CloneIfBindingValue(singleValueProperty.Value),
                IListProperty listProperty => listProperty.Count,
                _ => null
            };
        }

        private static object CloneIfBindingValue(object value)
        {
            return value is BindingValue bindingValue ? bindingValue.Clone() : value;
        }

        /// <summary>
        /// Checks that another object's definition agrees with the presentation, localization key,
        /// categories, list shape, write mode and binding metadata copied from the primary
        /// definition.
        /// </summary>
        private static bool IsDefinitionMatching(PropertyEditorItemContext propertyEditorItemContext, PropertyDefinition propertyDefinition)
        {
            if (propertyEditorItemContext.PresentationType != propertyDefinition.PresentationType
                || propertyEditorItemContext.LocalizationKey != propertyDefinition.LocalizationKey
                || propertyEditorItemContext.FirstLevelCategory != propertyDefinition.FirstLevelCategory
                || propertyEditorItemContext.SecondLevelCategory != propertyDefinition.SecondLevelCategory)
            {
                return false;
            }

            if (propertyEditorItemContext.IsList != propertyDefinition.IsList
                || propertyEditorItemContext.ListStartIndex != propertyDefinition.ListStartIndex)
            {
                return false;
            }

            return propertyEditorItemContext.WriteMode == propertyDefinition.WriteMode
                && IsBindingMetadataMatching(propertyEditorItemContext.BindingMetadata, propertyDefinition.BindingMetadata);
        }

        /// <summary>
        /// Identical type strings always match and keep the current type. Otherwise only
        /// single-value properties with a primitive context type and a parseable new type can
        /// match, through a common type.
        /// </summary>
        private static (bool isSame, string superType) IsSameType(PropertyEditorItemContext propertyEditorItemContext, IProperty property, string propertyType)
        {
            if (propertyType == propertyEditorItemContext.Type)
            {
                return (true, propertyEditorItemContext.Type);
            }

            //// If there are multiple objects selected with mixed property type, such as Decimal and Double,
            //// there should be a check if the types are different.
            if (property is not ISingleValueProperty
                || propertyEditorItemContext.PrimitiveType == PrimitiveType.None
                || !Enum.TryParse(propertyType, out PrimitiveType currentValuePrimitiveType))
            {
                // Enum, color, font and other non-primitive contexts end here whenever the type
                // strings differ.
                return (false, propertyEditorItemContext.Type);
            }

            return ComparePrimitiveTypesAndGetSuperType(currentValuePrimitiveType, propertyEditorItemContext.PrimitiveType);
        }

        private static (bool compresult, string supertype) ComparePrimitiveTypesAndGetSuperType(PrimitiveType currentType, PrimitiveType previousType)
        {
            // None signals that the two types have no common type, which hides the shared editor.
            PrimitiveType newSuperType = PropertyTypeMapper.CompareAndGetCommonType(currentType, previousType);
            return (newSuperType != PrimitiveType.None, newSuperType.ToString());
        }

        /// <summary>
        /// Both null match and exactly one null does not; the reference check only shortcuts the
        /// field-by-field comparison that follows.
        /// </summary>
        private static bool IsBindingMetadataMatching(BindingMetadata metadata1, BindingMetadata metadata2)
        {
            if (metadata1 == null && metadata2 == null)
            {
                return true;
            }

            if (metadata1 == null || metadata2 == null)
            {
                return false;
            }

            if (metadata1 == metadata2)
            {
                return true;
            }

            return metadata1.CanRemoveBinding == metadata2.CanRemoveBinding
                   && metadata1.AllowIndirectBinding == metadata2.AllowIndirectBinding
                   && metadata1.BindToObject == metadata2.BindToObject
                   && metadata1.AllowConverter == metadata2.AllowConverter;
        }

        /// <summary>
        /// Gets whether the property can be added to favorites.
        /// The rules are as follows:
        /// - Property is a either primitive, either array of primitive, or a children of a struct array element.
        /// - If a structural array has only one element.
        /// Delegates and structs are not possible to create favorites.
        /// Arrays of delegates and arrays of structs are not possible to create favorites.
        /// </summary>
        /// <param name="propertyDefinition">Property definition.</param>
        /// <returns>True if the property can be added to favorites, false otherwise.</returns>
        private static bool CanSetAsFavorite(PropertyDefinition propertyDefinition)
        {
            // Classifies the definition as primitive (no list, no children), list, or struct (no
            // list but with children).
            bool isPrimitiveProperty = !propertyDefinition.IsList && propertyDefinition.Children.Count == 0;
            bool isListProperty = propertyDefinition.IsList;
            bool isStructProperty = !isListProperty && !isPrimitiveProperty;

            if (isPrimitiveProperty)
            {
                var parent = propertyDefinition.Parent;
                // A primitive directly under a list whose definition has a single child does not
                // return here and falls through to the checks below.
                if (parent is not { IsList: true } || propertyDefinition.Parent?.Children.Count > 1)
                {
                    return true;
                }
            }

            // Reached by structs, which return true, and by primitives that fell through above,
            // which return false.
            if (!isListProperty)
            {
                return isStructProperty;
            }

            // A list without an element definition cannot be a favorite.
            if (propertyDefinition.Children.Count == 0)
            {
                return false;
            }

            PropertyDefinition arrayElementDefinition = propertyDefinition.Children[0];

            // Lists of primitive elements can be favorites.
            if (!arrayElementDefinition.IsList && arrayElementDefinition.Children.Count == 0)
            {
                return true;
            }

            // A struct element qualifies only with exactly one child that is not itself a list.
            return !arrayElementDefinition.Children[0].IsList && arrayElementDefinition.Children.Count == 1;
        }

        /// <summary>
        /// Merges one more object's value into the shared context. For a list, differing lengths
        /// clear Value and disable the editor. For a single value, the different-value, binding and
        /// default flags are accumulated, and Value becomes the common value or null.
        /// </summary>
        private static void SetIntermediateValue(
            PropertyEditorItemContext propertyEditorItemContext,
            IProperty property)
        {
            if (property is IListProperty listProperty)
            {
                // Value holds the boxed count from GetValue, so Equals compares counts; a null
                // Value means an earlier object already mismatched.
                if (propertyEditorItemContext.Value is null || Equals(listProperty.Count, propertyEditorItemContext.Value))
                {
                    return;
                }

                propertyEditorItemContext.Value = null;
                propertyEditorItemContext.IsEditable = false;

                return;
            }

            if (property is not ISingleValueProperty singleValueProperty)
            {
                return;
            }

            (bool hasSameValue, bool isBindingValue, object newValue) =
                GetIntermediateValue(propertyEditorItemContext, singleValueProperty);

            // Set HasDifferentValue if it is not set yet.
            if (!propertyEditorItemContext.HasDifferentValue)
            {
                // The flag is sticky: once one object differs it stays true for the remaining
                // objects.
                propertyEditorItemContext.HasDifferentValue = !hasSameValue;
            }

            // Set HasBindingValue if it is not set yet.
            if (!propertyEditorItemContext.HasBindingValue)
            {
                propertyEditorItemContext.HasBindingValue = isBindingValue;
            }

            // IsValueDefault stays true only while every object is at its default. Any
            // disagreement clears it and records that both kinds of value are present.
            if (propertyEditorItemContext.IsValueDefault != singleValueProperty.IsDefault())
            {
                propertyEditorItemContext.IsValueDefault = false;
                propertyEditorItemContext.HasBothDefaultAndNonDefaultValue = true;
            }

            // After a mismatch Value is null, so later objects compare against null and keep it
            // null.
            propertyEditorItemContext.Value = newValue;
            propertyEditorItemContext.IsValueBinding = newValue is BindingValue;
            if (hasSameValue)
            {
                return;
            }

            // Only the names in PropertiesToDisableWhenValueIsDifferent are disabled on mismatch;
            // other properties stay editable and show no common value. For example, NumberOfStates
            // values 2 and 3 leave it null and disabled.
            if (!PropertiesToDisableWhenValueIsDifferent.Contains(propertyEditorItemContext.FullName))
            {
                return;
            }

            propertyEditorItemContext.Value = null;
            propertyEditorItemContext.IsEditable = false;
        }

        /// <summary>
        /// Returns whether the new value matches the context value, whether a binding is involved,
        /// and the merged value. A mismatch with a binding context yields null and reports a
        /// binding; two bindings merge field by field; other values match through Equals or, for
        /// numeric primitives, after conversion.
        /// </summary>
        private static (bool hasSameValue, bool isBindingValue, object newValue) GetIntermediateValue(PropertyEditorItemContext propertyEditorItemContext, ISingleValueProperty valueProperty)
        {
            object value = valueProperty.Value;
            bool isBindingValue = value is BindingValue;

            // The context's binding value is the clone made in GetValue, or a result of earlier
            // merging, so it can be changed in place.
            if (propertyEditorItemContext.Value is BindingValue bindingValueContext)
            {
                if (value is not BindingValue bindingValue)
                {
                    return (false, /*isBindingValue:*/ true, GetIntermediateValue());
                }

                (bool hasSameValue, object v) =
                    GetIntermediateBindingValue(bindingValueContext, bindingValue);

                return (hasSameValue, /*isBindingValue:*/ true, v);
            }

            // Equals on boxed values of different numeric types, such as an int 5 and a long 5, is
            // false, which is why numeric types get a second comparison below.
            if (Equals(propertyEditorItemContext.Value, value))
            {
                return (true, isBindingValue, propertyEditorItemContext.Value);
            }

            // Only primitive types whose enum values fall between Byte and UInt64 get the numeric
            // comparison below. Any other type that fails plain Equals counts as a different
            // value. This relies on the numeric members being declared next to each other in
            // PrimitiveType.
            if ((int)propertyEditorItemContext.PrimitiveType is < (int)PrimitiveType.Byte or > (int)PrimitiveType.UInt64)
            {
                return (false, isBindingValue, GetIntermediateValue());
            }

            // Both values go through PrimitiveValueConverter.TryConvert with the context's
            // primitive type before being compared.
            if (!IsNumericValueEquals(propertyEditorItemContext.PrimitiveType, propertyEditorItemContext.Value, value))
            {
                return (false, isBindingValue, GetIntermediateValue());
            }

            return (true, isBindingValue, propertyEditorItemContext.Value);
        }

        /// <summary>
        /// Two values that both fail conversion count as different, and so does a pair where only
        /// one converts.
        /// </summary>
        private static bool IsNumericValueEquals(PrimitiveType primitiveType, object value1, object value2)
        {
            IComparable convertedValue1 = PrimitiveValueConverter.TryConvert(primitiveType, value1);
            IComparable convertedValue2 = PrimitiveValueConverter.TryConvert(primitiveType, value2);

            if (convertedValue1 == null && convertedValue2 == null)
            {
                return false;
            }

            return convertedValue1 != null && convertedValue2 != null && Equals((object)convertedValue1, convertedValue2);
        }

        /// <summary>
        /// Every mismatch path uses this null as the merged value the editor shows.
        /// </summary>
        private static object GetIntermediateValue()
        {
            return null;
        }

        /// <summary>
        /// Reduces bindingValue1, the context's own copy, to what both bindings share: each
        /// differing field is cleared, and the returned flag is false when anything differed. The
        /// returned value is bindingValue1 itself, not a new object.
        /// </summary>
        private static (bool hasSameValue, object newValue) GetIntermediateBindingValue(BindingValue bindingValue1, BindingValue bindingValue2)
        {
            bool retval = true;

            if (bindingValue1.BindingType != bindingValue2.BindingType)
            {
                retval = false;
                // A differing binding type also clears the text, because text written for one
                // binding type does not apply to another.
                bindingValue1.BindingType = BindingType.None;
                bindingValue1.BindingText = string.Empty;
            }

            if (bindingValue1.BindingText != bindingValue2.BindingText)
            {
                retval = false;
                bindingValue1.BindingText = string.Empty;
            }

            if (bindingValue1.ConverterName != bindingValue2.ConverterName)
            {
                // Two different named converters get the marker id; when only one side has a
                // converter, the name is cleared but the id is left unchanged.
                if (bindingValue1.ConverterName != null && bindingValue2.ConverterName != null)
                {
                    bindingValue1.ConverterId = IntermediateConverterId;
                }

                retval = false;
                bindingValue1.ConverterName = null;
            }

            if (bindingValue1.BindingMode != bindingValue2.BindingMode)
            {
                retval = false;
                bindingValue1.BindingMode = BindingMode.None;
            }

            if (!Equals(bindingValue1.FallbackValue, bindingValue2.FallbackValue))
            {
                retval = false;
                bindingValue1.FallbackValue = null;
            }

            if (bindingValue1.IsUndefined != bindingValue2.IsUndefined)
            {
                retval = false;
                bindingValue1.IsUndefined = false;
            }

            // This also runs when both bindings already shared an empty text. The sources are
            // replaced by one entry whose object name is "{UNDEFINED}", so a merged binding
            // without text keeps no real source.
            if (string.IsNullOrEmpty(bindingValue1.BindingText))
            {
                bindingValue1.BindingSources?.Clear();
                bindingValue1.BindingSources?.Add(new BindingSource
                {
                    ObjectFullName = "{UNDEFINED}",
                });
            }

            return (retval, bindingValue1);
        }

        /// <summary> Check if the binding value holds the marker of different converters </summary>
        /// <param name="bindingValue">Binding value to check.</param>
        /// <returns>Whether the binding value carries that marker.</returns>
        public static bool HasDifferentConverter(BindingValue bindingValue)
        {
            // A null binding value yields a null id, and comparing that with the marker gives
            // false.
            return bindingValue?.ConverterId == IntermediateConverterId;
        }
    }
}
