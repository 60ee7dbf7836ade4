using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using JaldeMex.BrandIdentity.Controls;

namespace Bellero.Core.Duplicate
{
    /// <summary>
    /// The view for the duplicate wizard.
    /// </summary>
    public partial class DuplicateWizardView
    {
        /// <summary>
        ///     Command semaphore to allow thread safe command calls to add and remove items from the collection in the view model
        /// </summary>
        private static readonly SemaphoreSlim DuplicateCommandSemaphore = new(1, 1);

        /// <summary>
        /// Ensures that the first command will be executed before the second command can be called.
        /// </summary>
        private sealed class DuplicateCommandLock : IDisposable
        {
            //  Used to avoid calling the constructor.
            private DuplicateCommandLock()
            {
            }

            /// <summary>
            /// Releasing the semaphore here lets a using block free the lock even when the handler
            /// throws.
            /// </summary>
            public void Dispose() => DuplicateCommandSemaphore.Release();

            /// <summary>
            /// The lock instance is made before waiting, so only a caller that has acquired the
            /// semaphore gets it back to dispose.
            /// </summary>
            public static async Task<IDisposable> WaitAsync()
            {
                var lockObj = new DuplicateCommandLock();
                await DuplicateCommandSemaphore.WaitAsync().ConfigureAwait(true);
                return lockObj;
            }
        }

        public DuplicateWizardView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Called when [next on click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.InvalidOperationException">Expected Data Context is DuplicateDialogManager</exception>
        private async void Next_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as DuplicateDialogManager ??
                            throw new InvalidOperationException(
                                "Expected Data Context is DuplicateDialogManager");
            //  Need to lock here , to avoid end users from calling it too many times.
            using var _ = await DuplicateCommandLock.WaitAsync().ConfigureAwait(true);
            var currentPageVm = GetCurrentPage();
            // A page that refuses to move on keeps the wizard where it is.
            if (currentPageVm is null || !await currentPageVm.MoveNextAsync().ConfigureAwait(true))
            {
                return;
            }

            var nextPageVm = await viewModel.NextAsync(currentPageVm).ConfigureAwait(true);
            if (nextPageVm is null)
            {
                return;
            }

            // When the manager returns the same page, it is the last step, so the wizard commits
            // with OkCommand and closes.
            if (!ReferenceEquals(currentPageVm, nextPageVm))
            {
                // First throws if no page has this view model as DataContext.
                WizardControl.SelectedIndex = WizardControl.Pages.IndexOf(
                    WizardControl.Pages.OfType<ContentControl>().First(x => x.DataContext == nextPageVm));
                await nextPageVm.OnActiveAsync().ConfigureAwait(true);
            }
            else
            {
                viewModel.OkCommand.Execute(null);
                CloseDialog();
            }
        }

        /// <summary>
        ///     Gets the current page.
        /// </summary>
        /// <returns></returns>
        private IDuplicatePageViewModel GetCurrentPage()
        {
            if (WizardControl.Pages[WizardControl.SelectedIndex] is ContentControl content &&
                content.DataContext is IDuplicatePageViewModel currentPageVm)
            {
                return currentPageVm;
            }

            return null;
        }

        /// <summary>
        ///     Called when [back on click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.InvalidOperationException">Expected Data Context is DuplicateDialogManager</exception>
        private async void Back_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as DuplicateDialogManager ??
                            throw new InvalidOperationException(
                                "Expected Data Context is DuplicateDialogManager");
            //  Need to lock here , to avoid end users from calling it too many times.
            using var _ = await DuplicateCommandLock.WaitAsync().ConfigureAwait(true);
            var nextPageVm = await viewModel.BackAsync(GetCurrentPage()).ConfigureAwait(true);
            if (nextPageVm is null)
            {
                return;
            }

            // When going back from the first page, the same page comes back and nothing changes.
            if (ReferenceEquals(GetCurrentPage(), nextPageVm))
            {
                return;
            }

            WizardControl.SelectedIndex = WizardControl.Pages.IndexOf(
                WizardControl.Pages.OfType<ContentControl>().First(x => x.DataContext == nextPageVm));
            await nextPageVm.OnActiveAsync().ConfigureAwait(true);
        }

        /// <summary>
        ///     Called when [cancel on click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private async void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            using var _ = await DuplicateCommandLock.WaitAsync().ConfigureAwait(true);
            CloseDialog();
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        private void CloseDialog()
        {
            Window.GetWindow(this)?.Close();
        }

        /// <summary>
        ///     Occurs when the restart is requested by the user.
        /// </summary>
        public RequestRestartAsync RequestRestart;

        /// <summary>
        ///     Called when [restart on click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private async void Restart_OnClick(object sender, RoutedEventArgs e)
        {
            using var _ = await DuplicateCommandLock.WaitAsync().ConfigureAwait(true);

            if (RequestRestart is not null)
            {
                await RequestRestart().ConfigureAwait(true);
            }

            // Moving away from page 0 before returning to it makes SelectedIndex really change, so
            // the wizard refreshes even when already on the first page.
            if (WizardControl.SelectedIndex == 0)
            {
                WizardControl.SelectedIndex++;
            }

            WizardControl.SelectedIndex = 0;
        }
    }
}
