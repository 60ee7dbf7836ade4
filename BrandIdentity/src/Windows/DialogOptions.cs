namespace JaldeMex.BrandIdentity.Windows
{
    /// <summary>
    /// How a brand dialog window shows itself, beyond its text and buttons.
    /// </summary>
    public class DialogOptions
    {
        /// <summary>
        /// The element shown as the dialog's icon in place of a standard image; null: the standard
        /// image of the message.
        /// </summary>
        public object CustomIcon { get; set; }
    }
}
