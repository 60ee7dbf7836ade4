/*
 * Gathers the application-wide services, namely dialogs, message boxes, progress, settings, about
 * box, status notifications and clipboard, behind one interface, each reached through its own
 * read-only property.
 */
using Bellero.Core.CutCopyPaste;

namespace Bellero.Core.ApplicationServices
{
    public interface IApplicationService
    {
        IDialogService DialogService { get; }

        IMessageDialogService MessageDialogService { get; }

        IProgressService ProgressService { get; }

        IAppSettings AppSettings { get; }

        IAboutBoxService AboutBoxService { get; }

        IStatusNotificationService StatusNotificationService { get; }

        IClipboardService ClipboardService { get; }
    }
}
