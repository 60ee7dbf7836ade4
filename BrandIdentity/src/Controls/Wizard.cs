using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JaldeMex.BrandIdentity.Controls.Extensions;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Shows one of its Pages at a time (SelectedIndex) under a header listing the steps, taken from
    /// each page's <see cref="ControlExtensions.WizardPageMetadataProperty"/>. Whoever drives the
    /// wizard moves between the pages by setting SelectedIndex.
    /// </summary>
    [TemplatePart(Name = StepsPartName, Type = typeof(ItemsControl))]
    public class Wizard : Control
    {
        private const string StepsPartName = "PART_PlaceholderItemsControl";

        public static readonly DependencyProperty PagesProperty = DependencyProperty.Register(
            nameof(Pages), typeof(IList), typeof(Wizard), new PropertyMetadata(null, OnPagesChanged));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(Wizard),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

        private static readonly DependencyPropertyKey CurrentPagePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(CurrentPage), typeof(object), typeof(Wizard), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentPageProperty = CurrentPagePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey StepsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Steps), typeof(IList<WizardPageMetadata>), typeof(Wizard), new PropertyMetadata(null));

        public static readonly DependencyProperty StepsProperty = StepsPropertyKey.DependencyProperty;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public Wizard()
        {
            SetCurrentValue(PagesProperty, new List<object>());
        }

        /// <summary>
        /// The pages, in step order.
        /// </summary>
        public IList Pages
        {
            get => (IList)GetValue(PagesProperty);
            set => SetValue(PagesProperty, value);
        }

        /// <summary>
        /// The index of the page shown; -1 while there is none.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object CurrentPage => GetValue(CurrentPageProperty);

        /// <summary>
        /// The step of each page that has one.
        /// </summary>
        public IList<WizardPageMetadata> Steps => (IList<WizardPageMetadata>)GetValue(StepsProperty);

        private static void OnPagesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            var pages = e.NewValue as IList;
            wizard.SetValue(StepsPropertyKey, pages?.OfType<DependencyObject>()
                .Select(ControlExtensions.GetWizardPageMetadata)
                .Where(m => m != null)
                .ToList());

            // A new set of pages starts at its first page.
            if (pages?.Count > 0 && wizard.SelectedIndex != 0)
            {
                wizard.SelectedIndex = 0;
            }
            else
            {
                wizard.UpdateCurrentPage();
            }
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Wizard)d).UpdateCurrentPage();
        }

        private void UpdateCurrentPage()
        {
            var pages = Pages;
            var index = SelectedIndex;
            SetValue(CurrentPagePropertyKey, pages != null && index >= 0 && index < pages.Count ? pages[index] : null);
        }
    }
}
