using System.Threading.Tasks;
using System.Windows;
using Domain.Core.Common;
using Domain.Core.TextScripting;

namespace Bellero.UI.Shared.Interfaces
{
    /// <summary>
    /// Keeps the editor views of the open scripts, one per store and screen, each behind its communication
    /// manager, and the one hidden view that validates and rewrites scripts no editor shows.
    /// </summary>
    public interface IScriptViewManager
    {
        /// <summary>
        /// The hidden view, made on first use.
        /// </summary>
        IWebViewWrapper GetSilentView();

        /// <summary>
        /// Makes the view of an editor and keeps it until RemoveWebView.
        /// </summary>
        IWebViewWrapper CreateWebView(ITextScriptEditor textScriptEditor);

        void RemoveWebView(ICommunicationManager communicationManager);

        /// <summary>
        /// The context of the editor behind the communication manager, or null when it is not an open view.
        /// </summary>
        Context GetContext(ICommunicationManager communicationManager);

        ITextScriptEditor GetTextScriptEditor(Context context);

        /// <summary>
        /// Posts to every open view of the store, each with its own context.
        /// </summary>
        void PostMessageAsync(StoreInfo storeInfo, TextScriptMessage textScriptMessage);

        /// <summary>
        /// Posts to the open view of the message's screen and store.
        /// </summary>
        void PostMessageAsync(TextScriptMessage textScriptMessage);

        Task PostMessageToAllOpenCommunicationManagersAsync(TextScriptMessage textScriptMessage);

        /// <summary>
        /// Hands an editor UI-state message to the editor that holds the view.
        /// </summary>
        Task SendMessageToContainerViewAsync(ICommunicationManager communicationManager, TextScriptMessage message);

        void HandelNavigationCompleted(ICommunicationManager communicationManager);

        void SetFocusToEditor(ICommunicationManager communicationManager);

        /// <summary>
        /// The open views follow the main window's blur.
        /// </summary>
        void ConfigureMainWindow(Window mainWindow);
    }
}
