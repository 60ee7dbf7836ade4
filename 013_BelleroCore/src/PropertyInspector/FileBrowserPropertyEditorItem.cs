/*
 * Editor item whose value can be picked with an open-file dialog, triggered through a static
 * command that receives the item as its parameter.
 */
using Bellero.Core.ApplicationServices;
using Bellero.UI.Shared.Common;
using Prism.Commands;
using System.Windows.Input;

namespace Bellero.Core.PropertyInspector
{
    public class FileBrowserPropertyEditorItem : SingleValuePropertyEditorItem
    {
        public FileBrowserPropertyEditorItem(OpenFileDialogOptions openFileDialogOptions, PropertyEditorItemContext editorContext)
            : base(editorContext)
        {
            _openFileDialogOptions = openFileDialogOptions;
        }

        protected virtual OpenFileDialogOptions GetDialogOptions()
        {
            // Overridable; throws when the item was created without dialog options.
            return _openFileDialogOptions ?? throw new System.InvalidOperationException("Invalid dialog options.");
        }

        private static void ShowFileBrowser(FileBrowserPropertyEditorItem editorItem)
        {
            // A null parameter does nothing.
            editorItem?.ShowFileBrowser();
        }

        protected virtual void ShowFileBrowser()
        {
            var fileEntry = UIServiceProvider.Instance.Resolve<IDialogService>().ShowOpenFileDialog(GetDialogOptions());
            // Only a single non-empty path is accepted. A cancelled dialog, several files or an
            // empty entry leave the value unchanged.
            if (fileEntry != null && fileEntry.Length == 1)
            {
                string file = fileEntry[0];
                if (file?.Length > 0)
                {
                    Value = file;
                }
            }
        }
        /// <summary>
        /// One command shared by all instances.
        /// </summary>
        public static ICommand ShowFileBrowserCommand { get; } = new DelegateCommand<FileBrowserPropertyEditorItem>(ShowFileBrowser);
        private readonly OpenFileDialogOptions _openFileDialogOptions;
    }
}
