/*
 * Defines a templated control whose look comes from a theme style. It exposes content slots as
 * dependency properties: a toolbar, a footer, a main data area, and an additional data area with
 * its own size. It also carries a toolbar separator visibility, a busy flag and a busy message.
 * BaseGridView derives from it, places its grid in DataAreaContent and binds the busy pair from
 * its DataContext. The class holds these values and has no other behaviour.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Bellero.Core.Controls
{
    public class BaseView : Control
    {
        #region DependencyProperties
        public static readonly DependencyProperty ToolBarAreaContentProperty = DependencyProperty.Register("ToolBarAreaContent", typeof(UIElement), typeof(BaseView), new PropertyMetadata(null));

        public static readonly DependencyProperty FooterAreaContentProperty = DependencyProperty.Register("FooterAreaContent", typeof(UIElement), typeof(BaseView), new PropertyMetadata(null));

        /// <summary>
        /// Registered without metadata, so the value is null until a subclass or caller sets it.
        /// </summary>
        public static readonly DependencyProperty DataAreaContentProperty = DependencyProperty.Register("DataAreaContent", typeof(UIElement), typeof(BaseView));

        public static readonly DependencyProperty DataAreaAdditionalContentProperty = DependencyProperty.Register("DataAreaAdditionalContent", typeof(UIElement), typeof(BaseView));

        public static readonly DependencyProperty AdditionalAreaSizeProperty = DependencyProperty.Register("AdditionalAreaSize", typeof(GridLength), typeof(BaseView), new PropertyMetadata(GridLength.Auto));

        public static readonly DependencyProperty ToolbarAreaSeparatorVisibilityProperty = DependencyProperty.Register("ToolbarAreaSeparatorVisibility", typeof(Visibility), typeof(BaseView), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BaseView));

        /// <summary>
        /// Typed as object, so the message can be a string or any other content.
        /// </summary>
        public static readonly DependencyProperty BusyMessageProperty = DependencyProperty.Register("BusyMessage", typeof(Object), typeof(BaseView));

        #endregion


        #region Constructors
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the implicit style keyed by
        /// typeof(BaseView). Derived types that do not override it, such as BaseGridView, inherit
        /// that key and so share the same template.
        /// </summary>
        static BaseView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseView), new FrameworkPropertyMetadata(typeof(BaseView)));
        }
        #endregion


        #region Properties
        public UIElement ToolBarAreaContent
        {
            get { return (UIElement)GetValue(ToolBarAreaContentProperty); }
            set { SetValue(ToolBarAreaContentProperty, value); }
        }

        public UIElement FooterAreaContent
        {
            get { return (UIElement)GetValue(FooterAreaContentProperty); }
            set { SetValue(FooterAreaContentProperty, value); }
        }

        public UIElement DataAreaContent
        {
            get { return (UIElement)GetValue(DataAreaContentProperty); }
            set { SetValue(DataAreaContentProperty, value); }
        }

        public UIElement DataAreaAdditionalContent
        {
            get { return (UIElement)GetValue(DataAreaAdditionalContentProperty); }
            set { SetValue(DataAreaAdditionalContentProperty, value); }
        }

        public GridLength AdditionalAreaSize
        {
            get { return (GridLength)GetValue(AdditionalAreaSizeProperty); }
            set { SetValue(AdditionalAreaSizeProperty, value); }
        }

        public Visibility ToolbarAreaSeparatorVisibility
        {
            get { return (Visibility)GetValue(ToolbarAreaSeparatorVisibilityProperty); }
            set { SetValue(ToolbarAreaSeparatorVisibilityProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public Object BusyMessage
        {
            get { return GetValue(BusyMessageProperty); }
            set { SetValue(BusyMessageProperty, value); }
        }
        #endregion
    }
}
