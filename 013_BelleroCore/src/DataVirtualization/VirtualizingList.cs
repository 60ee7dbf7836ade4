/*
 * Presents a remote, paged result set to WPF as a read-only IList whose Count is the full row
 * count, while only a few pages are held in memory. Reading an index maps it to a page. A missing
 * page near the visible window is created filled with placeholders and loaded in the background.
 * When rows arrive they replace the placeholders, and Replace notifications are raised on the
 * dispatcher. Pages outside the window, except page 0, are dropped once unused for longer than
 * PageTimeout. RefreshAsync clears all pages and recounts, and callers must make it and the
 * indexer run on the owning dispatcher thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using Domain.Core.Common;
using SortDescription = Domain.Core.Common.SortDescription;

namespace Bellero.Core.DataVirtualization
{
    public sealed partial class VirtualizingList : DispatcherObject, IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private bool _isEnabled;
        private object _placeHolder;
        private PageFilters _filters;
        private IList<SortDescription> _sortDescriptions;
        private int _count;
        private bool _isLoading;
        /// <summary>
        /// Maps a page number to its cached rows. Page n holds indexes n*PageSize up to
        /// (n+1)*PageSize-1.
        /// </summary>
        private readonly Dictionary<int, Page> _pages;

        private const string IndexerName = "Item[]";
        /// <summary>
        /// Learned from the first non-empty loaded page. Once known, it lets the placeholder carry
        /// the same readable property names with null values.
        /// </summary>
        private Type _itemType;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When disabled no data-loading occurs, inlcuding counting
        /// </summary>
        public bool IsEnabled
        {
            // Each real change raises PropertyChanged and starts a full refresh. When the value is
            // false, that refresh reports zero rows.
            get => _isEnabled;
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged();
                RefreshAsync();
            }
        }

        public int PageTimeout { get; }

        public int PageSize { get; }

        /// <summary>
        /// Set by the view. Together with CountOfVisibleItems it decides which pages are loaded
        /// eagerly and which are kept from eviction.
        /// </summary>
        public int FirstVisibleItemIndex { get; set; }

        public int CountOfVisibleItems { get; set; }

        public IPagedItemsSource ItemsSourceProvider { get; }



        private const int DefaultPageSize = 100;
        private const int DefaultPageTimeout = 30000;

        /// <summary>
        /// Pages of 100 items, dropped after 30 seconds out of view.
        /// </summary>
        public VirtualizingList(IPagedItemsSource itemsSourceProvider, object placeHolder = null)
        {
            ItemsSourceProvider = itemsSourceProvider ?? throw new ArgumentNullException(nameof(itemsSourceProvider));
            _placeHolder = placeHolder;
            _pages = new Dictionary<int, Page>();
            PageSize = DefaultPageSize;
            PageTimeout = DefaultPageTimeout;
        }

        /// <summary>
        /// Page sizes of 25 or less are rejected, so the smallest allowed size is 26. The chained
        /// constructor has already set the defaults.
        /// </summary>
        public VirtualizingList(IPagedItemsSource itemsSourceProvider, int pageSize, object placeHolder = null)
            : this(itemsSourceProvider, placeHolder)
        {
            if (pageSize <= 25)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize));
            }
            PageSize = pageSize;
        }

        public VirtualizingList(IPagedItemsSource itemsSourceProvider, int pageSize, int pageTimeout, object placeHolder = null)
            : this(itemsSourceProvider, pageSize, placeHolder)
        {
            PageTimeout = pageTimeout;
        }

        /// <summary>
        /// Count is reset to zero first, so a disabled list or a cancelled count leaves the list
        /// empty. When the count is non-zero, Count, indexer and Reset notifications are raised
        /// here on the dispatcher, and true tells RefreshAsync not to raise them a second time.
        /// </summary>
        private async Task<bool> GetAndSetCountAsync()
        {
            Count = 0;
            IsLoading = true;

            try
            {
                if (IsEnabled)
                {
                    Count = await ItemsSourceProvider.GetCountAsync(Filters);
                }
            }
            catch (TaskCanceledException)
            {
            }

            IsLoading = false;

            if (Count == 0)
            {
                return false;
            }

            await Dispatcher.InvokeAsync(() =>
            {
                RaisePropertyChange(nameof(Count));
                RaisePropertyChange(IndexerName);
                RaiseCollectionReset();
            }, DispatcherPriority.DataBind);

            return true;
        }

        /// <summary>
        /// With PageSize 100, FirstVisibleItemIndex 250 and 30 visible rows, the window is pages 2
        /// to 2. Index 320 (page 3, one past the window) is loaded. Index 450 (page 4) is not
        /// loaded: it returns cached rows or a placeholder. Page 0 is always loaded on demand.
        /// </summary>
        private object GetItemAt(int index)
        {
            Dispatcher.VerifyAccess();

            var pageIndex = index / PageSize;
            var pageOffset = index % PageSize;
            var (firstPageInView, lastPageInView) = GetPagesInView();
            Page page;

            if (pageIndex != 0 && (pageIndex < firstPageInView - 1 || pageIndex > lastPageInView + 1))
            {
                CleanUpPages();

                return _pages.TryGetValue(pageIndex, out page) ? page[pageOffset] : GetPlaceHolder();
            }
            
            page = RequestPage(pageIndex);
            CleanUpPages();
            return page[pageOffset];
        }

        /// <summary>
        /// An explicit placeholder wins. Before any rows have loaded, a shared empty marker is
        /// returned. After that, an expando with every readable property of the row type set to
        /// null is built once and cached, so all later slots share that one object.
        /// </summary>
        public object GetPlaceHolder()
        {
            if (_placeHolder != null)
            {
                return _placeHolder;
            }

            if (_itemType == null)
            {
                return EmptyItemPlaceHolder.Instance;
            }

            IDictionary<string, object> obj = new ExpandoObject();
            foreach (var property in _itemType.GetProperties().Where(p => p.CanRead))
            {
                obj[property.Name] = null;
            }

            _placeHolder = obj;
            return obj;
        }

        /// <summary>
        /// A new page is stored before its load starts, so repeated reads of the same index during
        /// the load find it and do not start a second fetch.
        /// </summary>
        private Page RequestPage(int pageIndex)
        {
            if (!_pages.TryGetValue(pageIndex, out var result))
            {
                result = new Page(PageSize, this);
                _pages.Add(pageIndex, result);
                result.LastAccessedAt = DateTime.Now;

                LoadPage(pageIndex);
            }
            else
            {
                result.LastAccessedAt = DateTime.Now;
            }

            return result;
        }

        /// <summary>
        /// Keeps the page object it started with and compares it after the await, so rows fetched
        /// before a refresh are not written into a rebuilt cache. A page evicted during the fetch
        /// is no longer found, and FillPage then returns no events.
        /// </summary>
        private async void LoadPage(int pageIndex)
        {
            IsLoading = true;
            _pages.TryGetValue(pageIndex, out var requestedPage);
            try
            {
                var pageRequest = new PageRequest(pageIndex * PageSize, PageSize, SortDescriptions, Filters);

                var items = await ItemsSourceProvider.GetItemsAsync(pageRequest).ConfigureAwait(true);
                // A newer page object for this index means the cache was rebuilt; these rows are stale.
                if (_pages.TryGetValue(pageIndex, out var currentPage) && !ReferenceEquals(currentPage, requestedPage))
                {
                    return;
                }
                if (_itemType == null && items.Count > 0)
                {
                    _itemType = items[0]?.GetType();
                }

                // The page is filled at once, but the notifications are queued. When they run,
                // only rows below the count at that moment are announced, so rows past a shrunken
                // count raise nothing.
                var eventArgs = FillPage(items, pageIndex);
                Dispatcher.InvokeAsync(() => {
                    var actual = _count;
                    foreach (var e in eventArgs)
                    {
                        if (e.NewStartingIndex < actual)
                        {
                            OnCollectionChanged(e);
                        }
                    }
                }, DispatcherPriority.DataBind);
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                IsLoading = false;
            }
        }

        private (int startPageIndex, int endPageIndex) GetPagesInView()
        {
            // A view that has not reported its height is treated as showing 10 rows. For example,
            // first index 95 gives the window pages 0 to 1.
            var countOfVisibleItems = CountOfVisibleItems < 1 ? 10 : CountOfVisibleItems;
            return (FirstVisibleItemIndex / PageSize, (FirstVisibleItemIndex + countOfVisibleItems) / PageSize);
        }

        /// <summary>
        /// Fewer rows than the page size leave the remaining slots as placeholders, and more rows
        /// throw. Each replaced slot yields a Replace event at its absolute index
        /// pageIndex*PageSize+offset.
        /// </summary>
        private List<NotifyCollectionChangedEventArgs> FillPage(IList items, int pageIndex)
        {
            var eventArgs = new List<NotifyCollectionChangedEventArgs>(items.Count);
            if (!_pages.TryGetValue(pageIndex, out var page))
            {
                return eventArgs;
            }

            if (items.Count > page.Items.Length)
            {
                throw new InvalidOperationException("Page overflow.");
            }

            var actual = pageIndex * PageSize;
            for (var offset = 0; offset < items.Count; offset++)
            {
                var oldItem = page.Items[offset];
                page.Items[offset] = items[offset];
                eventArgs.Add(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Replace,
                    items[offset],
                    oldItem,
                    actual + offset));
            }

            return eventArgs;
        }

        private void CleanUpPages()
        {
            // The keys are copied first because pages are removed from the dictionary inside the
            // loop.
            int[] keys = _pages.Keys.ToArray();
            var (firstPageInView, lastPageInView) = GetPagesInView();

            foreach (var key in keys)
            {
                var page = _pages[key];
                // do not remove first page from the dictionary
                if (key == 0)
                {
                    continue;
                }

                // Pages in the visible window, or one page on either side of it, are never
                // evicted, however old their access time is.
                if (key >= firstPageInView - 1 && key <= lastPageInView + 1)
                {
                    continue;
                }

                if ((DateTime.Now - page.LastAccessedAt).TotalMilliseconds > PageTimeout)
                {
                    _pages.Remove(key);
                }
            }
        }

        /// <summary>
        /// When the recount finds zero rows, the Count, indexer and Reset notifications are raised
        /// here instead, so bound views still clear.
        /// </summary>
        public async Task RefreshAsync()
        {
            Dispatcher.VerifyAccess();
            _pages.Clear();
            if (await GetAndSetCountAsync().ConfigureAwait(true)) return;

            RaisePropertyChange(nameof(Count));
            RaisePropertyChange(IndexerName);
            RaiseCollectionReset();
        }

        /// <summary>
        /// Null is stored as given, but reads return PageFilters.Empty, so page requests never
        /// carry a null filter set.
        /// </summary>
        public PageFilters Filters
        {
            get => _filters ?? PageFilters.Empty;
            set => _filters = value;
        }

        public IList<SortDescription> SortDescriptions
        {
            get => _sortDescriptions ?? Array.Empty<SortDescription>();
            set => _sortDescriptions = value;
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get
            {
                Dispatcher.VerifyAccess();
                if (_count == -1)
                {
                    GetAndSetCountAsync();
                }

                return _count;
            }
            private set => _count = value;
        }

        bool IList.IsReadOnly => true;
        bool IList.IsFixedSize => false;

        object ICollection.SyncRoot { get; }

        bool ICollection.IsSynchronized => false;



        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                if (Equals(value, _isLoading))
                {
                    return;
                }

                _isLoading = value;
                OnPropertyChanged();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            Dispatcher.VerifyAccess();
            // Count is read again on each step, and every element goes through the indexer, so
            // enumerating the whole list triggers loads of pages in and near the window.
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        bool IList.Contains(object value)
        {
            return true;
        }

        int IList.IndexOf(object value)
        {
            return -1;
        }

        int IList.Add(object value)
        {
            throw ReadOnlyException();
        }

        void IList.Clear()
        {
            throw ReadOnlyException();
        }

        void IList.Insert(int index, object value)
        {
            throw ReadOnlyException();
        }

        void IList.Remove(object value)
        {
            throw ReadOnlyException();
        }

        void IList.RemoveAt(int index)
        {
            throw ReadOnlyException();
        }

        /// <summary>
        /// Negative indexes throw. Indexes at or beyond the current count return null instead of
        /// throwing, which covers reads made while the count is being refreshed.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                var count = Count;
                if (index >= count)
                {
                    return null;
                }

                return GetItemAt(index);
            }
            set => throw ReadOnlyException();
        }

        private static Exception ReadOnlyException()
        {
            return new NotSupportedException("Collection is readonly");
        }

        private void RaisePropertyChange(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private void RaiseCollectionReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Holds one page of rows. Every slot starts as the list's placeholder. The access time is
        /// updated on each request and read by CleanUpPages.
        /// </summary>
        private class Page
        {
            public Page(int pageSize, VirtualizingList virtualizingList)
            {
                Items = new object[pageSize];
                for (var i = 0; i < pageSize; i++)
                {
                    Items[i] = virtualizingList.GetPlaceHolder();
                }
            }

            public object[] Items { get; }

            public object this[int index] => Items[index];

            public DateTime LastAccessedAt { get; set; }
        }

        /// <summary>
        /// The private constructor means only the single shared Instance exists. It marks unloaded
        /// slots before any row type is known.
        /// </summary>
        private sealed class EmptyItemPlaceHolder
        {
            private EmptyItemPlaceHolder() { }

            public static readonly EmptyItemPlaceHolder Instance = new EmptyItemPlaceHolder();
        }
    }
}
