namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Defines the button the user chose in a message dialog.
    /// </summary>
    public enum MessageDialogResult
    {
        /// <summary>
        /// Unknown is zero, so a default or unset result never reads as a choice.
        /// </summary>
        Unknown = 0,
        None = 1,
        OK = 2,
        Yes = 3,
        No = 4,
        Cancel = 5
    }
}
