/*
 * Builds a preview of a line's start marker from a marker name. A 25-unit horizontal line goes
 * into a new Grid, and at most one marker shape is layered over it at the line's left end. The
 * factory methods create new elements on every call. Null, "None" and unknown names give the line
 * alone, and converting back throws.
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
    public class StartArrowStyleToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return SetStartMarkerSelection(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The chevron opens to the right with its tip at (0, 5), on the line's y.
        /// HorizontalAlignment is left at its default, and the point coordinates themselves keep
        /// the chevron at the left end. The transparent fill keeps it hollow.
        /// </summary>
        private static Polyline CreateArrow()
        {
            var polyline = new Polyline()
            {
                Stroke = Brushes.Black,
                Margin = new Thickness(-1, -1, -1, 0),
                StrokeThickness = 2,
                Fill = Brushes.Transparent
            };
            var points = new PointCollection();
            Point p1 = new Point(5, 0.770);
            Point p2 = new Point(0, 5);
            Point p3 = new Point(5, 9.230);
            points.Add(p1);
            points.Add(p2);
            points.Add(p3);

            polyline.Points = points;
           
            return polyline;
        }

        /// <summary>
        /// This is a filled 7×7 dot anchored at the top left of the Grid, so it overlaps the start
        /// of the line.
        /// </summary>
        private static Ellipse CreateCircle()
        {
            return new Ellipse()
            {
                Height = 7,
                Width = 7,
                Fill = Brushes.Black,
                Stroke = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        /// <summary>
        /// The line runs from x 0 to x 25 at y 5, matching the y of the arrow and triangle tips. It
        /// is aligned left so that it shares the markers' anchor.
        /// </summary>
        private static Line CreateLine()
        {

            return new Line()
            {
                X1 = 0,
                X2 = 25,
                Y1 = 5,
                Y2 = 5,
                Stroke = Brushes.Black,
                StrokeThickness = 2,
                Margin = new Thickness(-1),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        private static Rectangle CreateSquare()
        {
            return new Rectangle()
            {
                Height = 7,
                Width = 7,
                Margin = new Thickness(-1, 0, -1, 0),
                Stroke = Brushes.Black,
                Fill = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        /// <summary>
        /// This uses the same points as CreateArrow, but the black fill closes them into a solid
        /// left-pointing triangle.
        /// </summary>
        private static Polyline CreateTriangle()
        {
            var polyline = new Polyline()
            {
                Stroke = Brushes.Black,
                Margin = new Thickness(-1, -1, -1, 0),
                StrokeThickness = 2,
                Fill = Brushes.Black
            };

            var points = new PointCollection();
            Point p1 = new Point(5, 0.770);
            Point p2 = new Point(0, 5);
            Point p3 = new Point(5, 9.230);
            points.Add(p1);
            points.Add(p2);
            points.Add(p3);

            polyline.Points = points;

            return polyline;
        }

        private static object SetStartMarkerSelection(string marker)
        {
            // The Grid's Tag carries the marker name it was built for, which is null when the
            // bound value was not a string.
            var grid = new Grid {Tag = marker };

            var line = CreateLine();
            grid.Children.Add(line);

            // The line is already the first child, so any marker added here draws above it. Names
            // are matched exactly and case-sensitively.
            switch (marker)
            {
                case "Arrow":
                    var arrow = CreateArrow();
                    grid.Children.Add(arrow);
                    break;
                case "Triangle":
                    var triangle = CreateTriangle();
                    grid.Children.Add(triangle);
                    break;
                case "Circle":
                    var circle = CreateCircle();
                    grid.Children.Add(circle);
                    break;
                case "Rectangle":
                    var square = CreateSquare();
                    grid.Children.Add(square);
                    break;
                case "None":
                    break;
            }

            return grid;
        }
    }
}
