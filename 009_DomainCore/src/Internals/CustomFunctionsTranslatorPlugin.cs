using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Sqlite.Query.Internal;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Domain.Core.Internals
{
    /// <summary>
    /// Represents an internal translator for custom functions.
    /// </summary>
    internal class CustomFunctionTranslator : IMethodCallTranslator
    {
        public CustomFunctionTranslator(ISqlExpressionFactory expressionFactory)
        {
            _expressionFactory = expressionFactory;
        }

        /// <inheritdoc />
        public SqlExpression Translate(SqlExpression instance, MethodInfo method, IReadOnlyList<SqlExpression> arguments)
        {
            // Returning null lets the next registered translator try the call; only names in the
            // custom function list are handled here.
            if (!DbFunctionsExtensions.CustomFunctions.Contains(method.Name))
            {
                return null;
            }

            // Implicit arguments are not passed to the translators so we need to skip the first one
            var _arguments = arguments.Skip(1).ToList();
            // The function is emitted under the same name as the CLR method, so the SQL function
            // registered on the connection must use that exact name.
            return _expressionFactory.Function(instance, method.Name, _arguments, method.ReturnType);
        }

        /// <summary>
        /// An object which allows to build an expression.
        /// </summary>
        private readonly ISqlExpressionFactory _expressionFactory;
    }

    /// <summary>
    /// Represents a call translator which allows evaluate custom functions.
    /// </summary>
    public class CustomFunctionsTranslatorPlugin : SqliteMethodCallTranslatorProvider
    {
        #region  Ctors

        /// <summary>
        ///  Constructor of the translator provider.
        /// </summary>
        /// <param name="dependencies"></param>
        public CustomFunctionsTranslatorPlugin(RelationalMethodCallTranslatorProviderDependencies dependencies) 
            : base(dependencies)
        {
            // The base constructor has already used dependencies, so this check only guards the
            // factory access below.
            if (dependencies == null) throw new ArgumentNullException(nameof(dependencies));

            var factoryService = dependencies.SqlExpressionFactory;
            // The custom translator is added next to the built-in SQLite translators, which stay
            // active for all other methods.
            AddTranslators(new IMethodCallTranslator[]
            {
                new CustomFunctionTranslator(factoryService)
            });
        }

        #endregion
    }
}
