/*
 * Holds two attached properties: a wizard page's step metadata, which Wizard reads through
 * GetWizardPageMetadata to build its Steps, and a blur switch whose change callback puts a blur
 * effect on an element or takes it off. The get and set accessors throw on a null element before
 * touching the property.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    /// <summary>
    /// Attached properties of the brand look: the step of a wizard page, and the blur of a window
    /// that waits behind a dialog.
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Radius given to each BlurEffect that OnEnableBlurChanged creates.
        /// </summary>
        private const double BlurRadius = 4;

        /// <summary>
        /// Defaults to null, and Wizard leaves pages with null metadata out of Steps, so a page
        /// appears in the steps header only once this is set.
        /// </summary>
        public static readonly DependencyProperty WizardPageMetadataProperty = DependencyProperty.RegisterAttached(
            "WizardPageMetadata", typeof(WizardPageMetadata), typeof(ControlExtensions), new PropertyMetadata(null));

        /// <summary>
        /// While set, the element (a window) is shown blurred.
        /// </summary>
        public static readonly DependencyProperty EnableBlurProperty = DependencyProperty.RegisterAttached(
            "EnableBlur", typeof(bool), typeof(ControlExtensions), new PropertyMetadata(false, OnEnableBlurChanged));

        public static WizardPageMetadata GetWizardPageMetadata(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (WizardPageMetadata)element.GetValue(WizardPageMetadataProperty);
        }

        public static void SetWizardPageMetadata(DependencyObject element, WizardPageMetadata value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(WizardPageMetadataProperty, value);
        }

        public static bool GetEnableBlur(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return (bool)element.GetValue(EnableBlurProperty);
        }

        public static void SetEnableBlur(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            element.SetValue(EnableBlurProperty, value);
        }

        /// <summary>
        /// Only a UIElement gets the effect; on any other object the value is stored but shows
        /// nothing.
        /// </summary>
        private static void OnEnableBlurChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                // True replaces whatever Effect the element had with a new blur; false sets Effect
                // to null, which also clears an effect assigned elsewhere.
                element.Effect = (bool)e.NewValue ? new BlurEffect { Radius = BlurRadius } : null;
            }
        }
    }
}
