/*
 * Builds the tick-mark path and the value labels for a horizontal, vertical or circular scale.
 * CreateScalePath and CreateScaleLabels both start by filling a CalculateProperty from the control
 * size and the scale settings. That fixes the start position, the span along the scale (pixels for
 * linear types, degrees for circular), the major tick length and the clamped division counts. The
 * tick and label loops then step along the span by scaleWidth / majorDivisions. AddLine and the
 * AddAxis* methods draw ticks and axis lines, using straight MoveTo/LineTo calls or elliptical
 * ArcMoveToD/ArcToD/LineToD calls depending on the type, while labels are formatted, measured and
 * then placed by CalculateLabelPosition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BRASANO.Core.Contracts;

namespace BRASANO.Core.Internals
{
    internal static class ScaleHelper
    {
        #region Private 定数

        private const double TWO = 2d;
        private const int TWOCONST = 2;
        /// <summary>
        /// A full circle in degrees; it caps circular sweeps in GetScaleWidth and the circular
        /// division counts, and marks the full-sweep case in AddAxisCircular.
        /// </summary>
        private const int DEGREE360 = 360;
        private const int THREE = 3;
        /// <summary>
        /// Percentage base: MajorLength and MinorLength are percentages, clamped to 1..100 and
        /// 0..100, then divided by this.
        /// </summary>
        private const double HUNDRED = 100d;

        #endregion Private 定数

        #region Public メソッド

        /// <summary>
        /// Builds the label font from the "Font" attribute; CalculateLabelSize calls this once for
        /// every label it measures.
        /// </summary>
        public static Font CreateLabelFont(PropertyAccessor labelAttribute)
        {
            return Font.Create(labelAttribute["Font"]);
        }

        /// <summary>
        /// Returns a layout with every layout and text property set to zero; CalculateLabelSize
        /// passes it to Font.GetTextSize.
        /// </summary>
        public static TextLayout CreateLabelTextLayout(PropertyAccessor labelAttribute)
        {
            var ret = new TextLayout();
            ret.SetLayoutProperties(0, 0, 0, 0, 0, 0);
            ret.SetTextProperties(0, 0, false, false);
            return ret;
        }

        /// <summary>
        /// Returns majorDivisions + 1 labels at most, one per major tick, with values stepping
        /// linearly from Min to Max; the start or end label is left out when the matching indicator
        /// is hidden. Example: Min 0, Max 100 and 4 divisions give 0, 25, 50, 75 and 100.
        /// </summary>
        public static IEnumerable<ScaleLabel> CreateScaleLabels(int width, int height, int startAngle, int endAngle, IScale scaleAttribute, PropertyAccessor labelAttribute)
        {
            int min = (int)labelAttribute["Min"];
            int max = (int)labelAttribute["Max"];

            List<ScaleLabel> mes = new List<ScaleLabel>();
            var calc = new CalculateProperty();
            CreateCalculateProperty(calc, width, height, startAngle, endAngle, 0, scaleAttribute);
            // Distance between major ticks, in pixels for linear scales or degrees for circular
            // ones.
            double deltaMajorScale = calc.scaleWidth / (double)calc.majorDivisions;
            // Value step per major tick, computed in double so uneven ranges keep their fractions;
            // e.g. 0..10 with 4 divisions steps by 2.5.
            double deltaValue = ((double)max - (double)min) / calc.majorDivisions;
            double value = min;

            // Both end values are measured and the wider width is kept, so every label is placed
            // and aligned within one common text box of that width.
            var maxScaleLabel = new ScaleLabel();
            var minScaleLabel = new ScaleLabel();
            CalculateLabelSize(maxScaleLabel, max, labelAttribute);
            CalculateLabelSize(minScaleLabel, min, labelAttribute);
            if (maxScaleLabel.width < minScaleLabel.width)
            {
                maxScaleLabel.width = minScaleLabel.width;
            }

            int counter = 0;
            for (int i = 0; i <= calc.majorDivisions; i++)
            {
                // Vertical scales count positions from the far end, so Min lands at the bottom;
                // e.g. with 4 divisions and height 200, i = 0 gives counter 4 and position 200.
                counter = (scaleAttribute.Type == (int)ScaleType.ScaleType_Vertical) ? (calc.majorDivisions - i) : i;
                // A hidden start label still advances the value, so the next label shows Min +
                // deltaValue and not Min.
                if (i == 0 && scaleAttribute.HideStartIndicator)
                {
                    value += deltaValue;
                }
                else if (i == calc.majorDivisions && scaleAttribute.HideEndIndicator)
                {
                }
                else
                {
                    var me = new ScaleLabel();
                    CalculateLabelSize(me, value, labelAttribute);
                    double majorPosition = calc.startAngle + (deltaMajorScale * counter);
                    CalculateLabelPosition(me, width, height, calc.majorScaleHeight, majorPosition, maxScaleLabel.width, scaleAttribute.Type, labelAttribute);
                    mes.Add(me);
                    value += deltaValue;
                }
            }
            return mes;
        }

        /// <summary>
        /// Draws majorDivisions segments. Each has a major tick at its start and minorDivisions - 1
        /// minor ticks inside it. After the loop, either the axis or a closing major tick is drawn
        /// at the far end. On vertical scales position 0 is the top, which holds the Max end, so
        /// the start and end indicator flags swap roles there.
        /// </summary>
        public static IPath CreateScalePath(int width, int height, int startAngle, int endAngle, int thickness, IScale scale)
        {
            int axisPositionType = AxisPositionOf(scale);
            int type = scale.Type;
            bool showAxis = scale.ShowAxis;
            bool hideStartIndicator = scale.HideStartIndicator;
            bool hideEndIndicator = scale.HideEndIndicator;

            PathPrimitive path = new PathPrimitive();
            path.SetViewBox(width, height);

            var calc = new CalculateProperty();
            CreateCalculateProperty(calc, width, height, startAngle, endAngle, thickness, scale);

            // Minor tick length is MinorLength percent of the major length; e.g. major 20 with
            // MinorLength 50 gives 10.
            double minorScaleHeight = calc.majorScaleHeight * ForceToRange<double>(scale.MinorLength, 0d, HUNDRED) / HUNDRED;

            double minorPosition = 0d;
            // Offset of the minor ticks inside the major tick band: flush with the start, centred,
            // or flush with the far side. With major 20 and minor 10 the three cases give 0, 5 and
            // 10.
            switch (axisPositionType)
            {
                case (int)AxisPosition.AxisPosition_Top_Left_Out:
                    minorPosition = 0;
                    break;
                case (int)AxisPosition.AxisPosition_Center_Center_Center:
                    minorPosition = (calc.majorScaleHeight - minorScaleHeight) / 2;
                    break;
                case (int)AxisPosition.AxisPosition_Bottom_Right_In:
                    minorPosition = calc.majorScaleHeight - minorScaleHeight;
                    break;
                default:
                    // Any axis position value outside the three known ones ends the call with an
                    // exception.
                    throw new Exception();
            }

            double deltaMajorScale = calc.scaleWidth / (double)calc.majorDivisions;

            double majorPosition = calc.startAngle;
            double majorLength = calc.majorScaleHeight;
            double minorLength = minorScaleHeight;
            for (int i = 0; i < calc.majorDivisions; i++)
            {
                // The first major tick is drawn here only when no axis is shown, because AddAxis
                // draws its own end indicators.
                if (i == 0)
                {
                    // start
                    if ((!showAxis && !hideStartIndicator && type != (int)ScaleType.ScaleType_Vertical) ||
                        (!showAxis && !hideEndIndicator && type == (int)ScaleType.ScaleType_Vertical))
                    {
                        AddLine(path, width, height, calc.startAngle, majorLength, 0, type);
                    }
                }
                else
                {
                    AddLine(path, width, height, majorPosition, majorLength, 0, type);
                }

                // With minorDivisions 1 there are no minor ticks; with 4, three minor ticks sit at
                // 1/4, 2/4 and 3/4 of each major step.
                if (calc.minorDivisions > 1)
                {
                    double deltaMinorScale = deltaMajorScale / calc.minorDivisions;
                    double position = majorPosition + deltaMinorScale;
                    for (int j = 1; j < calc.minorDivisions; j++)
                    {
                        AddLine(path, width, height, position, minorLength, minorPosition, type);
                        position += deltaMinorScale;
                    }
                }

                // When the loop ends, majorPosition has reached the far end of the scale
                // (startAngle + scaleWidth, up to rounding), where the closing tick below is
                // drawn.
                majorPosition += deltaMajorScale;
            }
            if (showAxis)
            {
                AddAxis(path, width, height, thickness, scale, calc);
            }
            else
            {
                // For vertical scales the far end is the bottom, which holds the Min value, so the
                // start indicator flag controls the closing tick there.
                if ((!hideEndIndicator && type != (int)ScaleType.ScaleType_Vertical) ||
                    (!hideStartIndicator && type == (int)ScaleType.ScaleType_Vertical))
                {
                    AddLine(path, width, height, majorPosition, majorLength, 0, type);
                }
            }
            return path;
        }

        public static IPath Path(object foo)
        {
            return new PathPrimitive();
        }

        #endregion Public メソッド

        #region Private enum

        /// <summary>
        /// Compared against the integer axis position returned by AxisPositionOf.
        /// </summary>
        private enum AxisPosition
        {
            AxisPosition_Top_Left_Out = 0,
            AxisPosition_Center_Center_Center = 1,
            AxisPosition_Bottom_Right_In = 2,
        }

        /// <summary>
        /// Compared against the value from LabelAttributeOf; every value other than 1 takes the
        /// outside branches in CalculateLabelPosition.
        /// </summary>
        private enum ScaleLabelPosition
        {
            ScaleLabelPosition_Top_Left_Out = 0,
            ScaleLabelPosition_Bottom_Right_In = 1,
        }

        /// <summary>
        /// Compared against IScale.Type; CreateCalculateProperty, AddAxis and AddLine throw for any
        /// other value.
        /// </summary>
        private enum ScaleType
        {
            ScaleType_Horizontal = 0,
            ScaleType_Vertical = 1,
            ScaleType_Circular = 2,
        }

        #endregion Private enum

        #region Private Class CalculateProperty
        /// <summary>
        /// Per-call geometry shared by the path and label builders. For linear scales startAngle is
        /// 0 and scaleWidth is the length in pixels, while for circular scales both are in degrees.
        /// majorScaleHeight is always the major tick length in pixels.
        /// </summary>
        private class CalculateProperty
        {
            #region Public プロパティ

            public int majorDivisions
            {
                get;
                set;
            }

            public double majorScaleHeight
            {
                get;
                set;
            }

            public int minorDivisions
            {
                get;
                set;
            }

            public int scaleWidth
            {
                get;
                set;
            }

            public int startAngle
            {
                get;
                set;
            }
            #endregion Public プロパティ
        }

        #region Internal Class ScaleLabel
        /// <summary>
        /// Output of CreateScaleLabels: the formatted text, its measured size, and its top-left
        /// position relative to the scale box, which is negative when the label is placed above or
        /// to the left.
        /// </summary>
        internal class ScaleLabel
        {
            #region Public プロパティ

            public int height
            {
                get;
                set;
            }

            public string label { get; set; } = "";

            public int width
            {
                get;
                set;
            }

            public int x
            {
                get;
                set;
            }

            public int y
            {
                get;
                set;
            }

            #endregion Public プロパティ
        }
        #endregion Internal Class ScaleLabel

        #endregion Private Class CalculateProperty

        #region Private Static メソッド

        /// <summary>
        /// Chooses the axis drawing by scale type and throws for an unknown type.
        /// </summary>
        private static void AddAxis(IPath path, int width, int height, int thickness, IScale scale, CalculateProperty calc)
        {
            switch (scale.Type)
            {
                case (int)ScaleType.ScaleType_Horizontal:
                    AddAxisHorizontal(path, thickness, scale, calc);
                    break;

                case (int)ScaleType.ScaleType_Vertical:
                    AddAxisVertical(path, thickness, scale, calc);
                    break;

                case (int)ScaleType.ScaleType_Circular:
                    AddAxisCircular(path, width, height, scale, calc);
                    break;

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Draws the axis as an elliptical arc plus radial end lines, with angles negated before
        /// they reach the path. Insets are multiplied by GetRatio's factors; e.g. on a 200x100 box
        /// an inset of 10 becomes 20 horizontally and 10 vertically, so the inner ellipse keeps the
        /// box's proportions.
        /// </summary>
        private static void AddAxisCircular(IPath path, int width, int height, IScale scale, CalculateProperty calc)
        {
            int axisPositionType = AxisPositionOf(scale);
            bool hideStartIndicator = scale.HideStartIndicator;
            bool hideEndIndicator = scale.HideEndIndicator;

            double ratioX = 0;
            double ratioY = 0;

            GetRatio(out ratioX, out ratioY, width, height);
            // Inside placement: the axis is the inner arc, inset by the tick length. The path
            // starts on the outer ellipse when the start indicator is shown and on the inner
            // ellipse otherwise.
            if (axisPositionType == (int)AxisPosition.AxisPosition_Bottom_Right_In)
            {
                double axisLength = calc.majorScaleHeight;

                // start seg
                if (!hideStartIndicator)
                {
                    path.ArcMoveToD(0, 0, width, height, -calc.startAngle);
                }
                else
                {
                    path.ArcMoveToD(axisLength * ratioX, axisLength * ratioY, width - (axisLength * ratioX * 2), height - (axisLength * ratioY * 2), -calc.startAngle);
                }

                // The inner arc is drawn only while the smaller side exceeds twice the tick
                // length; otherwise the inset ellipse would have zero or negative size, so the
                // path goes to the centre instead.
                if ((((width > height) ? height : width) > calc.majorScaleHeight * 2))
                {
                    path.ArcToD(axisLength * ratioX, axisLength * ratioY, width - (axisLength * ratioX * 2), height - (axisLength * ratioY * 2), -calc.startAngle, -calc.scaleWidth);
                }
                else
                {
                    path.LineToD(width / 2.0, height / 2.0);
                }

                if (!hideEndIndicator)
                {
                    if (!hideStartIndicator)
                    {
                        // At a 360-degree sweep the end angle equals the start angle, so when the
                        // start indicator is shown no end line is added.
                        if (calc.scaleWidth != DEGREE360)
                        {
                            path.LineToD(0, 0, width, height, -calc.startAngle - calc.scaleWidth);
                        }
                    }
                    else
                    {
                        path.LineToD(0, 0, width, height, -calc.startAngle - calc.scaleWidth);
                    }
                }
            }
            else if (axisPositionType == (int)AxisPosition.AxisPosition_Center_Center_Center)
            {
                // Half the tick length, floored, is the inset that centres the axis arc in the
                // tick band; e.g. a tick length of 15 gives 7.
                double centerPosition = Math.Floor(calc.majorScaleHeight / 2);

                // start seg
                if (!hideStartIndicator)
                {
                    path.ArcMoveToD(0, 0, width, height, -calc.startAngle);
                    path.ArcToD(calc.majorScaleHeight * ratioX, calc.majorScaleHeight * ratioY, width - (calc.majorScaleHeight * ratioX * 2), height - (calc.majorScaleHeight * ratioY * 2), -calc.startAngle, 0);
                }

                // axis seg
                path.ArcMoveToD(centerPosition * ratioX, centerPosition * ratioY, width - (centerPosition * ratioX * 2), height - (centerPosition * ratioY * 2), -calc.startAngle);
                path.ArcToD(centerPosition * ratioX, centerPosition * ratioY, width - (centerPosition * ratioX * 2), height - (centerPosition * ratioY * 2), -calc.startAngle, -calc.scaleWidth);

                // end seg
                if (!hideEndIndicator)
                {
                    path.ArcMoveToD(0, 0, width, height, -calc.startAngle - calc.scaleWidth);
                    path.LineToD(calc.majorScaleHeight * ratioX, calc.majorScaleHeight * ratioY, width - (calc.majorScaleHeight * ratioX * 2), height - (calc.majorScaleHeight * ratioY * 2), -calc.startAngle - calc.scaleWidth);
                }
            }
            else
            {
                // start seg
                if (!hideStartIndicator)
                {
                    // Outside placement: the axis is the outer ellipse, and the visible indicators
                    // reach inward by the tick length.
                    path.ArcMoveToD(calc.majorScaleHeight * ratioX, calc.majorScaleHeight * ratioY, width - (calc.majorScaleHeight * ratioX * 2), height - (calc.majorScaleHeight * ratioY * 2), -calc.startAngle);
                }
                else
                {
                    path.ArcMoveToD(0, 0, width, height, -calc.startAngle);
                }

                // axis seg
                path.ArcToD(0, 0, width, height, -calc.startAngle, -calc.scaleWidth);

                // end seg
                if (!hideEndIndicator)
                {
                    path.LineToD(calc.majorScaleHeight * ratioX, calc.majorScaleHeight * ratioY, width - (calc.majorScaleHeight * ratioX * 2), height - (calc.majorScaleHeight * ratioY * 2), -calc.startAngle - calc.scaleWidth);
                }
            }
        }

        /// <summary>
        /// Coordinates run from 0 to scaleWidth along x and from 0 to the tick length along y.
        /// Inside placement puts the axis at y = tick length with the indicators rising to 0.
        /// Outside placement puts it at y = 0 with the indicators going down. Centre placement
        /// draws a full-height bar at each end and the axis at half height.
        /// </summary>
        private static void AddAxisHorizontal(IPath path, int thickness, IScale scale, CalculateProperty calc)
        {
            int axisPositionType = AxisPositionOf(scale);
            bool hideStartIndicator = scale.HideStartIndicator;
            bool hideEndIndicator = scale.HideEndIndicator;

            // The tick length is truncated to whole pixels for all the straight coordinates below.
            int axisPosition = (int)calc.majorScaleHeight;

            if (axisPositionType == (int)AxisPosition.AxisPosition_Bottom_Right_In)
            {
                // start seg
                if (!hideStartIndicator)
                {
                    path.MoveTo(0, 0);
                    path.LineTo(0, axisPosition);
                }
                else
                {
                    path.MoveTo(0, axisPosition);
                }

                // axis seg
                path.LineTo(calc.scaleWidth, axisPosition);

                // end seg
                if (!hideEndIndicator)
                {
                    path.LineTo(calc.scaleWidth, 0);
                }
            }
            else if (axisPositionType == (int)AxisPosition.AxisPosition_Center_Center_Center)
            {
                // start seg
                if (!hideStartIndicator)
                {
                    path.MoveTo(0, 0);
                    path.LineTo(0, (int)calc.majorScaleHeight);
                }

                // axis seg
                path.MoveTo(0, (int)(calc.majorScaleHeight / 2));
                path.LineTo(calc.scaleWidth, (int)(calc.majorScaleHeight / 2));

                // end seg
                if (!hideEndIndicator)
                {
                    path.MoveTo(calc.scaleWidth, 0);
                    path.LineTo(calc.scaleWidth, (int)calc.majorScaleHeight);
                }
            }
            else
            {
                // start seg
                if (!hideStartIndicator)
                {
                    path.MoveTo(0, axisPosition);
                    path.LineTo(0, 0);
                }
                else
                {
                    path.MoveTo(0, 0);
                }

                // axis seg
                path.LineTo(calc.scaleWidth, 0);

                // end seg
                if (!hideEndIndicator)
                {
                    path.LineTo(calc.scaleWidth, axisPosition);
                }
            }
        }

        /// <summary>
        /// Mirrors the horizontal case with x and y swapped; because y = 0 holds the Max end, the
        /// end indicator flag governs the top bar and the start indicator flag the bottom bar.
        /// </summary>
        private static void AddAxisVertical(IPath path, int thickness, IScale scale, CalculateProperty calc)
        {
            int axisPositionType = AxisPositionOf(scale);
            bool hideStartIndicator = scale.HideStartIndicator;
            bool hideEndIndicator = scale.HideEndIndicator;

            int axisPosition = (int)calc.majorScaleHeight;

            if (axisPositionType == (int)AxisPosition.AxisPosition_Bottom_Right_In)
            {
                // start seg
                if (!hideEndIndicator)
                {
                    path.MoveTo(0, 0);
                    path.LineTo(axisPosition, 0);
                }
                else
                {
                    path.MoveTo(axisPosition, 0);
                }

                // axis seg
                path.LineTo(axisPosition, calc.scaleWidth);

                // end seg
                if (!hideStartIndicator)
                {
                    path.LineTo(0, calc.scaleWidth);
                }
            }
            else if (axisPositionType == (int)AxisPosition.AxisPosition_Center_Center_Center)
            {
                // start seg
                if (!hideEndIndicator)
                {
                    path.MoveTo(0, 0);
                    path.LineTo((int)calc.majorScaleHeight, 0);
                }

                // axis seg
                path.MoveTo((int)(calc.majorScaleHeight / 2), 0);
                path.LineTo((int)(calc.majorScaleHeight / 2), calc.scaleWidth);

                // end seg
                if (!hideStartIndicator)
                {
                    path.MoveTo(0, calc.scaleWidth);
                    path.LineTo((int)calc.majorScaleHeight, calc.scaleWidth);
                }
            }
            else
            {
                // start seg
                if (!hideEndIndicator)
                {
                    path.MoveTo(axisPosition, 0);
                    path.LineTo(0, 0);
                }
                else
                {
                    path.MoveTo(0, 0);
                }

                // axis seg
                path.LineTo(0, calc.scaleWidth);

                // end seg
                if (!hideStartIndicator)
                {
                    path.LineTo(axisPosition, calc.scaleWidth);
                }
            }
        }

        /// <summary>
        /// Draws one tick across the scale, from offset to offset + length, at a position along it.
        /// Linear coordinates are truncated to int. A circular tick is a radial segment between two
        /// ellipses inset by offset and offset + length, at the negated angle.
        /// </summary>
        private static void AddLine(IPath path, int width, int height, double position, double length, double offset, int type)
        {
            double ratioX = 0;
            double ratioY = 0;

            switch (type)
            {
                case (int)ScaleType.ScaleType_Horizontal:
                    path.MoveTo((int)position, (int)offset);
                    path.LineTo((int)position, (int)(offset + length));
                    break;

                case (int)ScaleType.ScaleType_Vertical:
                    path.MoveTo((int)offset, (int)position);
                    path.LineTo((int)(offset + length), (int)position);
                    break;

                case (int)ScaleType.ScaleType_Circular:
                    GetRatio(out ratioX, out ratioY, width, height);
                    var xy = offset;
                    path.ArcMoveToD(xy * ratioX, xy * ratioY, width - (xy * ratioX * 2), height - (xy * ratioY * 2), -position);
                    xy = length + offset;
                    path.LineToD(xy * ratioX, xy * ratioY, width - (xy * ratioX * 2), height - (xy * ratioY * 2), -position);
                    break;

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Vertical and horizontal scales each read their own axis position setting; every other
        /// type, including circular, reads the general one.
        /// </summary>
        private static int AxisPositionOf(IScale scale)
        {
            switch ((ScaleType)scale.Type)
            {
                case ScaleType.ScaleType_Vertical:
                    return scale.AxisPositionVtype;
                case ScaleType.ScaleType_Horizontal:
                    return scale.AxisPositionHtype;
                default:
                    return scale.AxisPosition;
            }
        }

        /// <summary>
        /// Sets label.x and label.y as the top-left corner of the text. maxTextWidth is the shared
        /// box width from CreateScaleLabels, and the horizontal alignment is applied within that
        /// box at the end.
        /// </summary>
        private static void CalculateLabelPosition(ScaleLabel label, int width, int height, double majorScaleHeight, double majorPosition, int maxTextWidth, int type, PropertyAccessor labelAttribute)
        {
            var labelPosition = LabelAttributeOf(type, labelAttribute);
            double x = 0;
            double y = 0;
            double halfTextWidth = maxTextWidth / 2.0;
            double halfTextHeight = label.height / 2.0;

            if (type == (int)ScaleType.ScaleType_Circular)
            {
                // Converts degrees to radians; because y grows downward, a positive angle moves
                // the label clockwise from the right-hand side.
                double angle = Math.PI * majorPosition / 180.0;
                double halfWidth = width / 2.0;
                double halfHeight = height / 2.0;

                if (labelPosition == (int)ScaleLabelPosition.ScaleLabelPosition_Bottom_Right_In)
                {
                    double ratioX = 0;
                    double ratioY = 0;
                    GetRatio(out ratioX, out ratioY, width, height);
                    // Inside: the radius is reduced by the tick length plus a 2-pixel gap, and the
                    // text is shifted inward by (1 + cos) of its half size. Example: a 200x200
                    // box, tick 20, half text width 10, angle 0 gives x = 100 + 78 - 10 - 10 =
                    // 158, so the text ends at 178.
                    x = halfWidth + ((halfWidth - ((majorScaleHeight + 2) * ratioX)) * Math.Cos(angle)) - halfTextWidth - (halfTextWidth * Math.Cos(angle));
                    y = halfHeight + ((halfHeight - ((majorScaleHeight + 2) * ratioY)) * Math.Sin(angle)) - halfTextHeight - (halfTextHeight * Math.Sin(angle));
                }
                else
                {
                    // Outside: the text centre sits half a text size plus 2 pixels beyond the
                    // edge; e.g. width 200, half text width 10, angle 0 gives x = 100 + 112 - 10 =
                    // 202.
                    x = halfWidth + ((halfWidth + halfTextWidth + 2) * Math.Cos(angle)) - halfTextWidth;
                    y = halfHeight + ((halfHeight + halfTextHeight + 2) * Math.Sin(angle)) - halfTextHeight;
                }
            }
            else if (type == (int)ScaleType.ScaleType_Vertical)
            {
                if (labelPosition == (int)ScaleLabelPosition.ScaleLabelPosition_Bottom_Right_In)
                {
                    x = width + 2;
                }
                else
                {
                    // Outside on a vertical scale, the whole shared text box sits to the left of
                    // the scale, with a 2-pixel gap.
                    x = 0 - maxTextWidth - 2;
                }
                y = majorPosition - halfTextHeight;
            }
            else
            {
                // On a horizontal scale the shared box is centred on the tick, and the label goes
                // 2 pixels below or above the scale box.
                x = majorPosition - halfTextWidth;
                if (labelPosition == (int)ScaleLabelPosition.ScaleLabelPosition_Bottom_Right_In)
                {
                    y = height + 2;
                }
                else
                {
                    y = 0 - label.height - 2;
                }
            }
            // Alignment codes 2 and 4 shift the text within the shared box; the result is then
            // truncated to int.
            x = TextAlignment((int)labelAttribute["HorizontalAlignment"], x, maxTextWidth, label.width);
            label.x = (int)x;
            label.y = (int)y;
        }

        /// <summary>
        /// Formats the value through NumericPresentation with the label's format and digit counts
        /// as a DInt. TextDecorator then always displays zero, takes zero suppression and grouping
        /// from the attributes, and never masks with asterisks. Finally the text is measured with
        /// the label font. Underline adds 2 pixels of height; shadow adds 3 of height and, unless
        /// the font is italic, 3 of width.
        /// </summary>
        private static void CalculateLabelSize(ScaleLabel label, double value, PropertyAccessor labelAttribute)
        {
            // Initialize
            label.label = value.ToString(CultureInfo.InvariantCulture);
            label.label = NumericPresentation.GetConverter(value, (NumericDisplayFormat)labelAttribute["Format"], (int)labelAttribute["IntegerDigits"], (int)labelAttribute["FloatDigits"], VariableType.VariableType_DInt);
            var decorator = new TextDecorator();
            decorator.SetParam(true, (bool)labelAttribute["ZeroSuppress"], (NumericDisplayFormat)labelAttribute["Format"], (int)labelAttribute["IntegerDigits"], false, (bool)labelAttribute["DigitGrouping"]);
            label.label = decorator.Decorator(label.label);
            var font = CreateLabelFont(labelAttribute);
            var layout = CreateLabelTextLayout(labelAttribute);
            // The size passed in is whatever the label already holds, which is 0 for the labels
            // created in CreateScaleLabels.
            var result = font.GetTextSize(label.label, label.width, label.height, layout, 0);
            label.width = result.Width;
            label.height = result.Height;
            if (font.Underline)
            {
                label.height += 2;
            }
            if (font.Shadow)
            {
                if (!font.Italic)
                {
                    label.width += 3;
                }
                label.height += 3;
            }
        }

        /// <summary>
        /// Fills calc for one scale type and throws for an unknown type. Division counts are
        /// clamped to 1..span in pixels for linear scales and to 1..360 for circular ones, which
        /// keeps later divisions by majorDivisions nonzero while the span is at least 1.
        /// </summary>
        private static void CreateCalculateProperty(CalculateProperty calc, int width, int height, int startAngle, int endAngle, int thickness, IScale scale)
        {
            int majorDivisions = scale.MajorDivisions;
            int minordivisions = scale.MinorDivisions;

            switch (scale.Type)
            {
                case (int)ScaleType.ScaleType_Horizontal:
                    calc.startAngle = 0;
                    calc.scaleWidth = width;
                    calc.majorScaleHeight = height;
                    calc.majorDivisions = ForceToRange(majorDivisions, 1, width);
                    calc.minorDivisions = ForceToRange(minordivisions, 1, width);
                    break;

                case (int)ScaleType.ScaleType_Vertical:
                    calc.startAngle = 0;
                    calc.scaleWidth = height;
                    calc.majorScaleHeight = width;
                    calc.majorDivisions = ForceToRange(majorDivisions, 1, height);
                    calc.minorDivisions = ForceToRange(minordivisions, 1, height);
                    break;

                case (int)ScaleType.ScaleType_Circular:
                    calc.startAngle = startAngle;
                    calc.scaleWidth = GetScaleWidth(startAngle, endAngle);

                    // The major tick length is MajorLength percent of half the smaller side; e.g.
                    // 200x100 with MajorLength 20 gives 50 * 20 / 100 = 10.
                    calc.majorScaleHeight = ((((width > height) ? height : width) / 2.0) * ForceToRange<double>(scale.MajorLength, 1d, HUNDRED)) / HUNDRED;
                    calc.majorDivisions = ForceToRange(majorDivisions, 1, DEGREE360);
                    calc.minorDivisions = ForceToRange(minordivisions, 1, DEGREE360);
                    break;

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Clamps with the default comparer for T, checking the minimum first; a value equal to a
        /// bound returns that bound.
        /// </summary>
        private static T ForceToRange<T>(T source, T min, T max)
        {
            var comparer = Comparer<T>.Default;
            if (comparer.Compare(source, min) <= 0)
            {
                return min;
            }
            if (comparer.Compare(source, max) >= 0)
            {
                return max;
            }
            return source;
        }

        /// <summary>
        /// Puts the ratio of the longer side to the shorter on the longer axis and leaves the other
        /// at 1; e.g. 300x100 gives 3 and 1, and a square gives 1 and 1. Multiplying an inset by
        /// these keeps an inset ellipse the same shape as the box.
        /// </summary>
        private static void GetRatio(out double xRatio, out double yRatio, double width, double height)
        {
            xRatio = 1;
            yRatio = 1;
            if (width > height)
            {
                xRatio = width / height;
            }
            else if (height > width)
            {
                yRatio = height / width;
            }
        }

        /// <summary>
        /// Sweep in degrees from start to end, wrapping once when end is before start; e.g. start
        /// 300 and end 60 give -240 + 360 = 120. Equal angles give 0, and results beyond ±360
        /// become 360.
        /// </summary>
        private static int GetScaleWidth(int startAngle, int endAngle)
        {
            int width = endAngle - startAngle;

            if (endAngle < startAngle)
            {
                width += DEGREE360;
            }
            if ((width > DEGREE360) || (width < -DEGREE360))
            {
                width = DEGREE360;
            }
            return width;
        }

        /// <summary>
        /// Chooses the label position setting by scale type in the same way that AxisPositionOf
        /// chooses the axis setting.
        /// </summary>
        private static int LabelAttributeOf(int type, PropertyAccessor labelAttribute)
        {
            switch ((ScaleType)type)
            {
                case ScaleType.ScaleType_Vertical:
                    return labelAttribute.GetValue<int>("LabelPositionVtype");
                case ScaleType.ScaleType_Horizontal:
                    return labelAttribute.GetValue<int>("LabelPositionHtype");
                default:
                    return labelAttribute.GetValue<int>("LabelPosition");
            }
        }

        /// <summary>
        /// Shifts the left edge within the shared box: 2 right-aligns and 4 centres, while any
        /// other value keeps the text left-aligned. With a box of 40 and text of 30 the shifts are
        /// 10 and 5.
        /// </summary>
        private static double TextAlignment(int alignment, double basePosition, int maxTextWidth, int textWidth)
        {
            double result = basePosition;
            if (alignment == 2)
            {
                result += maxTextWidth - textWidth;
            }
            else if (alignment == 4)
            {
                result += (maxTextWidth / 2.0) - (textWidth / 2.0);
            }
            return result;
        }
        #endregion Private Static メソッド
    }
}
