using System.Windows;
using Bellero.Core.ApplicationServices;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// Shows a message through the system message box, owned by the given window or the main window.
    /// </summary>
    public sealed class MessageDialogService : IMessageDialogService
    {
        public MessageDialogResult ShowMessageDialog(MessageDialogInfo messageDialogInfo, Window owner = null)
        {
            return ShowMessageDialog(messageDialogInfo, null, owner);
        }

        public MessageDialogResult ShowMessageDialog(MessageDialogInfo messageDialogInfo, MessageDialogOptions dialogOptions, Window owner = null)
        {
            // The caption is the first line, and a non-empty message follows after a blank line:
            // caption "Save?" and message "File changed" give "Save?\n\nFile changed".
            var text = messageDialogInfo.GetCaptionValue();
            var message = messageDialogInfo.GetMessageValue();
            if (!string.IsNullOrEmpty(message))
            {
                text += "\n\n" + message;
            }

            // With no owner given, the main window owns the box. If there is no application or no
            // main window, the box is shown without an owner.
            owner ??= Application.Current?.MainWindow;
            var buttons = ToButtons(messageDialogInfo.DialogButtons);
            var image = ToImage(messageDialogInfo.Image);
            var defaultResult = ToResult(messageDialogInfo.DefaultButton);
            var result = owner != null
                ? MessageBox.Show(owner, text, messageDialogInfo.Title, buttons, image, defaultResult)
                : MessageBox.Show(text, messageDialogInfo.Title, buttons, image, defaultResult);
            return FromResult(result);
        }

        /// <summary>
        /// Any group not listed here, OK included, gives a single OK button.
        /// </summary>
        private static MessageBoxButton ToButtons(MessageDialogButtonGroup buttons) => buttons switch
        {
            MessageDialogButtonGroup.OKCancel => MessageBoxButton.OKCancel,
            MessageDialogButtonGroup.YesNo => MessageBoxButton.YesNo,
            MessageDialogButtonGroup.YesNoCancel => MessageBoxButton.YesNoCancel,
            _ => MessageBoxButton.OK
        };

        /// <summary>
        /// Custom has no system icon, so it shows none, like None. Any image not listed shows the
        /// warning icon.
        /// </summary>
        private static MessageBoxImage ToImage(MessageDialogImage image) => image switch
        {
            MessageDialogImage.Information => MessageBoxImage.Information,
            MessageDialogImage.Error => MessageBoxImage.Error,
            MessageDialogImage.Question => MessageBoxImage.Question,
            MessageDialogImage.None or MessageDialogImage.Custom => MessageBoxImage.None,
            _ => MessageBoxImage.Warning
        };

        /// <summary>
        /// A default button not listed here is passed to the message box as None.
        /// </summary>
        private static MessageBoxResult ToResult(MessageDialogResult result) => result switch
        {
            MessageDialogResult.OK => MessageBoxResult.OK,
            MessageDialogResult.Yes => MessageBoxResult.Yes,
            MessageDialogResult.No => MessageBoxResult.No,
            MessageDialogResult.Cancel => MessageBoxResult.Cancel,
            _ => MessageBoxResult.None
        };

        /// <summary>
        /// Any other result, None included, maps to None.
        /// </summary>
        private static MessageDialogResult FromResult(MessageBoxResult result) => result switch
        {
            MessageBoxResult.OK => MessageDialogResult.OK,
            MessageBoxResult.Yes => MessageDialogResult.Yes,
            MessageBoxResult.No => MessageDialogResult.No,
            MessageBoxResult.Cancel => MessageDialogResult.Cancel,
            _ => MessageDialogResult.None
        };
    }
}
