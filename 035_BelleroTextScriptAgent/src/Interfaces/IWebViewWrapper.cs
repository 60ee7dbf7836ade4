using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Domain.Core.TextScripting;
using Microsoft.Web.WebView2.Wpf;

namespace Bellero.UI.Shared.Interfaces
{
    /// <summary>
    /// One editor page in a WebView2, reached as a communication manager. BrowserControl stays null until the page
    /// has been navigated to, and PropertyChanged tells when it is set.
    /// </summary>
    public interface IWebViewWrapper : ICommunicationManager, IDisposable, INotifyPropertyChanged
    {
        WebView2 BrowserControl { get; }

        /// <summary>
        /// Delivers the messages posted before the page had loaded.
        /// </summary>
        Task HandleEditorLoaded();

        void SetWebViewFocus();
    }
}
