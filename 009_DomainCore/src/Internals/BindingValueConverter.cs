using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;
using System.Linq.Expressions;

namespace Domain.Core.Internals
{
    /// <summary>
    /// Represents a value converter for binding values
    /// </summary>
    internal class BindingValueConverter : ValueConverter<Object, String>
    {
        #region Public Methods

        /// <summary>
        /// Converts a string value to a binding string
        /// </summary>
        /// <returns>The related value</returns>
        private static Expression<Func<string, object>> ConvertToValue() => value => value;

        /// <summary>
        /// Converts a binding value to its displayed value
        /// </summary>
        /// <returns>The binding value</returns>
        private static Expression<Func<object, string>> ConvertToDbValue() => value => ConvertToDbValue(value);

        /// <summary>
        /// Converts a binding value to its displayed value
        /// </summary>
        /// <returns>The binding value</returns>
        private static String ConvertToDbValue(Object value)
        {
            // For a binding only its fallback value is stored, so the binding itself cannot be
            // recovered on read; reading back yields the plain string.
            if (value is BindingValue binding)
            {
                return binding.FallbackValue?.ToString();
            }

            // Null stays null so the column can hold NULL.
            return value?.ToString();
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="BindingValueConverter" /> class.
        /// </summary>
        public BindingValueConverter() : base(ConvertToDbValue(), ConvertToValue())
        {
        }

        #endregion
    }
}
