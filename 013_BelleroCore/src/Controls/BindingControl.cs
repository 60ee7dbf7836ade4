/*
 * Extends the IntelliSense text box so it reports whether the binding held in PropertyValue refers
 * to sources that cannot be resolved. Changes to PropertyValue, the binding type or the supported
 * binding types all lead to UpdateBindingSources, which recomputes UndefinedBindingSources and
 * IsBindingUndefined together. UndefinedBindingSources can also be set from outside. In that case
 * its change callback derives IsBindingUndefined from whether the new sequence has any element,
 * and a flag suppresses that callback while the control writes the property itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Bellero.Core.Controls
{
    public class BindingControl : IntelliSenseTextBox
    {
        /// <summary>
        /// True only while UpdateBindingSources runs, so that its own write to
        /// UndefinedBindingSources cannot let the change callback overwrite IsBindingUndefined with
        /// a value the update method means to choose itself.
        /// </summary>
        private bool _isUndefinedSourcesChanging;

        public static readonly DependencyProperty PropertyValueProperty =
            DependencyProperty.Register("PropertyValue", typeof(object), typeof(BindingControl),
                new PropertyMetadata(null, OnPropertyValueChanged));

        public static readonly DependencyProperty IsBindingUndefinedProperty =
            DependencyProperty.Register("IsBindingUndefined", typeof(bool), typeof(BindingControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty UndefinedBindingSourcesProperty =
            DependencyProperty.Register("UndefinedBindingSources", typeof(IEnumerable<UndefinedSourceInfo>), typeof(BindingControl),
                new PropertyMetadata(null, OnUndefinedBindingSourcesChanged));

        public object PropertyValue
        {
            get { return GetValue(PropertyValueProperty); }
            set { SetValue(PropertyValueProperty, value); }
        }

        public bool IsBindingUndefined
        {
            get { return (bool)GetValue(IsBindingUndefinedProperty); }
            private set { SetValue(IsBindingUndefinedProperty, value); }
        }

        public IEnumerable<UndefinedSourceInfo> UndefinedBindingSources
        {
            get { return (IEnumerable<UndefinedSourceInfo>)GetValue(UndefinedBindingSourcesProperty); }
            set { SetValue(UndefinedBindingSourcesProperty, value); }
        }

        private static void OnUndefinedBindingSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingControl bindingControl = d as BindingControl;
            if (bindingControl == null) return;
            if (bindingControl._isUndefinedSourcesChanging) return;

            // A null sequence and an empty one both count as defined; a single element is enough
            // to mark the binding undefined.
            bool isUndefined = (e.NewValue as IEnumerable<UndefinedSourceInfo>)?.Any() ?? false;
            bindingControl.IsBindingUndefined = isUndefined;
        }

        static BindingControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindingControl), new FrameworkPropertyMetadata(typeof(BindingControl)));
        }

        private static void OnPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BindingControl)d).UpdateBindingSources();
        }

        protected override void OnBindingTypeChanged()
        {
            base.OnBindingTypeChanged();
            UpdateBindingSources();
        }

        protected override void OnSupportedBindingTypesChanged()
        {
            base.OnSupportedBindingTypesChanged();
            UpdateBindingSources();
        }

        private void UpdateBindingSources()
        {
            // Nothing is recomputed while no binding type is chosen or the supported set is null
            // or empty, so the previous values of both properties stay in place.
            if (BindingType == BindingType.None || (SupportedBindingTypes?.Count ?? 0) == 0) return;

            try
            {
                _isUndefinedSourcesChanging = true;

                object value = PropertyValue;
                UndefinedBindingSources = GetUndefinedSources(value);
                bool isUndefined = UndefinedBindingSources?.Any() ?? false;
                // For a BindingValue with at least one source, the value's own IsUndefined flag
                // wins over the computed list. A BindingValue with no sources leaves
                // IsBindingUndefined as it was. Any other value uses whether the computed list is
                // non-empty.
                if (value is BindingValue bindingValue)
                {
                    if (bindingValue.BindingSources?.Count > 0)
                    {
                        IsBindingUndefined = bindingValue.IsUndefined;
                        return;
                    }
                }
                else
                {
                    IsBindingUndefined = isUndefined;
                }
            }
            finally
            {
                // Reset in finally so an exception from the converter does not leave the
                // external-change callback permanently muted.
                _isUndefinedSourcesChanging = false;
            }
        }

        protected virtual IEnumerable<UndefinedSourceInfo> GetUndefinedSources(object value)
        {
            // A plain value only yields undefined sources when the binding type is Evaluated; in
            // every other case an empty sequence is returned without calling the converter.
            if (!(value is BindingValue) && BindingType != BindingType.Evaluated)
                return Enumerable.Empty<UndefinedSourceInfo>();

            var values = UndefinedSourceInfoConverter.Convert(value);
            return values;
        }
    }
}
