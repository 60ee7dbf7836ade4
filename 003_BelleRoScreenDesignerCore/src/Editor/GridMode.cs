namespace BelleRo.ScreenDesigner.Core.Editor
{
    /// <summary>
    /// How the grid is drawn on the screen canvas.
    /// </summary>
    public enum GridMode
    {
        /// <summary>No grid is drawn.</summary>
        None,

        /// <summary>Dotted lines along the grid cells.</summary>
        Line,

        /// <summary>One dot per grid cell.</summary>
        Dot,
    }
}
