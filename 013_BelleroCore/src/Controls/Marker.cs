/*
 * A templated control that groups a header, main and additional content, an item list with its own
 * container style, template and selector, and an open/closed flag. All of these are plain
 * dependency properties with no callbacks, so the control template is what reads them and gives
 * them meaning.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BelleRo.ScreenDesigner.Core.Contracts;

// ReSharper disable once CheckNamespace
namespace Bellero.Core.Controls
{
    /// <summary>
    /// Because of ContentProperty, child elements written inside a Marker in XAML are assigned to
    /// ItemsSource, not to Content.
    /// </summary>
    [TemplatePart(Name = "PART_ScrollContentPresenter", Type = typeof(ScrollContentPresenter))][ContentProperty("ItemsSource")]
    public class Marker : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(Marker));
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(Marker));
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(nameof(AdditionalContent), typeof(object), typeof(Marker));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(Marker));
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register(nameof(ItemContainerStyle), typeof(Style), typeof(Marker));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(Marker));
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register(nameof( ItemTemplateSelector ), typeof( DataTemplateSelector ), typeof( Marker ));
        /// <summary>
        /// Every property here is registered without metadata, so reference-typed ones default to
        /// null and IsOpen to false.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Marker));


        static Marker()
        {
            // Points the default style key at Marker so the theme style keyed to this type
            // supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Marker), new FrameworkPropertyMetadata(typeof(Marker)));
        }

        public Marker()
        {
            // Each instance copies every command binding from PropertyItemCommands into its own
            // CommandBindings, so those commands are handled at this control.
            PropertyItemCommands.GetCommandBindings().DoForAll(c => { this.CommandBindings.Add(c); });
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable) this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public object Content
        {
            get { return (this.GetValue(ContentProperty)); }
            set { this.SetValue(ContentProperty, value); }
        }

        public object AdditionalContent
        {
            get { return (this.GetValue(AdditionalContentProperty)); }
            set { this.SetValue(AdditionalContentProperty, value); }
        }

        public object Header
        {
            get { return (this.GetValue(HeaderProperty)); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return (Style) this.GetValue(ItemContainerStyleProperty); }
            set { this.SetValue(ItemContainerStyleProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate) this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector) this.GetValue(ItemTemplateSelectorProperty); }
            set { this.SetValue(ItemTemplateSelectorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }
}
