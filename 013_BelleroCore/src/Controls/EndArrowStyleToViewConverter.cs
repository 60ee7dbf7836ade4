/*
 * Builds a preview of a line's end marker from a marker name. EndStartMarkerSelection puts a
 * 25-unit horizontal line into a new Grid and layers at most one marker shape over it. Every shape
 * is right-aligned so the marker sits at the line's end. Each factory method creates new elements
 * on every call, so every returned Grid has its own children. Null, "None" and unknown names give
 * the line alone, and converting back throws.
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
    public class EndArrowStyleToViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return EndStartMarkerSelection(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The three points form an open chevron whose tip, at (23, 5), lies on the line's y of 5.
        /// The transparent fill keeps the chevron hollow.
        /// </summary>
        private static Polyline CreateArrow()
        {
            var polyline = new Polyline()
            {
                Margin = new Thickness(-1, -1, -1, 0),
                Stroke = Brushes.Black,
                StrokeThickness = 2,
                Fill = Brushes.Transparent
            };
            var points = new PointCollection();
            Point p1 = new Point(18, 0.770);
            Point p2 = new Point(23, 5);
            Point p3 = new Point(18, 9.23);
            points.Add(p1);
            points.Add(p2);
            points.Add(p3);
           
            polyline.Points = points;
            polyline.HorizontalAlignment = HorizontalAlignment.Right;

            return polyline;
        }

        /// <summary>
        /// This is a filled 7×7 dot anchored at the top right of the Grid, so it overlaps the
        /// line's end.
        /// </summary>
        private static Ellipse CreateCircle()
        {
            return new Ellipse()
            {
                Height = 7,
                Width = 7,
                Fill = Brushes.Black,
                Stroke = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        /// <summary>
        /// The line runs from x 0 to x 25 at y 5, the same y as the arrow and triangle tips, so the
        /// markers meet it at its end.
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
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        /// <summary>
        /// The 7×7 square is used for the "Rectangle" name and is placed like the circle, at the
        /// top right.
        /// </summary>
        private static Rectangle CreateSquare()
        {
            return new Rectangle()
            {
                Height = 7,
                Width = 7,
                Margin = new Thickness(-1, 0, -1, 0),
                Stroke = Brushes.Black,
                Fill = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        /// <summary>
        /// This uses the same points as CreateArrow, but the black fill closes the chevron into a
        /// solid triangle.
        /// </summary>
        private static Polyline CreateTriangle()
        {
            var polyline = new Polyline()
            {
                Margin = new Thickness(-1, -1, -1, 0),
                Stroke = Brushes.Black,
                StrokeThickness = 2,
                Fill = Brushes.Black
            };
            var points = new PointCollection();
            Point p1 = new Point(18, 0.770);
            Point p2 = new Point(23, 5);
            Point p3 = new Point(18, 9.23);
            points.Add(p1);
            points.Add(p2);
            points.Add(p3);

            polyline.Points = points;
            polyline.HorizontalAlignment = HorizontalAlignment.Right;

            return polyline;
        }

        /// <summary>
        /// The line is added first. A Grid draws later children above earlier ones, so the marker
        /// renders on top of the line.
        /// </summary>
        private static object EndStartMarkerSelection(string marker)
        {
            var grid = new Grid();
          
            var line = CreateLine();
            grid.Children.Add(line);

            // Names are matched exactly and case-sensitively. Any name not listed leaves the Grid
            // holding only the line.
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
