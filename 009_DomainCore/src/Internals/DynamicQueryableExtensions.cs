/*
 * Builds LINQ expression trees at run time for IQueryable sources: filters and projections chosen
 * by property name strings, a boxed projection for selectors whose types are known only at run
 * time, and a translator that moves lambdas from one element type to another. Each query method
 * checks its arguments, builds a lambda over a new parameter of T and passes it to Queryable.Where
 * or Queryable.Select, so the provider receives an ordinary expression tree. Each Translate call
 * uses a fresh TranslatorVisitor, which tracks the parameters of enclosing lambdas while it
 * rewrites TSource parameters and members to TTarget by name.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Bellero.Shared;

namespace Domain.Core.Internals
{
    /// <summary>
    /// Dynamic extensions for <see cref="IQueryable{T}"/>.
    /// </summary>
    public static class DynamicQueryableExtensions
    {
        /// <inheritdoc cref="Queryable.Where{TSource}(IQueryable{TSource}, Expression{Func{TSource, bool}})" path="/summary" />
        public static IQueryable<T> WhereDynamic<T>(this IQueryable<T> source, string propertyName, object value, bool contains = false)
        {
            if (source == null)
            {
                throw Exceptions.ArgumentNull(nameof(source));
            }

            if (propertyName == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyName));
            }

            if (propertyName.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyName), null);
            }

            var parameter = Expression.Parameter(typeof(T));
            var property = Expression.PropertyOrField(parameter, propertyName);
            // Expression.Constant throws ArgumentException when value does not fit the member
            // type; for example, a long value against an int property fails here rather than being
            // converted.
            var constant = Expression.Constant(value, property.Type);

            Expression body;

            if (!contains)
            {
                body = Expression.Equal(property, constant);
            }
            else
            {
                // The name only supplies "Contains"; the method found is the member type's own
                // instance Contains, so a string member Name with value "ab" becomes x =>
                // x.Name.Contains("ab"), and a type without a matching instance Contains throws
                // InvalidOperationException.
                body = Expression.Call(property, nameof(Queryable.Contains), Type.EmptyTypes, constant);
            }

            var expression = Expression.Lambda<Func<T, bool>>(body, parameter);

            return Queryable.Where(source, expression);
        }

        /// <inheritdoc cref="Queryable.Select{TSource,TResult}(IQueryable{TSource},Expression{Func{TSource,TResult}})" path="/summary" />
        public static IQueryable<T> SelectDynamic<T>(this IQueryable<T> source, params string[] propertyNames)
        {
            if (source == null)
            {
                throw Exceptions.ArgumentNull(nameof(source));
            }

            if (propertyNames == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyNames));
            }

            if (propertyNames.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyNames), null);
            }

            var entityType = typeof(T);
            var parameter = Expression.Parameter(entityType, "x");
            // Requires a public parameterless constructor on T; the result is a new T with only
            // the named properties copied, e.g. ("Id", "Name") gives x => new T { Id = x.Id, Name
            // = x.Name }.
            var initializer = Expression.New(entityType);

            // Select is lazy, so the lookup below, and any MissingMemberException, runs only when
            // MemberInit enumerates the bindings.
            var assignments = propertyNames.Select(propertyName =>
            {
                // Only public properties are found here, so unlike WhereDynamic a field name is
                // rejected.
                var property = entityType.GetProperty(propertyName);

                if (property == null)
                {
                    throw new MissingMemberException(entityType.FullName, propertyName);
                }

                var member = Expression.Property(parameter, property);
                var assignment = Expression.Bind(property, member);

                return assignment;
            });

            var expressionBody = Expression.MemberInit(initializer, assignments);
            var expression = Expression.Lambda<Func<T, T>>(expressionBody, parameter);

            return Queryable.Select(source, expression);
        }

        /// <inheritdoc cref="Queryable.Select{TSource,TResult}(IQueryable{TSource},Expression{Func{TSource,TResult}})" path="/summary" />
        public static IQueryable<object> SelectDynamic<T>(this IQueryable<T> source, string propertyName)
        {
            if (source == null)
            {
                throw Exceptions.ArgumentNull(nameof(source));
            }

            if (propertyName == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyName));
            }

            if (propertyName.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyName), null);
            }

            var entityType = typeof(T);
            var parameter = Expression.Parameter(entityType, "x");
            var property = entityType.GetProperty(propertyName);

            if (property == null)
            {
                throw new MissingMemberException(entityType.FullName, propertyName);
            }

            // Convert boxes value-type results so every property fits the Func<T, object> shape.
            var expressionBody = Expression.Convert(Expression.Property(parameter, property), typeof(object));
            var expression = Expression.Lambda<Func<T, object>>(expressionBody, parameter);

            return Queryable.Select(source, expression);
        }

        /// <summary>
        /// Translates a dynamic LINQ expression.
        /// </summary>
        /// <typeparam name="TSource">The source type.</typeparam>
        /// <typeparam name="TTarget">The target type.</typeparam>
        /// <typeparam name="TResult">The return type.</typeparam>
        /// <param name="root">The LINQ expression.</param>
        /// <returns>The translated expression.</returns>
        public static Expression<Func<TTarget, TResult>> Translate<TSource, TTarget, TResult>(this Expression<Func<TSource, TResult>> root)
        {
            // The cast holds only while the rebuilt lambda takes TTarget and its body still has
            // type TResult; a body whose type changes during translation makes it throw
            // InvalidCastException.
            return (Expression<Func<TTarget, TResult>>)new TranslatorVisitor<TSource, TTarget>().Visit(root);
        }

        /// <summary>
        /// Translates a LINQ lambda whose delegate type is only known at run time; the result is the
        /// same lambda over TTarget.
        /// </summary>
        /// <typeparam name="TSource">The source type.</typeparam>
        /// <typeparam name="TTarget">The target type.</typeparam>
        /// <param name="root">The LINQ expression.</param>
        /// <returns>The translated expression.</returns>
        public static Expression Translate<TSource, TTarget>(this LambdaExpression root)
        {
            return new TranslatorVisitor<TSource, TTarget>().Visit(root);
        }

        /// <summary>
        /// Projects each element through a selector whose result type is only known at run time;
        /// the values come back boxed as object.
        /// </summary>
        public static IQueryable<object> Select<T>(this IQueryable<T> source, LambdaExpression selector)
        {
            if (source == null)
            {
                throw Exceptions.ArgumentNull(nameof(source));
            }

            if (selector == null)
            {
                throw Exceptions.ArgumentNull(nameof(selector));
            }

            // The selector's own parameters are reused, so it must take exactly one parameter of
            // type T or Expression.Lambda throws; the body is boxed to object.
            var expression = Expression.Lambda<Func<T, object>>(Expression.Convert(selector.Body, typeof(object)), selector.Parameters);

            return Queryable.Select(source, expression);
        }

        private sealed class TranslatorVisitor<TSource, TTarget> : ExpressionVisitor
        {
            /// <summary>
            /// Rewritten parameters of the lambdas currently being visited, innermost first; null
            /// when no lambda encloses the node.
            /// </summary>
            private ReadOnlyCollection<ParameterExpression> _parameters;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Lookup is by name, not by reference, and the innermost match wins because inner
                // parameters are placed ahead of outer ones.
                var parameter = _parameters?.FirstOrDefault(p => p.Name == node.Name);

                // VisitParameter could be called outside VisitLambda.
                if (parameter == null)
                {
                    // Parameters of other types outside any known scope are left unchanged; a
                    // TSource parameter becomes a new TTarget parameter with the same name.
                    if (node.Type != typeof(TSource))
                    {
                        return node;
                    }

                    parameter = Expression.Parameter(typeof(TTarget), node.Name);
                }

                return parameter;
            }

            protected override Expression VisitLambda<T>(Expression<T> node)
            {
                var outerParameters = _parameters;
                // Parameters are visited while _parameters still holds only the outer scope, so
                // each TSource parameter is replaced by a TTarget one.
                var parameters = VisitAndConvert(node.Parameters, nameof(VisitLambda));
                // Inner parameters go first, so a name reused by a nested lambda shadows the outer
                // one during lookup.
                _parameters = outerParameters == null ? parameters : new ReadOnlyCollection<ParameterExpression>(parameters.Concat(outerParameters).ToList());

                var visitBody = Visit(node.Body) ?? throw Exceptions.InvalidOperation("Unable to translate the expression.", null);
                // Restoring the outer scope keeps these parameters from leaking into sibling
                // lambdas visited later.
                _parameters = outerParameters;
                // The non-generic Lambda infers the delegate type from the new parameter types and
                // the body type.
                var expression = Expression.Lambda(visitBody, parameters);

                return expression;
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                // DeclaringType is null only for global members, which cannot be mapped onto
                // TTarget.
                var type = node.Member.DeclaringType ?? throw Exceptions.NotSupported("Unable to translate the expression.", null);

                // Members declared on types that TSource does not inherit or implement are visited
                // normally.
                if (!type.IsAssignableFrom(typeof(TSource)))
                {
                    return base.VisitMember(node);
                }

                var visitExpression = Visit(node.Expression) ?? throw Exceptions.NotSupported("Unable to translate the expression.", null);
                // The member is rebuilt by name on the translated target, so TTarget needs a
                // property with that name; x.Name on a TSource parameter becomes x.Name on the
                // TTarget parameter, and otherwise Expression.Property throws.
                var expression = Expression.Property(visitExpression, node.Member.Name);

                return expression;
            }
        }
    }
}
