using System;
using System.Collections.Generic;
 
using JaldeMex.BrandIdentity.Windows;
 
using Bellero.Core.Annotations;
using Bellero.Core.TabManagement;
using Bellero.Core.ApplicationServices;
using Bellero.Core.ImportExport;
using Bellero.Core.Localization;
using Domain.Core.ImportExport;
using WPFLocalizeExtension.Engine;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Static helpers that wrap IMessageDialogService for common confirmation and error dialogs.
    /// </summary>
    public static class MessageDialogHelper
    {
        /// <summary>
        /// Gets the converted <see cref="MessageDialogResult"/> to: <br/>
        /// <list type="Dictionary">
        ///     <item>
        ///         <description><see cref="MessageDialogResult.OK"/> ,<see cref="MessageDialogResult.Yes"/> : true </description>
        ///     </item>
        ///     <item>
        ///         <description><see cref="MessageDialogResult.No"/> : false</description>
        ///     </item>
        /// </list>
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        /// <returns>true/false</returns>
        public static bool? GetConvertedMessageDialogResult(MessageDialogResult dialogResult)
        {
            // Cancel, None and Unknown all give null, so callers can tell a dismissed dialog from
            // an explicit No.
            switch (dialogResult)
            {
                case MessageDialogResult.OK:
                case MessageDialogResult.Yes:
                    return true;
                case MessageDialogResult.No:
                    return false;
            }
            return null;
        }

        /// <summary>
        ///     Shows the delete confirmation dialog with the provided localized keys
        /// </summary>
        /// <param name="messageDialogService">The message dialog service.</param>
        /// <param name="titleKey">The title key.</param>
        /// <param name="messageKey">The message key.</param>
        /// <param name="localizationAssembly">The localization assembly.</param>
        /// <returns>An <see cref="OperationContext"/> object containing the result of the delete confirmation</returns>
        public static OperationContext ShowDeleteConfirmationDialog([NotNull] IMessageDialogService messageDialogService,
            string titleKey = "MSG_CONFIRMATION_LABEL", string messageKey = "MSG_DELETE_LABEL", string localizationAssembly = "Bellero.Main.Localization")
        {
            if (messageDialogService == null)
            {
                throw new ArgumentNullException(nameof(messageDialogService));
            }

            string titleValue = LocalizationTextProvider.Default.GetLocalizedText(localizationAssembly, titleKey);
            string messageValue = LocalizationTextProvider.Default.GetLocalizedText(localizationAssembly, messageKey);

            // The text goes in Caption, so GetCaptionValue shows it and GetMessageValue returns
            // Message, which is unset here.
            MessageDialogResult result = messageDialogService.ShowMessageDialog(new MessageDialogInfo
            {
                Caption = messageValue,
                Title = titleValue,
                Image = MessageDialogImage.SafetyWarning,
                DialogButtons = MessageDialogButtonGroup.YesNoCancel,
                DefaultButton = MessageDialogResult.Yes
            });

            // Only Yes allows the delete; No and Cancel both give CanExecute false.
            return new OperationContext { CanExecute = result == MessageDialogResult.Yes };
        }

        public static void ShowErrorMessageDialog([NotNull] IMessageDialogService messageDialogService, string message, MessageDialogImage image)
        {
            if (messageDialogService == null)
            {
                throw new ArgumentNullException(nameof(messageDialogService));
            }
            // The title always comes from the project localization assembly, whatever the caller's
            // context.
            messageDialogService.ShowMessageDialog(new MessageDialogInfo
            {
                Title = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Project.Localization", ProjectLocalizationKeys.ErrorMessage),
                Image = image,
                Message = message,
                DialogButtons = MessageDialogButtonGroup.OK
            });
        }
    }
}
