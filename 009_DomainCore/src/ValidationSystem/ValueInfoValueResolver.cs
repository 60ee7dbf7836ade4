/*
 * Resolves property references and function expressions during validation. Local property names
 * are looked up in the collection of the object being validated, while global references are
 * mapped to an object type and fetched through the validation context's cache.
 * ResolveExpressionValueAsync parses an expression into a function name and arguments, replaces
 * each property reference with its PropertyInfo, then invokes the function through the function
 * provider.
 */
using System;
using Bellero.Shared;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
	internal class ValueInfoValueResolver
	{
		/// <summary>
		/// The properties of the object under validation; all local lookups read from here.
		/// </summary>
		private readonly PropertyInfoCollection _availablePropertyValues;
		private readonly IFunctionProvider _functionProvider;
		private readonly IValidationContext _validationContext;

		public ValueInfoValueResolver(PropertyInfoCollection availablePropertyValues, IFunctionProvider functionProvider, IValidationContext validationContext)
		{
			_availablePropertyValues = availablePropertyValues ?? throw Exceptions.ArgumentNull(nameof(availablePropertyValues));
			_functionProvider = functionProvider ?? throw new ArgumentNullException(nameof(functionProvider));
			_validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
		}

		/// <summary>
		/// Accepts "Name" or "$Self.Name"; both look up "Name". A name not in the collection
		/// returns null.
		/// </summary>
		public PropertyInfo GetLocalProperty(string propertyFullName)
		{
			if (propertyFullName == null)
			{
				throw Exceptions.ArgumentNull(nameof(propertyFullName));
			}

			return _availablePropertyValues.TryGetValue(TrimSelf(propertyFullName), out PropertyInfo value) ? value : null;
		}

		public async Task<PropertyInfo> ResolvePropertyValueAsync(string propertyFullName)
		{
			if (string.IsNullOrEmpty(propertyFullName))
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyFullName));
			}

			// The cast throws InvalidCastException if the text does not parse to a
			// property-reference parameter.
			FunctionExpressionParameter parameter = (FunctionExpressionParameter)FunctionExpression.ToFunctionExpressionParameter(propertyFullName);

			if (parameter.IsLocalParameter)
			{
				return _availablePropertyValues.TryGetValue(parameter.PropertyName, out PropertyInfo value) ? value : null;
			}

			// A non-local reference names its source through an identifier that
			// GlobalSourceIdentifiers maps to an object type.
			ObjectType objectType = PropertyExtensions.GlobalSourceIdentifiers[parameter.ObjectIdentifier];

			PropertyInfoCollection collection = await ResolvePropertiesFromSourceAsync(objectType).ConfigureAwait(false);

			// A null collection from the cache or an unknown property name both give null, not an
			// exception.
			return collection != null && collection.TryGetValue(parameter.PropertyName, out PropertyInfo info) ? info : null;
		}

		/// <summary>
		/// Resolves the arguments first, then lets prepareParams adjust the FunctionParameter
		/// before the provider runs the named function; the function's result is returned as is.
		/// </summary>
		public async Task<object> ResolveExpressionValueAsync(string expression, PropertyInfo propertyToBeValidated = null, Action<FunctionParameter> prepareParams = null)
		{
			(string functionName, object[] parameters) = await GetFunctionNameAndParametersAsync(expression).ConfigureAwait(false);
			FunctionParameter args = new FunctionParameter(_validationContext, _availablePropertyValues, propertyToBeValidated, parameters);
			prepareParams?.Invoke(args);

			return await _functionProvider.InvokeAsync(functionName, args).ConfigureAwait(false);
		}

		public async Task<(string Name, object[] Parameters)> GetFunctionNameAndParametersAsync(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				throw Exceptions.ArgumentCannotBeEmpty(nameof(expression));
			}

			// Arguments that are property references become PropertyInfo values, or null when not
			// found; any other argument is passed through unchanged.
			FunctionExpression functionExpression = FunctionExpression.Create(expression);
			object[] argValues = new object[functionExpression.Parameters.Count];

			if (functionExpression.Parameters.Count == 0)
			{
				// An expression with no arguments returns an empty array without touching the
				// cache.
				return (functionExpression.Name, argValues);
			}

			for (int idx = 0; idx < functionExpression.Parameters.Count; idx++)
			{
				object param = functionExpression.Parameters[idx];
				if (param is FunctionExpressionParameter functionParameter)
				{
					PropertyInfoCollection infoCollection = _availablePropertyValues;
					if (!functionParameter.IsLocalParameter)
					{
						ObjectType objectType = PropertyExtensions.GlobalSourceIdentifiers[functionParameter.ObjectIdentifier];
						// Each global argument is awaited in turn, so arguments are resolved one
						// after another in their original order.
						infoCollection = await ResolvePropertiesFromSourceAsync(objectType).ConfigureAwait(false);
					}

					argValues[idx] = infoCollection != null && infoCollection.TryGetValue(functionParameter.PropertyName, out PropertyInfo info) ? info : null;
				}
				else
				{
					argValues[idx] = functionExpression.Parameters[idx];
				}
			}

			return (functionExpression.Name, argValues);
		}

		private static string TrimSelf(string propertyName)
		{
			// The prefix test ignores case, so "$self.Name" is also trimmed to "Name".
			return propertyName.StartsWith("$Self.", StringComparison.OrdinalIgnoreCase) ? propertyName.Substring("$Self.".Length) : propertyName;
		}

		private Task<PropertyInfoCollection> ResolvePropertiesFromSourceAsync(ObjectType objectType)
		{
			return _validationContext.Cache.GetGlobalPropertiesAsync(objectType);
		}
	}
}
