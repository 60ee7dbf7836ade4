/*
 * Code-behind for an explorer view plus three helpers used by its bindings. ExplorerView stores
 * most settings in dependency properties so XAML can bind them. The toolbar content instead goes
 * straight into a named content control. BooleanToInverseBooleanConverter negates booleans in both
 * directions. ExplorerViewItemTemplateSelector picks a template by the item's base type.
 * IconNameToIconConverter asks a bound icon provider for an icon by a bound name.
 */
using Bellero.Core.Controls;
using Bellero.Core.ExplorerManagement.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Bellero.Core.ExplorerManagement.Views
{
    /// <summary>
    /// Interaction logic for ExplorerView.xaml
    /// </summary>
    public partial class ExplorerView : UserControl
    {
        #region Constructors
        public ExplorerView()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Properties

        public UIElement ToolBarAreaContent
        {
            // This is not a dependency property, so it cannot be a binding target; content that is
            // not a UIElement reads back as null.
            get { return this.ToolBarAreaContentWrapper.Content as UIElement; }
            set { this.ToolBarAreaContentWrapper.Content = value; }
        }

        public UIElement DataAreaContent
        {
            get { return (UIElement)GetValue(DataAreaContentProperty); }
            set { SetValue(DataAreaContentProperty, value); }
        }

        public string SearchWatermark
        {
            get { return (string)GetValue(SearchWatermarkProperty); }
            set { SetValue(SearchWatermarkProperty, value); }
        }

        public string ClearPinsLabel
        {
            get { return (string)GetValue(ClearPinsLabelProperty); }
            set { SetValue(ClearPinsLabelProperty, value); }
        }

        public string ClearPinsTooltip
        {
            get { return (string)GetValue(ClearPinsTooltipProperty); }
            set { SetValue(ClearPinsTooltipProperty, value); }
        }


        public string PinTooltip
        {
            get { return (string)GetValue(PinTooltipProperty); }
            set { SetValue(PinTooltipProperty, value); }
        }


        public string PinnedListHeaderLabel
        {
            get { return (string)GetValue(PinnedListHeaderLabelProperty); }
            set { SetValue(PinnedListHeaderLabelProperty, value); }
        }

        /// <summary>
        /// Defaults to false, as registered below.
        /// </summary>
        public bool PinnedListIsOpen
        {
            get { return (bool)GetValue(PinnedListIsOpenProperty); }
            set { SetValue(PinnedListIsOpenProperty, value); }
        }


        public IIconProvider IconProvider
        {
            get { return (IIconProvider)GetValue(IconProviderProperty); }
            set { SetValue(IconProviderProperty, value); }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Each registered name matches its property wrapper; every default is null except
        /// PinnedListIsOpen, which is false.
        /// </summary>
        public static readonly DependencyProperty DataAreaContentProperty
            = DependencyProperty.Register("DataAreaContent", typeof(UIElement), typeof(ExplorerView), new PropertyMetadata(null));

        public static readonly DependencyProperty SearchWatermarkProperty
            = DependencyProperty.Register("SearchWatermark", typeof(string), typeof(ExplorerView), new PropertyMetadata(null));

        public static readonly DependencyProperty ClearPinsLabelProperty =
                           DependencyProperty.Register("ClearPinsLabel", typeof(string), typeof(ExplorerView), new PropertyMetadata(null));

        public static readonly DependencyProperty ClearPinsTooltipProperty =
                                   DependencyProperty.Register("ClearPinsTooltip", typeof(string), typeof(ExplorerView), new PropertyMetadata(null));

        public static readonly DependencyProperty PinTooltipProperty =
                           DependencyProperty.Register("PinTooltip", typeof(string), typeof(ExplorerView), new PropertyMetadata(null));

        public static readonly DependencyProperty PinnedListHeaderLabelProperty =
                           DependencyProperty.Register("PinnedListHeaderLabel", typeof(string), typeof(ExplorerView), new PropertyMetadata(null));

        public static readonly DependencyProperty PinnedListIsOpenProperty =
                   DependencyProperty.Register("PinnedListIsOpen", typeof(bool), typeof(ExplorerView), new PropertyMetadata(false));

        public static readonly DependencyProperty IconProviderProperty =
                   DependencyProperty.Register("IconProvider", typeof(IIconProvider), typeof(ExplorerView), new PropertyMetadata(null));

        #endregion
    }

    public class BooleanToInverseBooleanConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Values that are not bool pass through unchanged; for example, null returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool val)
            {
                return !val;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so converting back reuses Convert: true becomes false,
            // and false becomes true again.
            return Convert(value, targetType, parameter, culture);
        }
    }


    public class ExplorerViewItemTemplateSelector : DataTemplateSelector
    {
        #region Public Properties
        public DataTemplate ExplorerItemViewModelTemplate { get; set; }

        public DataTemplate ExplorerItemTemplate { get; set; }
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate selectedTemplate;
            // ExplorerItemBase is tested first, so an item of both types gets
            // ExplorerItemTemplate; any other item gets null.
            if (item is ExplorerItemBase)
            {
                selectedTemplate = ExplorerItemTemplate;
            }
            else if (item is ExplorerItemViewModelBase)
            {
                selectedTemplate = ExplorerItemViewModelTemplate;
            }
            else
            {
                selectedTemplate = null;
            }

            return selectedTemplate;
        }
    }

    public class IconNameToIconConverter : IMultiValueConverter
    {
        /// <summary>
        /// The minimum number of bound values; values after the second are ignored.
        /// </summary>
        private const int MaxParameters = 2;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null when fewer than two values arrive, the first is not an IIconProvider,
            // or the second is null.
            if (values == null
                || values.Length < MaxParameters
                || !(values[0] is IIconProvider iconProvider)
                || values[1] == null)
            {
                return null;
            }

            // Any non-null value is turned into text, so for [provider, "Save"] the result is
            // provider.GetIcon("Save").
            var iconName = values[1].ToString();
            return iconProvider.GetIcon(iconName);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting an icon back to a name is not supported.
            throw new NotSupportedException();
        }
    }
}
