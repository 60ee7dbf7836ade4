/*
 * Works out, during binding validation, which binding source a binding text refers to, what the
 * bound object holds, and the primitive type of a bound property. TryGetPrimarySource picks the
 * source. GetVariableSourceInfoAsync passes that source's object id to a property-cache lookup
 * that reads DataType, Dimension and UdtType. GetPropertyTypeAsync starts from the type declared
 * in the property definition and, for some object types and property names, replaces it with a
 * type read from the object's cached properties. Each cache lookup that finds no properties for
 * the object throws ObjectNotFoundException.
 */
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.RecipeManagement;
using Domain.Core.ScreenDesign.Internals;
using System;
using System.Linq;
using System.Threading.Tasks;
using VariableBase = Domain.Core.VariableManagement.VariableBase;

namespace Domain.Core.ValidationSystem
{
    public static class BindingValidationHelper
    {
        #region Constants

        /// <summary>
        /// Two graphics-object property names whose type depends on the click operation, and the
        /// name of the property that holds that operation.
        /// </summary>
        private const string ClickTriggerSource = "ClickTrigger.Source";
        private const string ClickTriggerDestination = "ClickTrigger.Destination";
        private const string ClickTriggerOperationTypeFullName = "ClickTrigger.OperationType";

        #endregion Constants

        #region Methods

        /// <summary>
        /// Extension form for callers that do not need to know whether the binding was indirect.
        /// </summary>
        internal static BindingSource TryGetPrimarySource(this BindingValue bindingValue)
        {
            return TryGetPrimarySource(bindingValue, out _);
        }

        /// <summary>
        /// A direct binding returns its first listed source, or null if it has none. An indirect
        /// binding is matched against each source whose object type equals the primary object type.
        /// The first source that matches wins, and null is returned if none does.
        /// </summary>
        internal static BindingSource TryGetPrimarySource(BindingValue bindingValue, out bool isIndirectBinding)
        {
            if (bindingValue is null)
            {
                throw new ArgumentNullException(nameof(bindingValue));
            }

            // Assigned before any return, so callers get the flag on every path that does not
            // throw.
            isIndirectBinding = ExpressionHelper.IsIndirectBinding(bindingValue);

            if (!isIndirectBinding)
            {
                return bindingValue.BindingSources.FirstOrDefault();
            }

            var bindingText = ExpressionHelper.GetDefaultArrayPath(bindingValue.BindingText,
                                                                   ExpressionHelper.ArrayIndirectString);

            // A leading '$' marks a prefix that runs up to the first dot, and that prefix is
            // dropped: "$x.Motor.Speed" becomes "Motor.Speed". A text with '$' but no dot is kept
            // whole.
            if (bindingText[0] == '$')
            {
                var index = bindingText.IndexOf('.');
                if (index != -1)
                {
                    bindingText = bindingText.Substring(index + 1);
                }
            }

            var primaryObjectType = BindingTextHelper.GetPrimaryObjectType(bindingValue);
            // Without a primary object type no source can be chosen, so the ObjectType filter
            // below never runs.
            if (!primaryObjectType.HasValue)
            {
                return null;
            }

            //We only check for the ObjectType
            var matchingBindingSource = bindingValue.BindingSources.Where(source => source.ObjectType == primaryObjectType);
            foreach (var bindingSource in matchingBindingSource)
            {
                // Checks the object name joined with the property path first, so a property match
                // is found before a bare object match. Each name is tried as an exact match and
                // then against the indirect-array pattern.
                var fullName = bindingSource.ObjectFullName.AppendObjectName(bindingSource.PropertyFullName);
                if (fullName == bindingText)
                {
                    return bindingSource;
                }

                if (ExpressionHelper.IsNameMatchesArrayIndirectPattern(fullName, bindingText))
                {
                    return bindingSource;
                }

                fullName = bindingSource.ObjectFullName;
                if (fullName == bindingText)
                {
                    return bindingSource;
                }

                if (ExpressionHelper.IsNameMatchesArrayIndirectPattern(fullName, bindingText))
                {
                    return bindingSource;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the binding stored under the given property name. Returns null when that property
        /// is missing, is not a BindingValue, is undefined, or when its primary source has no
        /// object id. Otherwise the lookup uses the parameter's own validation context.
        /// </summary>
        internal static async Task<VariableSourceInfo> GetVariableSourceInfoAsync(this FunctionParameter props, string variableProperty)
        {
            var bindingText = props.PropertyValues.TryGetValue(variableProperty, out var propertyInfo) ? propertyInfo.Value as BindingValue : null;

            if (bindingText is null || bindingText.IsUndefined)
            {
                return null;
            }

            var bindingSource = TryGetPrimarySource(bindingText, out _);
            if (bindingSource?.ObjectId != null)
            {
                return await GetVariableSourceInfoAsync(bindingSource, props.ValidationContext).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Reads ObjectId.Value, so a source without an object id throws InvalidOperationException;
        /// callers must check it first, as the overload above does.
        /// </summary>
        internal static Task<VariableSourceInfo> GetVariableSourceInfoAsync(BindingSource bindingSource, IValidationContext validationContext)
        {
            return GetVariableSourceInfoAsyncImpAsync(bindingSource.ObjectId.Value, bindingSource.ObjectType, bindingSource.ScreenId, validationContext);
        }

        /// <summary>
        /// The Dimension entry decides which info is built. A missing or empty Dimension yields the
        /// info with its first flag false and a null dimension. A set Dimension yields the flag
        /// true and carries the dimension text.
        /// </summary>
        private static async Task<VariableSourceInfo> GetVariableSourceInfoAsyncImpAsync(Guid objectId, ObjectType objectType, Guid? screenId, IValidationContext validationContext)
        {
            var propertiesCollectionBase = await validationContext.Cache.GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(false);

            if (propertiesCollectionBase is null)
            {
                throw new ObjectNotFoundException(objectId, objectType);
            }

            // The empty-string default means a missing DataType still goes through the converter,
            // as an empty type name.
            var variableType = propertiesCollectionBase.GetPropertyValueOrDefault("DataType", string.Empty);
            var primitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(variableType);

            var dimension = propertiesCollectionBase.GetPropertyValueOrDefault("Dimension", string.Empty);

            if (string.IsNullOrEmpty(dimension))
            {
                return new VariableSourceInfo(false, primitiveType, variableType, null, propertiesCollectionBase);
            }

            // The UdtType fallback is reached only for dimensioned Variables whose DataType maps
            // to Undefined. In that case the UdtType name also replaces the variable type that is
            // returned.
            if (primitiveType == PrimitiveType.Undefined && objectType == ObjectType.Variable)
            {
                variableType = propertiesCollectionBase.GetPropertyValueOrDefault("UdtType", string.Empty);
                primitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(variableType);
            }

            return new VariableSourceInfo(true, primitiveType, variableType, dimension, propertiesCollectionBase);
        }

        /// <summary>
        /// Resolves the primitive type of a bound property. The type declared in the property
        /// definition is the default, and per-object helpers override it only for specific property
        /// names. A Variable bound for DataTriggering and an InternalVariable bound as Field report
        /// String without any cache lookup. Object types that are not listed keep the declared
        /// type.
        /// </summary>
        internal static async Task<PrimitiveType> GetPropertyTypeAsync(IPropertyValueCache propertyValueCache,
                                                                       BindingType bindingType,
                                                                       ObjectType objectType,
                                                                       Guid objectId,
                                                                       string propertyFullName,
                                                                       string propertyType,
                                                                       Guid? screenId)
        {
            var propDefPropertyType = PropertyTypes.TryConvertToPrimitiveType(propertyType, PropertyHelper.EnumDefinitionStore);

            switch (objectType)
            {
                case ObjectType.Variable:

                    if (bindingType == BindingType.DataTriggering)
                    {
                        return PrimitiveType.String;
                    }

                    return await GetVariablePropertyTypeAsync(propertyValueCache, objectType, objectId, propertyFullName, propDefPropertyType, screenId).ConfigureAwait(false);

                case ObjectType.InternalVariable:

                    if (bindingType == BindingType.Field)
                    {
                        return PrimitiveType.String;
                    }

                    return await GetVariablePropertyTypeAsync(propertyValueCache, objectType, objectId, propertyFullName, propDefPropertyType, screenId).ConfigureAwait(false);

                case ObjectType.Ingredient:
                    return await GetIngredientPropertyTypeAsync(propertyValueCache, objectType, objectId, propertyFullName, propDefPropertyType, screenId).ConfigureAwait(false);

                case ObjectType.Logging:
                    return await GetLoggingPropertyTypeAsync(propertyValueCache, objectType, objectId, propertyFullName, propDefPropertyType, screenId).ConfigureAwait(false);

                case ObjectType.Alarm:
                    return await GetAlarmPropertyTypeAsync(propertyValueCache, objectType, objectId, propertyFullName, propDefPropertyType, screenId).ConfigureAwait(false);

                case ObjectType.GraphicsObject:

                    return await GetGraphicObjectPropertyType(propertyValueCache, objectType, objectId, propertyFullName, propDefPropertyType, screenId).ConfigureAwait(false);

                default:
                    return propDefPropertyType;
            }
        }


        /// <summary>
        /// Only ClickTrigger.Source and ClickTrigger.Destination vary; any other property keeps the
        /// declared type. Their type follows the cached operation type: Bit gives Bool, Word gives
        /// Word, String gives String, and any other value gives Undefined.
        /// </summary>
        private static async Task<PrimitiveType> GetGraphicObjectPropertyType(IPropertyValueCache propertyValueCache,
                                                                              ObjectType objectType,
                                                                              Guid objectId,
                                                                              string propertyFullName,
                                                                              PrimitiveType propDefPropertyType,
                                                                              Guid? screenId)
        {

            if (propertyFullName != ClickTriggerSource && propertyFullName != ClickTriggerDestination)
            {
                return propDefPropertyType;
            }

            var buttonProperty = await propertyValueCache.GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(false);

            if (buttonProperty is null)
            {
                throw new ObjectNotFoundException(objectId, objectType);
            }

            // An object without an operation-type property cannot be typed, so it throws
            // InvalidOperation instead of guessing.
            if (!buttonProperty.TryGetValue(ClickTriggerOperationTypeFullName, out var buttonOperationTypeProperty))
            {
                throw Exceptions.InvalidOperation("ClickTrigger must have ClickTrigger.OperationType property");
            }

            // The unboxing cast needs the stored value to be a boxed ClickTriggerOperationType;
            // any other boxed type throws InvalidCastException.
            var operationType = (ClickTriggerOperationType)buttonOperationTypeProperty.Value;
            return operationType switch
            {
                ClickTriggerOperationType.Bit => PrimitiveType.Bool,
                ClickTriggerOperationType.Word => PrimitiveType.Word,
                ClickTriggerOperationType.String => PrimitiveType.String,
                _ => PrimitiveType.Undefined
            };
        }


        /// <summary>
        /// Value, Max, Min and InitialValue take the variable's own data type. That type is used
        /// only when the cached IsPrimitiveType flag is true and a DataType entry exists. Otherwise
        /// the result is Undefined, not the declared type. Other property names keep the declared
        /// type.
        /// </summary>
        private static async Task<PrimitiveType> GetVariablePropertyTypeAsync(IPropertyValueCache propertyValueCache, ObjectType objectType, Guid objectId, string propertyFullName, PrimitiveType propDefPropertyType, Guid? screenId)
        {
            if (propertyFullName != nameof(VariableBase.Value) &&
                propertyFullName != nameof(VariableBase.Max) &&
                propertyFullName != nameof(VariableBase.Min) &&
                propertyFullName != nameof(VariableBase.InitialValue))
            {
                return propDefPropertyType;
            }

            var propertiesCollectionBase = await propertyValueCache.GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(false);

            if (propertiesCollectionBase is null)
            {
                throw new ObjectNotFoundException(objectId, objectType);
            }

            // Short-circuit order means DataType is read only when the flag is true. The (bool)
            // cast throws if IsPrimitiveType holds anything other than a boxed bool.
            if (propertiesCollectionBase.TryGetValue("IsPrimitiveType", out var isPrimitiveTypeProperty) &&
                (bool)isPrimitiveTypeProperty.Value &&
                propertiesCollectionBase.TryGetValue("DataType", out var propertyInfo))
            {
                // A null DataType value passes null to the converter through the ?. operator.
                return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(propertyInfo.Value?.ToString());
            }

            return PrimitiveType.Undefined;
        }

        /// <summary>
        /// Only VariableName is resolved, by passing the alarm's cached VariableName value through
        /// the variable-type converter. If that entry is absent, the declared type is kept, whereas
        /// the variable and ingredient helpers fall back to Undefined.
        /// </summary>
        private static async Task<PrimitiveType> GetAlarmPropertyTypeAsync(IPropertyValueCache propertyValueCache, ObjectType objectType, Guid objectId, string propertyFullName, PrimitiveType propDefPropertyType, Guid? screenId)
        {
            if (propertyFullName != "VariableName")
            {
                return propDefPropertyType;
            }

            var propertiesCollectionBase = await propertyValueCache.GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(false);

            if (propertiesCollectionBase is null)
            {
                throw new ObjectNotFoundException(objectId, objectType);
            }

            if (propertiesCollectionBase.TryGetValue("VariableName", out var propertyInfo))
            {
                return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(propertyInfo.Value?.ToString());
            }

            return propDefPropertyType;
        }

        /// <summary>
        /// Only Value is resolved, from the ingredient's cached VariableType entry. If that entry
        /// is absent the result is Undefined.
        /// </summary>
        private static async Task<PrimitiveType> GetIngredientPropertyTypeAsync(IPropertyValueCache propertyValueCache, ObjectType objectType, Guid objectId, string propertyFullName, PrimitiveType propDefPropertyType, Guid? screenId)
        {
            if (propertyFullName != nameof(Ingredient.Value))
            {
                return propDefPropertyType;
            }

            var propertiesCollectionBase = await propertyValueCache.GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(false);

            if (propertiesCollectionBase is null)
            {
                throw new ObjectNotFoundException(objectId, objectType);
            }

            if (propertiesCollectionBase.TryGetValue("VariableType", out var propertyInfo))
            {
                return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(propertyInfo.Value?.ToString());
            }

            return PrimitiveType.Undefined;
        }

        /// <summary>
        /// Follows the alarm lookup step for step. VariableName is mapped from the logging object's
        /// cached VariableName value, and if that entry is absent the declared type is kept.
        /// </summary>
        private static async Task<PrimitiveType> GetLoggingPropertyTypeAsync(IPropertyValueCache propertyValueCache, ObjectType objectType, Guid objectId, string propertyFullName, PrimitiveType propDefPropertyType, Guid? screenId)
        {
            if (propertyFullName != "VariableName")
            {
                return propDefPropertyType;
            }

            var loggingProperty = await propertyValueCache.GetPropertiesAsync(objectType, objectId, screenId).ConfigureAwait(false);

            if (loggingProperty is null)
            {
                throw new ObjectNotFoundException(objectId, objectType);
            }

            if (loggingProperty.TryGetValue("VariableName", out var loggingVariableNameProperty))
            {
                return PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(loggingVariableNameProperty.Value?.ToString());
            }

            return propDefPropertyType;
        }

        #endregion Methods
    }
}
