namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Defines the group of buttons shown in a message dialog.
    /// </summary>
    public enum MessageDialogButtonGroup
    {
        /// <summary>
        /// Explicit values keep any stored or mapped numbers stable; add new members at the end.
        /// </summary>
        OK = 0,
        OKCancel = 1,
        YesNo = 2,
        YesNoCancel = 3
    }
}
