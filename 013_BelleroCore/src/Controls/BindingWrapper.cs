/*
 * Tracks whether its PropertyValue carries a binding. Each change to PropertyValue runs
 * OnPropertyValueChanged, which turns IsDataBound on when the new value is a BindingValue and off
 * otherwise. IsBindingUndefined follows the value's IsUndefined flag, but only when the value has
 * at least one binding source. Both flags have private setters, so this callback is the only place
 * in the file that writes them. The NonBound content, template and selector properties and
 * DataBoundBehavior are plain storage for the default style to read.
 */
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.PropertyInspector;
using Domain.Core.PropertySystem;
using DataBoundBehavior = Bellero.Core.PropertyInspector.DataBoundBehavior;

// ReSharper disable once CheckNamespace
namespace Bellero.Core.Controls
{
    public class BindingWrapper : ContentControl
    {
        /// <summary>
        /// AddOwner reuses BindingControl's property identifier, so the same property works on both
        /// controls, and attaches this type's own change callback.
        /// </summary>
        public static readonly DependencyProperty PropertyValueProperty = BindingControl.PropertyValueProperty.AddOwner(typeof(BindingWrapper), new FrameworkPropertyMetadata(OnPropertyValueChanged));

        public static readonly DependencyProperty NonBoundContentProperty = DependencyProperty.Register("NonBoundContent", typeof(object), typeof(BindingWrapper), new PropertyMetadata(null));

        public static readonly DependencyProperty NonBoundContentTemplateProperty = DependencyProperty.Register("NonBoundContentTemplate", typeof(DataTemplate), typeof(BindingWrapper), new PropertyMetadata(null));

        public static readonly DependencyProperty NonBoundContentTemplateSelectorProperty = DependencyProperty.Register("NonBoundContentTemplateSelector", typeof(DataTemplateSelector), typeof(BindingWrapper), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false, so a wrapper that never gets a BindingValue reports not data bound.
        /// </summary>
        public static readonly DependencyProperty IsDataBoundProperty = DependencyProperty.Register("IsDataBound", typeof(bool), typeof(BindingWrapper), new PropertyMetadata(false));

        /// <summary>
        /// Shared with BindingControl through AddOwner, so SetValue from the private setter works
        /// on the shared identifier.
        /// </summary>
        public static readonly DependencyProperty IsBindingUndefinedProperty = BindingControl.IsBindingUndefinedProperty.AddOwner(typeof(BindingWrapper));

        public static readonly DependencyProperty DataBoundBehaviorProperty = DependencyProperty.Register("DataBoundBehavior", typeof(DataBoundBehavior), typeof(BindingWrapper));

        static BindingWrapper()
        {
            // Without this override the control would pick up ContentControl's default style
            // instead of a style keyed to BindingWrapper.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BindingWrapper), new FrameworkPropertyMetadata(typeof(BindingWrapper)));
        }

        public object PropertyValue
        {
            get
            {
                return GetValue(PropertyValueProperty);
            }
            set
            {
                SetValue(PropertyValueProperty, value);
            }
        }

        public object NonBoundContent
        {
            get
            {
                return GetValue(NonBoundContentProperty);
            }
            set
            {
                SetValue(NonBoundContentProperty, value);
            }
        }

        public DataTemplate NonBoundContentTemplate
        {
            get
            {
                return (DataTemplate)GetValue(NonBoundContentTemplateProperty);
            }
            set
            {
                SetValue(NonBoundContentTemplateProperty, value);
            }
        }

        public DataTemplateSelector NonBoundContentTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(NonBoundContentTemplateSelectorProperty);
            }
            set
            {
                SetValue(NonBoundContentTemplateSelectorProperty, value);
            }
        }

        public bool IsBindingUndefined
        {
            get
            {
                return (bool)GetValue(IsBindingUndefinedProperty);
            }
            private set
            {
                SetValue(IsBindingUndefinedProperty, value);
            }
        }

        public bool IsDataBound
        {
            get
            {
                return (bool)GetValue(IsDataBoundProperty);
            }
            private set
            {
                SetValue(IsDataBoundProperty, value);
            }
        }

        public DataBoundBehavior DataBoundBehavior
        {
            get { return (DataBoundBehavior)GetValue(DataBoundBehaviorProperty); }
            set { SetValue(DataBoundBehaviorProperty, value); }
        }

        /// <summary>
        /// The cast cannot fail, because this callback is attached only through BindingWrapper's
        /// AddOwner metadata.
        /// </summary>
        private static void OnPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bindingControl = (BindingWrapper)d;

            var propertyValue = e.NewValue as BindingValue;

            if (propertyValue != null)
            {
                bindingControl.IsDataBound = true;

                // If BindingSources is null, the lifted comparison is false. If it has zero
                // sources, IsBindingUndefined keeps its previous value. So going from an undefined
                // value with sources to a BindingValue with zero sources leaves it true.
                if (propertyValue.BindingSources?.Count > 0)
                {
                    bindingControl.IsBindingUndefined = propertyValue.IsUndefined;
                }
            }
            else
            {
                // A null or non-BindingValue value clears both flags in one chained assignment.
                bindingControl.IsDataBound = bindingControl.IsBindingUndefined = false;
            }
        }
    }
}
