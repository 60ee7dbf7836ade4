namespace Bellero.Core.Controls
{
    /// <summary>
    /// Event handler for the start/end gradient drag
    /// </summary>
    public delegate void GradientBarDragEventHandler(object sender, GradientBarDragEventArgs e);
}
