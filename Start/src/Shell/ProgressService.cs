using System;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.ApplicationServices;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// The progress of the running job, shown in the main window's status bar: its title, message and value (or an
    /// indeterminate bar) while IsRunning.
    /// </summary>
    public sealed class ProgressService : BindableBase, IProgressService
    {
        private bool _isRunning;
        private string _title;
        private string _message;
        private int _value;
        private bool _isIndeterminate;
        private string _brush;
        private bool _canClose;
        private bool _showClose;

        public bool IsRunning
        {
            get => _isRunning;
            private set => SetProperty(ref _isRunning, value);
        }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        public int Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            private set => SetProperty(ref _isIndeterminate, value);
        }

        /// <summary>
        /// The name of the bar's brush resource; null for the default.
        /// </summary>
        public string Brush
        {
            get => _brush;
            private set => SetProperty(ref _brush, value);
        }

        public bool CanClose
        {
            get => _canClose;
            private set => SetProperty(ref _canClose, value);
        }

        public bool ShowClose
        {
            get => _showClose;
            private set => SetProperty(ref _showClose, value);
        }

        public IDisposable StartProgress(string title, bool indeterminate = false, bool canClose = false, bool showClose = false)
        {
            return StartProgress(title, null, indeterminate, canClose, showClose);
        }

        /// <summary>
        /// Each start resets the value to 0 and replaces the previous title, message and flags.
        /// Jobs don't nest, so a second start overwrites the first, and ending either one ends
        /// both.
        /// </summary>
        public IDisposable StartProgress(string title, string message, bool indeterminate = false, bool canClose = false, bool showClose = false)
        {
            Title = title;
            Message = message;
            Value = 0;
            IsIndeterminate = indeterminate;
            CanClose = canClose;
            ShowClose = showClose;
            // IsRunning is set last, so the other properties already hold the new job's values
            // when its change is raised.
            IsRunning = true;
            // Disposing the returned object ends the progress.
            return new EndOnDispose(this);
        }

        public void ShowTaskWithProgress(Task task, string title, bool indeterminate = true)
        {
            StartProgress(title, indeterminate);
            // The progress ends when the task completes, whether it succeeds, faults or is
            // cancelled. EndProgress then runs on a thread-pool thread, not the UI thread.
            task.ContinueWith(_ => EndProgress(), TaskScheduler.Default);
        }

        public void UpdateProgress(int progressValue, string progressMessage)
        {
            Value = progressValue;
            Message = progressMessage;
        }

        public void UpdateProgressValue(int progressValue) => Value = progressValue;

        public void UpdateProgressMessage(string progressMessage) => Message = progressMessage;

        public void UpdateProgressTitle(string progressTitle) => Title = progressTitle;

        /// <summary>
        /// IsIndeterminate, CanClose and ShowClose keep their values; the next StartProgress sets
        /// them again. Brush is reset here, because StartProgress doesn't reset it.
        /// </summary>
        public void EndProgress()
        {
            IsRunning = false;
            Title = null;
            Message = null;
            Value = 0;
            Brush = null;
        }

        public void ToggleProgressState(bool isIndeterminate) => IsIndeterminate = isIndeterminate;

        public void UpdateProgressBrush(string brush) => Brush = brush;

        public void EnableCloseButton(bool enable) => CanClose = enable;

        /// <summary>
        /// Does the same as ToggleProgressState.
        /// </summary>
        public void UpdateProgressType(bool isIndeterminate) => IsIndeterminate = isIndeterminate;

        public void SetCloseButtonVisibility(bool visibility) => ShowClose = visibility;

        /// <summary>
        /// Only the first Dispose ends the progress; later calls do nothing.
        /// </summary>
        private sealed class EndOnDispose : IDisposable
        {
            private ProgressService _service;

            public EndOnDispose(ProgressService service) => _service = service;

            public void Dispose()
            {
                _service?.EndProgress();
                _service = null;
            }
        }
    }
}
