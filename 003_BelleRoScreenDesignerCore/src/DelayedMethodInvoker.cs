using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BelleRo.ScreenDesigner.Core
{
    /// <summary>
    /// Runs one pending action after a quiet period; each new request cancels the pending one, so a
    /// burst of calls only runs the last. It must be created and used on a dispatcher thread.
    /// </summary>
    internal class DelayedMethodInvoker : DispatcherObject
    {
        private DispatcherTimer _timer;
        private Action _action;
        private Func<Task> _actionAsync;
        private int _delay;
        private readonly DispatcherPriority _dispatcherPriority;
        private TaskCompletionSource<bool> _taskCompletionSource;

        public int Delay
        {
            get => _delay;
            // Negative delays are clamped to zero.
            set => _delay = Math.Max(0, value);
        }

        public DelayedMethodInvoker(int delay = 600, DispatcherPriority dispatcherPriority = DispatcherPriority.ContextIdle)
        {
            if (Dispatcher == null)
            {
                throw new NotSupportedException("Must initialize from a dispatcher thread.");
            }

            Delay = delay;
            _dispatcherPriority = dispatcherPriority;
        }

        /// <summary>Invokes the specified action after <see cref="Delay" /> has passed.</summary>
        /// <param name="action">Specifies the action to invoke after the delay.</param>
        /// <exception cref="ArgumentNullException"><paramref name="action" /> is null.</exception>
        public Task InvokeDelayed(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Dispatcher.VerifyAccess();

            // Cancelling first marks the task handed out by a previous call that has not run yet
            // as cancelled, so of the calls still waiting only the newest one's task completes.
            CancelImpl();

            _taskCompletionSource = new TaskCompletionSource<bool>();
            _action = action;
            StartTimer();

            return _taskCompletionSource.Task;
        }

        public Task InvokeDelayed(Func<Task> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Dispatcher.VerifyAccess();

            CancelImpl();

            _taskCompletionSource = new TaskCompletionSource<bool>();
            _actionAsync = action;
            StartTimer();

            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Returns false when nothing is pending or the pending task has already finished, and true
        /// only after waiting for a pending action to finish.
        /// </summary>
        public async Task<bool> WaitForCompletionAsync()
        {
            var tcs = _taskCompletionSource;
            if (tcs == null)
            {
                return false;
            }

            if (tcs.Task.IsCanceled || tcs.Task.IsCompleted || tcs.Task.IsFaulted)
            {
                return false;
            }

            // Resumes on the captured context, which keeps the caller on the dispatcher thread.
            await tcs.Task.ConfigureAwait(true);

            return true;
        }

        public void Cancel()
        {
            Dispatcher.VerifyAccess();

            CancelImpl();
        }

        private void StartTimer()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer(_dispatcherPriority, Dispatcher);
            }

            _timer.Interval = TimeSpan.FromMilliseconds(Delay);
            // The handler is detached on every tick and cancel, so it is attached again here on
            // each start and is never attached twice.
            _timer.Tick += OnTimerTick;
            _timer.Start();
        }

        private void CancelImpl()
        {
            _action = null;
            _actionAsync = null;
            // A call whose action is already running is completed by OnTimerTick.
            if (_timer != null && _timer.IsEnabled)
            {
                _taskCompletionSource?.TrySetCanceled();
            }
            _taskCompletionSource = null;

            if (_timer == null)
            {
                return;
            }

            _timer.Stop();
            _timer.Tick -= OnTimerTick;
        }

        /// <summary>
        /// Only one of the two actions is set at a time, because each InvokeDelayed call cancels
        /// and clears both first.
        /// </summary>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            var tcs = _taskCompletionSource;
            try
            {
                // Unsubscribe and stop before running the action, so the action can call
                // InvokeDelayed again and schedule a new run.
                _timer.Tick -= OnTimerTick;
                _timer.Stop();

                var action = _action;
                if (action != null)
                {
                    _action = null;
                    action();
                    return;
                }

                var actionAsync = _actionAsync;
                if (actionAsync != null)
                {
                    _actionAsync = null;
                    await actionAsync().ConfigureAwait(true);
                    return;
                }
            }
            finally
            {
                // This runs even when the action throws, so waiters still see a completed task. A
                // task scheduled again by InvokeDelayed during the action is left pending.
                tcs?.TrySetResult(true);
                if (_taskCompletionSource == tcs) _taskCompletionSource = null;
            }
        }
    }
}
