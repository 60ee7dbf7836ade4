/*
 * Turns a notification into status-bar text through the default localization provider, keeping
 * only the latest; the string overload wraps the key in a StatusNotificationInfo and takes the
 * same path.
 */
using System;
using Bellero.Core;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Domain.Core.Common;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// Shows the last notification's localized text in the main window's status bar.
    /// </summary>
    public sealed class StatusNotificationService : BindableBase, IStatusNotificationService
    {
        private string _text;

        public string Text
        {
            get => _text;
            private set => SetProperty(ref _text, value);
        }

        public void ShowNotification(StatusNotificationInfo notificationInfo)
        {
            if (notificationInfo == null)
            {
                throw new ArgumentNullException(nameof(notificationInfo));
            }

            // Earlier notifications are not kept: each call overwrites Text with the new localized
            // string.
            Text = ((ILocalizationProvider)LocalizationTextProvider.Default).GetLocalizedString(notificationInfo.MessageKey, notificationInfo.MessageParameters);
        }

        public void ShowNotification(string messageKey)
        {
            ShowNotification(new StatusNotificationInfo(messageKey));
        }
    }
}
