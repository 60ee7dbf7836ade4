/*
 * Compiles an expression-tree getter and an optional setter for one property once, so repeated
 * reads and writes on object-typed instances avoid reflection calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;

namespace EfCore.Extensions
{
    /// <summary>
    ///     Uses Linq Expression to build the property getter and setter instead of Reflection.
    ///     This is to ensure that the entity instance performance. <see cref="PropertyInfo"/>
    /// </summary>
    internal class PropertyAccessor
    {
        private readonly Func<object, object> _getFunc;
        private readonly Action<object, object>? _setAction;

        public PropertyAccessor(PropertyInfo property)
        {
            var typetag = property.DeclaringType!;

            var instanceParam = Expression.Parameter(typeof(object), "x");
            // A value-type declaring type is unboxed with Convert; a reference type uses TypeAs,
            // which yields null rather than throwing for an instance of another type.
            var instanceCast = typetag.IsValueType
                ? Expression.Convert(instanceParam, typetag)
                : Expression.TypeAs(instanceParam, typetag);

            // Non-public accessors are accepted. If the given PropertyInfo lacks a getter, the
            // declaring type's property of the same name is tried.
            var propertyGetFunc = property.GetGetMethod(true) ??
                                  typetag.GetProperty(property.Name)?.GetGetMethod(true);
            if (propertyGetFunc != null)
            {
                // The call result is converted to object, so value-type properties come back
                // boxed.
                _getFunc =
                    Expression.Lambda<Func<object, object>>
                        (Expression.TypeAs(Expression.Call(instanceCast, propertyGetFunc), typeof(object)),
                            instanceParam).Compile();
            }

            var valueParam = Expression.Parameter(typeof(object), "value");
            // The incoming value is cast to the property type by the same rule as the instance.
            var valueCast = property.PropertyType.IsValueType
                ? Expression.Convert(valueParam, property.PropertyType)
                : Expression.TypeAs(valueParam, property.PropertyType);

            var propertySetFunc = property.GetSetMethod(true) ??
                                  typetag.GetProperty(property.Name)?.GetSetMethod(true);
            if (propertySetFunc != null)
            {
                // A setter is compiled only when one is found; otherwise Set throws
                // NotSupportedException.
                _setAction =
                    Expression.Lambda<Action<object, object>>
                        (Expression.Call(instanceCast, propertySetFunc, valueCast), instanceParam,
                            valueParam).Compile();
            }
        }

        public object? Get(object instance)
        {
            return _getFunc(instance);
        }

        [ExcludeFromCodeCoverage]
        public void Set(object instance, object value)
        {
            if (_setAction == null)
            {
                throw new NotSupportedException("Property does not have a setter.");
            }

            _setAction(instance, value);
        }
    }
}
