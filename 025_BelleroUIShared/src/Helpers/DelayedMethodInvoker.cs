namespace Bellero.UI.Shared.Helpers
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    /// <summary>
    /// Класс для реализации методов с задержкой (debounce).
    /// </summary>
    public class DelayedMethodInvoker : DispatcherObject
    {
        /// <summary>
        /// Таймер, используемый для выполнения отложенной задачи.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Действие отложенной задачи.
        /// </summary>
        private Action _action;

        /// <summary>
        /// Асинхронное действие отложенной задачи.
        /// </summary>
        private Func<Task> _actionAsync;

        /// <summary>
        /// Период задержки в миллисекундах.
        /// </summary>
        private int _delay;
        private readonly DispatcherPriority _dispatcherPriority;
        private TaskCompletionSource<bool> _taskCompletionSource;

        /// <summary>
        /// Задержка отложенной задачи.
        /// </summary>
        public int Delay
        {
            get
            {
                return _delay;
            }

            set
            {
                // Negative delays are clamped to zero, so the action runs on the next timer tick
                // at the chosen priority.
                _delay = Math.Max(0, value);
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DelayedMethodInvoker"/>.
        /// </summary>
        /// <param name="delay">Продолжительность задержки (debounce) выполнения (в миллисекундах). Значение по умолчанию - 600.</param>
        /// <param name="dispatcherPriority">Значение приоритета обработки сообщений.</param>
        public DelayedMethodInvoker(int delay = 600, DispatcherPriority dispatcherPriority = DispatcherPriority.ContextIdle)
        {
            // A DispatcherObject takes the dispatcher of the creating thread, and the timer and
            // VerifyAccess calls below depend on it.
            if (Dispatcher == null)
            {
                throw new NotSupportedException("Must initialize from a dispatcher thread.");
            }

            Delay = delay;
            _dispatcherPriority = dispatcherPriority;
        }

        /// <summary>
        /// Выполняет только ПОСЛЕДНИЙ вызов с задержкой.
        /// </summary>
        /// <remarks>
        /// Используется общий таймер: Если новый вызов последовал до истечения периода задержки, то таймер
        /// сбрасывается и для него устанавливается новое значение задержки.
        /// </remarks>
        /// <param name="action">Выполняемый метод.</param>
        public Task InvokeDelayed(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Dispatcher.VerifyAccess();

            // Cancels the previous pending call and its task before this one replaces it. This is
            // what makes only the last call within the delay run.
            CancelImpl();

            _taskCompletionSource = new TaskCompletionSource<bool>();
            _action = action;

            StartTimer();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Выполняет только ПОСЛЕДНИЙ вызов с задержкой.
        /// </summary>
        /// <remarks>
        /// Используется общий таймер: Если новый вызов последовал до истечения периода задержки, то таймер
        /// сбрасывается и для него устанавливается новое значение задержки.
        /// </remarks>
        /// <param name="action">Выполняемый метод.</param>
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
        /// Ожидает завершения последнего выполнения.
        /// </summary>
        /// <returns>True если выполнение было отложено, иначе false.</returns>
        public async Task<bool> WaitForCompletionAsync()
        {
            var taskCompletionSource = _taskCompletionSource;

            // Null means nothing is pending, so the method returns false.
            if (taskCompletionSource == null)
            {
                return false;
            }

            if (taskCompletionSource.Task.IsCanceled
                || taskCompletionSource.Task.IsCompleted
                || taskCompletionSource.Task.IsFaulted)
            {
                return false;
            }

            // Completes with the result when the action finished. It throws TaskCanceledException
            // if a newer call or Cancel replaced this one first.
            await taskCompletionSource.Task.ConfigureAwait(true);

            return true;
        }

        public void Cancel()
        {
            Dispatcher.VerifyAccess();

            CancelImpl();
        }

        /// <summary>
        /// Запускает таймер с заданной задержкой.
        /// </summary>
        private void StartTimer()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer(_dispatcherPriority, Dispatcher);
            }

            _timer.Interval = TimeSpan.FromMilliseconds(Delay);
            // CancelImpl and OnTimerTick always unsubscribe, so subscribing here each time
            // attaches the handler once, not more.
            _timer.Tick += OnTimerTick;
            _timer.Start();
        }

        private void CancelImpl()
        {
            _action = null;
            _actionAsync = null;

            // A pending caller's task ends as cancelled and is not left pending forever; a call
            // whose action is already running is completed by OnTimerTick.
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
        /// Событие срабатывает по истечению периода задержки.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Аргументы события.</param>
        private async void OnTimerTick(object sender, EventArgs e)
        {
            // Captured before awaiting because a new InvokeDelayed during the await replaces the
            // field, and only this call's task may be completed.
            var taskCompletionSource = _taskCompletionSource;
            try
            {
                _timer.Tick -= OnTimerTick;
                _timer.Stop();

                var action = _action;
                if (action != null)
                {
                    _action = null;
                    // A synchronous action returns here; the finally block still completes the
                    // task. An exception is not caught here, so it escapes the async void handler
                    // to the dispatcher.
                    action();
                    return;
                }

                var actionAsync = _actionAsync;
                if (actionAsync != null)
                {
                    _actionAsync = null;
                    await actionAsync().ConfigureAwait(true);
                }
            }
            finally
            {
                taskCompletionSource?.TrySetResult(true);
                // Clears the field only if no newer call has taken its place.
                if (_taskCompletionSource == taskCompletionSource)
                {
                    _taskCompletionSource = null;
                }
            }
        }
    }
}
