using System.Windows;
using System.Windows.Media;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Represents a type that can convert <see cref="object"/> type to <see cref="IBrush"/> application recognizable format.
    /// </summary>
    public interface IBrushValueConverter
    {
        /// <summary>
        /// Converts the supplied object value to a <see cref="Color"/>
        /// </summary>
        /// <param name="colorValue">The supplied object value.</param>
        /// <returns>The supplied value as a <see cref="Color"/>.</returns>
        Color ConvertToColor(object colorValue);

        /// <summary>
        /// Converts the supplied object value to a <see cref="IBrush"/>
        /// </summary>
        /// <param name="brushValue">The supplied object value.</param>
        /// <returns>The supplied value as a <see cref="IBrush"/>.</returns>
        IBrush ConvertToBrush(object brushValue);

        /// <summary>
        /// Converts the supplied <see cref="IBrush"/> to <see cref="StrokePens" />.
        /// </summary>
        /// <param name="brush">The brush.</param>
        /// <param name="thickness">The thickness.</param>
        /// <param name="capStyle">The cap style.</param>
        /// <param name="penLineJoin">The pen line join.</param>
        /// <returns>StrokePens.</returns>
        StrokePens ConvertToStrokePens(IBrush brush, int thickness = 1, int capStyle = CapStyle.Flat, int penLineJoin = 0);

        /// <summary>
        /// Sets the bounding box for the <see cref="IBrush"/>.
        /// </summary>
        /// <param name="brush">The brush.</param>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>IBrush.</returns>
        IBrush SetBoundingBox(IBrush brush, Rect boundingBox);

        /// <summary>
        /// Gets the <see cref="Color"/> from the supplied index from the correct color map.
        /// </summary>
        /// <param name="colorIndex">Index of the color.</param>
        /// <param name="alpha">The alpha.</param>
        /// <returns>Color.</returns>
        Color GetColorFromColorIndex(int colorIndex, byte alpha = 0xFF);

        /// <summary>
        /// Converts the RGB color to the more application specific <see cref="Color"/>
        /// </summary>
        /// <param name="rgb">The RGB.</param>
        /// <param name="alpha">The alpha.</param>
        /// <returns>Color.</returns>
        Color ConvertRgbToColor(int rgb, byte alpha = 0xFF);
    }
}
