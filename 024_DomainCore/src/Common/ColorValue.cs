namespace Domain.Core.Common
{
    /// <summary>
    /// Represents a color value.
    /// </summary>
    public class ColorValue
    {
        /// <summary>
        /// Gets or sets a value indicating whether colorId is used or not.
        /// </summary>
        public bool IsColorIdUsed { get; set; }

        /// <summary>
        /// Gets or sets the color value.
        /// </summary>
        public object Value { get; set; }
    }
}
