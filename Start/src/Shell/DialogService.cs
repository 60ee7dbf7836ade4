using System;
using System.IO;
using System.Windows;
using Bellero.Core.ApplicationServices;
using Bellero.Core.ImportExport;
using Bellero.Core.Password;
using Bellero.Core.ViewManagement;
using Bellero.UI.Shared.Common;
using Domain.Core.ImportExport;
using Microsoft.Win32;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// Shows dialog views in a DialogWindow (a view and view model named by a composition key are resolved from the UI
    /// container), and the system's file and folder pickers. The import and export dialogs are those pickers: the export
    /// writes tab-separated text, the import takes the first mode the caller offers (add, create, else replace).
    /// </summary>
    public sealed class DialogService : IDialogService
    {
        private const string ExportFilter = "CSV (*.csv)|*.csv|Text (*.txt)|*.txt";
        private const string TabDelimiter = "\t";

        private readonly IUIServiceProvider _uiServiceProvider;

        public DialogService(IUIServiceProvider uiServiceProvider)
        {
            _uiServiceProvider = uiServiceProvider ?? throw new ArgumentNullException(nameof(uiServiceProvider));
        }

        public DialogContext Show(ViewCompositionKey viewCompositionKey, DialogOptions dialogOptions = null)
        {
            return Show(CreateDialogViewInfo(viewCompositionKey, dialogOptions));
        }

        public DialogContext Show(DialogViewInfo dialogViewInfo)
        {
            new DialogWindow(dialogViewInfo) { Owner = Application.Current?.MainWindow }.Show();
            return dialogViewInfo.ViewModel.DialogContext;
        }

        public DialogContext ShowDialog(ViewCompositionKey viewCompositionKey, Window ownerWindow, DialogOptions dialogOptions = null)
        {
            return ShowDialog(CreateDialogViewInfo(viewCompositionKey, dialogOptions), ownerWindow);
        }

        public DialogContext ShowDialog(DialogViewInfo dialogViewInfo, Window ownerWindow)
        {
            new DialogWindow(dialogViewInfo) { Owner = ownerWindow ?? Application.Current?.MainWindow }.ShowDialog();
            return dialogViewInfo.ViewModel.DialogContext;
        }

        public string[] ShowOpenFileDialog(OpenFileDialogOptions openFileDialogOptions)
        {
            var dialog = new OpenFileDialog
            {
                Filter = openFileDialogOptions.Filter,
                InitialDirectory = openFileDialogOptions.InitialDirectory,
                Multiselect = openFileDialogOptions.IsMultipleFileSelectionRequired
            };
            return dialog.ShowDialog(Application.Current?.MainWindow) == true ? dialog.FileNames : Array.Empty<string>();
        }

        public string ShowSaveFileDialog(FileDialogOptions fileDialogOptions)
        {
            var dialog = new SaveFileDialog { Filter = fileDialogOptions.Filter, InitialDirectory = fileDialogOptions.InitialDirectory };
            return dialog.ShowDialog(Application.Current?.MainWindow) == true ? dialog.FileName : null;
        }

        public string ShowFolderDialog(FileDialogOptions fileDialogOptions)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = fileDialogOptions.InitialDirectory };
            return dialog.ShowDialog(Application.Current?.MainWindow) == true ? dialog.FolderName : null;
        }

        public PasswordDialogContext ShowPasswordDialog(PasswordDialogOptions passwordDialogOptions)
        {
            passwordDialogOptions.DialogTitle ??= PasswordDialogHelper.GetDialogTitle(passwordDialogOptions.DialogType);
            var viewInfo = new DialogViewInfo(
                PasswordViewModelFactory.GetView(passwordDialogOptions.DialogType),
                PasswordViewModelFactory.GetViewModel(passwordDialogOptions, _uiServiceProvider),
                passwordDialogOptions);
            return (PasswordDialogContext)ShowDialog(viewInfo, null);
        }

        public ExportDialogContext ShowExportFileDialog(string title, string defaultFileName, bool isCommaDelimiterSupported = true)
        {
            var dialog = new SaveFileDialog { Title = title, FileName = defaultFileName, Filter = ExportFilter };
            var isChosen = dialog.ShowDialog(Application.Current?.MainWindow) == true;
            return new ExportDialogContext
            {
                DialogResult = isChosen,
                Destination = isChosen ? dialog.FileName : null,
                Extension = isChosen ? Path.GetExtension(dialog.FileName) : null,
                Delimiter = TabDelimiter
            };
        }

        public ExportDialogContext ShowExportFolderDialog(string title, bool isCommaDelimiterSupported = true, string folderToCreate = "")
        {
            var dialog = new OpenFolderDialog { Title = title };
            var isChosen = dialog.ShowDialog(Application.Current?.MainWindow) == true;
            return new ExportDialogContext
            {
                DialogResult = isChosen,
                Destination = isChosen ? Path.Combine(dialog.FolderName, folderToCreate ?? string.Empty) : null,
                Extension = ".csv",
                Delimiter = TabDelimiter
            };
        }

        public ImportDialogContext ShowImportFileDialog(string title, ImportInfoParams importInfo)
        {
            var dialog = new OpenFileDialog { Title = title, InitialDirectory = DefaultFolderPath.GetInitialFolderPath() };
            var isChosen = dialog.ShowDialog(Application.Current?.MainWindow) == true;
            return new ImportDialogContext { DialogResult = isChosen, Destination = isChosen ? dialog.FileName : null, ImportOption = GetImportMode(importInfo) };
        }

        public ImportDialogContext ShowImportFolderDialog(string title, ImportInfoParams importInfo)
        {
            var dialog = new OpenFolderDialog { Title = title, InitialDirectory = DefaultFolderPath.GetInitialFolderPath() };
            var isChosen = dialog.ShowDialog(Application.Current?.MainWindow) == true;
            return new ImportDialogContext { DialogResult = isChosen, Destination = isChosen ? dialog.FolderName : null, ImportOption = GetImportMode(importInfo) };
        }

        private static ImportOption GetImportMode(ImportInfoParams importInfo)
        {
            if (importInfo.ImportOption.HasFlag(ImportOption.AddToExisting))
            {
                return ImportOption.AddToExisting;
            }

            return importInfo.ImportOption.HasFlag(ImportOption.Create) ? ImportOption.Create : ImportOption.ReplaceExisting;
        }

        private DialogViewInfo CreateDialogViewInfo(ViewCompositionKey viewCompositionKey, DialogOptions dialogOptions)
        {
            var viewInfo = ScreenControllerBase.CreateViewInfo(viewCompositionKey, _uiServiceProvider);
            return new DialogViewInfo((FrameworkElement)viewInfo.View, (DialogViewModelBase)viewInfo.ViewModel, dialogOptions ?? new DialogOptions());
        }
    }
}
