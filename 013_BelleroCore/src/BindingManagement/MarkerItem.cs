using System;
using System.Windows.Media;
using Bellero.Core.Annotations;

namespace Bellero.Core.BindingManagement
{
    /// <summary>
    /// Provides the base class for any special binding marker
    /// </summary>
    public abstract class MarkerItem : BindableBase
    {
        /// <summary>
        /// Shown beside the marker on the binding dialog; derived types decide the colour from
        /// their own state.
        /// </summary>
        public abstract Brush MarkerIdentifierBrush { get; }

        protected abstract string GetLocalizationKey(string markerName);

        public string Name { get; set; }

        /// <summary>
        /// Recomputed on every read from the current Name, so setting Name changes the key without
        /// raising a change notification.
        /// </summary>
        public string DisplayNameLocalizationKey => GetLocalizationKey(this.Name);

        /// <summary>
        /// Creates brush from the specified color
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        [NotNull]
        static public Brush CreateBrush([NotNull]string color)
        {
            if (color == null)
            {
                throw new ArgumentNullException(nameof(color));
            }

            // Throws if the text is not a colour BrushConverter understands, for example
            // "#AARRGGBB". Freezing makes the brush read-only and usable from any thread.
            Brush brush = (Brush)new BrushConverter().ConvertFrom(color);
            brush.Freeze();
            return brush;
        }
    }
}
