/*
 * Draws one horizontal line across the vertical middle of its area using the pens held in
 * StrokePens, back pen first and fore pen second, so the fore line is painted over the back one.
 * Because the property is registered with AffectsRender, assigning a new StrokePens redraws the
 * line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRASANO.Core.Contracts;

namespace Bellero.Core.Controls
{
    public class BorderBrushDecorator : Decorator
    {
        public static readonly DependencyProperty StrokePensProperty =
            DependencyProperty.Register(nameof(StrokePens), typeof(StrokePens), typeof(BorderBrushDecorator), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public StrokePens StrokePens
        {
            get => GetValue(StrokePensProperty) as StrokePens;
            set => SetValue(StrokePensProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (StrokePens == null) return;

            Size renderSize = RenderSize;
            // Example: a render height of 10 puts the line at y = 5, running from x = 0 to the
            // full render width.
            double y = RenderSize.Height / 2.0;

            if (StrokePens.BackPen != null)
                drawingContext.DrawLine(StrokePens.BackPen, new Point(0.0, y), new Point(renderSize.Width, y));

            if (StrokePens.ForePen != null)
                drawingContext.DrawLine(StrokePens.ForePen, new Point(0.0, y), new Point(renderSize.Width, y));
        }
    }
}
