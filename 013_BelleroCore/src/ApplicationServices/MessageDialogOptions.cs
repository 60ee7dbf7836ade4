namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Holds the <see cref="MessageDialog" /> options like whether Cancel button to be shown etc..
    /// </summary>
    public class MessageDialogOptions : JaldeMex.BrandIdentity.Windows.DialogOptions
    {
    }
}
