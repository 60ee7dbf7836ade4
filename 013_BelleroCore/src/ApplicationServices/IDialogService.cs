using Bellero.Core.Annotations;
using Bellero.Core.ImportExport;
using Bellero.Core.ViewManagement;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using System.Windows;
using Bellero.Core.Password;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Provides capability to show dialog.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows the specified dialog.
        /// </summary>
        /// <param name="viewCompositionKey">The view composition key.</param>
        /// <param name="dialogOptions">The dialog options.
        /// If null, then default options are used while preparing the dialog.</param>
        /// <returns></returns>
        [NotNull]
        DialogContext Show(ViewCompositionKey viewCompositionKey, DialogOptions dialogOptions = null);

        /// <summary>
        /// Shows the specified dialog.
        /// </summary>
        /// <param name="dialogViewInfo">The dialog view information.</param>
        /// <returns></returns>
        [NotNull]
        DialogContext Show(DialogViewInfo dialogViewInfo);

        /// <summary>
        /// Shows the dialog with the specifed owner window.
        /// </summary>
        /// <param name="viewCompositionKey">The view composition key.</param>
        /// <param name="ownerWindow">The owner window.</param>
        /// <param name="dialogOptions">The dialog options.</param>
        /// <returns></returns>
        [NotNull]
        DialogContext ShowDialog(ViewCompositionKey viewCompositionKey, [CanBeNull] Window ownerWindow, [CanBeNull] DialogOptions dialogOptions = null);

        /// <summary>
        /// Shows the dialog with the specified owner.
        /// </summary>
        /// <param name="dialogViewInfo">The dialog view information containing view model, view and options.</param>
        /// <param name="ownerWindow">The owner window.</param>
        /// <returns></returns>
        [NotNull]
        DialogContext ShowDialog(DialogViewInfo dialogViewInfo, [CanBeNull] Window ownerWindow);

        /// <summary>
        /// A type-safe version of <see cref="Microsoft.Win32.OpenFileDialog"/>
        /// </summary>
        /// <param name="openFileDialogOptions">The open file dialog options.</param>
        /// <returns>The selected file names</returns>
        [NotNull, ItemNotNull]
        string[] ShowOpenFileDialog(OpenFileDialogOptions openFileDialogOptions);

        /// <summary>
        /// A type-safe version of <see cref="Microsoft.Win32.SaveFileDialog"/>
        /// </summary>
        /// <param name="fileDialogOptions">The file dialog options.</param>
        /// <returns>The selected file name</returns>
        [CanBeNull]
        string ShowSaveFileDialog(FileDialogOptions fileDialogOptions);

        /// <summary>
        /// A type-safe version of <see cref="Microsoft.Win32.SaveFileDialog"/>
        /// </summary>
        /// <param name="fileDialogOptions">The file dialog options.</param>
        /// <returns>The selected Folder name</returns>
        [CanBeNull]
        string ShowFolderDialog(FileDialogOptions fileDialogOptions);

        /// <summary>
        /// Shows the password dialog.
        /// </summary>
        /// <param name="passwordDialogOptions">The password dialog options.</param>
        /// <returns></returns>
        PasswordDialogContext ShowPasswordDialog(
            [NotNull] PasswordDialogOptions passwordDialogOptions);

        /// <summary>
        ///  Shows dialog for exporting file
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="defaultFileName">Name of the default file.</param>
        /// <param name="isCommaDelimiterSupported">if set to <c>true</c> [is comma delimiter supported].</param>
        ExportDialogContext ShowExportFileDialog(string title, string defaultFileName, bool isCommaDelimiterSupported = true);

        /// <summary>
        ///  Shows dialog for exporting folder
        /// </summary>
        ExportDialogContext ShowExportFolderDialog(string title, bool isCommaDelimiterSupported = true, string folderToCreate = "");

        /// <summary>
        /// Shows dialog for importing file
        /// </summary>
        /// <param name="title">The title of the dialog</param>
        /// <param name="importInfo">Contains information about columns and csv Detais</param>
        /// <returns></returns>
        ImportDialogContext ShowImportFileDialog(string title, ImportInfoParams importInfo);

        /// <summary>
        /// Shows dialog for importing folder
        /// </summary>
        /// <param name="title">The title of dialog</param>
        /// <param name="importInfo">Contains information about columns and csv Details</param>
        /// <returns></returns>
        ImportDialogContext ShowImportFolderDialog(string title, ImportInfoParams importInfo);
    }
}
