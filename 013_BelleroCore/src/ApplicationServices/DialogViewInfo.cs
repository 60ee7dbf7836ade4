using System;
using Bellero.Core;
using Bellero.Core.Annotations;

namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Holds the dialog view information like its viewModel type, its view type, options etc..
    /// </summary>
    public class DialogViewInfo : BindableBase
    {
        [CanBeNull]
        private DialogOptions _dialogOptions;

        [CanBeNull]
        private System.Windows.FrameworkElement _view;

        [CanBeNull]
        private DialogViewModelBase _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewInfo"/> class.
        /// </summary>
        /// <param name="view">The view. (should not be null).</param>
        /// <param name="dialogViewModel">The dialog view model. (should not be null).</param>
        /// <param name="dialogOptions">The dialog options. (should not be null).</param>
        public DialogViewInfo([NotNull] System.Windows.FrameworkElement view, [NotNull] DialogViewModelBase dialogViewModel, 
            [CanBeNull] DialogOptions dialogOptions)
        {
            // Despite the CanBeNull attribute, all three arguments are required here; the
            // properties below may still be set to null later.
            _view = view ?? throw new ArgumentException("view Cannot be null");
            _viewModel = dialogViewModel ?? throw new ArgumentException("dialogViewModel Cannot be null");
            _dialogOptions = dialogOptions ?? throw new ArgumentException("dialogOptions Cannot be null");
        }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        [CanBeNull]
        public System.Windows.FrameworkElement View { get => this._view;
            // Raises a change notification so a bound dialog window can swap content after
            // construction.
            set => SetProperty(ref _view, value);
        }

        /// <summary>
        ///     Gets or sets the view model.
        /// </summary>
        /// <value>
        ///     The view model.
        /// </value>
        [CanBeNull]
        public DialogViewModelBase ViewModel { get => this._viewModel;
            set => SetProperty(ref _viewModel, value);
        }

        /// <summary>
        ///     Gets or sets the dialog options.
        /// </summary>
        /// <value>
        ///     The dialog options.
        /// </value>
        [CanBeNull]
        public DialogOptions DialogOptions { get => this._dialogOptions;
            set => SetProperty(ref _dialogOptions, value);
        }
    }
}
