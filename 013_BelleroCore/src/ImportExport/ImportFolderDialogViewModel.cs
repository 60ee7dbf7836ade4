/*
 * Import dialog in which the source is a folder. Browse shows a folder picker that starts at the
 * remembered folder, and OK is enabled only while Source names a directory that exists.
 */
namespace Bellero.Core.ImportExport
{
    using ApplicationServices;
    using Domain.Core.ImportExport;

    public sealed class ImportFolderDialogViewModel : ImportDialogViewModelBase
    {
        private readonly IDialogService _dialogService;
        public ImportFolderDialogViewModel(ImportInfoParams importInfo, IDialogService dialogService)
            : base(importInfo)
        {
            _dialogService = dialogService;
            Source = DefaultFolderPath.GetInitialFolderPath();
        }

        #region Overrides
        protected override void Browse(object obj)
        {
            var folderName = _dialogService.ShowFolderDialog(new OpenFileDialogOptions
            {
                InitialDirectory = DefaultFolderPath.GetInitialFolderPath()
            });
            // A cancelled picker yields null or an empty string, and in that case Source is left
            // unchanged.
            if (string.IsNullOrEmpty(folderName))
            {
                return;
            }
            Source = folderName;
            DefaultFolderPath.SetInitialFolderPath(folderName, false);
        }

        protected override bool CanExecuteOkCommand(object obj)
        {
            // Uses the exception-tolerant helper, so an invalid path disables OK instead of
            // throwing.
            return DirectoryExists(Source);
        }

        #endregion
    }
}
