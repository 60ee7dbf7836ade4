using System;
using System.Windows.Threading;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// Holds one pending change (the text typed into a box) and runs it once the user has paused for
    /// Delay; a newer change replaces the pending one and starts the wait again. Commit runs the pending
    /// change at once, so code that reads the box's value first sees what was typed.
    /// </summary>
    public class DelayChangeHandler
    {
        private readonly DispatcherTimer _timer;
        private Action _pendingChange;

        public DelayChangeHandler(Dispatcher dispatcher, TimeSpan delay)
        {
            _timer = new DispatcherTimer(DispatcherPriority.Input, dispatcher) { Interval = delay };
            _timer.Tick += (sender, e) => Commit(false);
        }

        public TimeSpan Delay
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        /// <summary>
        /// Replaces the pending change and waits Delay again before running it.
        /// </summary>
        public void Schedule(Action change)
        {
            _pendingChange = change;
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Runs the pending change, if any, now; with async set, at the dispatcher's next turn instead.
        /// </summary>
        public void Commit(bool async)
        {
            _timer.Stop();
            var change = _pendingChange;
            _pendingChange = null;
            if (change == null)
            {
                return;
            }

            if (async)
            {
                _timer.Dispatcher.BeginInvoke(change, DispatcherPriority.Input);
            }
            else
            {
                change();
            }
        }
    }
}
