/*
 * Decides whether every condition in a collection holds for the current object by resolving
 * property and expression values through the shared resolver and comparing them with
 * OperatorEvaluator. EvaluateConditionsAsync checks the arguments, EvaluateAllAsync stops at the
 * first false condition, and EvaluateAsync routes each condition by its operator and by the kind
 * of its value. Property names are mapped through the evaluation scope before they are resolved,
 * and enum-typed properties are converted to their primitive form before comparison. Failures are
 * wrapped in ConditionEvaluationException, labelled with the object type and sub type name given
 * to the constructor.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
    internal class ConditionEvaluator
    {
        /// <summary>
        /// _objectType and _subTypeName are used only to label the exceptions raised here.
        /// </summary>
        private readonly ObjectType _objectType;

        private readonly string _subTypeName;

        private readonly IEnumDefinitionStore _enumDefinitionStore;

        private readonly ValueInfoValueResolver _valueInfoValueResolver;

        public ConditionEvaluator(ObjectType objectType, string subTypeName, IEnumDefinitionStore enumDefinitionStore, ValueInfoValueResolver valueInfoValueResolver)
        {
            _objectType = objectType;
            _subTypeName = subTypeName;
            _enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
            _valueInfoValueResolver = valueInfoValueResolver ?? throw Exceptions.ArgumentNull(nameof(valueInfoValueResolver));
        }

        /// <summary>
        /// The argument checks run synchronously, so null arguments throw at call time rather than
        /// through the returned task.
        /// </summary>
        public Task<bool> EvaluateConditionsAsync(ConditionCollection conditions, PropertyEvaluationScope evaluationScope)
        {
            if (conditions == null)
            {
                throw Exceptions.ArgumentNull(nameof(conditions));
            }

            if (evaluationScope == null)
            {
                throw new ArgumentNullException(nameof(evaluationScope));
            }

            // An empty collection counts as satisfied and returns a completed task without
            // entering the async loop.
            if (conditions.Count == 0)
            {
                return Task.FromResult(true);
            }

            return EvaluateAllAsync(conditions, evaluationScope);
        }

        private async Task<bool> EvaluateAllAsync(ConditionCollection conditions, PropertyEvaluationScope evaluationScope)
        {
            // Conditions combine with AND: the first false result returns at once, so later
            // conditions are never resolved.
            foreach (var condition in conditions)
            {
                try
                {
                    if (!await EvaluateAsync(condition, evaluationScope).ConfigureAwait(false))
                    {
                        return false;
                    }
                }
                catch (ConditionEvaluationException)
                {
                    // Exceptions already raised by this class pass through unchanged, so they are
                    // not wrapped twice.
                    throw;
                }
                catch (Exception exception)
                {
                    // Any other failure, for example from the resolver, is wrapped with the
                    // failing condition and a null message.
                    throw ConditionEvaluationException(condition, null, exception);
                }
            }

            return true;
        }

        private Task<bool> EvaluateAsync(Condition condition, PropertyEvaluationScope evaluationScope)
        {
            // Empty and NotEmpty need no comparison value, so they are handled before the null
            // check on Value.
            if (condition.Operator == Operator.Empty || condition.Operator == Operator.NotEmpty)
            {
                return EvaluateEmptyOperatorAsync(condition, evaluationScope);
            }

            if (condition.Value == null)
            {
                throw ConditionEvaluationException(condition, "Condition Value cannot be null.");
            }

            switch (condition.Value.Type)
            {
                case ValueInfoType.Value:
                    return EvaluateConditionWithConstantValueAsync(condition, evaluationScope);
                case ValueInfoType.Property:
                    return EvaluateConditionWithValueAsPropertyAsync(condition, evaluationScope);
                case ValueInfoType.Expression:
                    return EvaluateConditionWithValueAsExpressionAsync(condition, evaluationScope);
            }

            // This is reached for any ValueInfoType other than the three handled above.
            throw ConditionEvaluationException(condition, $"Value '{condition.Value.Type}' for ValueInfoType is not supported.");
        }

        private async Task<bool> EvaluateEmptyOperatorAsync(Condition condition, PropertyEvaluationScope evaluationScope)
        {
            if (string.IsNullOrEmpty(condition.PropertyFullName))
            {
                throw ConditionEvaluationException(condition, $"Operator {condition.Operator} does not support empty property name.");
            }

            var mappedPropertyName = evaluationScope.MapToScope(condition.PropertyFullName);
            var sourcePropertyInfo = await _valueInfoValueResolver.ResolvePropertyValueAsync(mappedPropertyName)
                .ConfigureAwait(false);

            // A property that resolves to null is passed on as a null value, so Empty can still
            // succeed; the comparison value is null and the type is Undefined.
            return OperatorEvaluator.Evaluate(condition.Operator, sourcePropertyInfo?.Value, null, PrimitiveType.Undefined);
        }

        private Task<bool> EvaluateConditionWithConstantValueAsync(Condition condition, PropertyEvaluationScope evaluationScope)
        {
            if (string.IsNullOrEmpty(condition.PropertyFullName))
            {
                throw ConditionEvaluationException(condition, "PropertyFullName cannot be null.");
            }

            // The constant is compared as it is; any enum conversion happens later in Evaluate.
            return EvaluateConditionValueAsync(condition, condition.Value.Value, evaluationScope);
        }

        private async Task<bool> EvaluateConditionWithValueAsPropertyAsync(Condition condition, PropertyEvaluationScope evaluationScope)
        {
            if (string.IsNullOrEmpty(condition.PropertyFullName))
            {
                throw ConditionEvaluationException(condition, "PropertyFullName cannot be null.");
            }

            // Handle Property
            var propertyName = PrimitiveValueConverter.ConvertToString(condition.Value.Value);
            if (string.IsNullOrEmpty(propertyName))
            {
                throw ConditionEvaluationException(condition, "Property Name cannot be empty.");
            }

            // The referenced property name is mapped into the scope in the same way as the
            // condition's own property.
            propertyName = evaluationScope.MapToScope(propertyName);
            var propertyInfo = await _valueInfoValueResolver.ResolvePropertyValueAsync(propertyName).ConfigureAwait(false);
            // If the referenced property resolves to null, null is compared as the target value.
            return await EvaluateConditionValueAsync(condition, propertyInfo?.Value, evaluationScope).ConfigureAwait(false);
        }

        private async Task<bool> EvaluateConditionWithValueAsExpressionAsync(Condition condition, PropertyEvaluationScope evaluationScope)
        {
            var expression = PrimitiveValueConverter.ConvertToString(condition.Value.Value);
            if (string.IsNullOrEmpty(expression))
            {
                throw ConditionEvaluationException(condition, "Expression cannot be empty.");
            }

            var valueToCompare = await _valueInfoValueResolver.ResolveExpressionValueAsync(expression)
                .ConfigureAwait(false);

            // if expression return a boolean, we re going to handle it here
            if (!(valueToCompare is bool comparedResult))
            {
                // A non-boolean expression result needs a property to compare against.
                if (string.IsNullOrEmpty(condition.PropertyFullName))
                {
                    throw ConditionEvaluationException(condition,
                        "Condition cannot have an empty property name if function expression is not a boolean function.");
                }
            }
            else
            {
                // check whether it's a first boolean type of pattern
                // 'bool_expression'.includes(true) == true
                if (string.IsNullOrEmpty(condition.PropertyFullName))
                {
                    // With no property name, a boolean result is itself the outcome: Equal returns
                    // it and NotEqual returns its negation.
                    if (condition.Operator == Operator.Equal)
                    {
                        return comparedResult;
                    }

                    if (condition.Operator == Operator.NotEqual)
                    {
                        return !comparedResult;
                    }

                    throw ConditionEvaluationException(condition,
                        "Only Equality operator is valid with boolean expressions with no property name");
                }
            }

            // This is reached for non-boolean results, and for boolean results when a property
            // name is given; in that case the boolean is compared with that property's value.
            return await EvaluateConditionValueAsync(condition, valueToCompare, evaluationScope)
                .ConfigureAwait(false);
        }

        private async Task<bool> EvaluateConditionValueAsync(Condition condition, object targetValue, PropertyEvaluationScope evaluationScope)
        {
            var mappedPropertyName = evaluationScope.MapToScope(condition.PropertyFullName);
            var sourcePropertyInfo =
                await _valueInfoValueResolver.ResolvePropertyValueAsync(mappedPropertyName).ConfigureAwait(false);

            // An unresolved source property makes the condition false instead of throwing,
            // whatever the operator.
            return sourcePropertyInfo != null && Evaluate(condition, sourcePropertyInfo.Value, targetValue, sourcePropertyInfo.Type);
        }

        private bool Evaluate(Condition condition, object sourceValue, object valueToCompare, string propertyType)
        {
            // Step 1
            // Check whether if Property is of type enum
            // if it is, convert the value to primitive type and proceed,
            // if it's not an enum, then primitive type evaluation will be done that way
            if (!propertyType.TryParseToEnum<PrimitiveType>(out var primitiveType))
            {
                // A type name that does not parse as a PrimitiveType is looked up as an enum
                // definition; without one, the condition cannot be evaluated.
                var enumDefinition = _enumDefinitionStore.GetEnumDefinition(propertyType);
                if (enumDefinition == null)
                {
                    throw EvaluationNotSupportedException(condition, condition.Operator, propertyType,
                        "Condition can be evaluated against only primitive property types.");
                }

                // Both sides are converted through the enum definition, and the enum's underlying
                // primitive type replaces propertyType, so the operator compares primitives.
                sourceValue = PrimitiveValueConverter.ConvertToEnumValue(enumDefinition, sourceValue, out var sourceEnumType);
                propertyType = sourceEnumType.ToString();
                primitiveType = sourceEnumType;

                // OneOf and NotOneOf take a set of values, so each member is converted; other
                // operators convert a single value.
                valueToCompare = condition.Operator == Operator.OneOf || condition.Operator == Operator.NotOneOf
                    ? PrimitiveValueConverter.ConvertToEnumValues(enumDefinition, valueToCompare)
                    : (object) PrimitiveValueConverter.ConvertToEnumValue(enumDefinition, valueToCompare, out var _);
            }

            // Step 2
            try
            {
                return OperatorEvaluator.Evaluate(condition.Operator, sourceValue, valueToCompare, primitiveType);
            }
            catch (Exception exception)
            {
                // Any failure inside the operator comparison is wrapped again with the operator,
                // the property type, the object type and the sub type name.
                throw EvaluationNotSupportedException(condition, condition.Operator, propertyType, null, exception);
            }
        }

        private Exception EvaluationNotSupportedException(Condition condition, Operator @operator, string propertyType, string message, Exception innerException = null)
        {
            return ConditionEvaluationException(condition,
                $"{message}.{Environment.NewLine}ConditionInfo:{Environment.NewLine} \nOperator :{@operator}, PropertyType: {propertyType}, ObjectType: {_objectType}, TypeName: {_subTypeName}",
                innerException);
        }

        private Exception ConditionEvaluationException(Condition condition, string message, Exception innerException = null)
        {
            // The inner exception is passed on only when present, which picks between the two
            // constructor overloads.
            return innerException == null
                ? new ConditionEvaluationException(_objectType, _subTypeName, condition, message)
                : new ConditionEvaluationException(_objectType, _subTypeName, condition, message, innerException);
        }
    }
}
