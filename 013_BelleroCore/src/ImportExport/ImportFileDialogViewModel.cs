/*
 * Import dialog in which the source is a single CSV or text file. Browse opens a single-selection
 * file dialog that starts in the remembered folder and stores the pick both in Source and as the
 * next initial folder. OK is enabled only while Source names a file that exists.
 */
namespace Bellero.Core.ImportExport
{
    using System.IO;
    using System.Linq;
    using ApplicationServices;
    using Domain.Core.ImportExport;

    public class ImportFileDialogViewModel : ImportDialogViewModelBase
    {
        #region Fields

        private readonly IDialogService _dialogService;
        #endregion

        #region Constructors

        public ImportFileDialogViewModel(ImportInfoParams importInfo, IDialogService dialogService)
            : base(importInfo)
        {
            _dialogService = dialogService;
        }

        #endregion

        #region Methods

        #region Overrides
        protected override void Browse(object obj)
        {
            var options = new OpenFileDialogOptions
            {
                IsMultipleFileSelectionRequired = false,
                Filter = "CSV Files(*.csv)| *.csv| Text Files(*.txt) | *.txt",
                InitialDirectory = DefaultFolderPath.GetInitialFolderPath()
            };
            var files = _dialogService.ShowOpenFileDialog(options);
            // If the user cancels, the list is empty and Source keeps its previous value.
            if (!files.Any())
            {
                return;
            }
            Source = files.First();
            // Remembers the choice so the next browse starts from it.
            DefaultFolderPath.SetInitialFolderPath(Source);
        }

        protected override bool CanExecuteOkCommand(object obj)
        {
            // A folder path, such as the initial Source, fails this check, so OK stays disabled
            // until a file is picked.
            return File.Exists(Source);
        }
        #endregion

        #endregion
    }
}
