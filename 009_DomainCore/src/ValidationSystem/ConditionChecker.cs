/*
 * Works out, from each property's conditions, which actions apply to an object's properties and
 * what status (enabled, disabled, read-only, unavailable) each property ends up with. Every public
 * entry point creates a validation context from the store info and then runs the shared
 * EnumerateActionsAsync pipeline. That pipeline builds a value resolver and a condition evaluator
 * over the object's values and walks property definitions depth-first, expanding list properties
 * into one name per stored element. It evaluates each definition's conditions and turns
 * value-bearing actions into resolved set-value or allowed-value actions. The modified-property
 * overload narrows the walk to properties impacted by one change, while the status methods fold
 * the actions into a dictionary where children inherit a read-only or disabled parent status.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// All per-call state lives in locals and the validation context; the only instance fields are
    /// the dependencies set in the constructor.
    /// </summary>
    internal class ConditionChecker : IConditionChecker
    {
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        private readonly IEnumDefinitionStore _enumDefinitionStore;
        private readonly IFunctionProvider _functionProvider;
        private readonly IValidationContextFactory _validationContextFactory;
        /// <summary>
        /// Shared, frozen collection returned by the modified-property overload when the property
        /// impacts nothing; it carries Guid.Empty rather than the object's id and is the same
        /// instance for every caller.
        /// </summary>
        private static readonly PropertyConditionActionsCollection Empty = CreateEmptyCollection();
        /// <summary>
        /// Sentinel yielded when none of a definition's conditions produced any action; compared by
        /// reference, so it is dropped from modified-property results but passes through the status
        /// path, where its ActionType is mapped like any other action's.
        /// </summary>
        private static readonly ConditionAction DefaultAction = new ConditionAction();
        /// <summary>
        /// Separators used to find a parent name: for "Address.Street" the last '.' gives
        /// "Address", and for "Items[2]" the '[' gives "Items".
        /// </summary>
        private static readonly char[] PropertySeparators = new[] { '.', '[' };
        /// <summary>
        /// Sentinel yielded alone for definitions with ShowAtInstance false; action collections see
        /// it as a ReadOnly action, while CreatePropertyStatusInfo recognizes the instance by
        /// reference and reports the property as Unavailable or drops it.
        /// </summary>
        private static readonly ConditionAction ShowInstanceFalseAction = new ConditionAction
        {
            ActionType = ConditionActionType.ReadOnly
        };

        /// <summary>
        /// Each dependency is required; a null argument throws at construction instead of failing
        /// later during evaluation.
        /// </summary>
        public ConditionChecker(
            IPropertyDefinitionStore propertyDefinitionStore,
            IEnumDefinitionStore enumDefinitionStore,
            IFunctionProvider functionProvider,
            IValidationContextFactory validationContextFactory)
        {
            this._propertyDefinitionStore = propertyDefinitionStore ?? throw ArgumentNull(nameof(propertyDefinitionStore));
            this._enumDefinitionStore = enumDefinitionStore ?? throw ArgumentNull(nameof(enumDefinitionStore));
            this._functionProvider = functionProvider ?? throw ArgumentNull(nameof(functionProvider));
            this._validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
        }

        /// <summary>
        /// Arguments are checked in this non-async wrapper so null inputs throw straight to the
        /// caller rather than through the returned task.
        /// </summary>
        public Task<PropertyConditionActionsCollection> GetActionsToPerformAsync(ObjectInfo objectInfo, StoreInfo storeInfo, string modifiedPropertyFullName)
        {
            if (objectInfo == null)
                throw ArgumentNull(nameof(objectInfo));
            if (storeInfo == null)
                throw new ArgumentNullException(nameof(storeInfo));
            if (modifiedPropertyFullName == null)
                throw ArgumentNull(nameof(modifiedPropertyFullName));

            return GetActionsToPerformCoreAsync(objectInfo, storeInfo, modifiedPropertyFullName);
        }

        private async Task<PropertyConditionActionsCollection> GetActionsToPerformCoreAsync(
            ObjectInfo objectInfo, StoreInfo storeInfo, string modifiedPropertyFullName)
        {
            // Looked up by the full modified name, which may include list indices; an unknown name
            // is an error, not an empty result.
            var propertyDefinition = _propertyDefinitionStore.GetPropertyDefinition(
                objectInfo.Type, objectInfo.SubTypeName, modifiedPropertyFullName, storeInfo);
            if (propertyDefinition == null)
            {
                throw new PropertyDefinitionNotFoundException(
                    objectInfo.Type, objectInfo.SubTypeName, modifiedPropertyFullName);
            }

            // Properties that impact nothing return the shared Empty collection without creating a
            // context or reading any values.
            if (propertyDefinition.ConditionImpactedProperties.Count == 0)
            {
                return Empty;
            }

            var validationContext = CreateContext(storeInfo);
            var allActions = new PropertyConditionActionsCollection(objectInfo.UniqueId);

            // Impacted names are reduced through PropertyEvaluationScope.GetZerothProperty into a
            // hash set, so the filter below compares the same mapped form in constant time.
            var impactedProperties =
                propertyDefinition.ConditionImpactedProperties.Select(PropertyEvaluationScope.GetZerothProperty)
                    .ToHashedSet();


            // Restricts the walk to the list element holding the modified property when there is
            // one, and returns the numeric indices of the modified name so generated names land in
            // that same element.
            var properties = GetPropertiesInScope(
                propertyDefinition,
                objectInfo.Type, objectInfo.SubTypeName, storeInfo,
                modifiedPropertyFullName, out var indices);

            await foreach (var (propertyName, action, _) in
                EnumerateActionsAsync(
                        objectInfo, properties, validationContext, null,
                        propertyName =>
                        {
                            // The modified property never receives actions from its own change.
                            if (propertyName == modifiedPropertyFullName)
                            {
                                return false;
                            }

                            var prop = PropertyEvaluationScope.GetZerothProperty(propertyName);
                            return impactedProperties.Contains(prop);
                        },
                        indices)
                    .ConfigureAwait(false))
            {
                // DefaultAction only signals that no condition produced an action, so nothing is
                // recorded for it here.
                if (ReferenceEquals(action, DefaultAction))
                {
                    continue;
                }
                allActions.Add(propertyName, action);
            }

            return allActions;
        }

        /// <summary>
        /// Decides which definitions to walk after a change. Indices are the numeric segments of
        /// the modified name parsed with the invariant culture; non-numeric segments become -1 and
        /// are dropped, so segments Items, 3 and Price give [3]. Walking up from the modified
        /// definition, the first definition whose parent is a list returns its Children together
        /// with those indices.
        /// </summary>
        private PropertyDefinitionCollection GetPropertiesInScope(
            PropertyDefinition propertyDefinition, ObjectType objectType, string subType,
            StoreInfo storeInfo,
            string modifiedPropertyName,
            out List<int> indices)
        {
            var currentParent = propertyDefinition;

            indices = modifiedPropertyName.EnumeratePropertyNames()
                .Select(s => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat,
                    out var value)
                    ? value
                    : -1)
                .Where(i => i >= 0)
                .ToList();

            //find children collection
            while (currentParent.Parent != null)
            {
                if (currentParent.Parent.IsList)
                {
                    return currentParent.Children;
                }

                currentParent = currentParent.Parent;
            }

            //go to root as it's affected by some other objects
            indices = null;
            // With indices cleared, names from the root walk are mapped without element positions.
            return _propertyDefinitionStore.GetPropertyDefinitions(objectType, subType, storeInfo);
        }

        /// <summary>
        /// ValueToSet becomes a SetValueAction holding the resolved value and AllowedValue becomes
        /// a SetAllowedValueAction holding resolved enum values; every other action, including the
        /// sentinels, is returned unchanged so later reference checks still match.
        /// </summary>
        private async Task<ConditionAction> GetActionWithValueToSetAsync(ConditionAction action,
            PropertyDefinition impactedPropertyDefinition,
            ValueInfoValueResolver valueInfoResolver
        )
        {
            switch (action.ActionType)
            {
                case ConditionActionType.ValueToSet:
                {
                    var value = await GetValueToSetAsync(valueInfoResolver, action.Value).ConfigureAwait(false);
                    return new SetValueAction(value);
                }
                case ConditionActionType.AllowedValue:
                {
                    var value = await GetAllowedEnumValuesAsync(impactedPropertyDefinition, valueInfoResolver,
                        action.Value).ConfigureAwait(false);
                    return new SetAllowedValueAction(value);
                }
                default:
                    return action;
            }
        }

        /// <summary>
        /// Null stays null; when FunctionExpression.FormatValue reports a token, the formatted
        /// expression is evaluated by the resolver against the object's values; otherwise the
        /// original text is returned, not the formatted one.
        /// </summary>
        protected static Task<object> GetValueToSetAsync(ValueInfoValueResolver valueResolver,
            string actionValue)
        {
            if (actionValue == null)
            {
                return Task.FromResult((object)null);
            }

            var value = FunctionExpression.FormatValue(actionValue, out var containsToken);
            if (containsToken)
            {
                return valueResolver.ResolveExpressionValueAsync(value);
            }

            return Task.FromResult((object)actionValue);
        }

        /// <summary>
        /// Resolves the text like a value to set, then converts it to enum value definitions of the
        /// impacted property's type. A null value, or a type with no enum definition, yields an
        /// empty array.
        /// </summary>
        protected virtual async Task<IList<EnumValueDefinition>> GetAllowedEnumValuesAsync(
            PropertyDefinition impactedPropertyDefinition, ValueInfoValueResolver valueResolver,
            string actionValue)
        {
            var value = await GetValueToSetAsync(valueResolver,
                actionValue).ConfigureAwait(false);

            if (value == null)
            {
                return Array.Empty<EnumValueDefinition>();
            }

            var propertyInfo = valueResolver.GetLocalProperty(impactedPropertyDefinition.PropertyFullName);
            // A type stored on the object's own property value takes priority over the
            // definition's declared type.
            var propertyType = propertyInfo?.Type ?? impactedPropertyDefinition.PropertyType;

            var enumDefinition =
                _enumDefinitionStore.GetEnumDefinition(propertyType);
            if (enumDefinition != null)
            {
                return PrimitiveValueConverter.ConvertToEnumValueDefinitions(enumDefinition,
                    value);
            }

            return Array.Empty<EnumValueDefinition>();
        }

        /// <summary>
        /// Uses the values carried on objectInfo when there is at least one, otherwise loads them
        /// from the context cache by type, unique id and screen id. The evaluator is given the same
        /// resolver, so conditions and action values read the same values.
        /// </summary>
        private async Task<(ValueInfoValueResolver resolver, ConditionEvaluator evaluator)>
            InitializeEvaluatorAsync(ObjectInfo objectInfo,
                IValidationContext validationContext)
        {
            PropertyInfoCollection properties;
            if (objectInfo.Properties?.Any() == true)
            {
                properties = objectInfo.Properties;
            }
            else
            {
                properties = await validationContext.Cache.GetPropertiesAsync(objectInfo.Type, objectInfo.UniqueId,
                        objectInfo.ScreenUniqueId)
                    .ConfigureAwait(false);
            }


            var valueResolver = new ValueInfoValueResolver(properties, _functionProvider, validationContext);

            var conditionEvaluator =
                new ConditionEvaluator(
                    objectInfo.Type,
                    objectInfo.SubTypeName, _enumDefinitionStore, valueResolver);

            return (valueResolver, conditionEvaluator);
        }

        /// <summary>
        /// Conditions are evaluated in order; each contributes its Actions when it matches and its
        /// ElseActions otherwise, and all of them are yielded. Example: a matching condition with
        /// Actions [ReadOnly] followed by a non-matching one with empty ElseActions yields just
        /// ReadOnly.
        /// </summary>
        private static async IAsyncEnumerable<ConditionAction> GetActionsToPerformAsync(
            PropertyDefinition impactedPropertyDefinition, ConditionEvaluator conditionEvaluator,
            PropertyEvaluationScope evaluationScope)
        {
            if (impactedPropertyDefinition.ShowAtInstance == false)
            {
                yield return ShowInstanceFalseAction;
                //no need to execute any other actions or evaluate conditions
                yield break;
            }

            // Set only when something is yielded, so conditions whose chosen list is empty still
            // end in DefaultAction.
            var evaluated = false;
            foreach (var condition in impactedPropertyDefinition.Conditions)
            {
                var isMatch = await conditionEvaluator
                    .EvaluateConditionsAsync(condition.Conditions, evaluationScope)
                    .ConfigureAwait(false);
                var actions = isMatch ? condition.Actions : condition.ElseActions;

                foreach (var action in actions)
                {
                    evaluated = true;
                    yield return action;
                }
            }

            // A single DefaultAction is yielded when nothing else was, including for a definition
            // with no conditions.
            if (!evaluated)
            {
                yield return DefaultAction;
            }
        }

        /// <summary>
        /// Frozen so the shared Empty instance cannot be changed by any caller.
        /// </summary>
        private static PropertyConditionActionsCollection CreateEmptyCollection()
        {
            var result = new PropertyConditionActionsCollection(Guid.Empty);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Evaluates every property of the object; DefaultAction entries are recorded too, unlike
        /// in the modified-property overload.
        /// </summary>
        public Task<PropertyConditionActionsCollection> GetActionsToPerformAsync(ObjectInfo objectInfo,
            StoreInfo storeInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));
            if (storeInfo == null)
                throw new ArgumentNullException(nameof(storeInfo));

            return GetActionsToPerformCoreAsync(objectInfo, storeInfo);
        }

        private async Task<PropertyConditionActionsCollection> GetActionsToPerformCoreAsync(
            ObjectInfo objectInfo, StoreInfo storeInfo)
        {
            var result = new PropertyConditionActionsCollection(objectInfo.UniqueId);

            var validationContext = CreateContext(storeInfo);

            // Passing the collection makes the status walk record every action; includeAll true
            // keeps non-enabled properties and their children in the walk.
            await GetPropertiesWithStatusAsync(objectInfo, validationContext, result, true)
                .ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Checks run here eagerly; inside the iterator below they would only run on first
        /// enumeration.
        /// </summary>
        public IAsyncEnumerable<PropertyConditionActionsCollection> GetActionsToPerformAsync(
            IList<ObjectInfo> objectInfo, StoreInfo storeInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));
            if (storeInfo == null)
                throw new ArgumentNullException(nameof(storeInfo));

            return GetActionsToPerformCoreAsync(objectInfo, storeInfo);
        }

        /// <summary>
        /// One validation context, and so one cache, is shared by all objects. Every object is
        /// queued for caching before the first is evaluated, then collections are produced lazily,
        /// one per object in list order.
        /// </summary>
        public async IAsyncEnumerable<PropertyConditionActionsCollection> GetActionsToPerformCoreAsync(
            IList<ObjectInfo> objectInfo, StoreInfo storeInfo)
        {
            var validationContext = CreateContext(storeInfo);

            //pre-cache all objects for better performance
            objectInfo.ForEach(o => validationContext.Cache.RequestToCache(o.UniqueId, o.Type, o.ScreenUniqueId));

            foreach (var objInfo in objectInfo)
            {
                PropertyConditionActionsCollection result =
                    new PropertyConditionActionsCollection(objInfo.UniqueId);
                await GetPropertiesWithStatusAsync(objInfo, validationContext, result, true)
                    .ConfigureAwait(false);

                yield return result;
            }
        }

        /// <summary>
        /// Returns only available names: with includeAll false, properties hidden at instance or
        /// whose status is not Enabled are left out, and so are their children.
        /// </summary>
        public Task<IReadOnlyCollection<string>> GetAvailablePropertiesAsync(ObjectInfo objectInfo,
            StoreInfo storeInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));

            var validationContext = CreateContext(storeInfo);
            return GetAvailablePropertiesCoreAsync(objectInfo, validationContext);
        }

        private async Task<IReadOnlyCollection<string>> GetAvailablePropertiesCoreAsync(
            ObjectInfo objectInfo, IValidationContext validationContext)
        {
            var propertiesDictionary = await GetPropertiesWithStatusAsync(objectInfo, validationContext,
                null, false).ConfigureAwait(false);
            // The cast relies on the Dictionary built by GetPropertiesWithStatusAsync, whose key
            // collection implements IReadOnlyCollection<string>.
            return (IReadOnlyCollection<string>)propertiesDictionary.Keys;
        }

        /// <summary>
        /// Reports every property, including unavailable and non-enabled ones.
        /// </summary>
        public Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusAsync(ObjectInfo objectInfo,
            StoreInfo storeInfo)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));
            if (storeInfo == null)
                throw new ArgumentNullException(nameof(storeInfo));

            var validationContext = CreateContext(storeInfo);
            return GetPropertiesWithStatusAsync(objectInfo, validationContext, null, true);
        }

        /// <summary>
        /// For callers that already hold a validation context, so its cache is reused instead of
        /// creating a new context.
        /// </summary>
        Task<IDictionary<string, PropertyStatusInfo>> IConditionChecker.GetPropertiesWithStatusAsync(
            ObjectInfo objectInfo, IValidationContext validationContext)
        {
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));
            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            return GetPropertiesWithStatusAsync(objectInfo, validationContext, null, true);
        }

        /// <summary>
        /// A fresh default context per public call; only the list overload shares one context
        /// across objects.
        /// </summary>
        private IValidationContext CreateContext(StoreInfo storeInfo)
        {
            return _validationContextFactory.CreateDefault(storeInfo);
        }

        /// <summary>
        /// Folds the action stream into a name-to-status dictionary and, when allActions is given,
        /// records each action into it. The walk is lazy and depth-first, parents before children,
        /// so a parent's status and availability are already recorded when its children are
        /// reached.
        /// </summary>
        private async Task<IDictionary<string, PropertyStatusInfo>> GetPropertiesWithStatusAsync(ObjectInfo objectInfo,
            IValidationContext validationContext,
            PropertyConditionActionsCollection allActions, bool includeAll)
        {
            var availableCollection = new HashSet<string>();
            var result = new Dictionary<string, PropertyStatusInfo>();

            // Only null falls back to the cache here, whereas InitializeEvaluatorAsync also falls
            // back on an empty collection.
            var properties = objectInfo.Properties ?? await validationContext.Cache.GetPropertiesAsync(objectInfo.Type,
                    objectInfo.UniqueId, objectInfo.ScreenUniqueId)
                .ConfigureAwait(false);

            // Objects flagged with @IgnoreFromAvailableList, or with no values at all, get an
            // empty dictionary and no recorded actions.
            if (properties == null || properties.GetPropertyValueOrDefault("@IgnoreFromAvailableList", false))
            {
                return result;
            }

            await foreach (var (propertyName, action, definition) in this
                .EnumerateActionsAsync(objectInfo, validationContext, availableCollection)
                .ConfigureAwait(false))
            {
                // Every action is recorded, sentinels included, before the status decision.
                allActions?.Add(propertyName, action);
                var propertyStatus = CreatePropertyStatusInfo(includeAll, action, availableCollection, propertyName,
                    result, definition);
                if (propertyStatus == null)
                {
                    continue;
                }

                // A later action for the same property replaces the earlier status, apart from the
                // read-only carry-over in CreatePropertyStatusInfo.
                result[propertyName] = propertyStatus;

                // An index of 0 or -1 means there is no parent prefix, so top-level names skip
                // inheritance.
                var index = propertyName.LastIndexOfAny(PropertySeparators);
                if (index > 0)
                {
                    //update parent property status
                    var parentProperty = propertyName.Substring(0, index);
                    // Mutates propertyStatus, the instance just stored, so the inherited status
                    // shows in result.
                    UpdatePropertyStatus(result, parentProperty, propertyStatus);
                }
            }

            return result;
        }

        /// <summary>
        /// Only a parent already in the dictionary with ReadOnly or Disabled status changes the
        /// child; any other parent status leaves the child as computed.
        /// </summary>
        private static void UpdatePropertyStatus(Dictionary<string, PropertyStatusInfo> result, string parentProperty,
            PropertyStatusInfo propertyStatus)
        {
            if (result.TryGetValue(parentProperty, out var parent))
            {
                if (parent.PropertyStatus == PropertyStatus.ReadOnly ||
                    parent.PropertyStatus == PropertyStatus.Disabled)
                {
                    propertyStatus.PropertyStatus = parent.PropertyStatus;
                }
            }
        }

        /// <summary>
        /// Repeated calls for one property see its previous status in result: an existing ReadOnly
        /// stays unless this action is Enable, so [ReadOnly, SetValue] ends ReadOnly while
        /// [ReadOnly, Enable] ends Enabled; Disabled is not carried over like this.
        /// </summary>
        private static PropertyStatusInfo CreatePropertyStatusInfo(bool includeAll, ConditionAction action,
            HashSet<string> availableCollection, string propertyName, Dictionary<string, PropertyStatusInfo> result,
            PropertyDefinition definition)
        {
            // Without includeAll the property is omitted and kept out of availableCollection,
            // which also prunes its children.
            if (ReferenceEquals(action, ShowInstanceFalseAction))
            {
                if (!includeAll)
                {
                    return null;
                }

                availableCollection.Add(propertyName);

                return new PropertyStatusInfo(definition, PropertyStatus.Unavailable);
            }

            PropertyStatus status;
            if (result.TryGetValue(propertyName, out var prevStatus) &&
                prevStatus.PropertyStatus == PropertyStatus.ReadOnly &&
                action.ActionType != ConditionActionType.Enable)
            {
                status = PropertyStatus.ReadOnly;
            }
            else
            {
                // ShowOnlyValue is reported as Disabled; set-value, allowed-value and other action
                // types count as Enabled.
                status = action.ActionType switch
                {
                    ConditionActionType.Disable => PropertyStatus.Disabled,
                    ConditionActionType.ReadOnly => PropertyStatus.ReadOnly,
                    ConditionActionType.ShowOnlyValue => PropertyStatus.Disabled,
                    _ => PropertyStatus.Enabled
                };
            }


            // When listing only available properties, a non-enabled status also removes any
            // earlier entry and availability for this name, so its children are pruned.
            if (status != PropertyStatus.Enabled && !includeAll)
            {
                availableCollection.Remove(propertyName);
                result.Remove(propertyName);
            }
            else
            {
                availableCollection.Add(propertyName);
                return new PropertyStatusInfo(definition, status);
            }

            return null;
        }

        /// <summary>
        /// Walks all definitions of the object's type, using the store info held by the context.
        /// </summary>
        private IAsyncEnumerable<(string property, ConditionAction action, PropertyDefinition definition)>
            EnumerateActionsAsync(
                ObjectInfo objectInfo,
                IValidationContext validationContext,
                HashSet<string> availableCollection)
        {
            var propertyDefinitions = _propertyDefinitionStore.GetPropertyDefinitions(
                objectInfo.Type, objectInfo.SubTypeName, validationContext.StoreInfo);

            return EnumerateActionsAsync(objectInfo, propertyDefinitions, validationContext, availableCollection);
        }

        /// <summary>
        /// Builds the resolver and evaluator once per object, then for each generated name passing
        /// the optional filter evaluates that definition's conditions in the name's scope and
        /// yields each action with values resolved, along with the name and definition.
        /// </summary>
        private async IAsyncEnumerable<(string property, ConditionAction action, PropertyDefinition definition)>
            EnumerateActionsAsync(
                ObjectInfo objectInfo,
                PropertyDefinitionCollection propertyDefinitions,
                IValidationContext validationContext,
                HashSet<string> availableCollection,
                Func<string, bool> filter = null,
                List<int> scopeIndices = null)
        {
            var (valueInfoResolver, conditionEvaluator) =
                await this.InitializeEvaluatorAsync(objectInfo, validationContext).ConfigureAwait(false);

            foreach (var propertyName in EnumerateAllPropertyNames(
                    propertyDefinitions, null, valueInfoResolver, availableCollection, scopeIndices))
            {
                if (filter != null && !filter(propertyName))
                {
                    continue;
                }

                // The scope comes from the concrete name, so conditions on a list element are
                // evaluated for that element.
                var scope = PropertyEvaluationScope.CreateScopeFromProperty(propertyName);

                // Indexed with the generated, possibly index-bearing name; a null result is
                // treated as a missing definition and throws.
                var propDefinition = propertyDefinitions[propertyName];
                if (propDefinition == null)
                {
                    throw new PropertyDefinitionNotFoundException(
                        objectInfo.Type, objectInfo.SubTypeName, propertyName);
                }

                // Lazy: conditions are evaluated only as each action is awaited below.
                IAsyncEnumerable<ConditionAction> actional =
                    GetActionsToPerformAsync(propDefinition, conditionEvaluator, scope);

                await foreach (var action in actional
                    .ConfigureAwait(false))
                {
                    ConditionAction result =
                        await GetActionWithValueToSetAsync(action, propDefinition, valueInfoResolver).ConfigureAwait(false);

                    yield return (propertyName, result, propDefinition);
                }
            }
        }

        /// <summary>
        /// Yields each definition's name combined with the current indices by MapToScope, then its
        /// descendants. Being lazy, it sees availableCollection updated for everything already
        /// yielded.
        /// </summary>
        private IEnumerable<string> EnumerateAllPropertyNames(
            PropertyDefinitionCollection propertyDefinitions,
            PropertyDefinition parent,
            ValueInfoValueResolver valueInfoValueResolver,
            HashSet<string> availableCollection,
            List<int> indices)
        {
            // Checked against the parent definition's full name; a null availableCollection, as in
            // the modified-property path, turns this pruning off.
            if (availableCollection != null && parent != null && !availableCollection.Contains(parent.PropertyFullName))
            {
                //for some reason parent node should be skipped
                yield break;
            }

            foreach (var propertyDefinition in propertyDefinitions)
            {
                yield return PropertyEvaluationScope.MapToScope(propertyDefinition.PropertyFullName, indices);

                foreach (var name in
                    EnumerateChildrenPropertyNames(propertyDefinition, valueInfoValueResolver, availableCollection,
                        indices))
                {
                    yield return name;
                }
            }
        }

        /// <summary>
        /// Non-list definitions recurse into their children with the same indices; list definitions
        /// expand per stored element.
        /// </summary>
        private IEnumerable<string> EnumerateChildrenPropertyNames(
            PropertyDefinition propertyDefinition,
            ValueInfoValueResolver valueInfoValueResolver,
            HashSet<string> availableCollection,
            List<int> indices
        )
        {
            if (!propertyDefinition.IsList)
            {
                foreach (var propertyName in EnumerateAllPropertyNames(
                        propertyDefinition.Children, propertyDefinition, valueInfoValueResolver,
                        availableCollection, indices))
                {
                    yield return propertyName;
                }

                yield break;
            }

            // The element count is the object's own value for the list property; a missing
            // property or a value that does not convert to int counts as 0, and zero or negative
            // yields nothing.
            var countProp = valueInfoValueResolver.GetLocalProperty(propertyDefinition.PropertyFullName);
            var count = countProp == null ? 0 : PrimitiveValueConverter.TryConvertToNumber<int>(countProp.Value) ?? 0;
            if (count <= 0)
            {
                yield break;
            }

            foreach (var propertyName in EnumerateAvailableListChildren(propertyDefinition, indices, count,
                         valueInfoValueResolver, availableCollection))
            {
                yield return propertyName;
            }
        }

        /// <summary>
        /// Elements of predefined or enum type are single values and yield one name per element;
        /// other elements recurse into the list definition's children.
        /// </summary>
        private IEnumerable<string> EnumerateAvailableListChildren(PropertyDefinition propertyDefinition,
            List<int> indices,
            int count, ValueInfoValueResolver valueInfoValueResolver, HashSet<string> availableCollection)
        {
            var isSingleValue = PropertyTypes.IsPredefinedType(propertyDefinition.PropertyType) ||
                                _enumDefinitionStore.GetEnumDefinition(propertyDefinition.PropertyType) != null;

            // Copies the outer indices and appends a slot for this list's position, so nested
            // lists carry one index per level and the caller's list stays unchanged.
            var newIndices = CopyAndAddOne(indices);
            // The list name joined with a "0" segment serves as the element name that MapToScope
            // combines with newIndices.
            var firstProperty =
                PropertyExtensions.JoinPropertyNames(propertyDefinition.PropertyFullName, "0");
            for (var idx = 0; idx < count; idx++)
            {
                // Positions are offset by ListStartIndex: with count 3 and ListStartIndex 1 the
                // slot takes 1, 2 and 3, so outer indices [2] become [2,1], [2,2], [2,3]. The same
                // list is overwritten each pass, which holds because each element's names are
                // produced before the loop advances.
                newIndices[newIndices.Count - 1] = idx + propertyDefinition.ListStartIndex;
                if (isSingleValue)
                {
                    yield return PropertyEvaluationScope.MapToScope(firstProperty, newIndices);
                }
                else
                {
                    foreach (var property in
                        this.EnumerateAllPropertyNames(propertyDefinition.Children, propertyDefinition,
                            valueInfoValueResolver,
                            availableCollection, newIndices))
                    {
                        yield return property;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the given indices plus a trailing 0 slot; null input gives
        /// [0].
        /// </summary>
        private static List<int> CopyAndAddOne(IReadOnlyCollection<int> indices)
        {
            var copy = new List<int>((indices?.Count ?? 0) + 1);
            if (indices != null)
            {
                copy.AddRange(indices);
            }

            copy.Add(0);
            return copy;
        }
    }
}
