using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    ///     Duplicate Context.
    /// </summary>
    /// <seealso cref="Bellero.Core.BindableBase" />
    /// <seealso cref="System.ComponentModel.INotifyDataErrorInfo" />
    public class DuplicateContext : BindableBase, INotifyDataErrorInfo
    {
        /// <summary>
        ///     The number of duplicates
        /// </summary>
        private int _numberOfDuplicates;

        /// <summary>
        ///     The duplicate error collection placed in a dictionary for fast lookup.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        /// <summary>
        ///     Gets or sets the limits.
        /// </summary>
        /// <value>The limits.</value>
        public DuplicateLimits Limits
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has errors.
        /// </summary>
        /// <value><c>true</c> if this instance has errors; otherwise, <c>false</c>.</value>
        public bool HasErrors => _errors.Any();

        /// <summary>
        ///     Gets the number of duplicates.
        /// </summary>
        /// <value>
        ///     The number of duplicates.
        /// </value>
        public int NumberOfDuplicates
        {
            get => _numberOfDuplicates;
            set => SetProperty(ref _numberOfDuplicates, value);
        }

        /// <summary>
        ///     Raised when the validation errors have changed for a property or for the entire object.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        ///     Gets the validation errors for a specified property or for the entire object.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve
        ///     validation errors for; or null or Empty, to retrieve
        ///     entity-level errors</param>
        /// <returns>The validation errors for the property or object.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !HasErrors)
            {
                return null;
            }

            // Only the "NumberOfDuplicates" key is ever filled, so other property names give null.
            return !_errors.TryGetValue(propertyName, out List<string> errorsForName)
                ? null
                : errorsForName;
        }

        /// <summary>
        ///     Sets the error when MaxValue has exceeded.
        /// </summary>
        /// <param name="error">The error string.</param>
        public void SetError(string error)
        {
            // Replacing the whole collection keeps at most one message, the latest one.
            _errors.Clear(); // there should be only one error.
            _errors["NumberOfDuplicates"] = new List<string> { error };
            // HasErrors is computed from the dictionary, so bindings must be told explicitly that
            // it changed.
            OnPropertyChanged(nameof(HasErrors));
            OnErrorsChanged(nameof(NumberOfDuplicates));
        }

        /// <summary>
        ///     Clears the errors.
        /// </summary>
        public void ClearErrors()
        {
            _errors.Clear();
            OnPropertyChanged(nameof(HasErrors));
            OnErrorsChanged(nameof(NumberOfDuplicates));
        }

        /// <summary>
        ///     called when [errors changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
