using Bellero.Core.ApplicationServices;
using Bellero.Core.CutCopyPaste;
using Bellero.UI.Shared.Common;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// The shell services together, as the UI container holds them.
    /// </summary>
    public sealed class ApplicationService : IApplicationService
    {
        private readonly IUIServiceProvider _uiServiceProvider;

        public ApplicationService(IUIServiceProvider uiServiceProvider)
        {
            _uiServiceProvider = uiServiceProvider;
        }

        public IDialogService DialogService => _uiServiceProvider.Resolve<IDialogService>();

        public IMessageDialogService MessageDialogService => _uiServiceProvider.Resolve<IMessageDialogService>();

        public IProgressService ProgressService => _uiServiceProvider.Resolve<IProgressService>();

        public IAppSettings AppSettings => _uiServiceProvider.Resolve<IAppSettings>();

        public IAboutBoxService AboutBoxService => _uiServiceProvider.Resolve<IAboutBoxService>();

        public IStatusNotificationService StatusNotificationService => _uiServiceProvider.Resolve<IStatusNotificationService>();

        public IClipboardService ClipboardService => _uiServiceProvider.Resolve<IClipboardService>();
    }
}
