/*
 * Shows a localized, OK-only message dialog about an application limit, with a custom warning
 * glyph as its icon. The message text comes from messageKey in the given localization assembly and
 * is formatted with count in the invariant culture. The title comes from the main localization. A
 * static flag makes calls that arrive while a dialog is being shown return without showing
 * another.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;

namespace Bellero.Core
{
    public static class ApplicationLimitMessageHelper
    {
        private const string WarningIconText = "general_danger_full";
        private const string ForegroundResource = "Status-Alert";
        private const string FontFamilyResource = "IconTypeface";
        /// <summary>
        /// True only while ShowMessageDialog runs, so a nested call made during the dialog returns
        /// at once; the finally block clears it even if showing throws.
        /// </summary>
        private static bool _isDialogVisible;

        public static void ShowApplicationLimitMessageDialog(IMessageDialogService messageService, string messageKey, int count, string assemblyName = "Bellero.Project.Localization")
        {
            if (messageService == null)
            {
                throw new ArgumentNullException(nameof(messageService));
            }

            if (string.IsNullOrEmpty(messageKey))
            {
                throw new ArgumentNullException(nameof(messageKey));
            }

            if (_isDialogVisible)
            {
                return;
            }

            try
            {
                _isDialogVisible = true;
                // The icon is a text glyph, size 33, drawn in the IconTypeface font; foreground
                // and font are dynamic resource references, so they follow the current resource
                // dictionaries.
                var icon = new TextBlock
                {
                    Text = WarningIconText,
                    FontSize = 33,
                };
                icon.SetResourceReference(TextBlock.ForegroundProperty, ForegroundResource);
                icon.SetResourceReference(TextBlock.FontFamilyProperty, FontFamilyResource);
                messageService.ShowMessageDialog(
                    new MessageDialogInfo
                    {
                        Message = string.Format(CultureInfo.InvariantCulture, LocalizationTextProvider.Default.GetLocalizedText(
                                                        assemblyName, messageKey), count),
                        DialogButtons = MessageDialogButtonGroup.OK,
                        Image = MessageDialogImage.Custom,
                        Title = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "APPLICATION_LIMIT")
                    },
                    new MessageDialogOptions { CustomIcon = icon },
                    null);
            }
            finally
            {
                _isDialogVisible = false;
            }
        }
    }
}
