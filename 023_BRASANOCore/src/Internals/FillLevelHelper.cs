using System;
using System.Windows;

namespace BRASANO.Core.Internals
{
    /// <summary>
    /// The fill level of a closed shape: the part of its box that the fill covers, as a percentage of the width
    /// (from the left, the right or the centre) and of the height (from the bottom, the top or the centre). The
    /// rest of the shape shows the fill level's background.
    /// </summary>
    internal class FillLevelHelper
    {
        private const double Full = 100d;

        private int horizontalFill = 100;
        private int horizontalStartPoint;
        private int verticalFill = 100;
        private int verticalStartPoint;

        private double minX;
        private double maxX;
        private double minY;
        private double maxY;

        /// <summary>
        /// Fills are percentages, kept to 0..100. Horizontal start points: 0 left, 1 right, 2 centre; vertical
        /// start points: 0 bottom, 1 top, 2 centre.
        /// </summary>
        public void SetFillLevel(int horizontalFill, int horizontalStartPoint, int verticalFill, int verticalStartPoint)
        {
            this.horizontalFill = Math.Max(0, Math.Min(100, horizontalFill));
            this.horizontalStartPoint = horizontalStartPoint;
            this.verticalFill = Math.Max(0, Math.Min(100, verticalFill));
            this.verticalStartPoint = verticalStartPoint;
        }

        /// <summary>
        /// The extent of a shape's points, for shapes whose outline does not span their whole box.
        /// </summary>
        public void SetFillPositonMinMax(double dbMinX, double dbMaxX, double dbMinY, double dbMaxY)
        {
            minX = dbMinX;
            maxX = dbMaxX;
            minY = dbMinY;
            maxY = dbMaxY;
        }

        /// <summary>
        /// Min X, max X, min Y and max Y as last set.
        /// </summary>
        public Tuple<double, double, double, double> FillPositonMinMax()
        {
            return Tuple.Create(minX, maxX, minY, maxY);
        }

        /// <summary>
        /// The filled part of the box at <paramref name="x"/>, <paramref name="y"/>; for example 50 % from the
        /// bottom of a 40 by 20 box at 0,0 gives 0,10 40 by 10.
        /// </summary>
        public Rect ClipRect(double x, double y, double width, double height)
        {
            width = Math.Max(0, width);
            height = Math.Max(0, height);
            var filledWidth = width * horizontalFill / Full;
            var filledHeight = height * verticalFill / Full;

            double left;
            switch (horizontalStartPoint)
            {
                case 1:
                    left = x + width - filledWidth;
                    break;
                case 2:
                    left = x + (width - filledWidth) / 2;
                    break;
                default:
                    left = x;
                    break;
            }

            double top;
            switch (verticalStartPoint)
            {
                case 1:
                    top = y;
                    break;
                case 2:
                    top = y + (height - filledHeight) / 2;
                    break;
                default:
                    top = y + height - filledHeight;
                    break;
            }

            return new Rect(left, top, filledWidth, filledHeight);
        }
    }
}
