using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Describes one validation rule, with a type, parameters, conditions and an error level; all
    /// of these become immutable once frozen.
    /// </summary>
    public class ValidationInfo : FreezableBase
    {
        /// <summary>
        /// Validation type based on enum ValidationType
        /// </summary>
        private string _type;
        [SerializationOrder(1)]
        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>
        /// Validation parameter which may be used for validation functions.
        /// </summary>
        [SerializationOrder(3)] 
        public IDictionary<string, ValueInfo> Parameters { get; private set; } = new Dictionary<string, ValueInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Validation conditions
        /// </summary>
        [SerializationOrder(4)] 
        public ConditionCollection ValidationConditions { get; } = new ConditionCollection();

        /// <summary>
        /// Defaults to Error when the level is left unset.
        /// </summary>
        private ErrorLevel _errorLevel = ErrorLevel.Error;

        /// <summary>
        /// Error Level of Validation
        /// </summary>
        [SerializationOrder(1)]
        public ErrorLevel ErrorLevel
        {
            get => _errorLevel;
            set => SetProperty(ref _errorLevel, value);
        }

        /// <summary>
        /// Key for localization of the error message
        /// </summary>
        private string _errorMessageKey;
        [SerializationOrder(2)]
        public string ErrorMessageKey
        {
            get => _errorMessageKey;
            set => SetProperty(ref _errorMessageKey, value);
        }

        protected override void FreezeOverride()
        {
            // The IsReadOnly check keeps a second freeze from wrapping the dictionary again or
            // freezing the parameters twice.
            if (!Parameters.IsReadOnly)
            {
                //Make the parameters collection as read only collection so that no further changes are possible
                Parameters = new ReadOnlyDictionary<string, ValueInfo>(Parameters);

                foreach (var parameter in Parameters)
                {
                    // A null ValueInfo in the dictionary would throw here.
                    parameter.Value.Freeze();
                }
            }

            //Freeze the validation conditions collection
            ValidationConditions.Freeze();
        }

    }
}
