namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// How a property row shows a value that is bound to a source.
    /// </summary>
    public enum DataBoundBehavior
    {
        /// <summary>
        /// The row's own editor stays as it is; the binding editor item shows its binding itself.
        /// </summary>
        None,

        /// <summary>
        /// The editor is covered by the binding text box (with IntelliSense) while the value is bound.
        /// </summary>
        OverlayWithIntellisenseWhenDataBound
    }
}
