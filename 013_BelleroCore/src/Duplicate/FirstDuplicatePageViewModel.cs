using System.Threading.Tasks;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    ///     View model of the first page of the duplicate wizard.
    /// </summary>
    public class FirstDuplicatePageViewModel : BindableBase, IDuplicatePageViewModel
    {
        /// <summary>
        /// The duplicate context
        /// </summary>
        private object _duplicateContext;

        /// <summary>
        ///     The duplicate context
        /// </summary>
        public object DuplicateContext
        {
            get => _duplicateContext;
            // Each assignment calls OnContextUpdated, even when the same value is set again.
            set
            {
                _duplicateContext = value;
                OnContextUpdated();
            }
        }

        /// <summary>
        ///     Gets or sets the title.
        /// </summary>
        /// <value>
        ///     The title.
        /// </value>
        public virtual string Title { get; set; }

        /// <summary>
        /// Gets or sets the Icon name.
        /// </summary>
        /// <value>The Icon.</value>
        public string IconName { get; set; }

        /// <summary>
        ///     Determines whether [this instance can skip asynchronous].
        /// </summary>
        /// <returns></returns>
        public Task<bool> CanSkipAsync()
        {
            // The first page can never be skipped.
            return Task.FromResult(false);
        }

        /// <summary>
        ///     Moves the next asynchronous.
        /// </summary>
        /// <returns></returns>
        public virtual Task<bool> MoveNextAsync()
        {
            // Always allows moving on; subclasses may override to block the step.
            return Task.FromResult(true);
        }

        /// <summary>
        ///     Called when as UserControl is active.
        /// </summary>
        /// <returns>Task indicating the asynchronous operation.</returns>
        public Task OnActiveAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hook for subclasses to react when the wizard hands over its context.
        /// </summary>
        protected virtual void OnContextUpdated()
        {
        }
    }
}
