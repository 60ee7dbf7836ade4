using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Provides event data for theme changed event.
    /// </summary>
    public class ThemeChangedEventArgs  : IEventPayload
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ThemeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="theme">The name of the theme.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="theme"/> is <see langword="null"/>.</exception>
        public ThemeChangedEventArgs(string theme)
        {
            // Null is rejected so handlers can always rely on a theme name being present.
            Theme = theme ?? throw new global::System.ArgumentNullException(nameof(theme));
        }

        /// <summary>
        ///     Gets the name of the theme.
        /// </summary>
        public string Theme { get; }
    }
}
