/*
 * Tracks nested busy periods with a counter and a stack of optional messages, reporting changes
 * through PropertyChanged and IsBusyChanged. Start increments the count, pushes its message and
 * returns this same object, so callers wrap work in a using block and each Dispose undoes one
 * Start. IsBusy changes only on the 0 to 1 and 1 to 0 transitions. BusyMessage reports the most
 * recent non-null message still on the stack.
 */
namespace Bellero.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public sealed class BusyMonitor : IDisposable, INotifyPropertyChanged
    {
        private int _busyCount;

        /// <summary>
        /// Created on the first Start; holds one entry per open Start, in call order.
        /// </summary>
        private List<string> _messages;

        public string BusyMessage
        {
            get
            {
                // When the list is null, Count is null and the lifted comparison is false, so a
                // monitor that never started and one that has been emptied both report null.
                if (!(_messages?.Count > 0))
                {
                    return null;
                }

                // Skips null entries: with the stack ["Loading", null], the property still returns
                // "Loading".
                return _messages.FindLast(m => m != null);
            }
        }

        public bool IsBusy => _busyCount > 0;

        public void Dispose()
        {
            // Every Start pushes one entry (null when no message was given), so each Dispose
            // pops only the entry of its own Start.
            if (_messages?.Count > 0)
            {
                var removed = _messages[_messages.Count - 1];
                _messages.RemoveAt(_messages.Count - 1);
                if (removed != null)
                {
                    OnPropertyChanged(nameof(BusyMessage));
                }
            }

            if (--_busyCount != 0)
            {
                return;
            }

            OnIsBusyChanged();
            OnPropertyChanged(nameof(IsBusy));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Occurs when the value of the
        ///     <see cref="IsBusy" />
        ///     property changes.
        /// </summary>
        public event EventHandler IsBusyChanged;

        public IDisposable Start(string message = null)
        {
            // Events fire only when the count moves from 0 to 1, so nested Starts raise nothing
            // for IsBusy.
            if (++_busyCount == 1)
            {
                OnIsBusyChanged();
                OnPropertyChanged(nameof(IsBusy));
            }

            if (_messages == null)
            {
                _messages = new List<string>();
            }

            _messages.Add(message);
            if (message == null) return this;
            OnPropertyChanged(nameof(BusyMessage));

            return this;
        }

        /// <summary>
        ///     Raises the
        ///     <see cref="IsBusyChanged" />
        ///     event.
        /// </summary>
        private void OnIsBusyChanged()
        {
            IsBusyChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
