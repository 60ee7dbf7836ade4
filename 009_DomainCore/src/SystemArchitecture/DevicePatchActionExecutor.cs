/*
 * Runs the value-setting actions that condition rules attach to a property object's properties,
 * and repeats until no further values change. Both public entry points take a list of property
 * names and pass it to the core routine. The core builds an ObjectInfo snapshot through the source
 * info provider for the object's type. It then asks the condition checker for the actions raised
 * by each named property. Resulting SetValueAction and SetAllowedValueAction values are written
 * back to the PropertyObject, and the names changed in one pass become the input of the next. When
 * a ChangeInfo is supplied, each property changed along the way is also added to its
 * PropertyFullNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.SystemArchitecture
{
    internal class DevicePatchActionExecutor
    {
        /// <summary>
        /// Supplies, per property name, the condition actions that apply to the current ObjectInfo.
        /// </summary>
        private readonly IConditionChecker _conditionChecker;
        /// <summary>
        /// Used on each core call to obtain the converter that turns the PropertyObject into a
        /// property info collection.
        /// </summary>
        private readonly ISourceInfoProviderFactory _sourceInfoProviderFactory;
        /// <summary>
        /// Passed both to the provider factory and to the condition checker, so actions are
        /// resolved against this store.
        /// </summary>
        private readonly StoreInfo _storeInfo;
        
        public DevicePatchActionExecutor(
            IConditionChecker conditionChecker,
            ISourceInfoProviderFactory sourceInfoProviderFactory,
            StoreInfo storeInfo)
        {
            // The condition checker and store info are rejected when null at construction, so
            // later calls can use them without checks.
            _conditionChecker = conditionChecker
                                ?? throw new ArgumentNullException(nameof(conditionChecker));
            _sourceInfoProviderFactory = sourceInfoProviderFactory;
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
        }

        /// <summary>
        /// Ensure that all additional actions such as SetAllowedValueAction and SetValueAction are 
        /// applied whether or not the those actions were specified for a propertyName.
        /// </summary>
        /// <param name="propertyObject">PropertyObject whose actions need to be executed.</param>
        /// <returns>Task to wait upon to avoid deadlock.</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public Task ApplyAllSetValueActionsAsync(PropertyObject propertyObject)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            // Every property of the object is a starting point, and null is passed as the change,
            // so cascaded updates are applied but recorded nowhere.
            var properties = propertyObject.Properties.Select(p => p.Name);
            return ApplySetValueActionsCoreAsync(propertyObject, properties, null);
        }

        /// <summary>
        /// Ensures that actions that needs to be performed as part of setting a value is applied.
        /// </summary>
        /// <param name="propertyObject">PropertyObject whose actions need to be executed.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public Task ApplySetValueActionsAsync(PropertyObject propertyObject, ChangeInfo propertyChange)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (propertyChange == null)
            {
                throw new ArgumentNullException(nameof(propertyChange));
            }

            // The names are copied because later passes add to PropertyFullNames while the
            // starting sequence may still be enumerated lazily.
            var properties = propertyChange.PropertyFullNames.ToList();
            return ApplySetValueActionsCoreAsync(propertyObject, properties, propertyChange);
        }

        private Task ApplySetValueActionsCoreAsync(PropertyObject propertyObject,
                                                   IEnumerable<string> properties,
                                                   ChangeInfo propertyChange)
        {
            // The ObjectInfo is built once per call and reused for every pass of the loop that
            // follows.
            var provider =
                _sourceInfoProviderFactory.GetSourceInfoProvider(propertyObject.Type, _storeInfo, null)
                                          .Cast<IModelToPropertyCollectionConverter>();
            var propertyInfoCollection = provider.ConvertToPropertyInfoCollection(propertyObject);
            var objectInfo = new ObjectInfo(propertyObject.Type, propertyObject.SubType,
                                            propertyObject.UniqueId)
            {
                Properties = propertyInfoCollection
            };
            return ApplySetValueActionsCoreAsync(propertyObject, objectInfo, properties, propertyChange);
        }

        private async Task ApplySetValueActionsCoreAsync(PropertyObject propertyObject,
                                                         ObjectInfo objectInfo,
                                                         IEnumerable<string> properties,
                                                         ChangeInfo propertyChange)
        {
            // Each pass applies only the actions raised by the properties changed in the pass
            // before, and stops on the first pass that sets nothing. A value equal to the
            // property's current value is not set and does not count as modified.
            while (true)
            {
                var modifiedProperties = new List<string>();
                // Actions are produced lazily, so each (property, value) pair is applied as soon
                // as it is yielded, before the next property's actions are fetched.
                await EnumerateActionsAndGetValuesToSetAsync(properties, objectInfo)
                      .ForEachAsync(setAction =>
                                    {
                                        var valueToSet = setAction.Item2;
                                        // An allowed-values list keeps the current value if it is
                                        // in the list. Otherwise it picks the default when
                                        // allowed, or else the first entry. For example, with
                                        // allowed {A, B} and current C, a default of B sets B and
                                        // a default of D sets A; an empty list yields null.
                                        if (valueToSet is
                                            IList<EnumValueDefinition> allowedValues)
                                        {
                                            var isValueAlreadyAllowed =
                                                allowedValues.Any(x => Equals(x.Value,
                                                                              propertyObject
                                                                                  .GetValue(setAction
                                                                                          .Item1)));
                                            if (isValueAlreadyAllowed)
                                            {
                                                return;
                                            }

                                            var defaultValue =
                                                PropertyHelper.GetDefaultValue(propertyObject,
                                                                               setAction.Item1);
                                            var isDefaultValueAnAllowedValue =
                                                allowedValues.Any(x => Equals(x.Value, defaultValue));
                                            valueToSet = isDefaultValueAnAllowedValue
                                                ? defaultValue
                                                : allowedValues.FirstOrDefault()?.Value;
                                        }

                                        // Skipping an unchanged value keeps the property out of
                                        // modifiedProperties, which is what lets the loop end.
                                        if (Equals(propertyObject.GetValue(setAction.Item1),
                                                   valueToSet))
                                        {
                                            return;
                                        }

                                        propertyObject.SetValue(setAction.Item1, valueToSet);
                                        // Recording the cascaded name lets the caller's change
                                        // describe every property this call touched, not only the
                                        // ones it asked about.
                                        propertyChange?.PropertyFullNames.Add(setAction.Item1);
                                        modifiedProperties.Add(setAction.Item1);
                                        return;
                                    })
                      .ConfigureAwait(false);
                if (modifiedProperties.Count == 0)
                {
                    break;
                }
                // Only properties changed in this pass feed the next one; a name changed twice in
                // a pass appears twice.
                properties = modifiedProperties;
            }
        }

        private async IAsyncEnumerable<(string, object)> EnumerateActionsAndGetValuesToSetAsync(
            IEnumerable<string> properties, ObjectInfo objectInfo)
        {
            foreach (var propertyName in properties)
            {
                // Actions are awaited one property at a time, in the order the names are given.
                var allActions = await _conditionChecker
                                       .GetActionsToPerformAsync(objectInfo,
                                                                 _storeInfo, propertyName)
                                       .ConfigureAwait(false);

                foreach (var action in EnumerateSetActions(allActions))
                {
                    yield return action;
                }
            }
        }

        private static IEnumerable<(string, object)> EnumerateSetActions(
            PropertyConditionActionsCollection allActions)
        {
            // Within one property's group of actions the last value-setting action wins. A
            // SetValueAction followed by a SetAllowedValueAction yields the allowed list, and a
            // group with neither yields nothing.
            foreach (var propertyConditionActions in allActions)
            {
                var hasValue = false;
                object actionValue = null;
                foreach (var action in propertyConditionActions)
                {
                    if (!TryGetValueToSet(action, out var value))
                    {
                        continue;
                    }
                    hasValue = true;
                    actionValue = value;
                }

                if (hasValue)
                {
                    yield return (propertyConditionActions.PropertyFullName, actionValue);
                }
            }
        }

        private static bool TryGetValueToSet(ConditionAction action,
                                             out object valueToSet)
        {
            // A SetValueAction contributes its already evaluated value.
            if (action is SetValueAction valueAction)
            {
                valueToSet = valueAction.EvaluatedValue;
                return true;
            }

            // AllowedEnums is handed on as is, and only the IList<EnumValueDefinition> check in
            // the caller treats it as a list. Any other type is compared and set like a plain
            // value.
            if (action is SetAllowedValueAction allowedValueAction)
            {
                valueToSet = allowedValueAction.AllowedEnums;
                return true;
            }

            valueToSet = null;
            return false;
        }
    }
}
