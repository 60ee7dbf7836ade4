/*
 * Buffers add and remove requests per item and applies them in batches to an observable collection
 * on the WPF dispatcher. Add and Remove record the net pending action per item under a lock, and
 * InitProcessQueue then either flushes at once or arms a one-shot 500 ms timer. A flush hands the
 * pending dictionary to the dispatcher at Background priority, where UpdateObservable applies it
 * and raises ProcessingQueueCompleted. Clear and Dispose drop pending work and empty the
 * collection on the UI thread.
 */
namespace Bellero.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    public sealed class MessageQueue<T> : BindableBase, IDisposable
    {
        /// <summary>
        /// With pushFrequently off, this is the pending count that forces an immediate flush.
        /// </summary>
        private const int MaxQueueSize = 200000;

        private readonly DeferredObservableCollection<T> _messages;

        private readonly bool _pushFrequently;

        private readonly object _queueLock = new object();

        private readonly int MinQueueSize = 5000;

        private DateTime? _lastPushTime;

        /// <summary>
        /// Keyed by item, so each item has at most one pending entry; after each flush it is set to
        /// null and the next change starts a new dictionary.
        /// </summary>
        private Dictionary<T, MessageHolder> _messageQueue;

        private Timer _queueFlushTimer;

        private DispatcherOperation _dispatcherOperation;

        public MessageQueue(bool pushFrequently = true)
        {
            _messages = new DeferredObservableCollection<T>();
            _pushFrequently = pushFrequently;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event EventHandler ProcessingQueueCompleted;

        public bool HasPendingMessages
        {
            get
            {
                lock (_queueLock)
                {
                    if (_messageQueue?.Count > 0)
                    {
                        return true;
                    }

                    if (_dispatcherOperation != null)
                    {
                       // Only the most recent push is tracked, because each PushMessagesToUi
                       // overwrites this field.
                       return _dispatcherOperation.Status != DispatcherOperationStatus.Completed; 
                    }

                    return false;
                }
            }
        }

        public IEnumerable<T> Messages => _messages;

        public void Add(T message)
        {
            UpdateQueue(message, true);
        }

        public void Clear()
        {
            void ClearAction()
            {
                // Under the lock, the pending changes, the timer and any queued push are dropped
                // before the collection is emptied and this class's own CollectionChanged reports
                // a Reset.
                lock (_queueLock)
                {
                    _messageQueue = null;
                    _queueFlushTimer?.Dispose();
                    _dispatcherOperation?.Abort();
                    _dispatcherOperation = null;

                    _messages.Clear();
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
            {
                return;
            }
            if (dispatcher.CheckAccess())
            {
                ClearAction();
            }
            else
            {
                // From another thread the clear is queued, so Clear returns before the collection
                // is emptied.
                dispatcher.InvokeAsync(ClearAction);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Clear();
            }
        }

        public void Remove(T message)
        {
            UpdateQueue(message, false);
        }

        private void InitProcessQueue()
        {
            // Runs with the lock held from UpdateQueue; each change disposes the previous timer,
            // so unless a flush is forced the 500 ms wait restarts from the latest change.
            _queueFlushTimer?.Dispose();
            var shouldPushToUi = false;

            var now = DateTime.Now;

            if (!_lastPushTime.HasValue)
            {
                _lastPushTime = now;
            }
            else if (_pushFrequently)
            {
                // With frequent pushing, a second or more since the last flush forces an immediate
                // flush whatever the queue size.
                shouldPushToUi = now.Subtract(_lastPushTime.Value).TotalSeconds >= 1;
            }

            int allowedQueueSize;
            if (_pushFrequently && _lastPushTime.HasValue)
            {
                // The threshold is pending items per elapsed millisecond, clamped to 5000 through
                // 200000: with 3000 items pending after 2 ms, 3000 / 2 = 1500 is raised to 5000,
                // and 3000 < 5000 arms the timer.
                var totalMilliseconds = (now - _lastPushTime.Value).TotalMilliseconds;
                if (totalMilliseconds.Equals(0))
                {
                    // This avoids dividing by zero on the first change; one pending item then
                    // gives ceil(1 / 0.0009) = 1112, which is raised to 5000.
                    totalMilliseconds = 0.0009;
                }

                var i = (int)Math.Ceiling(_messageQueue.Count / totalMilliseconds);
                allowedQueueSize = Math.Min(MaxQueueSize, Math.Max(MinQueueSize, i));
            }
            else
            {
                allowedQueueSize = MaxQueueSize;
            }

            if (!shouldPushToUi && _messageQueue.Count < allowedQueueSize)
            {
                // A period of -1 makes the timer fire once, on a thread-pool thread whose callback
                // takes the lock itself.
                _queueFlushTimer = new Timer(_ => { ProcessQueueImpl(); }, null, 500, -1);
            }
            else
            {
                ProcessQueueImpl();
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private void ProcessQueueImpl()
        {
            lock (_queueLock)
            {
                // Restarts the rate window and detaches the dictionary, so later changes go into a
                // new batch while this one is applied.
                _lastPushTime = DateTime.Now;
                PushMessagesToUi(_messageQueue);
                _messageQueue = null;
            }
        }

        private void PushMessagesToUi(Dictionary<T, MessageHolder> newMessages)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            if (dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
            {
                return;
            }

            // The returned operation is kept for HasPendingMessages and for Abort in Clear.
            _dispatcherOperation = dispatcher.InvokeAsync(() =>
            {
                try
                {
                    UpdateObservable(newMessages);
                }
                catch (Exception)
                {
                    // catch exception due to shutting down (e.g. gallery search queue)
                }
            }, DispatcherPriority.Background);
        }

        private void UpdateObservable(Dictionary<T, MessageHolder> newMessages)
        {
            // for a larger number of new messages, batch notifications
            var useDefereble = newMessages.Count > 10;
            try
            {
                if (useDefereble)
                {
                    // The finally block makes sure notifications resume, with a single Reset, even
                    // if an Add or Remove throws.
                    _messages.SuspendNotifications();
                }

                foreach (var newMessage in newMessages.Select(m => m.Value))
                {
                    if (newMessage.IsAdd)
                    {
                        _messages.Add(newMessage.Message);
                    }
                    else
                    {
                        _messages.Remove(newMessage.Message);
                    }
                }

                // Raised before notifications resume, so with more than ten changes its handlers
                // run before _messages listeners hear of them.
                ProcessingQueueCompleted?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                if (useDefereble)
                {
                    _messages.ResumeNotifications();
                }
            }
        }

        private void UpdateQueue(T message, bool add)
        {
            // Null is rejected because the item is used as a dictionary key.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            lock (_queueLock)
            {
                if (_messageQueue == null)
                {
                    _messageQueue = new Dictionary<T, MessageHolder>();
                }

                MessageHolder messageHolder;
                // An entry already queued in the opposite direction is dropped, so add followed by
                // remove before a flush cancels out.
                if (_messageQueue.TryGetValue(message, out messageHolder))
                {
                    // if there is no actual action change (add=present or remove=removed), return
                    if (add)
                    {
                        if (messageHolder.IsAdd)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (!messageHolder.IsAdd)
                        {
                            return;
                        }
                    }

                    // Returning here skips InitProcessQueue, so the timer armed by an earlier
                    // change still decides when the rest of the batch flushes.
                    _messageQueue.Remove(message);
                    return;
                }
                else
                {
                    messageHolder = new MessageHolder(message, add);
                    _messageQueue[message] = messageHolder;
                }

                messageHolder.IsAdd = add;

                InitProcessQueue();
            }
        }

        private class MessageHolder
        {
            public MessageHolder(T message, bool isAdd)
            {
                Message = message;
                IsAdd = isAdd;
            }

            public bool IsAdd { get; set; }

            public T Message { get; }
        }
    }
}
