/*
 * Draws a line-cap preview for a cap name: a 25×15 Border with its left edge open, optionally
 * holding a small black square. "Square" centers the square, "Round" also rounds the border's
 * right corners, and "Flat" moves the square to the right edge. Any other name gives the empty
 * border. Each call builds new elements, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Bellero.Core.Controls
{
    public class StrokeCapConverter : IValueConverter
    {
        /// <summary>
        /// The zero left thickness leaves the left side open, so only the top, right and bottom
        /// edges are drawn.
        /// </summary>
        private static Border CreateBorder()
        {
            return new Border
            {
                Width = 25,
                Height = 15,
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(0, 1, 1, 1)
            };
        }

        private static Rectangle CreateRectangle()
        {
            return new Rectangle
            {
                Height = 4,
                Width = 4,
                Fill = new SolidColorBrush(Colors.Black),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(1, 1, 1, 1),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SelectStrokeCap(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The rectangle is always created, but it becomes the Border's child only for the three
        /// known names.
        /// </summary>
        private static object SelectStrokeCap(string stroke)
        {
            var border = CreateBorder();
            var rectangle = CreateRectangle();

            switch (stroke)
            {
                case "Square":
                    border.Child = rectangle;
                    break;
                case "Round":
                    // Only the top-right and bottom-right corners get a radius of 5; the left
                    // corners stay square.
                    border.CornerRadius = new CornerRadius(0, 5, 5, 0);
                    border.Child = rectangle;
                    break;
                case "Flat":
                    // Right alignment plus a -2 right margin pushes the square 2 units further
                    // right inside the Border. The top margin of 2 moves it off the vertical
                    // center.
                    rectangle.Margin = new Thickness(0, 2, -2, 0);
                    rectangle.HorizontalAlignment = HorizontalAlignment.Right;
                    border.Child = rectangle;
                    break;
            }

            return border;
        }
    }
}
