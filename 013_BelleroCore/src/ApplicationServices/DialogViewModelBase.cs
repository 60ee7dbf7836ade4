using System;
using System.Threading.Tasks;
using Bellero.Core.TabManagement;
using Domain.Core.Common;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    ///     Provides the base implementation for all dialog viewmodels.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase
    {
        private bool _canEnableOk;

        /// <summary>
        ///     Gets or sets a value indicating whether the Ok button is enabled.
        /// </summary>
        /// <value>
        ///     Boolean.
        /// </value>
        public bool CanEnableOk
        {
            get => this._canEnableOk;
            set => SetProperty(ref _canEnableOk, value);
        }

        /// <summary>
        /// Requests to close dialog, so, in dialog service this event subscribed to close the dialog.
        /// </summary>
        public event EventHandler RequestCloseDialog;

        /// <summary>
        /// Gets the ok command.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <summary>
        /// Gets the dialog context.
        /// </summary>
        /// <value>
        /// The dialog context.
        /// </value>
        public abstract DialogContext DialogContext { get; protected set; }

        /// <inheritdoc />
        protected DialogViewModelBase()
        {
            OkCommand = new DelegateCommand(OnExecuteOk, CanExecuteOkCommandHandler);
        }

        /// <summary>
        /// Called by the command's can-execute query; it also stores the answer in CanEnableOk so
        /// bound views follow it.
        /// </summary>
        private bool CanExecuteOkCommandHandler(object obj)
        {
            CanEnableOk = CanExecuteOkCommand(obj);
            return CanEnableOk;
        }

        /// <summary>
        /// Determines whether [can execute ok command] [the specified object].
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute ok command] ; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool CanExecuteOkCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Called when [execute ok].
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void OnExecuteOk(object obj)
        {
            // Resumes on the UI context so setting the result and raising the close event happen
            // on the dispatcher thread.
            bool canClose = await ExecuteOkAsync(obj).ConfigureAwait(true);
            // A false result is kept on the context and the dialog stays open, so the user can fix
            // input and press Ok again.
            DialogContext.DialogResult = canClose;
            if (DialogContext.DialogResult == true)
            {
                RequestCloseDialog?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Executes the ok async.
        /// </summary>
        /// <param name="obj">The object.</param>
        protected virtual Task<bool> ExecuteOkAsync(object obj)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// When dialog is closing by clicking window close button then this is invoked to check whether to cancel closing or not.
        /// </summary>
        /// <returns></returns>
        public virtual bool OnClosing()
        {
            // Returning false cancels a close started from the window's close button.
            return true;
        }
    }
}
