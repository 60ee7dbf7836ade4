/*
 * User control that adds a screen identifier to the store information inherited from
 * StoreSpecificView. The constructor binds ScreenUniqueId to the property of the same name on the
 * DataContext, so the view takes its identifier from whatever model becomes its data context.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Bellero.Core.TabManagement;

namespace Bellero.Core.Controls
{
    public class ScreenSpecificView : StoreSpecificView, IScreenAssociated
    {
        public static readonly DependencyProperty ScreenUniqueIdProperty =
            DependencyProperty.Register(nameof(ScreenUniqueId), typeof (Guid), typeof (ScreenSpecificView));

        public Guid ScreenUniqueId
        {
            get => (Guid) GetValue(ScreenUniqueIdProperty);
            set => SetValue(ScreenUniqueIdProperty, value);
        }

        public ScreenSpecificView()
        {
            SetBinding(ScreenUniqueIdProperty, new Binding(nameof(ScreenUniqueId)));
        }
    }
}
