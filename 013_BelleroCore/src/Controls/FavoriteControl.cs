/*
 * A toggle button styled by the theme style keyed by its own type instead of ToggleButton's.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Bellero.Core.Controls
{
    public class FavoriteControl : ToggleButton
    {
        static FavoriteControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FavoriteControl),
                new FrameworkPropertyMetadata(typeof(FavoriteControl)));
        }
    }
}
