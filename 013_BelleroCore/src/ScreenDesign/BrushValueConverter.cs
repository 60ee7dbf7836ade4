/*
 * Turns loosely typed brush and color values from screen designs into WPF brushes, colors and
 * stroke pens. A value that is not already an IBrush or Color is read through PropertyAccessor,
 * and its "Type" picks solid, gradient, hatch-pattern or blink construction. Nested colors are
 * resolved recursively through the same converter, so a brush's color may itself be a brush
 * description. Gradients are built relative to their bounding box, and SetBoundingBox can later
 * rewrite them to absolute coordinates. Pattern brushes are tiled DrawingBrushes whose drawing
 * holds the background first and the foreground second, and ConvertToStrokePens relies on that
 * order to pull separate fore and back pens out of them.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using BRASANO.Core.Contracts;
using BRASANO.Core.Internals;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;



namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// Only color-index lookups use the injected color set service; every other result is computed
    /// from the value passed in.
    /// </summary>
    public class BrushValueConverter : IBrushValueConverter
    {
        private readonly IColorSetService _colorSetService;

        public BrushValueConverter(IColorSetService colorSetService)
        {
            // A null service is rejected here, so GetColorFromColorIndex can call it without
            // further checks.
            _colorSetService = colorSetService ?? throw new ArgumentNullException(nameof(colorSetService));
        }


        /// <summary>
        /// Null becomes BRASANOBrush.EmptyBrush and an existing IBrush is returned unchanged; other
        /// values are parsed as described at ConvertToBrushImpl.
        /// </summary>
        public IBrush ConvertToBrush(object brushValue)
        {
            return ConvertToBrushImpl(brushValue);
        }

        /// <summary>
        /// Null maps to Transparent instead of throwing, and a Color passes through untouched; any
        /// other object is read as a color description with Value, ColorIndexEnabled and
        /// Transparency.
        /// </summary>
        public Color ConvertToColor(object colorValue)
        {
            if (colorValue == null)
            {
                return Colors.Transparent;
            }
            if (colorValue is Color color)
            {
                return color;
            }
            var props = PropertyAccessor.Create(colorValue);
            return ConvertToColor(props);
        }

        /// <summary>
        /// Builds up to two pens for outlining with the brush: a foreground pen and, only when the
        /// fore pattern is dashed, a background pen whose dashes fill the gaps. The defaults give a
        /// 1-unit, flat-capped, miter-joined stroke.
        /// </summary>
        public StrokePens ConvertToStrokePens(IBrush brush, int thickness = 1, int capStyle = 2, int penLineJoin = 0)
        {
            if (brush == null)
            {
                return null;
            }

            // Thickness is clamped to 1..100, so 0 or -3 draws at 1 and 250 draws at 100.
            if (thickness < 1)
            {
                thickness = 1;
            }
            if (thickness > 100)
            {
                thickness = 100;
            }
            // Without a fore brush or dash pattern there is nothing to stroke; a StrokePens with
            // two null pens is returned, while a plain null result is kept for a null brush.
            if (brush.ForeBrush == null || brush.ForePattern == null)
            {
                return new StrokePens(null, null);
            }

            // For a pattern brush the pen takes the foreground color from drawing child 1 instead
            // of the tiled hatch itself; other brushes fall back to ForeBrush as is. MiterLimit 5
            // caps how far sharp miter corners can spike out.
            var forePen = new Pen(GetBrushFromDrawingChild(brush.ForeBrush, 1) ?? brush.ForeBrush, thickness)
            {
                LineJoin = ToLineJoin(penLineJoin),
                DashStyle = brush.ForePattern,
                MiterLimit = 5
            };
            SetPenCap(forePen, capStyle);

            // A solid or missing dash needs no second pen, because the fore pen already covers the
            // whole line.
            if (forePen.DashStyle == null || forePen.DashStyle == DashStyles.Solid)
            {
                return new StrokePens(forePen, null);
            }

            // Child 0 of a pattern drawing is the background geometry, so this pen carries the
            // back color along the gaps left by the fore dashes.
            var backPen = new Pen(GetBrushFromDrawingChild(brush.BackBrush, 0) ?? brush.BackBrush, thickness)
            {
                LineJoin = ToLineJoin(penLineJoin),
                DashStyle = brush.BackPattern,
                MiterLimit = 5
            };
            SetPenCap(backPen, capStyle);

            return new StrokePens(forePen, backPen);
        }



        /// <summary>
        /// Rewrites a gradient ForeBrush in place from relative to absolute coordinates for the
        /// given box and returns the same instance. Non-gradient or null brushes pass through
        /// unchanged. Because the fore brush itself is modified, every holder of this IBrush sees
        /// the new coordinates.
        /// </summary>
        public  IBrush SetBoundingBox(IBrush brush, Rect boundingBox)
        {
            SetBoundingBoxImpl(brush?.ForeBrush, brush?.Source, boundingBox);
            return brush;
        }

        /// <summary>
        /// The index is resolved to an integer RGB through the color set service, then unpacked
        /// exactly as ConvertRgbToColor does.
        /// </summary>
        public Color GetColorFromColorIndex(int colorIndex, byte alpha = 255)
        {
            int rgb = _colorSetService.GetColorValue(colorIndex);
            return ConvertRgbToColor(rgb, alpha);
        }

        /// <summary>
        /// On a little-endian machine the integer is read as 0xRRGGBB: bytes[0] is blue, bytes[1]
        /// green and bytes[2] red. The top byte is ignored in favor of the alpha argument. Example:
        /// 0x00FF8000 gives R=255, G=128, B=0.
        /// </summary>
        public Color ConvertRgbToColor(int rgb, byte alpha = 255)
        {
            byte[] bytes = BitConverter.GetBytes(rgb);
            return Color.FromArgb(alpha, bytes[2], bytes[1], bytes[0]);
        }

        /// <summary>
        /// This is the recursive converter used for top-level values and for every nested color. A
        /// missing "Type" counts as Solid, which is how a bare color description becomes a solid
        /// brush. A type CreateBrush cannot build, or any build that yields null, collapses to
        /// EmptyBrush.
        /// </summary>
        private IBrush ConvertToBrushImpl(object brushValue)
        {
            if (brushValue == null)
            {
                return BRASANOBrush.EmptyBrush;
            }
            if (brushValue is IBrush brush)
            {
                return brush;
            }

            var props = PropertyAccessor.Create(brushValue);
            var brushType = (BrushType)props.GetValueOrDefault("Type", (int)BrushType.Solid);
            var wpfBrush = CreateBrush(brushType, props);
            if (wpfBrush == null)
            {
                return BRASANOBrush.EmptyBrush;
            }

            // The fore and back slots share the same WPF brush. Only the pattern types get real
            // dash styles; all other types get Solid for both, so stroking them uses a single pen.
            switch (brushType)
            {
                case BrushType.Pattern:
                case BrushType.BlinkingPattern:
                    var (forePattern, backPattern) = CreatePatterns(props);
                    return new BRASANOBrush(brushType, wpfBrush, forePattern, wpfBrush, backPattern, brushValue);
                default:
                    return new BRASANOBrush(brushType, wpfBrush, DashStyles.Solid, wpfBrush, DashStyles.Solid, brushValue);
            }
        }




        /// <summary>
        /// Fore and back patterns are both derived from the same "Pattern" integer; a missing value
        /// yields Solid for both.
        /// </summary>
        private static (DashStyle forePattern, DashStyle backPattern) CreatePatterns(PropertyAccessor props)
        {
            int pattern = props.GetValueOrDefault("Pattern", (int)PatternType.Solid);
            return (CreateForePattern(pattern), CreateBackPattern(pattern));
        }

        /// <summary>
        /// Dash lengths are multiples of the pen thickness, as WPF DashStyle defines them. Unknown
        /// pattern values yield null instead of a dash style.
        /// </summary>
        private static DashStyle CreateForePattern(int pattern)
        {
            switch ((PatternType)pattern)
            {
                case PatternType.Horizontal:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 4, 1 },
                        Offset = DashStyleOffset(pattern)
                    };
                case PatternType.Vertical:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 1, 1 },
                        Offset = DashStyleOffset(pattern)
                    };
                case PatternType.Grid:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 4, 1, 1, 1 },
                        Offset = DashStyleOffset(pattern)
                    };
                case PatternType.Waffle:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 4, 1, 1, 1, 1, 1 },
                        Offset = DashStyleOffset(pattern)
                    };
                case PatternType.Solid:
                    return DashStyles.Solid;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each back sequence mirrors the fore one so the back pen draws in the fore pen's gaps.
        /// Horizontal with flat caps: fore {4,1} at offset 2 draws 0..2, leaves a gap at 2..3 and
        /// draws 3..7. Back {1,4} at offset 3 leaves 0..2 empty, draws 2..3 and leaves 3..7 empty,
        /// filling exactly the fore gap.
        /// </summary>
        private static DashStyle CreateBackPattern(int pattern)
        {
            switch ((PatternType)pattern)
            {
                case PatternType.Horizontal:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 1, 4 },
                        Offset = BackDashStyleOffset(pattern)
                    };
                case PatternType.Vertical:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 1, 1 },
                        Offset = BackDashStyleOffset(pattern)
                    };
                case PatternType.Grid:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 1, 4, 1, 1 },
                        Offset = BackDashStyleOffset(pattern)
                    };
                case PatternType.Waffle:
                    return new DashStyle
                    {
                        Dashes = new DoubleCollection { 1, 4, 1, 1, 1, 1 },
                        Offset = BackDashStyleOffset(pattern)
                    };
                case PatternType.Solid:
                    return DashStyles.Solid;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shifting the back dash one unit further than the fore dash is what lines its short dash
        /// up with the fore gap.
        /// </summary>
        private static int BackDashStyleOffset(int pattern)
        {
            return DashStyleOffset(pattern) + 1;
        }

        /// <summary>
        /// Vertical starts at its sequence origin and every other pattern starts two units in, so
        /// fore offsets are 2 or 0 and back offsets are 3 or 1.
        /// </summary>
        private static int DashStyleOffset(int pattern)
        {
            return (PatternType)pattern != PatternType.Vertical ? 2 : 0;
        }


        /// <summary>
        /// Pattern and BlinkingPattern get the same tiled hatch brush here; the difference survives
        /// only in the BrushType handed to BRASANOBrush. Unknown types return null, which the
        /// caller turns into EmptyBrush.
        /// </summary>
        private Brush CreateBrush(BrushType brushType, PropertyAccessor props)
        {
            switch (brushType)
            {
                case BrushType.Solid:
                    return CreateSolidBrush(props);
                case BrushType.LinearGradient:
                    return CreateLinearGradientBrush(props);
                case BrushType.RadialGradient:
                    return CreateRadialGradientBrush(props);
                case BrushType.Pattern:
                case BrushType.BlinkingPattern:
                    return CreatePatternBrush(props);
                case BrushType.Blink:
                    return CreateBlinkBrush(props);
                default:
                    return null;
            }
        }

        private Brush CreateSolidBrush(PropertyAccessor props)
        {
            if (props == null)
            {
                return null;
            }

            // A description without "Type" is a plain color and becomes a SolidColorBrush
            // directly. A typed solid brush instead keeps its color under "Color", which is
            // converted recursively and may itself be any brush description.
            if (props["Type"] == null)
            {
                var color = ConvertToColor(props);
                return new SolidColorBrush(color);
            }
            else
            {
                var foreProps = props["Color"];
                var result = ConvertToBrushImpl(foreProps);
                return result?.ForeBrush;
            }
        }

        /// <summary>
        /// A missing "Value" means transparent, whatever the other keys say. With ColorIndexEnabled
        /// the value is an index into the color set; otherwise it is a packed RGB integer.
        /// </summary>
        private Color ConvertToColor(PropertyAccessor props)
        {
            int? value = props.GetValueOrNull<int>("Value");
            if (value == null)
            {
                return Colors.Transparent;
            }


            bool isColorIndex = props.GetValueOrDefault("ColorIndexEnabled", false);
            byte alpha = GetAlpha(props);
            if (isColorIndex)
            {
                return GetColorFromColorIndex(value.Value, alpha);
            }
            else
            {
                return ConvertRgbToColor(value.Value, alpha);
            }
        }

        /// <summary>
        /// Transparency is a percentage: 0 gives alpha 255, 50 gives 127 (127.5 truncated by the
        /// cast), and 100 gives 0.
        /// </summary>
        private static byte GetAlpha(PropertyAccessor props)
        {
            int transaparency = props.GetValueOrDefault("Transparency", 0);
            return (byte)((100 - transaparency) / 100.0 * 255);
        }

        /// <summary>
        /// Angle picks one of eight directions from AnglePointMap. The table points are percentages
        /// of the box and are divided by 100 into the 0..1 range RelativeToBoundingBox expects.
        /// Example: 90 degrees runs from (0.5, 1) to (0.5, 0), bottom to top.
        /// </summary>
        private Brush CreateLinearGradientBrush(PropertyAccessor props)
        {
            if (props == null)
            {
                return null;
            }

            double angle = props.GetValueOrDefault("Angle", 0.0);
            var startAndEnd = AnglePointMap.GetStartAndEndPoint(angle);
            var stops = CreateGradientStops(props);
            var brush = new LinearGradientBrush(stops)
            {
                StartPoint = new System.Windows.Point(startAndEnd.StartPoint.X / 100, startAndEnd.StartPoint.Y / 100),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                EndPoint = new System.Windows.Point(startAndEnd.EndPoint.X / 100, startAndEnd.EndPoint.Y / 100),
            };

            return brush;
        }

        /// <summary>
        /// Center and gradient origin coincide, so the gradient is symmetric around the given
        /// center. The radius is the relative distance from the center to the far corner: with
        /// center (0.25, 0.75) the end is (1, 0) and the radius is about 1.06 on both axes.
        /// </summary>
        private Brush CreateRadialGradientBrush(PropertyAccessor props)
        {
            if (props == null)
            {
                return null;
            }

            var radialPoints = GetRadialStartAndEndPoint(props);
            var stops = CreateGradientStops(props);
            var center = radialPoints.StartPoint;
            var brush = new RadialGradientBrush(stops)
            {
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                Center = center,
                GradientOrigin = center
            };
            double radius = Math.Sqrt(Math.Pow(radialPoints.EndPoint.X - radialPoints.StartPoint.X, 2) + Math.Pow(radialPoints.EndPoint.Y - radialPoints.StartPoint.Y, 2));
            brush.RadiusX = brush.RadiusY = radius;
            return brush;
        }

        /// <summary>
        /// Only linear and radial gradients depend on the box; other brush kinds are left as they
        /// are.
        /// </summary>
        private static void SetBoundingBoxImpl(Brush brush, object source, Rect boundingBox)
        {
            if (brush == null)
            {
                return;
            }
            if (brush is LinearGradientBrush lBrush)
            {
                SetLinearGradientBrushBoundingBox(lBrush, source, boundingBox);
            }
            else if (brush is RadialGradientBrush rBrush)
            {
                SetRadialGradientBrushBoundingBox(rBrush, source, boundingBox);
            }
        }

        /// <summary>
        /// The angle is re-read from the brush source rather than from the brush, and defaults to 0
        /// when the source is not an IPropertyCollection. Percent points are scaled into the box
        /// and shifted by its top-left corner. Example: angle 90 with box (10, 20, 200, 100) gives
        /// start (110, 120) and end (110, 20).
        /// </summary>
        private static void SetLinearGradientBrushBoundingBox(LinearGradientBrush brush, object source, Rect boundingBox)
        {
            double angle = 0;
            if (source is IPropertyCollection propertyCollection)
            {
                angle = propertyCollection.GetValueOrDefault<double>("Angle");
            }
            brush.MappingMode = BrushMappingMode.Absolute;
            var endPoints = AnglePointMap.GetStartAndEndPoint(angle);
            brush.MappingMode = BrushMappingMode.Absolute;
            double startPointX = boundingBox.Left + boundingBox.Width * endPoints.StartPoint.X / 100;
            double startPointY = boundingBox.Top + boundingBox.Height * endPoints.StartPoint.Y / 100;
            double endPointX = boundingBox.Left + boundingBox.Width * endPoints.EndPoint.X / 100;
            double endPointY = boundingBox.Top + boundingBox.Height * endPoints.EndPoint.Y / 100;
            brush.StartPoint = new System.Windows.Point(startPointX, startPointY);
            brush.EndPoint = new System.Windows.Point(endPointX, endPointY);
        }

        /// <summary>
        /// A null source leaves the brush in its relative mapping. Otherwise the relative center
        /// and corner are scaled by the box size and the center is shifted by the box origin. One
        /// radius, taken from the scaled distance, is used for both axes, so the result is a circle
        /// even when the box is not square.
        /// </summary>
        private static void SetRadialGradientBrushBoundingBox(RadialGradientBrush brush, object source, Rect boundingBox)
        {
            if (source == null)
            {
                return;
            }

            var radialPoints = GetRadialStartAndEndPoint(PropertyAccessor.Create(source));
            double startPointX = radialPoints.StartPoint.X * boundingBox.Width;
            double startPointY = radialPoints.StartPoint.Y * boundingBox.Height;
            double endPointX = radialPoints.EndPoint.X * boundingBox.Width;
            double endPointY = radialPoints.EndPoint.Y * boundingBox.Height;
            var center = new System.Windows.Point(boundingBox.Left + startPointX, boundingBox.Top + startPointY);
            double radius = Math.Sqrt(Math.Pow(endPointX - startPointX, 2) + Math.Pow(endPointY - startPointY, 2));

            brush.MappingMode = BrushMappingMode.Absolute;
            brush.Center = center;
            brush.GradientOrigin = center;
            brush.RadiusX = brush.RadiusY = radius;
        }

        /// <summary>
        /// Center values are percentages. On each axis the end point is the opposite side: a value
        /// of 50 or less pairs with 100, a larger value with 0. Both returned points are fractions
        /// of the box. Only when both centers are negative is a zero pair returned, which gives
        /// radius 0.
        /// </summary>
        private static PointPair GetRadialStartAndEndPoint(PropertyAccessor props)
        {
            double x = props.GetValueOrDefault("HorizontalCenter", 0.0);
            double y = props.GetValueOrDefault("VerticalCenter", 0.0);
            if (x < 0 && y < 0)
            {
                return new PointPair(0, 0, 0, 0);
            }

            double endx = x <= 50 ? 100 : 0;
            double endy = y <= 50 ? 100 : 0;
            return new PointPair(x / 100, y / 100, endx / 100, endy / 100);
        }

        /// <summary>
        /// A missing or non-enumerable "ColorStops" gives an empty collection rather than null, so
        /// the gradient brushes can still be constructed.
        /// </summary>
        private GradientStopCollection CreateGradientStops(PropertyAccessor props)
        {
            if (props["ColorStops"] is IEnumerable stopsObj)
            {
                return new GradientStopCollection(stopsObj.OfType<object>().Select(this.CreateGradientStop));
            }
            return new GradientStopCollection();
        }

        /// <summary>
        /// Offset is stored in hundredths of a percent: 5000 becomes 0.5 and 10000 becomes 1.0. The
        /// color is converted like any brush value, and anything that is not a solid color,
        /// including a missing one, falls back to white.
        /// </summary>
        private GradientStop CreateGradientStop(object value)
        {
            var props = PropertyAccessor.Create(value);
            int offset = props.GetValueOrDefault("Offset", 0);
            var colorObj = props["Color"];
            var brush = ConvertToBrushImpl(colorObj)?.ForeBrush as SolidColorBrush;
            return new GradientStop(brush?.Color ?? Colors.White, offset / 100.0 / 100.0);
        }

        /// <summary>
        /// Only "Color1" is read: its converted fore brush is returned as is, and no other color of
        /// the blink is used here.
        /// </summary>
        private Brush CreateBlinkBrush(PropertyAccessor props)
        {
            var foreColor = props["Color1"];
            var result = ConvertToBrushImpl(foreColor);
            return result?.ForeBrush;
        }

        /// <summary>
        /// A negative or missing "Pattern", or a fore or back color that cannot be resolved,
        /// returns null, which ConvertToBrushImpl turns into EmptyBrush.
        /// </summary>
        private Brush CreatePatternBrush(PropertyAccessor props)
        {
            if (props == null)
            {
                return null;
            }

            int pattern = props.GetValueOrDefault("Pattern", -1);
            if (pattern < 0)
            {
                return null;
            }

            var foreColor = props["ForeColor"];
            var backColor = props["BackColor"];
            var foreBrush = ConvertToBrushImpl(foreColor)?.ForeBrush;
            var backBrush = ConvertToBrushImpl(backColor)?.ForeBrush;
            if (foreBrush == null || backBrush == null)
            {
                return null;
            }

            // The tile size and the hatch geometry are both chosen by the same value, read as a
            // HatchStyle.
            var size = GetFillPatternSize(pattern);
            var geometry = HatchStyleGeometries.GetGeometry(pattern);
            var brush = new DrawingBrush();

            double width = size.Width;
            double height = size.Height;
            // The background is the whole tile minus every foreground piece, so the two colors
            // never overlap.
            var backRect = new RectangleGeometry(new Rect(0, 0, width, height));
            var back = new PathGeometry();
            back.AddGeometry(backRect);
            foreach (var child in geometry.Children)
            {
                back = Geometry.Combine(back, child, GeometryCombineMode.Exclude, null);
            }
            var backGeometry = new GeometryDrawing(backBrush, null, back);
            var foreGeometry = new GeometryDrawing(foreBrush, null, geometry);
            var drawingGroup = new DrawingGroup();
            // Aliased edges keep the one-unit cells crisp instead of blending neighboring colors
            // at their borders.
            drawingGroup.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            // Back must be child 0 and fore child 1, because GetBrushFromDrawingChild reads them
            // by these indices when building stroke pens.
            drawingGroup.Children.Add(backGeometry);
            drawingGroup.Children.Add(foreGeometry);
            brush.Drawing = drawingGroup;
            // No stretch, plus an absolute viewport of exactly the tile size, repeats the hatch
            // every width by height units regardless of the size of the filled area.
            brush.Stretch = Stretch.None;
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.Viewport = new Rect(0, 0, width, height);
            brush.TileMode = TileMode.Tile;

            return brush;
        }

        /// <summary>
        /// These are the tile edge lengths for each hatch and must match the extent of the
        /// rectangles in HatchStyleGeometries. Styles not listed, Percent80 included, get an empty
        /// Size.
        /// </summary>
        private static Size GetFillPatternSize(int pattern)
        {
            switch ((HatchStyle)pattern)
            {
                case HatchStyle.Horizontal:
                case HatchStyle.Vertical:
                case HatchStyle.DiagonalCross:
                case HatchStyle.Percent20:
                    return new Size(4, 4);
                case HatchStyle.UpwardDiagonal:
                    return new Size(2, 2);
                case HatchStyle.DottedGrid:
                case HatchStyle.DottedDiamond:
                case HatchStyle.Percent50:
                    return new Size(8, 8);
                case HatchStyle.Solid:
                    return new Size(1, 1);
                default:
                    return new Size();
            }
        }

        /// <summary>
        /// Returns the brush of the GeometryDrawing at childIndex when brush is a DrawingBrush over
        /// a DrawingGroup, as pattern brushes are. Any other shape returns null, so the caller uses
        /// the brush itself.
        /// </summary>
        private static Brush GetBrushFromDrawingChild(Brush brush, int childIndex)
        {
            if (brush is DrawingBrush brushRef && 
                brushRef.Drawing is DrawingGroup drawingGroup &&
                drawingGroup.Children.Count > childIndex &&
                drawingGroup.Children[childIndex] is GeometryDrawing geometryDrawing)
            {
                return geometryDrawing.Brush;
            }

            return null;
        }


        /// <summary>
        /// Accepts 0..2 (Miter, Bevel, Round); anything outside that range falls back to Miter.
        /// </summary>
        private static PenLineJoin ToLineJoin(int penLineJoin)
        {
            if ((int)penLineJoin < (int)PenLineJoin.Miter ||
                (int)penLineJoin > (int)PenLineJoin.Round)
            {
                return PenLineJoin.Miter;
            }
            return (PenLineJoin)penLineJoin;
        }

        /// <summary>
        /// 0 is square, 1 round and 2 flat, applied to both ends and to every dash; any other value
        /// leaves the pen's caps unchanged.
        /// </summary>
        private static void SetPenCap(Pen pen, int cap)
        {
            switch (cap)
            {
                case 0:
                    pen.StartLineCap = PenLineCap.Square;
                    pen.EndLineCap = PenLineCap.Square;
                    pen.DashCap = PenLineCap.Square;
                    break;
                case 1:
                    pen.StartLineCap = PenLineCap.Round;
                    pen.EndLineCap = PenLineCap.Round;
                    pen.DashCap = PenLineCap.Round;
                    break;
                case 2:
                    pen.StartLineCap = PenLineCap.Flat;
                    pen.EndLineCap = PenLineCap.Flat;
                    pen.DashCap = PenLineCap.Flat;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds the hatch foreground shapes once, on the first GetGeometry call, and hands the
        /// same frozen groups to every pattern brush. Coordinates are in tile units, matching
        /// GetFillPatternSize.
        /// </summary>
        private static class HatchStyleGeometries
        {
            private static IDictionary<int, GeometryGroup> _hatchStyles;

            public static GeometryGroup GetGeometry(int pattern)
            {
                if (_hatchStyles == null)
                {
                    _hatchStyles = CreateHatchStyles();
                }
                if (_hatchStyles.TryGetValue(pattern, out GeometryGroup styles))
                {
                    return styles;
                }

                // Pattern values with no registered group return null.
                return null;
            }

            /// <summary>
            /// Each group lists the foreground cells of one tile, and Freeze makes them read-only
            /// so they can be shared. Percent80 is registered with no children, leaving its whole
            /// tile to the back color.
            /// </summary>
            private static Dictionary<int, GeometryGroup> CreateHatchStyles()
            {
                var hatchStyles = new Dictionary<int, GeometryGroup>();

                // Horizontal
                var horizontal = new GeometryGroup();
                horizontal.Children.Add(GetRectangleGeometry(1, 0, 3, 1));
                horizontal.Children.Add(GetRectangleGeometry(0, 1, 4, 1));
                horizontal.Children.Add(GetRectangleGeometry(0, 2, 2, 1));
                horizontal.Children.Add(GetRectangleGeometry(3, 2, 1, 1));
                horizontal.Children.Add(GetRectangleGeometry(0, 3, 4, 1));
                horizontal.Freeze();
                hatchStyles.Add((int)HatchStyle.Horizontal, horizontal);

                // DiagonalUp
                var diagonalUp = new GeometryGroup();
                diagonalUp.Children.Add(GetRectangleGeometry(0, 0, 1, 1));
                diagonalUp.Children.Add(GetRectangleGeometry(1, 1, 1, 1));
                diagonalUp.Freeze();
                hatchStyles.Add((int)HatchStyle.UpwardDiagonal, diagonalUp);

                // Vertical
                var vertical = new GeometryGroup();
                vertical.Children.Add(GetRectangleGeometry(0, 0, 1, 4));
                vertical.Children.Add(GetRectangleGeometry(2, 0, 1, 4));
                vertical.Freeze();
                hatchStyles.Add((int)HatchStyle.Vertical, vertical);

                // DiagonalCross
                var diagonalCross = new GeometryGroup();
                diagonalCross.Children.Add(GetRectangleGeometry(0, 1, 4, 1));
                diagonalCross.Children.Add(GetRectangleGeometry(0, 3, 4, 1));
                diagonalCross.Freeze();
                hatchStyles.Add((int)HatchStyle.DiagonalCross, diagonalCross);

                // DottedGrid
                var dottedGrid = new GeometryGroup();
                dottedGrid.Children.Add(GetRectangleGeometry(0, 0, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(4, 0, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(1, 1, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(5, 1, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(2, 2, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(6, 2, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(3, 3, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(7, 3, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(0, 4, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(4, 4, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(1, 5, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(5, 5, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(2, 6, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(6, 6, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(3, 7, 1, 1));
                dottedGrid.Children.Add(GetRectangleGeometry(7, 7, 1, 1));
                dottedGrid.Freeze();
                hatchStyles.Add((int)HatchStyle.DottedGrid, dottedGrid);

                // DottedDiamond
                var dottedDiamond = new GeometryGroup();
                dottedDiamond.Children.Add(GetRectangleGeometry(1, 0, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(5, 0, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(0, 1, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(4, 1, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(3, 2, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(7, 2, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(2, 3, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(6, 3, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(1, 4, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(5, 4, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(0, 5, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(4, 5, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(3, 6, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(7, 6, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(2, 7, 1, 1));
                dottedDiamond.Children.Add(GetRectangleGeometry(6, 7, 1, 1));
                dottedDiamond.Freeze();
                hatchStyles.Add((int)HatchStyle.DottedDiamond, dottedDiamond);

                // Percent20
                var percent20 = new GeometryGroup();
                percent20.Children.Add(GetRectangleGeometry(0, 0, 2, 2));
                percent20.Children.Add(GetRectangleGeometry(2, 2, 2, 2));

                hatchStyles.Add((int)HatchStyle.Percent20, percent20);
                percent20.Freeze();

                // Percent50
                var percent50 = new GeometryGroup();
                percent50.Children.Add(GetRectangleGeometry(0, 0, 4, 4));
                percent50.Children.Add(GetRectangleGeometry(4, 4, 4, 4));
                hatchStyles.Add((int)HatchStyle.Percent50, percent50);
                percent50.Freeze();

                // Percent80
                var percent80 = new GeometryGroup();
                hatchStyles.Add((int)HatchStyle.Percent80, percent80);
                percent80.Freeze();

                // Solid
                var solid = new GeometryGroup();
                solid.Children.Add(GetRectangleGeometry(0, 0, 1, 1));
                solid.Freeze();
                hatchStyles.Add((int)HatchStyle.Solid, solid);

                return hatchStyles;
            }

            /// <summary>
            /// Every cell is frozen on its own before it is added to a group.
            /// </summary>
            private static RectangleGeometry GetRectangleGeometry(double x, double y, double width, double height)
            {
                var geometry = new RectangleGeometry(new Rect(x, y, width, height));
                geometry.Freeze();
                return geometry;
            }
        }

        /// <summary>
        /// Maps an angle to start and end points in percent of the box, one entry for every 45
        /// degrees.
        /// </summary>
        private static class AnglePointMap
        {
            private static readonly Dictionary<int, PointPair> Table = new Dictionary<int, PointPair>
            {
                { 0, new PointPair(100, 50, 0, 50) },
                { 45, new PointPair(100, 100, 0, 0) },
                { 90, new PointPair(50, 100, 50, 0) },
                { 135, new PointPair(0, 100, 100, 0) },
                { 180, new PointPair(0, 50, 100, 50) },
                { 225, new PointPair(0, 0, 100, 100) },
                { 270, new PointPair(50, 0, 50, 100) },
                { 315, new PointPair(100, 0, 0, 100) },
                { 360, new PointPair(0, 0, 0, 0) },
            };

            /// <summary>
            /// The normalized angle is rounded to the nearest multiple of 45 with Math.Round's
            /// default to-even rule. For example, 100 becomes key 2, which is 90 degrees; 22.5
            /// gives 0.5 and rounds to 0; 67.5 gives 1.5 and rounds to 2. A result of 360 is folded
            /// to 0, so the 360 entry is never looked up here.
            /// </summary>
            public static PointPair GetStartAndEndPoint(double angle)
            {
                int key = (int)Math.Round(DesignerExtensions.To360Angle(angle) / 45.0);
                if (key * 45 == 360)
                {
                    key = 0;
                }
                else
                {
                    key = key * 45;
                }
                return Table[key];
            }
        }

        /// <summary>
        /// Holds a start and an end point whose units depend on the caller: percentages in
        /// AnglePointMap and 0..1 fractions from GetRadialStartAndEndPoint.
        /// </summary>
        private readonly struct PointPair
        {
            public System.Windows.Point StartPoint { get; }
            public System.Windows.Point EndPoint { get; }

            public PointPair(double x1, double y1, double x2, double y2)
            {
                StartPoint = new System.Windows.Point(x1, y1);
                EndPoint = new System.Windows.Point(x2, y2);
            }
        }
    }
}
