using System;
using System.Collections.Generic;
using System.Windows;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Bellero.Core.ViewManagement;
using Bellero.UI.Shared.Common;
using Domain.Core.BindingSystem;

namespace Bellero.Core.BindingManagement
{
	/// <summary>
	///     Provides services to manage dialogs that allow the users to modify a binding.
	/// </summary>
	public class BindingSelectorDialogManager : IBindingSelectorDialogManager
	{
		#region Construction and Destruction

		/// <summary>
		///     Initializes a new instance of the <see cref="BindingSelectorDialogManager" /> class.
		/// </summary>
		/// <param name="uiServiceProvider">
		///     The UI service provider.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     Thrown if <paramref name="uiServiceProvider" /> is <c>null</c>.
		/// </exception>
		public BindingSelectorDialogManager(IUIServiceProvider uiServiceProvider)
		{
			_uiServiceProvider = uiServiceProvider ?? throw new ArgumentNullException(nameof(uiServiceProvider));
			// If no application service is registered, the dialog service stays null, and
			// ShowDialog then throws.
			_dialogService = _uiServiceProvider.Resolve<Bellero.Core.ApplicationServices.IApplicationService>()?.DialogService;
			_bindingTypeToSelectorMap = new Dictionary<BindingType, ViewCompositionKey>();
		}

		#endregion

		#region IBindingSelectorDialogManager Implementation

		/// <summary>
		/// Indicates a selector dialog is open.
		/// </summary>
		public bool IsDialogOpen { get; private set; }

		/// <summary>
		///     Registers the binding selector to the specified binding type. The selector is free threaded and can be used by
		///     any source.
		/// </summary>
		/// <param name="bindingType">
		///     Type of the binding.
		/// </param>
		/// <param name="viewCompositionKey">
		///     The container key of the selector module that is used to render the content of the dialog.
		/// </param>
		public void RegisterBindingSelector(BindingType bindingType, ViewCompositionKey viewCompositionKey)
		{
			// The first registration for a binding type wins, and later registrations for the same
			// type are ignored.
			if (!_bindingTypeToSelectorMap.ContainsKey(bindingType))
			{
				_bindingTypeToSelectorMap.Add(bindingType, viewCompositionKey);
			}
		}

		/// <summary>
		///     Shows the dialog followed by updating the specified <paramref name="options"/>.
		/// </summary>
        /// <param name="options">
		///     The options.
        /// </param>
        /// <returns>
		///     The <see cref="BindingDialogResult"/> returned by the dialog, or <c>null</c> if the dialog returned no such result.
        /// </returns>
		/// <exception cref="ArgumentNullException">
		///     Thrown if <paramref name="options"/> is <c>null</c>.
		/// </exception>
		public BindingDialogResult ShowDialog(BindingSelectorDialogOptions options)
		{
			if (options is null)
			{
				throw new ArgumentNullException(nameof(options));
			}

			// The options are copied so that the defaults and resets below do not change the
			// caller's instance.
			options = new BindingSelectorDialogOptions(options);
			options.DialogOptions ??= new DialogOptions { SizeToContent = SizeToContent.WidthAndHeight };
			if (options.BindingType == BindingType.StaticResource)
			{
				// Static resource bindings take neither a converter nor a binding mode, so both
				// editors are hidden.
				options.ShowConverter = options.ShowBindingMode = false;
			}
			// An initial value of a different binding type would not fit the selector, so the
			// dialog starts empty instead.
			if (options.InitialBindingValue != null && options.InitialBindingValue.BindingType != options.BindingType)
			{
				options.InitialBindingValue = null;
			}

			var dialogView = PrepareBindingSelectorDialogViewInfo(options);
			// The flag is reset only on normal return; if ShowDialog throws, it stays true.
			IsDialogOpen = true;
			// The main window owns the dialog, and the call blocks until the dialog closes. A
			// result of any other type becomes null.
			var result = _dialogService.ShowDialog(dialogView, Application.Current.MainWindow) as BindingDialogResult;
			IsDialogOpen = false;
			return result;
		}

		/// <summary>
		///     Gets the view model associated composition key associated with the specified binding type, if there is one.
		/// </summary>
		/// <param name="bindingType">
		///     Type of the binding.
		/// </param>
		/// <returns>
		///     The view model associated composition key associated with the specified binding type, or <c>null</c> if there is
		///     no such view model registered.
		/// </returns>
		public ViewCompositionKey GetAssociatedViewCompositionKey(BindingType bindingType)
		{
			return _bindingTypeToSelectorMap.TryGetValue(bindingType, out var key) ? key : null;
		}

		#endregion

		#region Methods

		private DialogViewInfo PrepareBindingSelectorDialogViewInfo(BindingSelectorDialogOptions options)
		{
			var selector = new BindingSelectorViewModel(options, _bindingTypeToSelectorMap, _uiServiceProvider);
			var view = new BindingSelectorView();

			// For example, BindingType.Language yields the resource key "LANGUAGE_SELECTOR_TITLE".
			var key = $"{options.BindingType}_SELECTOR_TITLE".ToUpperInvariant();
			options.DialogOptions.DialogTitle = LocalizationTextProvider.Default.GetLocalizedText("Bellero.PropertyInspector.Localization", key);
			return new DialogViewInfo(view, selector, options.DialogOptions);
		}

		#endregion

		#region Fields

		private readonly IDictionary<BindingType, ViewCompositionKey> _bindingTypeToSelectorMap;
		private readonly IUIServiceProvider _uiServiceProvider;
		private readonly IDialogService _dialogService;

		#endregion
	}
}
