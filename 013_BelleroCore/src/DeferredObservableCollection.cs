/*
 * Extends ObservableCollection so a batch of changes can run without per-item events. While
 * suspended, collection and property change notifications are dropped rather than queued. Resuming
 * replaces them with one Count change, one indexer change and a Reset.
 */
namespace Bellero.Core
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;

    public class DeferredObservableCollection<T> : ObservableCollection<T>
    {
        private const string ItemIdentifier = @"Item[]";

        private bool _isSuspended;

        public void SuspendNotifications()
        {
            _isSuspended = true;
        }

        public void ResumeNotifications()
        {
            // Resuming when not suspended does nothing, so a stray call sends no Reset.
            if (!_isSuspended)
            {
                return;
            }

            _isSuspended = false;
            // Listeners must rebuild from the Reset because the individual events were discarded;
            // "Item[]" is the name ObservableCollection uses for indexer changes.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs(ItemIdentifier));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_isSuspended)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_isSuspended)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
