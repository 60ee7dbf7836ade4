/*
 * Editor item whose value can be picked with a folder dialog, triggered through a shared static
 * command that receives the item. The dialog service is resolved once, when the item is created.
 */
using Bellero.Core.ApplicationServices;
using Bellero.UI.Shared.Common;
using Prism.Commands;
using System.Windows.Input;

namespace Bellero.Core.PropertyInspector
{
    public class FolderBrowserPropertyEditorItem : SingleValuePropertyEditorItem
    {
        private readonly OpenFileDialogOptions _openFileDialogOptions;
        private readonly IDialogService _dialogService;

        public FolderBrowserPropertyEditorItem(OpenFileDialogOptions openFileDialogOptions, PropertyEditorItemContext editorContext)
        : base(editorContext)
        {
            _openFileDialogOptions = openFileDialogOptions;
            var uiServiceProvider = UIServiceProvider.Instance;
            _dialogService = uiServiceProvider.Resolve<IDialogService>();
        }

        private static void ShowFolderBrowser(FolderBrowserPropertyEditorItem editorItem)
        {
            editorItem?.ShowFolderBrowser();
        }

        protected virtual void ShowFolderBrowser()
        {
            // The options are passed as given, even when null.
            var folder = _dialogService.ShowFolderDialog(_openFileDialogOptions);
            // Only a non-empty result sets the value; cancelling leaves it unchanged.
            if (folder?.Length > 0)
            {
                Value = folder;
            }
        }

        public static ICommand ShowFolderBrowserCommand { get; } = new DelegateCommand<FolderBrowserPropertyEditorItem>(ShowFolderBrowser);
    }
}
