namespace Bellero.Core.BindingManagement
{
    /// <summary>
    ///     Defines the <see cref="NonbindingActionMarker" /> type
    /// </summary>
    public enum NonbindingActionMarkerType
    {
        /// <summary>
        ///     Signifies marker 'Reset'.
        /// </summary>
        Reset,

        /// <summary>
        ///     Signifies marker 'Constant'.
        /// </summary>
        Constant
    }
}
