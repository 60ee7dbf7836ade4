namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Holds the result of a shown dialog.
    /// </summary>
    public class DialogContext
    {
        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        public bool? DialogResult { get; set; }
    }
}
