/*
 * Draws a WPF ruler along one axis, with minor and major ticks, labels on major ticks, a shaded
 * band for a selected range and a line at the mouse position. Ruler units map to control
 * coordinates as (OriginPoint + value) × Scale, so OriginPoint shifts the zero mark and Scale
 * zooms. Every property is registered with AffectsRender, so any change reruns OnRender. OnRender
 * draws the band, the ticks and the cursor inside a clip. Tick spacing comes from MinorScale and
 * MajorScale, or from the RangeMaps row for the current Scale when AutoScale is on.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class PixelRuler : Control
    {
        /// <summary>
        /// Default tick steps in ruler units; they are also the steps of the 0.5 to 2.0 row of
        /// RangeMaps.
        /// </summary>
        private const int DefaultMajorScaleStep = 100;
        private const int DefaultMinorScaleStep = 10;
        /// <summary>
        /// Frozen pens are built on first draw and dropped by the brush change callbacks, so a new
        /// brush takes effect on the next render.
        /// </summary>
        private Pen _scalePen;
        private Pen _cursorPen;

        /// <summary>
        /// One row of the auto-scale table: a Scale from MinRange (inclusive) up to MaxRange
        /// (exclusive) uses Minor and Major as tick steps.
        /// </summary>
        private readonly struct RangeMap
        {
            public RangeMap(double minRange, double maxRange, int minor, int major)
            {
                MinRange = minRange;
                MaxRange = maxRange;
                Minor = minor;
                Major = major;
            }

            public double MinRange { get; }
            public double MaxRange { get; }
            public int Minor { get; }
            public int Major { get; }
        }

        /// <summary>
        /// Higher zoom gets smaller steps. Example: Scale 0.3 falls in the second row, giving a
        /// minor tick every 25 units and a major tick every 250.
        /// </summary>
        private static readonly RangeMap[] RangeMaps =
        {
            new RangeMap(0,    0.25, 50, 500),
            new RangeMap(0.25, 0.50, 25, 250),
            new RangeMap(0.50,  2.0, DefaultMinorScaleStep, DefaultMajorScaleStep),
            new RangeMap(2.0,  double.MaxValue, 5, 50)
        };

        public static readonly DependencyProperty AutoScaleProperty =
            System.Windows.DependencyProperty.Register(
                "AutoScale",
                typeof(bool),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty OrientationProperty =
            System.Windows.DependencyProperty.Register(
                "Orientation",
                typeof(Orientation),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Coerced into the range from the current MinorScale to 32767; for example, setting 5
        /// while MinorScale is 10 gives 10.
        /// </summary>
        public static readonly DependencyProperty MajorScaleProperty =
            System.Windows.DependencyProperty.Register(
                "MajorScale",
                typeof(int),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(DefaultMajorScaleStep, FrameworkPropertyMetadataOptions.AffectsRender,
                    null, (d, v) => Coerce((int) d.GetValue(MinorScaleProperty), 32767, (int) v)));

        /// <summary>
        /// Coerced into 1 up to the current MajorScale, so a minor step is at least one unit and
        /// never longer than the major step; setting 0 gives 1.
        /// </summary>
        public static readonly DependencyProperty MinorScaleProperty =
            System.Windows.DependencyProperty.Register(
                "MinorScale",
                typeof(int),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(DefaultMinorScaleStep, FrameworkPropertyMetadataOptions.AffectsRender,
                    null, (d, v) => Coerce(1, (int) d.GetValue(MajorScaleProperty), (int) v)));

        /// <summary>
        /// Given in ruler units and mapped through ScaleToPosition like the ticks.
        /// </summary>
        public static readonly DependencyProperty MousePositionProperty =
            System.Windows.DependencyProperty.Register(
                "MousePosition",
                typeof(double),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// An offset in ruler units added before scaling: with OriginPoint 20 and Scale 0.5, the 0
        /// mark sits about 10 units from the start.
        /// </summary>
        public static readonly DependencyProperty OriginPointProperty =
            System.Windows.DependencyProperty.Register(
                "OriginPoint",
                typeof(double),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ScaleBrushProperty = System.Windows.DependencyProperty.Register(
            "ScaleBrush",
            typeof(Brush),
            typeof(PixelRuler),
            new FrameworkPropertyMetadata(Color.FromArgb(0xff, 0x9f, 0xae, 0xc2).ConvertToBrush(),
                FrameworkPropertyMetadataOptions.AffectsRender, OnScaleBrushChanged)
        );

        public static readonly DependencyProperty CursorBrushProperty = DependencyProperty.Register(
            "CursorBrush",
            typeof(Brush),
            typeof(PixelRuler),
            new FrameworkPropertyMetadata(Brushes.Red,
                FrameworkPropertyMetadataOptions.AffectsRender, OnCursorBrushChanged)
        );

        /// <summary>
        /// Rect.Empty means no band is drawn. Only Left and Right are used on a horizontal ruler,
        /// and only Top and Bottom on a vertical one.
        /// </summary>
        public static readonly DependencyProperty SelectedAreaProperty =
            System.Windows.DependencyProperty.Register(
                "SelectedArea",
                typeof(Rect),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedAreaBrushProperty =
            System.Windows.DependencyProperty.Register(
                "SelectedAreaBrush",
                typeof(Brush),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(Color.FromArgb(0xff, 0xeb, 0xeb, 0xec).ConvertToBrush(),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Clamped to 0 through 10 whenever it is set.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            System.Windows.DependencyProperty.Register(
                "Scale",
                typeof(double),
                typeof(PixelRuler),
                new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender,
                    null, (_, v) => Math.Max(0, Math.Min(10, (double) v))));

        private static int Coerce(int min, int max, int value)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        static PixelRuler()
        {
            // Makes the control look up the default style keyed by its own type, as WPF custom
            // controls do.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PixelRuler),
                new FrameworkPropertyMetadata(typeof(PixelRuler)));
        }

        public bool AutoScale
        {
            get => (bool) GetValue(AutoScaleProperty);
            set => SetValue(AutoScaleProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public int MajorScale
        {
            get => (int) GetValue(MajorScaleProperty);
            set => SetValue(MajorScaleProperty, value);
        }

        public int MinorScale
        {
            get => (int) GetValue(MinorScaleProperty);
            set => SetValue(MinorScaleProperty, value);
        }

        public double MousePosition
        {
            get => (double) GetValue(MousePositionProperty);
            set => SetValue(MousePositionProperty, value);
        }

        public double OriginPoint
        {
            get => (double) GetValue(OriginPointProperty);
            set => SetValue(OriginPointProperty, value);
        }

        public Brush ScaleBrush
        {
            get => (Brush) GetValue(ScaleBrushProperty);
            set => SetValue(ScaleBrushProperty, value);
        }

        public Brush CursorBrush
        {
            get => (Brush) GetValue(CursorBrushProperty);
            set => SetValue(CursorBrushProperty, value);
        }

        public Rect SelectedArea
        {
            get => (Rect) GetValue(SelectedAreaProperty);
            set => SetValue(SelectedAreaProperty, value);
        }

        public Brush SelectedAreaBrush
        {
            get => (Brush) GetValue(SelectedAreaBrushProperty);
            set => SetValue(SelectedAreaBrushProperty, value);
        }

        public double Scale
        {
            get => (double) GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        /// <summary>
        /// Only discards the cached pen; the render that follows rebuilds it with the new brush.
        /// </summary>
        private static void OnScaleBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ruler = (PixelRuler) d;
            ruler._scalePen = null;
        }

        private static void OnCursorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ruler = (PixelRuler) d;
            ruler._cursorPen = null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The clip is snapped like every line. A 300.2 × 24 control gets a clip from (0.5,
            // 0.5) to (301.5, 24.5).
            var clip = new Rect(RenderSize);
            clip = SnapRect(clip);
            drawingContext.PushClip(new RectangleGeometry(clip));

            // Drawn first, so the ticks and cursor appear on top of the band.
            DrawSelectionAreaIndicator(drawingContext);

            int majorScale, minorScale;

            if (AutoScale)
            {
                minorScale = GetAutoZoomScale(false);
                majorScale = GetAutoZoomScale(true);
            }
            else
            {
                minorScale = MinorScale;
                majorScale = MajorScale;
            }

            // Minor ticks are also drawn where a major step falls, and the full-length major tick
            // drawn afterwards covers them.
            DrawScale(drawingContext, minorScale, false);
            DrawScale(drawingContext, majorScale, true);
            DrawScaleCursor(drawingContext);
            drawingContext.Pop();
        }

        /// <summary>
        /// The band covers the selected range along the ruler's axis and the full size of the
        /// control across it.
        /// </summary>
        private void DrawSelectionAreaIndicator(DrawingContext dc)
        {
            if (SelectedArea.IsEmpty)
                return;

            double left, right, top, bottom;

            if (Orientation == Orientation.Horizontal)
            {
                left = ScaleToPosition(SelectedArea.Left);
                right = ScaleToPosition(SelectedArea.Right);
                top = 0;
                bottom = ActualHeight;
            }
            else
            {
                left = 0;
                right = ActualWidth;
                top = ScaleToPosition(SelectedArea.Top);
                bottom = ScaleToPosition(SelectedArea.Bottom);
            }

            var rect = new Rect(new Point(left, top), new Point(right, bottom));
            rect = SnapRect(rect);
            dc.DrawRectangle(SelectedAreaBrush, null, rect);
        }

        /// <summary>
        /// Picks the row whose range contains Scale; a value that matches no row, such as NaN, gets
        /// the last row's steps.
        /// </summary>
        private int GetAutoZoomScale(bool major)
        {
            var scale = Scale;

            foreach (var map in RangeMaps)
            {
                if (map.MinRange <= scale && scale < map.MaxRange)
                {
                    return major ? map.Major : map.Minor;
                }
            }

            var lastRangeMap = RangeMaps[RangeMaps.Length - 1];
            return major ? lastRangeMap.Major : lastRangeMap.Minor;
        }


        /// <summary>
        /// Minor ticks run from three quarters of the cross size to the far edge, and major ticks
        /// cross the whole control and get a label at their start point.
        /// </summary>
        private void DrawScale(DrawingContext dc, int size, bool major)
        {
            if (_scalePen == null)
            {
                _scalePen = new Pen(ScaleBrush, 1);
                _scalePen.Freeze();
            }

            // The visible range in ruler units, truncated to integers.
            var fromPos = (int)PositionToScale(0);
            var toPos = (int)PositionToScale(Orientation == Orientation.Horizontal ? ActualWidth : ActualHeight);

            // Integer division truncates toward zero, and one extra step on each side means partly
            // visible ticks are still drawn; the clip hides whatever falls outside. Example:
            // OriginPoint 20, Scale 0.5 and width 400 give fromPos -20 and toPos 780, so with size
            // 100 the loop runs from -100 to 800.
            var start = fromPos / size * size - size;
            var end = toPos / size * size + size;

            for (var i = start; i <= end; i += size)
            {
                // With the same numbers, i = 100 maps to 60.5, and SnapPoint below turns that into
                // 61.5.
                var point = ScaleToPosition(i);

                Point start1, end1;

                if (Orientation == Orientation.Horizontal)
                {
                    start1 = SnapPoint(new Point(point, major ? 0 : ActualHeight * 3 / 4));
                    end1 = SnapPoint(new Point(point, ActualHeight));
                }
                else
                {
                    start1 = SnapPoint(new Point(major ? 0 : ActualWidth * 3 / 4, point));
                    end1 = SnapPoint(new Point(ActualWidth, point));
                }

                dc.DrawLine(_scalePen, start1, end1);

                if (major)
                {
                    // Labels show the ruler value in invariant culture, so marks before the origin
                    // read as negatives such as -100.
                    DrawScaleText(dc, start1, i.ToString(CultureInfo.InvariantCulture), Orientation == Orientation.Vertical);
                }
            }
        }

        /// <summary>
        /// Horizontal labels start 2 units right of and below the tick's start. For vertical
        /// labels, a -90 degree rotation about the point makes the text read bottom to top. The
        /// translation is applied inside the rotated frame and shifts the text down by its width
        /// plus 2 and right by 2, so the label ends just below the tick.
        /// </summary>
        private void DrawScaleText(DrawingContext dc, Point point, string text, bool rotate)
        {
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var dpi = VisualTreeHelper.GetDpi(this);
            var formattedText =
                new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, FontSize,
                    Foreground, dpi.PixelsPerDip);

            if (!rotate)
            {
                dc.DrawText(formattedText, new Point(point.X + 2, point.Y + 2));
            }
            else
            {
                var transform = new RotateTransform
                {
                    Angle = -90,
                    CenterX = point.X,
                    CenterY = point.Y
                };
                dc.PushTransform(transform);
                var translate = new TranslateTransform
                {
                    X = -(formattedText.Width + 2),
                    Y = 2
                };
                dc.PushTransform(translate);
                dc.DrawText(formattedText, point);
                // Pops the translate and then the rotate, in reverse order of pushing, so later
                // drawing is untransformed.
                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Draws a line across the full thickness of the ruler at MousePosition, using its own
        /// cached pen.
        /// </summary>
        private void DrawScaleCursor(DrawingContext drawingContext)
        {
            if (_cursorPen == null)
            {
                _cursorPen = new Pen(CursorBrush, 1);
                _cursorPen.Freeze();
            }

            if (Orientation == Orientation.Horizontal)
            {
                var point = ScaleToPosition(MousePosition);
                var start = SnapPoint(new Point(point, 0));
                var end = SnapPoint(new Point(point, ActualHeight));
                drawingContext.DrawLine(_cursorPen, start, end);
            }
            else
            {
                var point = ScaleToPosition(MousePosition);
                var start = SnapPoint(new Point(0, point));
                var end = SnapPoint(new Point(ActualWidth, point));
                drawingContext.DrawLine(_cursorPen, start, end);
            }
        }

        /// <summary>
        /// Rounded up and offset by half a unit so 1-unit lines sit inside one unit. Example:
        /// OriginPoint 20, Scale 0.5 and value 100 give ceil(60) + 0.5 = 60.5.
        /// </summary>
        private double ScaleToPosition(double scaleNum)
        {
            var scale = Scale;
            return Math.Ceiling((OriginPoint + scaleNum) * scale) + 0.5;
        }

        /// <summary>
        /// The inverse of ScaleToPosition without rounding: position 400 with OriginPoint 20 and
        /// Scale 0.5 gives 780.
        /// </summary>
        private double PositionToScale(double point)
        {
            return point / Scale - OriginPoint;
        }

        private Rect SnapRect(Rect rect)
        {
            var start = SnapPoint(rect.TopLeft);
            var end = SnapPoint(rect.BottomRight);
            return new Rect(start, end);
        }

        /// <summary>
        /// Each coordinate is rounded up and shifted by half a unit, so 1-unit pens draw sharp
        /// lines instead of spreading over two units. A value already ending in .5 rises to the
        /// next one, so 10.5 becomes 11.5.
        /// </summary>
        private Point SnapPoint(Point point)
        {
            return new Point {X = Math.Ceiling(point.X) + 0.5, Y = Math.Ceiling(point.Y) + 0.5};
        }
    }
}
