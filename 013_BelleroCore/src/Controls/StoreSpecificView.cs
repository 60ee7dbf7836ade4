/*
 * Base user control that carries the StoreInfo of the store its content belongs to. The
 * constructor binds StoreInfo to the same-named property of the DataContext, so a view deriving
 * from this picks up its model's store without further wiring.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Domain.Core.Common;

namespace Bellero.Core.Controls
{
    public class StoreSpecificView : UserControl, IStoreAssociated
    {
        public static readonly DependencyProperty StoreInfoProperty =
            DependencyProperty.Register(nameof(StoreInfo), typeof (StoreInfo), typeof(StoreSpecificView));

        public StoreInfo StoreInfo
        {
            get => (StoreInfo) GetValue(StoreInfoProperty);
            set => SetValue(StoreInfoProperty, value);
        }

        public StoreSpecificView()
        {
            SetBinding(StoreInfoProperty, new Binding(nameof(StoreInfo)));
        }
    }
}
