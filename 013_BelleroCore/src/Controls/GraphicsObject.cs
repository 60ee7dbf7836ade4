namespace Bellero.Core.Controls
{
    /// <summary>
    /// The color of a graphics object's fill, under the property names its property collection
    /// uses: Value is an index into the color set when ColorIndexEnabled is set, else an RGB value.
    /// </summary>
    public class GraphicsObject
    {
        public bool ColorIndexEnabled { get; set; }

        public int Value { get; set; }
    }
}
