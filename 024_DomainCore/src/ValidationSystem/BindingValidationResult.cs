/*
 * Holds the outcome of checking one binding: the source and target primitive types, the primary
 * binding source, the source property definition and a list of default errors. Each setter goes
 * through SetProperty from FreezableBase, and FreezeOverride adds no work of its own.
 * FunctionParameter falls back to one shared, frozen, empty instance of this class when none has
 * been assigned.
 */
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
    internal class BindingValidationResult: FreezableBase
    {
        private PrimitiveType _sourceType;
        private PrimitiveType _targetType;

        private BindingSource _primarySource;

        private PropertyDefinition _sourceDefinition;

        public PrimitiveType TargetType
        {
            get { return _targetType; }
            set
            {
                SetProperty(ref _targetType, value);
            }
        }

        public PrimitiveType SourceType
        {
            get { return _sourceType; }
            set
            {
                SetProperty(ref _sourceType, value);
            }
        }

        public BindingSource PrimarySource
        {
            get { return _primarySource; }
            set
            {
                SetProperty(ref _primarySource, value);
            }
        }
       
        public PropertyDefinition SourceDefinition
        {
            get { return _sourceDefinition; }
            set
            {
                SetProperty(ref _sourceDefinition, value);
            }
        }

        protected override void FreezeOverride()
        {
         
        }

        /// <summary>
        /// Created once per instance and has no setter, so callers add errors to this list rather
        /// than replacing it.
        /// </summary>
        public IList<ErrorInfo> DefaultErrors { get; } = new List<ErrorInfo>();
    }
}
