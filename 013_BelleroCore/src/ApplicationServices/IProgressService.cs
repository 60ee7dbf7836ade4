using System;
using System.Threading.Tasks;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Service to display progress dialog with percentage.
    /// </summary>
    public interface IProgressService
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="IProgressService"/> is running.
        /// </summary>
        /// <value><c>true</c> if running; otherwise, <c>false</c>.</value>
        bool IsRunning { get; }

        /// <summary>
        /// Starts the progress.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="indeterminate">if indeterminate set as true. otherwise false.</param>
        /// <param name="canClose">if canclose set as true. otherwise false.</param>
        /// <param name="showClose">if showClose set as true. otherwise false.</param>        
        /// <returns>Busy indicator for operation.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1716", Justification = "Start is changing the state from not progress to progress")]
        IDisposable StartProgress(string title, bool indeterminate = false, bool canClose = false, bool showClose = false);

        /// <summary>
        /// Show the task with progress dialog. When task is complete the dialog will be closed automatically.
        /// </summary>
        /// <param name="task"> The task. </param>
        /// <param name="title"> The title. </param>
        /// <param name="indeterminate">if indeterminate set as true. otherwise false.</param>
        void ShowTaskWithProgress(Task task, string title, bool indeterminate = true);

        /// <summary>
        /// Starts the progress with the given message
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="indeterminate">if indeterminate set as true, otherwise false.</param>
        /// <param name="canClose">if canclose set as true. otherwise false.</param>
        /// <param name="showClose">if showClose set as true. otherwise false.</param>
        /// <param name="message">The message.</param>
        /// <returns>Busy indicator for operation.</returns>
        IDisposable StartProgress(string title, string message, bool indeterminate = false, bool canClose = false, bool showClose = false);

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="progressValue">The progress value.</param>
        /// <param name="progressMessage">The progress message.</param>
        void UpdateProgress(int progressValue, string progressMessage);

        /// <summary>
        /// Updates the progress value.
        /// </summary>
        /// <param name="progressValue">The progress value.</param>
        void UpdateProgressValue(int progressValue);

        /// <summary>
        /// Updates the progress message.
        /// </summary>
        /// <param name="progressMessage">The progress message.</param>
        void UpdateProgressMessage(string progressMessage);

        /// <summary>
        /// Updates the progress message.
        /// </summary>
        /// <param name="progressTitle">The progress message.</param>
        void UpdateProgressTitle(string progressTitle);

        /// <summary>
        /// Ends the progress.
        /// </summary>
        void EndProgress();

        /// <summary>
        /// Toggle the progress state from determinate to indeterminate
        /// </summary>
        /// <param name="isIndeterminate">The indeterminate value.</param>
        void ToggleProgressState(bool isIndeterminate);

        /// <summary>
        /// Updates the progress brush.
        /// </summary>
        /// <param name="brush">The brush.</param>
        void UpdateProgressBrush(string brush);

        /// <summary>
        /// Enables the close button.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        void EnableCloseButton(bool enable);

        /// <summary>
        /// Update the progress type to the indeterminate type
        /// </summary>
        /// <param name="isIndeterminate">if set to <c>true</c> [is indeterminate].</param>
        void UpdateProgressType(bool isIndeterminate);

        /// <summary>
        /// Sets the visibility of the close button.
        /// </summary>
        /// <param name="visibility">if set to <c>true</c> the close button is shown.</param>
        void SetCloseButtonVisibility(bool visibility);
    }
}
