using System;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// A view model that reports when it is busy and with which message.
    /// </summary>
    public interface IReportsBusyStatus
    {
        bool IsBusy { get; }

        string BusyMessage { get; }

        IDisposable EnterBusy(string busyMessage = null);
    }

    /// <summary>
    /// Implemented by what shows localized texts and must re-read them when the application
    /// language changes.
    /// </summary>
    public interface IApplicationLanguageChangeImpacted
    {
        void OnApplicationLanguageChanged();
    }
}
