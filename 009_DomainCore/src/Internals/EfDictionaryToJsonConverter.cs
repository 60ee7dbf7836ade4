using Domain.Core.Serialization;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace Domain.Core.Internals
{
    /// <summary>
    /// Represents a value converter for converting json strings to dictionary
    /// </summary>
    internal class EfDictionaryToJsonConverter : ValueConverter<IDictionary<string, object>, string>
    {
        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="EfDictionaryToJsonConverter" /> class.
        /// </summary>
        /// <param name="mappingHints"></param>
        public EfDictionaryToJsonConverter(ConverterMappingHints mappingHints = null)
            : base(ToProviderExpression(), FromProviderExpression(), mappingHints)
        {
        }

        #endregion

        #region Expressions

        /// <summary>
        /// An expression responsible for converting a json string into a dictionary.
        /// </summary>
        /// <returns>An expression which allows converting a json string into a dictionary</returns>
        public static Expression<Func<string, IDictionary<string, object>>> FromProviderExpression()
        {
            // The settings are built once per expression and captured by the lambda, so every
            // conversion reuses them.
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new JsonToDictionaryConverter());

            // The result is cast to IDictionary, so DictionaryType must implement it or reading
            // fails at run time.
            return value => (IDictionary<string, object>)JsonConvert.DeserializeObject(value, JsonToDictionaryConverter.DictionaryType, settings);
        }

        /// <summary>
        /// An expression responsible for converting a dictionary into a json string.
        /// </summary>
        /// <returns>An expression which allows converting a dictionary into a json string</returns>
        public static Expression<Func<IDictionary<string, object>, string>> ToProviderExpression()
        {
            // The lambda is built by hand because JsonConvert.SerializeObject has
            // optional-parameter overloads that an expression tree cannot bind to directly.
            var parameter = Expression.Parameter(typeof(IDictionary<string, object>), "value");

            // Formatting.None keeps stored JSON compact, with no whitespace or line breaks.
            return Expression.Lambda<Func<IDictionary<string, object>, string>>(
                Expression.Call(
                    null,
                    typeof(JsonConvert).GetMethod(
                        "SerializeObject",
                        new[] { typeof(object), typeof(Formatting) }),
                    parameter,
                        Expression.Constant(Formatting.None)),
                    parameter);
        }

        #endregion
    }
}
