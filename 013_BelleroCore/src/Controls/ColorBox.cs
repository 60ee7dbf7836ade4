/*
 * A lookless control whose look comes entirely from the default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bellero.Core.Controls
{
    public class ColorBox : Control
    {
        static ColorBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorBox), new FrameworkPropertyMetadata(typeof(ColorBox)));
        }
    }
}
