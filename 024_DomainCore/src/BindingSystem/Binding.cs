/*
 * A binding ties one target property to a list of sources through text, a mode, a type and an
 * optional converter. Setters go through SetProperty from FreezableBase, and freezing a binding
 * also freezes its target and source list.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem
{
    public class Binding : FreezableBase
    {
        private Guid _id;
        private BindingMode _mode;
        private BindingType _type;
        private string _bindingText;
        private Guid? _converterId;
        private string _converterName;
        private BindingTarget _bindingTarget;
        /// <summary>
        /// Created once and exposed only through the getter, so sources are added or removed in
        /// place.
        /// </summary>
        private readonly FreezableList<BindingSource> _bindingSources = new FreezableList<BindingSource>();

        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public BindingTarget BindingTarget
        {
            get => _bindingTarget; set => SetProperty(ref _bindingTarget, value);
        }

        public IList<BindingSource> BindingSources
        {
            get => _bindingSources;
        }

        public BindingMode Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        public BindingType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public string BindingText
        {
            get => _bindingText;
            // Whitespace is trimmed before storing, so " A + B " is kept as "A + B"; null stays
            // null.
            set => SetProperty(ref _bindingText, value?.Trim());
        }

        public Guid? ConverterId
        {
            get => _converterId;
            set => SetProperty(ref _converterId, value);
        }

        public string ConverterName
        {
            get => _converterName;
            set => SetProperty(ref _converterName, value);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||: undefined when a converter is named without an id, or
        /// when any source lacks an object id or has an undefined property.
        /// </summary>
        public bool IsUndefined => !string.IsNullOrEmpty(ConverterName) && !ConverterId.HasValue || BindingSources?.Any(b => !b.ObjectId.HasValue || b.IsPropertyUndefined) == true;

        protected override void FreezeOverride()
        {
            BindingTarget?.Freeze();
            _bindingSources.Freeze();
        }

        public BindingValue ToBindingValue(object fallbackValue)
        {
            // IsUndefined is evaluated once here, so the value keeps the state at the time of the
            // call.
            return new BindingValue(Type, BindingText, Mode, ConverterName, ConverterId, fallbackValue, IsUndefined)
            {
                BindingId = Id,
                BindingSources = BindingSources
            };
        }
    }
}
