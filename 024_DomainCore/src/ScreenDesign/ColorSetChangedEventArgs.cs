using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Provides event data for color set changed event.
    /// </summary>
    public class ColorSetChangedEventArgs  : IEventPayload
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ColorSetChangedEventArgs"/> class.
        /// </summary>
        /// <param name="colorSetName">The name of the color set.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="colorSetName"/> is <see langword="null"/>.</exception>
        public ColorSetChangedEventArgs(string colorSetName)
        {
            // Null is rejected so handlers can always rely on a color set name being present.
            ColorSetName = colorSetName ?? throw new global::System.ArgumentNullException(nameof(colorSetName));
        }

        /// <summary>
        ///     Gets the name of the color set.
        /// </summary>
        public string ColorSetName { get; }
    }
}
