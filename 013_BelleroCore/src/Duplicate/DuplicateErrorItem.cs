using System;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    ///     Defines the error item
    /// </summary>
    public class DuplicateErrorItem
    {
        #region [Constructor(s)]

        /// <summary>
        ///     Initializes a new instance of the <see cref="DuplicateErrorItem" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="error">The error.</param>
        /// <exception cref="ArgumentNullException">error</exception>
        public DuplicateErrorItem(DuplicateErrorTypes type, string error)
        {
            // The type is kept only as text and takes no part in equality.
            ErrorType = type.ToString();
            ErrorInfo = error ?? throw new ArgumentNullException(nameof(error));
        }

        #endregion

        #region [Properties (Public)]

        /// <summary>
        ///     Gets or sets the error information.
        /// </summary>
        /// <value>The error information.</value>
        public string ErrorInfo { get; }

        /// <summary>
        ///     Gets or sets the type of the error.
        /// </summary>
        /// <value>The type of the error.</value>
        public string ErrorType { get; }

        #endregion

        #region [Method(s) (Public)]

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Hash and equality use ErrorInfo alone, so two items with the same text but different
            // types count as equal in sets and dictionaries.
            return ErrorInfo.GetHashCode();
        }

        /// <summary>
        ///     Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            var error = obj as DuplicateErrorItem;
            return error is not null &&
                   error.ErrorInfo.Equals(ErrorInfo);
        }

        #endregion
    }
}
