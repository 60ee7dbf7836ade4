/*
 * Turns a WPF TextBox into an expression editor with a completion popup and a colored text
 * overlay. Typed characters start a 200 ms debounce (ExecuteDelayed, then OnTimerTick, then
 * ShowIntellisense, then ShowIntellisensePopupAsync and GetItems). That request either filters
 * ItemsSource locally or asks the resolved completion service, and the filtered, sorted result
 * fills the template's list inside the popup. Enter, Tab, a click or a separator character commits
 * the selected item. Each text change queues an idle-priority ApplySyntaxHighlight pass, which
 * fetches tokens, paints them on a TextBlockEx laid over the now transparent TextBox text, and
 * keeps them in Tokens for bracket matching, error marks and identifier navigation. Every feature
 * depends on the template parts found in OnApplyTemplate, and read-only mode coerces several
 * related properties together.
 */
using Bellero.Core.DataVirtualization;
using Bellero.Core.Events;
using Bellero.Shared.Extensions;
using Bellero.ThemesShared.Controls;
using Bellero.UI.Shared.Common;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Intellisense;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Binding = System.Windows.Data.Binding;

namespace Bellero.Core.Controls
{
	/// <inheritdoc />
	public class IntelliSenseTextBox : TextBox
	{
		/// <summary>
		/// Resolved once in the static initializer and shared by all instances; the lazy Service
		/// and ExpressionProvider getters and OnNavigateScreen draw their services from it.
		/// </summary>
		private static readonly IDomainServiceProvider DomainServiceProvider = UIServiceProvider.Instance.Resolve<IDomainServiceProvider>();

		/// <summary>
		/// ApplyFilter uses this comparer to order items by PrimaryOrderKey and then
		/// SecondaryOrder; a null comparer keeps the order in which the source returned the items.
		/// </summary>
		public static readonly DependencyProperty SortComparerProperty = DependencyProperty.Register(
			"SortComparer",
			typeof(IComparer<string>),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(new AlphaNumericComparer())
		);

		public static readonly DependencyProperty WatermarkBrushProperty = DependencyProperty.Register(
			"WatermarkBrush", typeof(Brush), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(Brushes.Gray)
		);

		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
			"Watermark", typeof(object), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null)
		);

		/// <summary>
		/// Closing the popup (OnIsDropDownOpenChanged) clears the list's items, its selection and
		/// the stored completion info, and repaints the foreground in read-only mode; PositionPopup
		/// is what sets it to true.
		/// </summary>
		public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
			"IsDropDownOpen",
			typeof(bool),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(false, OnIsDropDownOpenChanged)
		);

		public static readonly DependencyProperty MaxDropDownHeightProperty =
			ComboBox.MaxDropDownHeightProperty.AddOwner(typeof(IntelliSenseTextBox));

		/// <summary>
		/// The coercion raises the value to MinWidth and then caps it at half the virtual screen
		/// width, so with a 3840 px screen the default double.MaxValue becomes 1920.
		/// </summary>
		public static readonly DependencyProperty MaxDropDownWidthProperty =
			DependencyProperty.Register(
				"MaxDropDownWidth",
				typeof(double),
				typeof(IntelliSenseTextBox),
				new FrameworkPropertyMetadata(
					double.MaxValue,
					null,
					CoerceMaxDropDownWidth
				)
			);

		public static readonly DependencyProperty MinPopupWidthProperty = DependencyProperty.Register(
			"MinPopupWidth", typeof(double), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(0.0)
		);

		public static readonly DependencyProperty MaxPopupWidthProperty = DependencyProperty.Register(
			"MaxPopupWidth", typeof(double), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(double.NaN)
		);

		public static readonly DependencyProperty FullSizePopupProperty = DependencyProperty.Register(
			"FullSizePopup", typeof(bool), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(true)
		);

		/// <summary>
		/// Auto places the popup at the completion character's rectangle (see PositionPopup); any
		/// other value leaves the horizontal offset at 0, the left edge of the box.
		/// </summary>
		public static readonly DependencyProperty HorizontalPositioningProperty = DependencyProperty.Register(
			"HorizontalPositioning",
			typeof(IntelliSensePositioning),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(IntelliSensePositioning.Auto)
		);

		/// <summary>
		/// Auto puts the popup just below the caret's line; any other value leaves it at
		/// ActualHeight, directly under the box.
		/// </summary>
		public static readonly DependencyProperty VerticalPositioningProperty = DependencyProperty.Register(
			"VerticalPositioning",
			typeof(IntelliSensePositioning),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(IntelliSensePositioning.Auto)
		);

		/// <summary>
		/// Either this or ItemsSource must be non-null, or ShowIntellisense returns without opening
		/// anything.
		/// </summary>
		public static readonly DependencyProperty StoreInfoProperty = DependencyProperty.Register(
			"StoreInfo", typeof(StoreInfo), typeof(IntelliSenseTextBox), new PropertyMetadata(null)
		);

		public static readonly DependencyProperty BindingTypeProperty = DependencyProperty.Register(
			"BindingType",
			typeof(BindingType),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(BindingType.None, OnBindingTypeChanged)
		);

		public static readonly DependencyProperty SupportedBindingTypesProperty = DependencyProperty.Register(
			"SupportedBindingTypes",
			typeof(BindingTypeCollection),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(null, OnSupportedBindingTypesChanged)
		);

		public static readonly DependencyProperty TargetObjectTypeProperty = DependencyProperty.Register(
			"TargetObjectType", typeof(ObjectType?), typeof(IntelliSenseTextBox), new PropertyMetadata(null)
		);

		public static readonly DependencyProperty TargetSubTypeProperty = DependencyProperty.Register(
			"TargetSubType", typeof(string), typeof(IntelliSenseTextBox), new PropertyMetadata(null)
		);

		public static readonly DependencyProperty ScreenIdProperty = DependencyProperty.Register(
			"ScreenId", typeof(Guid?), typeof(IntelliSenseTextBox), new PropertyMetadata(null)
		);

		/// <summary>
		/// When set, completions come only from this collection, filtered by case-insensitive
		/// substring against the whole text, and the service is never asked; it also lets symbols,
		/// punctuation and whitespace refresh the list.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
			"ItemsSource",
			typeof(AutoCompletionCollection),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata((PropertyChangedCallback)null)
		);

		/// <summary>
		/// Only consulted while the popup is closed; Up or Down then opens it instead of moving the
		/// caret.
		/// </summary>
		public static readonly DependencyProperty ShowIntellisenseOnArrowKeyProperty = DependencyProperty.Register(
			"ShowIntellisenseOnArrowKey", typeof(bool), typeof(IntelliSenseTextBox), new PropertyMetadata(false)
		);

		/// <summary>
		/// The coercion forces false while IsReadOnly is true; the change handler shows or hides
		/// the overlay and swaps the TextBox foreground accordingly.
		/// </summary>
		public static readonly DependencyProperty EnableSyntaxHighlightingProperty = DependencyProperty.Register(
			"EnableSyntaxHighlighting",
			typeof(bool),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(true, OnEnableSyntaxHighlightingChanged, OnCoerceEnableSyntaxHighlighting)
		);

		/// <summary>
		/// Identifier tokens whose text appears here get error marks. For a token starting with
		/// "$", the part after its first dot is also tested, so "$ctx.Name" matches an entry
		/// "Name".
		/// </summary>
		public static readonly DependencyProperty InvalidIdentifiersProperty =
			DependencyProperty.Register(
				"InvalidIdentifiers",
				typeof(ICollection<string>),
				typeof(IntelliSenseTextBox),
				new FrameworkPropertyMetadata(OnInvalidIdentifiersChanged)
			);

		public static readonly DependencyProperty AdditionalProviderNameProperty =
			DependencyProperty.Register("AdditionalProviderName", typeof(string), typeof(IntelliSenseTextBox));

		/// <summary>
		/// Sent as IgnoreEmptyText on the service request; ShowIntellisensePopupAsync overrides it
		/// to false when read-only or when the drop-down button opened the popup.
		/// </summary>
		public static readonly DependencyProperty IgnoreEmptyStringProperty = DependencyProperty.Register(
			"IgnoreEmptyString", typeof(bool), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(true)
		);

		public static readonly DependencyProperty ExcludePropertiesProperty = DependencyProperty.Register(
			"ExcludeProperties", typeof(bool), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(false)
		);



		/// <summary>
		/// The coercion forces Visible while IsReadOnly is true, whatever value was set.
		/// </summary>
		public static readonly DependencyProperty DropDownButtonVisibilityProperty = DependencyProperty.Register(
			"DropDownButtonVisibility",
			typeof(Visibility),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(Visibility.Collapsed, null, CoerceDropDownVisibility)
		);

		/// <summary>
		/// Applied in ApplyFilter before sorting; items for which it returns false never reach the
		/// list.
		/// </summary>
		public static readonly DependencyProperty CustomFilterProperty = DependencyProperty.Register(
			"CustomFilter", typeof(Func<AutoCompletionItem, bool>), typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null)
		);

		public static readonly DependencyProperty DefaultKeywordProperty = DependencyProperty.Register(
			"DefaultKeyword", typeof(string), typeof(IntelliSenseTextBox)
		);

		public static readonly DependencyProperty IncludedKeywordsProperty = DependencyProperty.Register(
			"IncludedKeywords", typeof(IList<string>), typeof(IntelliSenseTextBox)
		);

		public static readonly DependencyProperty PrefixTemplateProperty = DependencyProperty.Register(
			"PrefixTemplate", typeof(DataTemplate), typeof(IntelliSenseTextBox)
		);

		/// <summary>
		/// Only matters in read-only mode, where a true value switches GetRequiredForeground to the
		/// "Primary-2" resource.
		/// </summary>
		public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register(
			"IsPressed",
			typeof(bool),
			typeof(IntelliSenseTextBox),
			new FrameworkPropertyMetadata(false, OnIsPressedChanged)
		);

		/// <summary>
		/// Handled by OnNavigateToIdentifier; a NavigateToIdentifierCommandParams with Index -1
		/// steps through undefined binding sources, and any other index selects the named
		/// identifier in the text.
		/// </summary>
		public static readonly RoutedUICommand NavigateToIdentifierCommand = new RoutedUICommand(
			"NavigateToIdentifier", "NavigateToIdentifier", typeof(IntelliSenseTextBox)
		);

		/// <summary>
		/// Invoked from a ButtonBase, the popup opens in drop-down-button mode: the whole list is
		/// requested and the item equal to the current text is preselected.
		/// </summary>
		public static readonly RoutedUICommand ShowPopupCommand = new RoutedUICommand(
			"ShowPopup",
			"ShowCommand",
			typeof(IntelliSenseTextBox),
			new InputGestureCollection
			{
				new KeyGesture(Key.Space, ModifierKeys.Control),
				new KeyGesture(Key.F4)
			}
		);

		/// <summary>
		/// Debounce interval in milliseconds between the last trigger character and the completion
		/// request.
		/// </summary>
		private const int Delay = 200;
		/// <summary>
		/// Divisor of the virtual screen width that caps MaxDropDownWidth.
		/// </summary>
		private const double PopupMaxWidthFactor = 2.0;
		/// <summary>
		/// Popup, list and overlay come from the template in OnApplyTemplate and stay null if the
		/// template lacks them, which turns their features off.
		/// </summary>
		private Popup _popup;
		private ListBox _itemsControl;
		private TextBlockEx _syntaxHighlighter;
		/// <summary>
		/// Set only while ShowIntellisense runs, so Cancel can abort the request in flight.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Lazily resolved caches behind the Service and ExpressionProvider properties.
		/// </summary>
		private IAutoCompletionService _service;
		private IExpressionAutoCompletionProvider _expressionItemProvider;
		/// <summary>
		/// Created on first debounce and reused; Cancel stops it, so each restart produces at most
		/// one tick.
		/// </summary>
		private DispatcherTimer _dispatcherTimer;
		/// <summary>
		/// Pending highlight pass; SetText aborts it while still pending so only the latest text is
		/// tokenized.
		/// </summary>
		private DispatcherOperation _highlightOperation;
		/// <summary>
		/// Completion info of the list currently shown; InsertSelected needs its CompletionPosition
		/// to know where the word being replaced starts.
		/// </summary>
		private AutoCompletionInfo _autoCompletionInfo;
		/// <summary>
		/// Tag put on context-menu entries built from the expression provider, so they are added
		/// once and their visibility can be toggled.
		/// </summary>
		private const string IntelliSenseMenuItemIdentifier = "IntelliSenseMenuItem";
		/// <summary>
		/// True when the shown list came from the drop-down button; committing then replaces the
		/// whole text instead of the current word.
		/// </summary>
		private bool _dropDownButtonClicked;
		/// <summary>
		/// Position in the list of undefined sources for repeated Go To; SetText resets it to 0 on
		/// every edit.
		/// </summary>
		private int _navigationIndex = 0;
		/// <summary>
		/// Resolved true by OnTimerTick after a debounced popup is shown, or false by Cancel;
		/// keyboard commits await it so Enter pressed during the delay acts on the refreshed list.
		/// </summary>
		private TaskCompletionSource<bool> _intellisensePopupTask;

		/// <summary>
		/// Token kinds without an entry, such as identifiers, are drawn with the overlay's own
		/// foreground (see GetSyntaxColor).
		/// </summary>
		private static readonly Dictionary<SimpleTokenType, Brush> SyntaxColors = new()
		{
			{ SimpleTokenType.ReservedWord, Brushes.Blue },
			{ SimpleTokenType.StringLiteral, CreateBrush(163, 21, 21) },
			{ SimpleTokenType.NumericLiteral, CreateBrush(9, 134, 88) },
			{  SimpleTokenType.BooleanLiteral, Brushes.Blue },
			{  SimpleTokenType.Invalid, Brushes.Red }
		};

		private static readonly Brush ErrorBrush = Brushes.Red;

		/// <summary>
		/// TextBoxView inside the content host, found by type name and cached; OnApplyTemplate
		/// resets it because it belongs to the previous template.
		/// </summary>
		private UIElement _textBoxView;
		private UIElement _contentHost;

		public IComparer<string> SortComparer
		{
			get => (IComparer<string>)GetValue(SortComparerProperty);
			set => SetValue(SortComparerProperty, value);
		}

		public Brush WatermarkBrush
		{
			get => GetValue(WatermarkBrushProperty) as Brush;
			set => SetValue(WatermarkBrushProperty, value);
		}

		public object Watermark
		{
			get => GetValue(WatermarkProperty);
			set => SetValue(WatermarkProperty, value);
		}

		public bool IsDropDownOpen
		{
			get => (bool)GetValue(IsDropDownOpenProperty);
			set => SetValue(IsDropDownOpenProperty, value);
		}

		public double MaxDropDownHeight
		{
			get => (double)GetValue(MaxDropDownHeightProperty);
			set => SetValue(MaxDropDownHeightProperty, value);
		}

		public double MaxDropDownWidth
		{
			get => (double)GetValue(MaxDropDownWidthProperty);
			set => SetValue(MaxDropDownWidthProperty, value);
		}

		public double MinPopupWidth
		{
			get => (double)GetValue(MinPopupWidthProperty);
			set => SetValue(MinPopupWidthProperty, value);
		}

		public double MaxPopupWidth
		{
			get => (double)GetValue(MaxPopupWidthProperty);
			set => SetValue(MaxPopupWidthProperty, value);
		}

		public bool FullSizePopup
		{
			get => (bool)GetValue(FullSizePopupProperty);
			set => SetValue(FullSizePopupProperty, value);
		}

		public IntelliSensePositioning HorizontalPositioning
		{
			get => (IntelliSensePositioning)GetValue(HorizontalPositioningProperty);
			set => SetValue(HorizontalPositioningProperty, value);
		}

		public IntelliSensePositioning VerticalPositioning
		{
			get => (IntelliSensePositioning)GetValue(VerticalPositioningProperty);
			set => SetValue(VerticalPositioningProperty, value);
		}

		public StoreInfo StoreInfo
		{
			get => (StoreInfo)GetValue(StoreInfoProperty);
			set => SetValue(StoreInfoProperty, value);
		}

		public BindingType BindingType
		{
			get => (BindingType)GetValue(BindingTypeProperty);
			set => SetValue(BindingTypeProperty, value);
		}

		public BindingTypeCollection SupportedBindingTypes
		{
			get => (BindingTypeCollection)GetValue(SupportedBindingTypesProperty);
			set => SetValue(SupportedBindingTypesProperty, value);
		}

		public ObjectType? TargetObjectType
		{
			get => (ObjectType?)GetValue(TargetObjectTypeProperty);
			set => SetValue(TargetObjectTypeProperty, value);
		}

		public string TargetSubType
		{
			get => (string)GetValue(TargetSubTypeProperty);
			set => SetValue(TargetSubTypeProperty, value);
		}

		public Guid? ScreenId
		{
			get => (Guid?)GetValue(ScreenIdProperty);
			set => SetValue(ScreenIdProperty, value);
		}

		public AutoCompletionCollection ItemsSource
		{
			get => (AutoCompletionCollection)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public bool ShowIntellisenseOnArrowKey
		{
			get => (bool)GetValue(ShowIntellisenseOnArrowKeyProperty);
			set => SetValue(ShowIntellisenseOnArrowKeyProperty, value);
		}

		public bool EnableSyntaxHighlighting
		{
			get => (bool)GetValue(EnableSyntaxHighlightingProperty);
			set => SetValue(EnableSyntaxHighlightingProperty, value);
		}

		public ICollection<string> InvalidIdentifiers
		{
			get => GetValue(InvalidIdentifiersProperty) as ICollection<string>;
			set => SetValue(InvalidIdentifiersProperty, value);
		}

		public string AdditionalProviderName
		{
			get => GetValue(AdditionalProviderNameProperty) as string;
			set => SetValue(AdditionalProviderNameProperty, value);
		}

		public bool IgnoreEmptyString
		{
			get => (bool)GetValue(IgnoreEmptyStringProperty);
			set => SetValue(IgnoreEmptyStringProperty, value);
		}

		public bool ExcludeProperties
		{
			get => (bool)GetValue(ExcludePropertiesProperty);
			set => SetValue(ExcludePropertiesProperty, value);
		}


		public Visibility DropDownButtonVisibility
		{
			get => (Visibility)GetValue(DropDownButtonVisibilityProperty);
			set => SetValue(DropDownButtonVisibilityProperty, value);
		}

		public Func<AutoCompletionItem, bool> CustomFilter
		{
			get => (Func<AutoCompletionItem, bool>)GetValue(CustomFilterProperty);
			set => SetValue(CustomFilterProperty, value);
		}

		public string DefaultKeyword
		{
			get => GetValue(DefaultKeywordProperty) as string;
			set => SetValue(DefaultKeywordProperty, value);
		}

		public IList<string> IncludedKeywords
		{
			get => GetValue(IncludedKeywordsProperty) as IList<string>;
			set => SetValue(IncludedKeywordsProperty, value);
		}

		public DataTemplate PrefixTemplate
		{
			get => GetValue(PrefixTemplateProperty) as DataTemplate;
			set => SetValue(PrefixTemplateProperty, value);
		}

		public bool IsPressed
		{
			get => (bool)GetValue(IsPressedProperty);
			set => SetValue(IsPressedProperty, value);
		}

		/// <summary>
		/// Resolved on first use and cached; if the provider returns null, the next access tries
		/// again.
		/// </summary>
		private IAutoCompletionService Service
		{
			get
			{
				if (_service != null)
				{
					return _service;
				}

				_service = DomainServiceProvider.GetService<IAutoCompletionService>();
				return _service;
			}
		}

		/// <summary>
		/// Cached expression provider whose items fill the context menu for Expression bindings.
		/// </summary>
		private IExpressionAutoCompletionProvider ExpressionProvider
		{
			get
			{
				if (_expressionItemProvider != null)
				{
					return _expressionItemProvider;
				}

				var providers = DomainServiceProvider.GetService<IAutoCompletionProviders>();
				_expressionItemProvider = providers.GetProvider<IExpressionAutoCompletionProvider>();
				return _expressionItemProvider;
			}
		}

		/// <summary>
		/// Tokens of the last highlight pass, sorted by StartIndex; set to null when the service
		/// returns none. Bracket matching, error marks and navigation all read it.
		/// </summary>
		protected IList<SimpleToken> Tokens { get; private set; }

		/// <summary>
		/// The coerce callbacks below make read-only mode one line, unwrapped, without scrollbars
		/// and without a caret; OnReadOnlyChanged re-runs them whenever IsReadOnly flips.
		/// </summary>
		static IntelliSenseTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(typeof(IntelliSenseTextBox)));
			IsReadOnlyCaretVisibleProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null, CoerceReadOnlyCaretVisibility));
			VerticalScrollBarVisibilityProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null, CoerceVerticalScrollbarVisibility));
			HorizontalScrollBarVisibilityProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null, CoerceHorizontalScrollbarVisibility));
			TextWrappingProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null, CoerceTextWrapping));
			MaxLinesProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(null, CoerceMaxLines));
			IsReadOnlyProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(OnReadOnlyChanged));
			IsEnabledProperty.OverrideMetadata(typeof(IntelliSenseTextBox), new FrameworkPropertyMetadata(OnIsEnabledChanged));
		}

		public IntelliSenseTextBox()
		{
			CommandBindings.Add(new CommandBinding(NavigateToIdentifierCommand, OnNavigateToIdentifier));
			// The command runs only while the box is enabled; the source's type decides between
			// normal and drop-down-button mode.
			CommandBindings.Add(new CommandBinding(ShowPopupCommand, async (_, e) => { await ShowIntellisense(e.OriginalSource is ButtonBase).ConfigureAwait(true); },
				(_, e) =>
				{
					e.CanExecute = IsEnabled;
				}));
			// The text view exists only once the template is realized, so the overlay's width
			// binding is set up on Loaded.
			Loaded += (_, _) => UpdateWrapping();
		}

		private static object CoerceMaxLines(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).IsReadOnly ? 1 : baseValue;
		}

		private static object CoerceTextWrapping(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).IsReadOnly ? TextWrapping.NoWrap : baseValue;
		}

		private static object CoerceHorizontalScrollbarVisibility(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).IsReadOnly ? ScrollBarVisibility.Hidden : baseValue;
		}

		private static object CoerceVerticalScrollbarVisibility(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).IsReadOnly ? ScrollBarVisibility.Hidden : baseValue;
		}

		private static object CoerceReadOnlyCaretVisibility(DependencyObject d, object baseValue)
		{
			// The read-only caret shows only if requested and the box is not read-only.
			return (bool)baseValue && !((IntelliSenseTextBox)d).IsReadOnly;
		}

		private static object CoerceDropDownVisibility(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).IsReadOnly ? Visibility.Visible : baseValue;
		}

		private static object OnCoerceEnableSyntaxHighlighting(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).IsReadOnly ? false : baseValue;
		}

		/// <summary>
		/// The dependents are coerced first, so ApplyEnableSyntaxHighlighting sees the coerced
		/// EnableSyntaxHighlighting before SetText refreshes the overlay.
		/// </summary>
		private static void OnReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			d.CoerceValue(EnableSyntaxHighlightingProperty);
			d.CoerceValue(IsReadOnlyCaretVisibleProperty);
			d.CoerceValue(DropDownButtonVisibilityProperty);
			d.CoerceValue(VerticalScrollBarVisibilityProperty);
			d.CoerceValue(HorizontalScrollBarVisibilityProperty);
			d.CoerceValue(TextWrappingProperty);
			d.CoerceValue(MaxLinesProperty);
			var view = (IntelliSenseTextBox)d;
			view.ApplyEnableSyntaxHighlighting();
			view.SetText();
		}

		private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntelliSenseTextBox)d).ApplyIsEnabled();
		}

		private void ApplyIsEnabled()
		{
			if (_syntaxHighlighter != null)
			{
				// The overlay draws the visible text while the TextBox glyphs are transparent, so
				// disabling is shown by dimming the overlay to 60 %.
				_syntaxHighlighter.Opacity = IsEnabled ? 1.0 : 0.6;
			}

			ApplyEnableSyntaxHighlighting();
		}

		/// <summary>
		/// Without wrapping, the overlay sizes to its own text; with wrapping, its width is bound
		/// to the text view's ActualWidth so its lines break where the TextBox's do.
		/// </summary>
		private void UpdateWrapping()
		{
			var textBoxView = GetTextBoxView();
			if (_syntaxHighlighter == null || textBoxView == null)
			{
				return;
			}

			// This drops any earlier local width or binding before the mode is chosen.
			_syntaxHighlighter.ClearValue(WidthProperty);
			if (TextWrapping == TextWrapping.NoWrap)
			{
				BindingOperations.ClearBinding(_syntaxHighlighter, WidthProperty);
			}
			else
			{
				// this will calculate the desired text height.
				_syntaxHighlighter.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = textBoxView, Mode = System.Windows.Data.BindingMode.OneWay });
			}
		}

		private UIElement GetTextBoxView()
		{
			if (_textBoxView == null)
			{
				// The view is matched by its type name under the content host; the result stays
				// null until the template parts exist.
				_textBoxView = _contentHost?.GetVisualChild(o => o.GetType().Name.Contains("TextBoxView")) as UIElement;
			}

			return _textBoxView;
		}

		/// <summary>
		/// After every arrange, the overlay is shifted by a TranslateTransform to the text view's
		/// offset inside the content host, so the colored glyphs sit exactly over the transparent
		/// ones.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			var arrangeOverride = base.ArrangeOverride(arrangeBounds);
			var textBoxView = GetTextBoxView();
			if (textBoxView == null || _syntaxHighlighter == null)
			{
				return arrangeOverride;
			}

			var position = textBoxView.TransformToAncestor(_contentHost).Transform(new Point());
			// we set the translation to the same position, this will ensure
			// we are at the same top left position.
			var tt = _syntaxHighlighter.RenderTransform as TranslateTransform;
			if (tt == null)
			{
				_syntaxHighlighter.RenderTransform = tt = new TranslateTransform();
			}

			tt.X = position.X;
			tt.Y = position.Y;

			return arrangeOverride;
		}

		/// <summary>
		/// The overlay is updated before base, so TextChanged handlers already see the new
		/// highlight pass queued.
		/// </summary>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			SetText();
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Copies the text to the overlay at once (uncolored) and queues the tokenizing pass, so
		/// the visible text never lags the input even if coloring does.
		/// </summary>
		protected virtual void SetText()
		{
			// we need to reset this on every text change to make the success rate high, that we 'Goto' 'Undefined' successfully.
			_navigationIndex = 0;
			if (!IsSyntaxHighlightingPossible())
			{
				return;
			}

			if (_syntaxHighlighter != null)
			{
				_syntaxHighlighter.Text = Text;
			}

			// Cancel the previous operation.
			if (_highlightOperation is { Status: DispatcherOperationStatus.Pending })
			{
				_highlightOperation.Abort();
			}

			// ContextIdle lets input and layout run before the highlight pass.
			_highlightOperation = Dispatcher.InvokeAsync(ApplySyntaxHighlight, DispatcherPriority.ContextIdle);
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Font changes move glyphs, so the bold bracket pair and the error marks are
			// recomputed; a wrapping change rebinds the overlay width instead.
			if (e.Property == FontFamilyProperty || e.Property == FontSizeProperty
				|| e.Property == FontStretchProperty || e.Property == FontStyleProperty
				|| e.Property == FontWeightProperty)
			{
				ShowErrorIndications();
				HighlightMatches();
			}
			else if (e.Property == TextWrappingProperty)
			{
				UpdateWrapping();
			}

			base.OnPropertyChanged(e);
		}

		protected override void OnSelectionChanged(RoutedEventArgs e)
		{
			// The bracket pair to bold depends on the caret position, so it is recomputed at idle
			// after every caret or selection change.
			if (_syntaxHighlighter != null && EnableSyntaxHighlighting)
			{
				Dispatcher.InvokeAsync(HighlightMatches, DispatcherPriority.ContextIdle);
			}

			base.OnSelectionChanged(e);
		}

		private static void OnEnableSyntaxHighlightingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntelliSenseTextBox)d).ApplyEnableSyntaxHighlighting();
		}

		private static void OnInvalidIdentifiersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntelliSenseTextBox)d).ShowErrorIndications();
		}

		/// <summary>
		/// With highlighting on, the TextBox text becomes transparent and the overlay paints it in
		/// the theme color; with it off, the overlay collapses and the TextBox gets the theme or
		/// disabled brush back.
		/// </summary>
		private void ApplyEnableSyntaxHighlighting()
		{
			if (_syntaxHighlighter == null)
			{
				return;
			}

			if (EnableSyntaxHighlighting)
			{
				_syntaxHighlighter.Visibility = Visibility.Visible;
				_syntaxHighlighter.Foreground = GetRequiredForeground();
				Foreground = Brushes.Transparent;
			}
			else
			{
				_syntaxHighlighter.Visibility = Visibility.Collapsed;
				Foreground = IsEnabled ? GetRequiredForeground() : GetDisabledForeground();
			}
		}

		private Brush GetRequiredForeground()
		{
			// Read-only with the popup open or pressed uses "Primary-2", otherwise "Primary-3"; a
			// missing resource falls back to black.
			var resourceKey = IsReadOnly && (IsDropDownOpen || IsPressed) ? "Primary-2" : "Primary-3";
			return TryFindResource(resourceKey) as Brush ?? Brushes.Black;
		}

		private Brush GetDisabledForeground()
		{
			return TryFindResource("ControlForegroundDisabled") as Brush ?? Brushes.Silver;
		}

		/// <summary>
		/// Fetches tokens for the current text, keeps all of them in Tokens, and colors only tokens
		/// that start at or after the end of the previous colored one, so overlapping tokens are
		/// stored but not painted.
		/// </summary>
		private async Task ApplySyntaxHighlight()
		{
			if (!IsSyntaxHighlightingPossible())
			{
				return;
			}

			// For empty text the method returns early, leaving Tokens as the previous pass set
			// them.
			if (string.IsNullOrEmpty(Text))
			{
				return;
			}

			var tokens = await Service.GetSyntaxTokensForHighlight(Text);
			if (tokens == null || tokens.Count == 0)
			{
				Tokens = null;
				return;
			}

			Tokens = new List<SimpleToken>(tokens.Count);
			var lastEndIndex = 0;
			// Start positions of open brackets still waiting for a closer, shared with
			// HighlightBracket across the loop.
			var stackOpenBracket = new Stack<int>();
			foreach (var token in tokens.OrderBy(t => t.StartIndex))
			{
				Tokens.Add(token);
				if (token.StartIndex < lastEndIndex)
				{
					continue;
				}

				if (IsBracket(token.TokenType))
				{
					HighlightBracket(token, stackOpenBracket);
					// Brackets advance the cursor one past EndIndex, other tokens to EndIndex.
					lastEndIndex = token.EndIndex + 1;
				}
				else
				{
					_syntaxHighlighter.SetForeground(GetSyntaxColor(token.TokenType), token.StartIndex, token.EndIndex - token.StartIndex);
					lastEndIndex = token.EndIndex;
				}
			}

			// Bracket bolding and error marks go last, on top of the fresh coloring.
			HighlightMatches();
			ShowErrorIndications();
		}

		/// <summary>
		/// An open bracket is painted in the error color and pushed; a matching closer pops it and
		/// repaints it normally. For "(a))" the "(" becomes normal at the first ")", and the second
		/// ")" finds the stack empty and stays red; a "(" that is never closed stays red.
		/// </summary>
		private void HighlightBracket(SimpleToken token, Stack<int> stackOpenBracket)
		{
			if (token.TokenType == SimpleTokenType.OpenBracket)
			{
				_syntaxHighlighter.SetForeground(GetSyntaxColor(token.TokenType, true), token.StartIndex, 1);
				stackOpenBracket.Push(token.StartIndex);
				return;
			}

			if (token.TokenType != SimpleTokenType.ClosedBracket)
			{
				return;
			}

			var hasError = stackOpenBracket.Count == 0;
			if (!hasError)
			{
				var startIndex = stackOpenBracket.Pop();
				_syntaxHighlighter.SetForeground(GetSyntaxColor(SimpleTokenType.OpenBracket), startIndex, 1);
			}

			_syntaxHighlighter.SetForeground(GetSyntaxColor(SimpleTokenType.ClosedBracket, hasError), token.StartIndex, 1);
		}

		/// <summary>
		/// Resets every character to regular weight before the current bracket pair is bolded
		/// again.
		/// </summary>
		private void ClearHighlightsForMatches()
		{
			var text = Text;
			if (!string.IsNullOrEmpty(text))
			{
				_syntaxHighlighter?.SetFontWeight(FontWeights.Regular, 0, text.Length);
			}
		}

		private void ClearErrorIndications()
		{
			_syntaxHighlighter?.ClearErrors();
		}

		private void OnNavigateToIdentifier(object sender, ExecutedRoutedEventArgs e)
		{
			if (!IsSyntaxHighlightingPossible())
			{
				return;
			}

			OnNavigate(e);
		}

		/// <summary>
		/// Needs NavigateToIdentifierCommandParams: Index -1 cycles through undefined sources via
		/// NavigateOnGoToError; otherwise the named identifier is searched in Tokens, and without
		/// tokens the whole text is selected instead.
		/// </summary>
		protected virtual void OnNavigate(ExecutedRoutedEventArgs e)
		{
			int index;
			string undefinedFullPath = null;
			var isPropertyUndefined = false;
			var propertyFullName = string.Empty;
			var occurrence = 1;
			var cyclic = false;
			string parameter = e?.Parameter as string;
			if (parameter != null)
			{
				cyclic = true;
				index = -1;
			}
			else if (e != null && e.Parameter is NavigateToIdentifierCommandParams p)
			{
				index = p.Index;
				parameter = p.IdentifierName;
				undefinedFullPath = p.UndefinedFullPath;
				isPropertyUndefined = p.IsPropertyUndefined;
				propertyFullName = p.PropertyFullName;
				occurrence = p.Occurrence;
			}
			else
			{
				return;
			}

			if (index == -1)
			{
				if (!cyclic)
				{
					NavigateOnGoToError(e);
				}

				return;
			}

			if (string.IsNullOrEmpty(parameter))
			{
				return;
			}

			if (Tokens == null)
			{
				Focus();
				SelectAll();
				return;
			}

			propertyFullName = GetPropertyNameWhenPropertyIsUndefined(propertyFullName, parameter, ref isPropertyUndefined);
			// A negative index other than -1 continues from the stored navigation position and is
			// passed on as the cyclic flag.
			var isIndirectIdentifier = index < 0;
			var startIndex = isIndirectIdentifier ? _navigationIndex : index;
			SelectSingleUndefinedSource(propertyFullName, isPropertyUndefined, parameter, undefinedFullPath, isIndirectIdentifier, startIndex, occurrence);
		}

		/// <summary>
		/// When no property name is given, takes everything after the first dot and marks the
		/// property as undefined: "Customer.Address.City" yields "Address.City". Without a dot it
		/// returns null and leaves the flag unchanged.
		/// </summary>
		private static string GetPropertyNameWhenPropertyIsUndefined(string propertyFullName, string identifier, ref bool isPropertyUndefined)
		{
			if (propertyFullName != null)
			{
				return propertyFullName;
			}

			var idxDot = identifier.IndexOf(".", StringComparison.InvariantCulture);
			if (idxDot == -1)
			{
				return null;
			}

			var offset = idxDot + 1;
			propertyFullName = identifier.Substring(offset, identifier.Length - offset);
			isPropertyUndefined = true;
			return propertyFullName;
		}

		/// <summary>
		/// Walks Tokens once and records each identifier span matching the search, together with
		/// whether a "[number]" index follows it. GetMatchedSimpleTokens then narrows the list, and
		/// SelectTextMatch selects one entry by occurrence.
		/// </summary>
		private void SelectSingleUndefinedSource(string propertyFullName, bool isPropertyUndefined, string identifier,
		                                         string undefinedFullPath, bool cyclic, int startIndex, int occurrence)
		{
			var fullText = Text;
			if (string.IsNullOrEmpty(fullText) || Tokens == null)
			{
				return;
			}

			var isIndirectIdentifier = false;
			var startIndexToken = 0;
			var endIndexToken = 0;
			var matchedTokens = new List<MatchedToken>();
			// Traverse our list of Identifier tokens and find the token with the matching identifier
			// and lastly return the searched token(if found) to highlight and focus.
			using var enumerator = Tokens.GetEnumerator();
			if (IsIndirectIdentifier(identifier) && BindingHelper.IsArrayIndirect(fullText))
			{
				isIndirectIdentifier = true;
			}

			// Check for Exact Match at Root Level.
			if (fullText.Equals(identifier, StringComparison.InvariantCulture))
			{
				startIndexToken = 0;
				endIndexToken = fullText.Length;
				UpdateMatchedToken(enumerator, startIndexToken, endIndexToken, matchedTokens);
			}

			while (enumerator.MoveNext())
			{
				var token = enumerator.Current;
				// For this use case, we are only interested in Identifier and DefinedIdentifier, no other token contribute to it
				if ((token.TokenType != SimpleTokenType.DefinedIdentifier && token.TokenType != SimpleTokenType.Identifier)
				    || string.IsNullOrEmpty(fullText))
				{
					continue;
				}

				var identifierName = fullText.Substring(token.StartIndex, token.EndIndex - token.StartIndex);
				// Property branch: the token must end in "." plus the property. If it equals the
				// identifier, the whole token is selected; if only the part before "[" matches,
				// just the trailing property is. For identifier "Orders[0].Total" and token
				// "Orders[1].Total", the span is the last five characters, "Total".
				if (propertyFullName != null && isPropertyUndefined)
				{
					if (!identifierName.EndsWith("." + propertyFullName))
					{
						continue;
					}

					if (identifier == identifierName)
					{
						startIndexToken = token.StartIndex;
					}
					else if (GetRootElementName(identifier) == GetRootElementName(identifierName))
					{
						startIndexToken = token.EndIndex - propertyFullName.Length;
					}
					else
					{
						continue;
					}

					endIndexToken = token.EndIndex;
					UpdateMatchedToken(enumerator, startIndexToken, endIndexToken, matchedTokens);
				}
				else
				{
					if (!IsUndefinedVariableNameMatching(identifier, identifierName, token, isIndirectIdentifier, out var endIndex))
					{
						continue;
					}

					startIndexToken = token.StartIndex;
					endIndexToken = endIndex;
					UpdateMatchedToken(enumerator, startIndexToken, endIndexToken, matchedTokens);
				}
			}

			// The start and end from the last match are the default span if no narrowing applies.
			var simpleTokens = GetMatchedSimpleTokens(startIndexToken, endIndexToken, matchedTokens, undefinedFullPath, fullText);
			SelectTextMatch(simpleTokens, cyclic, startIndex, fullText, identifier, occurrence);
		}

		/// <summary>
		/// A token starting with the identifier plus "." matches on that prefix: identifier "Order"
		/// and token "Order.Id" at 10 give 10 to 15. Otherwise, only in indirect mode, the names
		/// before "[" must agree, and the root is selected: "Items[2].Name" against "Items[0]"
		/// covers "Items".
		/// </summary>
		private static bool IsUndefinedVariableNameMatching(string identifier, string identifierName, SimpleToken token, bool isIndirectIdentifier,
		                                                    out int endIndex)
		{
			endIndex = token.EndIndex;
			if (identifierName.StartsWith(identifier + "."))
			{
				endIndex = token.StartIndex + identifier.Length;
				return true;
			}

			var rootName = GetRootElementName(identifierName);
			if (!isIndirectIdentifier || rootName != GetRootElementName(identifier))
			{
				return false;
			}

			endIndex = token.StartIndex + rootName.Length;
			return true;
		}

		/// <summary>
		/// Peeks at the next token; if it is "[", IsCompleteMatch reports whether only numeric
		/// literals lead to "]". The span is then stored as a DefinedIdentifier.
		/// </summary>
		private static void UpdateMatchedToken(IEnumerator<SimpleToken> enumerator, int startIndexToken, int endIndexToken, List<MatchedToken> matchedTokens)
		{
			var isCompleteMatch = false;
			if (enumerator.MoveNext() && enumerator.Current.TokenType == SimpleTokenType.OpenBracket)
			{
				isCompleteMatch = IsCompleteMatch(enumerator);
			}

			var token = new SimpleToken(SimpleTokenType.DefinedIdentifier, startIndexToken, endIndexToken);
			matchedTokens.Add(new MatchedToken(isCompleteMatch, token));
		}

		/// <summary>
		/// Keeps undefined sources other than static resources, dropping sources whose object
		/// exists and whose property is defined. Each one's Occurrence counts earlier entries with
		/// the same path, so a second "A.B" gets 2. It then selects the source at _navigationIndex
		/// and advances the index, wrapping after the last one.
		/// </summary>
		private void NavigateOnGoToError(ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is NavigateToIdentifierCommandParams navigateToIdentifierCommandParams)
			{
				var occurrence = 0;
				var undefinedSources = new List<UndefinedSourceInfo>(navigateToIdentifierCommandParams.UndefinedSourceInfos.Count);
				foreach (var bindingSource in navigateToIdentifierCommandParams.UndefinedSourceInfos.Select(x => x.UndefinedBindingSource))
				{
					if (bindingSource.ObjectType == ObjectType.StaticResource || (!bindingSource.IsPropertyUndefined && bindingSource.ObjectId != null))
					{
						continue;
					}

					var undefinedSource = new UndefinedSourceInfo(bindingSource, occurrence++);
					var count = undefinedSources.Count(u => u.UndefinedPath == undefinedSource.UndefinedPath);
					undefinedSource.Occurrence = count + 1;
					undefinedSources.Add(undefinedSource);
				}

				if (undefinedSources.Count == 0)
				{
					return;
				}

				// The cursor wraps back to the first undefined source once it passes the last,
				// making repeated Go To cycle through them.
				if (_navigationIndex >= undefinedSources.Count)
				{
					_navigationIndex = 0;
				}

				// The index is captured before SelectSingleUndefinedSource, because
				// SelectTextMatch rewrites _navigationIndex and the value is set explicitly
				// afterwards.
				var startIndex = _navigationIndex;
				var undefinedSourceInfo = undefinedSources[_navigationIndex];
				if (undefinedSourceInfo == null)
				{
					return;
				}

				var undefined = GetUndefined(undefinedSourceInfo);
				var propertyFullName = undefinedSourceInfo.UndefinedBindingSource.PropertyFullName;
				var isPropertyUndefined = undefinedSourceInfo.UndefinedBindingSource.IsPropertyUndefined;
				var undefinedFullPath = undefinedSourceInfo.UndefinedPath;
				// A source without a path cannot be located in the text, so the whole text is
				// selected instead.
				if (string.IsNullOrEmpty(undefinedFullPath))
				{
					Focus();
					SelectAll();
					return;
				}

				propertyFullName = GetPropertyNameWhenPropertyIsUndefined(propertyFullName, undefinedFullPath, ref isPropertyUndefined);
				SelectSingleUndefinedSource(propertyFullName, isPropertyUndefined, undefinedFullPath, undefined, true, startIndex,
				                            undefinedSourceInfo.Occurrence);
				_navigationIndex = startIndex + 1;
				return;
			}

			// Without command parameters, the error position comes from parsing the text.
			OnNavigateScreen();
		}

		/// <summary>
		/// Builds "Object" or "Object.Property", depending on whether a property name exists.
		/// </summary>
		private static string GetUndefined(UndefinedSourceInfo selectedBindingSource)
		{
			return string.IsNullOrEmpty(selectedBindingSource.UndefinedBindingSource.PropertyFullName)
				? selectedBindingSource.UndefinedBindingSource.ObjectFullName
				: selectedBindingSource.UndefinedBindingSource.ObjectFullName + "." + selectedBindingSource.UndefinedBindingSource.PropertyFullName;
		}

		/// <summary>
		/// An empty screen id is sent as null. When parsing fails with a usable span, it is
		/// selected: start 4 and end 9 select five characters. When no span is usable, the
		/// navigation index resets.
		/// </summary>
		private void OnNavigateScreen()
		{
			var screenId = ScreenId == Guid.Empty ? null : ScreenId;
			var result = DomainServiceProvider.GetService<IBindingTextParser>().TryParseBindingText(BindingType, Text, screenId);
			if (result.IsValid)
			{
				return;
			}

			var begin = result.ErrorSpan.StartErrorIndex;
			var end = result.ErrorSpan.EndErrorIndex;
			if (begin != -1 && end != -1 && end >= begin)
			{
				Focus();
				Select(begin, end - begin);
				return;
			}

			_navigationIndex = 0;
		}

		/// <summary>
		/// By default, only the last match is returned. With several matches and a path, if the
		/// path is absent from the space-stripped text, matches without a complete "[n]" are
		/// preferred; otherwise matches starting at the found index are kept, plus incomplete ones
		/// for indirect text.
		/// </summary>
		private IList<SimpleToken> GetMatchedSimpleTokens(int startIndexToken, int endIndexToken, List<MatchedToken> matchedTokens, string undefinedFullPath, string text)
		{
			IList<SimpleToken> tokens = new List<SimpleToken>
			{
				new SimpleToken(SimpleTokenType.DefinedIdentifier, startIndexToken, endIndexToken)
			};

			if (matchedTokens.Count > 1 && !string.IsNullOrEmpty(undefinedFullPath))
			{
				// The index is measured in the text with spaces removed, so it lines up with token
				// positions only when no space precedes the path.
				var searchIndex = GetSearchStartIndex(undefinedFullPath);
				if (searchIndex < 0)
				{
					var partialMatchingTokens = matchedTokens.Where(t => !t.CompleteMatch).ToList();
					if (partialMatchingTokens.Any())
					{
						tokens = new List<SimpleToken>(partialMatchingTokens.Select(t => t.Token));
					}
				}
				else
				{
					var isIndirectIdentifier = IsIndirectIdentifier(text);
					var exactMatchTokens = matchedTokens.Where(t => t.Token.StartIndex == searchIndex || (isIndirectIdentifier && !t.CompleteMatch)).ToList();
					if (exactMatchTokens.Any())
					{
						tokens = new List<SimpleToken>(exactMatchTokens.Select(t => t.Token));
					}
				}
			}

			return tokens;
		}

		/// <summary>
		/// Accepts identifier tokens whose text satisfies the predicate; for "$" names it also
		/// tests the part after the first dot, so "$ctx.Name" is tried as "$ctx.Name" and then as
		/// "Name".
		/// </summary>
		private static bool FilterIdentifierTokens(SimpleToken token, string fullText, Predicate<string> predicate)
		{
			if ((token.TokenType != SimpleTokenType.DefinedIdentifier && token.TokenType != SimpleTokenType.Identifier) || string.IsNullOrEmpty(fullText))
			{
				return false;
			}

			var identifierName = fullText.Substring(token.StartIndex, token.EndIndex - token.StartIndex);
			if (predicate.Invoke(identifierName))
			{
				return true;
			}

			if (!identifierName.StartsWith("$", StringComparison.Ordinal))
			{
				return false;
			}

			var index = identifierName.IndexOf('.');
			return index >= 0 && predicate.Invoke(identifierName.Substring(index + 1));
		}

		/// <summary>
		/// Bolds the bracket pair touching the caret: an open bracket counts when the caret is just
		/// before it, a closed one when the caret is just after it. In "f(a)", a caret at 1 or 4
		/// bolds both brackets; the index set prevents the partner from being processed again.
		/// </summary>
		private void HighlightMatches()
		{
			if (!IsSyntaxHighlightingPossible())
			{
				return;
			}

			ClearHighlightsForMatches();
			if (Tokens == null)
			{
				return;
			}

			var caretIndex = CaretIndex;
			var indexes = new HashSet<int>();
			for (var i = 0; i < Tokens.Count; i++)
			{
				if (!indexes.Add(i))
				{
					continue;
				}

				var token = Tokens[i];
				if (token.TokenType != SimpleTokenType.OpenBracket
				    && token.TokenType != SimpleTokenType.ClosedBracket)
				{
					continue;
				}

				var bracketIndex = token.StartIndex;
				if (token.TokenType == SimpleTokenType.ClosedBracket)
				{
					bracketIndex++;
				}

				if (bracketIndex != caretIndex)
				{
					continue;
				}

				var matchIndex = FindMatchAndHighlight(i, token.TokenType);
				if (matchIndex >= 0)
				{
					indexes.Add(matchIndex);
				}
			}
		}

		private bool IsSyntaxHighlightingPossible()
		{
			return EnableSyntaxHighlighting && _syntaxHighlighter != null;
		}

		/// <summary>
		/// Walks forward from "(" or backward from ")", counting brackets of the same kind against
		/// partners; when the counts are equal, both brackets are bolded and the partner's token
		/// index is returned. From the first "(" in "((a))", the counts reach 2 and 2 at the last
		/// ")". If no partner exists, it returns -1.
		/// </summary>
		private int FindMatchAndHighlight(int startIndex, SimpleTokenType sourceToken)
		{
			int increment;
			SimpleTokenType targetType;
			if (sourceToken == SimpleTokenType.OpenBracket)
			{
				targetType = SimpleTokenType.ClosedBracket;
				increment = 1;
			}
			else if (sourceToken == SimpleTokenType.ClosedBracket)
			{
				targetType = SimpleTokenType.OpenBracket;
				increment = -1;
			}
			else
			{
				return -1;
			}

			var firstIndex = Tokens[startIndex].StartIndex;
			var numberOfSource = 1;
			var numberOfTarget = 0;
			var idxMatch = startIndex;
			bool MoveToNext()
			{
				idxMatch += increment;
				return idxMatch >= 0 && idxMatch < Tokens.Count;
			}

			while (MoveToNext())
			{
				var token = Tokens[idxMatch];
				if (token.TokenType == sourceToken)
				{
					numberOfSource++;
				}
				else if (token.TokenType == targetType)
				{
					numberOfTarget++;
					if (numberOfTarget == numberOfSource)
					{
						_syntaxHighlighter.SetFontWeight(FontWeights.Bold, firstIndex, 1);
						_syntaxHighlighter.SetFontWeight(FontWeights.Bold, token.StartIndex, 1);
						return idxMatch;
					}
				}
			}

			return -1;
		}

		private static bool IsBracket(SimpleTokenType tokenType)
		{
			return tokenType == SimpleTokenType.OpenBracket
				|| tokenType == SimpleTokenType.ClosedBracket;
		}

		private Brush GetSyntaxColor(SimpleTokenType tokenType, bool hasError = false)
		{
			if (hasError)
			{
				return ErrorBrush;
			}

			// Unmapped token kinds use the overlay's current foreground, which
			// ApplyEnableSyntaxHighlighting sets from the theme.
			return SyntaxColors.TryGetValue(tokenType, out var brush) ? brush : _syntaxHighlighter.Foreground;
		}

		/// <summary>
		/// Frozen, so the static brush is immutable and can be shared across instances and threads.
		/// </summary>
		private static Brush CreateBrush(byte r, byte g, byte b, byte a = 255)
		{
			var result = new SolidColorBrush(Color.FromArgb(a, r, g, b));
			result.Freeze();
			return result;
		}

		private static void OnBindingTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntelliSenseTextBox)d).OnBindingTypeChanged();
		}

		/// <summary>
		/// Hook for subclasses; the base implementation does nothing.
		/// </summary>
		protected virtual void OnBindingTypeChanged()
		{
		}

		private static void OnSupportedBindingTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntelliSenseTextBox)d).OnSupportedBindingTypesChanged();
		}

		/// <summary>
		/// Hook for subclasses; the base implementation does nothing.
		/// </summary>
		protected virtual void OnSupportedBindingTypesChanged()
		{
		}

		/// <summary>
		/// Looks up the named parts, any of which may be absent, wires the list's mouse handlers,
		/// and then re-applies text and highlight state now that the overlay exists.
		/// </summary>
		public override void OnApplyTemplate()
		{
			_popup = GetTemplateChild("PART_Popup") as Popup;
			_itemsControl = GetTemplateChild("PART_Items") as ListBox;
			_syntaxHighlighter = GetTemplateChild("PART_SyntaxHighlighter") as TextBlockEx;
			_contentHost = GetTemplateChild("PART_ContentHost") as UIElement;
			_textBoxView = null;

			if (_itemsControl != null)
			{
				_itemsControl.PreviewMouseLeftButtonDown += OnItemMouseDown;
				_itemsControl.MouseLeftButtonUp += OnItemMouseLeftButtonUp;
			}

			SetText();
			ApplyEnableSyntaxHighlighting();
			ApplyIsEnabled();
			base.OnApplyTemplate();
		}

		/// <summary>
		/// The menu opens only for clicks on the text view itself. Clicks elsewhere in the template
		/// are suppressed. A click on the "Undefined_Binding_Source" toggle returns without
		/// handling it or touching the menu.
		/// </summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			if (e == null || IsEventFromUndefinedSourcesToggle(e))
			{
				return;
			}

			if (e.OriginalSource?.GetType().Name.Contains("TextBoxView") != true)
			{
				e.Handled = true;
				return;
			}

			UpdateContextMenu();
			base.OnContextMenuOpening(e);
		}

		private static bool IsEventFromUndefinedSourcesToggle(ContextMenuEventArgs e)
		{
			return e.OriginalSource is ToggleButton toggle && toggle.Name == "Undefined_Binding_Source";
		}

		/// <summary>
		/// Toggles item visibility by binding type. For Expression bindings it then adds the
		/// provider's items once, one submenu per Group, listing entries by DisplayText.
		/// </summary>
		private void UpdateContextMenu()
		{
			if (ContextMenu is not {} contextMenu)
			{
				return;
			}

			UpdateMenuItemVisibility(contextMenu, out var hasIntelliSenseItemsPopulated);
			SubscribeToMenuClick(contextMenu);
			if (hasIntelliSenseItemsPopulated)
			{
				return;
			}

			if (ExpressionProvider == null || BindingType != BindingType.Expression)
			{
				return;
			}

			contextMenu.Items.AddRange(ExpressionProvider.GetSupportedItems()
			                                             .GroupBy(i => i.Group)
			                                             .Select(group => new MenuItem
			                                             {
				                                             Header = group.Key,
				                                             Tag = IntelliSenseMenuItemIdentifier,
				                                             ItemsSource = group.ToList(),
				                                             DisplayMemberPath = "DisplayText"
			                                             }));
		}

		private static void SubscribeToMenuClick(ContextMenu contextMenu)
		{
			// Removing before adding keeps exactly one handler, although this runs each time the
			// menu opens.
			contextMenu.RemoveHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClick));
			contextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClick));
		}

		/// <summary>
		/// The static handler finds the owning box through PlacementTarget and inserts the clicked
		/// entry's Value at the caret; submenu entries carry the AutoCompletionItem as DataContext.
		/// </summary>
		private static void OnMenuItemClick(object sender, RoutedEventArgs e)
		{
			if ((sender as ContextMenu)?.PlacementTarget is IntelliSenseTextBox intelliSenseTextBox)
			{
				var menuItem = e.OriginalSource as MenuItem;
				if (menuItem?.DataContext is AutoCompletionItem item)
				{
					intelliSenseTextBox.Insert(item);
				}
			}
		}

		private void UpdateMenuItemVisibility(ContextMenu contextMenu, out bool hasIntelliSenseItemsPopulated)
		{
			// Expression bindings show only the completion entries, and all other binding types
			// show only the remaining entries.
			var isNonIntelliSenseItemVisibile = BindingType != BindingType.Expression;
			var isIntelliSenseItemVisibile = BindingType == BindingType.Expression;
			hasIntelliSenseItemsPopulated = false;
			foreach (var obj in contextMenu.Items)
			{
				if (obj is not FrameworkElement contextMenuItem)
				{
					continue;
				}

				if (IntelliSenseMenuItemIdentifier.Equals(contextMenuItem.Tag))
				{
					hasIntelliSenseItemsPopulated = true;
					contextMenuItem.Visibility = isIntelliSenseItemVisibile ? Visibility.Visible : Visibility.Collapsed;
				}
				else
				{
					contextMenuItem.Visibility = isNonIntelliSenseItemVisibile ? Visibility.Visible : Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Selecting on mouse down means the mouse-up handler commits the item that was clicked.
		/// </summary>
		private static void OnItemMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is not DependencyObject originalSource)
			{
				return;
			}

			var listBoxItem = originalSource.GetVisualParent<ListBoxItem>();
			if (listBoxItem == null)
			{
				return;
			}

			listBoxItem.IsSelected = true;
		}

		/// <summary>
		/// Commits without waiting for a pending refresh, closes, refocuses, and moves the caret to
		/// the end if it ended up at 0.
		/// </summary>
		private async void OnItemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
			{
				return;
			}

			await InsertSelected(true).ConfigureAwait(true);
			CloseDropDown();
			Focus();
			if (CaretIndex == 0)
			{
				SelectionStart = Text.Length;
			}
		}

		protected override async void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			// Back and Delete only restart the debounce when the popup is open; all other keys go
			// to HandleKey.
			if (IsTextChangeKey(e))
			{
				if (IsDropDownOpen)
				{
					RefreshIntellisense();
				}
			}
			else
			{
				await HandleKey(e).ConfigureAwait(true);
			}
		}

		private static bool IsTextChangeKey(KeyEventArgs e)
		{
			return e.Key is Key.Back or Key.Delete;
		}

		private async Task HandleKey(KeyEventArgs e)
		{
			if (_popup == null)
			{
				return;
			}

			if (IsDropDownOpen == false)
			{
				// With the popup closed, only Up and Down can open it, and only when
				// ShowIntellisenseOnArrowKey is set.
				if (ShowIntellisenseOnArrowKey && e.Key is Key.Up or Key.Down)
				{
					await ShowIntellisense(false).ConfigureAwait(true);
				}

				return;
			}

			switch (e.Key)
			{
				case Key.Up:
					e.Handled = true;
					SelectNext(-1);
					break;
				case Key.PageUp:
					e.Handled = true;
					SelectNext(-GetPageSize());
					break;
				case Key.Down:
					e.Handled = true;
					SelectNext(1);
					break;
				case Key.PageDown:
					e.Handled = true;
					SelectNext(GetPageSize());
					break;
				case Key.Cancel:
				case Key.Clear:
				case Key.Escape:
					CloseDropDown();
					e.Handled = true;
					break;
				case Key.Tab:
				case Key.LineFeed:
				case Key.Return:
					// Handled is set before the await, since routing finishes once the method
					// yields.
					e.Handled = true;
					await InsertSelected(false).ConfigureAwait(true);
					CloseDropDown();
					break;
			}
		}

		private void SelectNext(int increment)
		{
			if (_itemsControl == null || IsDropDownOpen == false)
			{
				return;
			}

			var itemCollection = _itemsControl.Items;
			if (itemCollection.Count == 0)
			{
				return;
			}

			var index = _itemsControl.SelectedIndex;
			// Clamped to the list bounds: with 10 items, PageDown from 8 lands on 9, and Down with
			// nothing selected (-1) lands on 0.
			index = Math.Max(0, Math.Min(itemCollection.Count - 1, index + increment));
			_itemsControl.SelectedIndex = index;
			_itemsControl.ScrollIntoView(_itemsControl.SelectedItem);
		}

		/// <summary>
		/// Number of visible rows minus one, at least 1, based on the first container's height plus
		/// its vertical margins: a 200 px list with 20 px rows gives 9. It returns 0 when there are
		/// no items or no container has been generated yet.
		/// </summary>
		private int GetPageSize()
		{
			if (_itemsControl?.Items.Count > 0 != true)
			{
				return 0;
			}

			if (_itemsControl.ItemContainerGenerator.ContainerFromIndex(0) is FrameworkElement itemContainer)
			{
				return Math.Max(1, (int)(_itemsControl.ActualHeight / (itemContainer.ActualHeight + itemContainer.Margin.Top + itemContainer.Margin.Bottom)) - 1);
			}

			return 0;
		}

		protected override void OnTextInput(TextCompositionEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			if (e.Text?.Length == 1)
			{
				var c = e.Text[0];
				// This is not awaited, so the character is inserted by base right after the popup
				// decision starts.
				ShowIntellisensePopup(c);
			}

			base.OnTextInput(e);
		}

		/// <summary>
		/// Identifier characters restart the debounce. Any other character cancels pending work,
		/// commits the selected item if the popup is open, and closes it; a "." then reopens it
		/// after the delay to list members.
		/// </summary>
		private async Task ShowIntellisensePopup(char c)
		{
			if (char.IsLetterOrDigit(c) || c == '_' || c == '$' || ShouldIncludeAdditionalSymbols(c))
			{
				RefreshIntellisense();
			}
			else
			{
				Cancel();
				var isPeriod = c == '.';
				if (IsDropDownOpen)
				{
					await InsertSelected(false).ConfigureAwait(true);
				}

				CloseDropDown();
				if (isPeriod)
				{
					RefreshIntellisense();
				}
			}
		}

		/// <summary>
		/// With a local ItemsSource or a StyleTrigger binding, symbols, punctuation and whitespace
		/// also refresh the list instead of committing.
		/// </summary>
		private bool ShouldIncludeAdditionalSymbols(char c)
		{
			return (ItemsSource != null || BindingType == BindingType.StyleTrigger) && (char.IsSymbol(c) 
				|| char.IsPunctuation(c) || char.IsWhiteSpace(c));
		}

		/// <summary>
		/// Debounce: cancels the request in flight and any older timer, creates a fresh completion
		/// source for waiting commits, and restarts the 200 ms timer.
		/// </summary>
		private void ExecuteDelayed()
		{
			Cancel();
			_intellisensePopupTask = new TaskCompletionSource<bool>();
			if (_dispatcherTimer == null)
			{
				_dispatcherTimer = new DispatcherTimer(DispatcherPriority.Loaded, Dispatcher)
				{
					Interval = TimeSpan.FromMilliseconds(Delay),
					IsEnabled = false
				};
			}

			// Detaching before attaching keeps a single Tick handler on the reused timer.
			_dispatcherTimer.Tick -= OnTimerTick;
			_dispatcherTimer.Tick += OnTimerTick;
			_dispatcherTimer.Start();
		}

		private async void OnTimerTick(object s, EventArgs e)
		{
			// The pending source is taken out first, so the Cancel inside ShowIntellisense does
			// not resolve it with false; it is resolved with true once the popup is shown.
			var pendingTask = _intellisensePopupTask;
			_intellisensePopupTask = null;
			await ShowIntellisense(false).ConfigureAwait(true);
			pendingTask?.TrySetResult(true);
		}

		/// <summary>
		/// Needs ItemsSource or StoreInfo. The token source lives only for this call, and all
		/// exceptions from showing the popup are swallowed.
		/// </summary>
		private async Task ShowIntellisense(bool dropDownButtonClicked)
		{
			Cancel();
			if (ItemsSource == null && StoreInfo == null)
			{
				return;
			}

			using var cancellationTokenSource = new CancellationTokenSource();
			try
			{
				_cancellationTokenSource = cancellationTokenSource;
				if (dropDownButtonClicked)
				{
					Focus();
				}

				await ShowIntellisensePopupAsync(dropDownButtonClicked, cancellationTokenSource.Token).ConfigureAwait(true);
			}
			catch (Exception)
			{
				// ignore
			}
			finally
			{
				_cancellationTokenSource = null;
			}
		}

		/// <summary>
		/// Stops the request in flight, releases waiting commits with false, and stops the timer.
		/// </summary>
		private void Cancel()
		{
			if (_cancellationTokenSource is { IsCancellationRequested: false })
			{
				_cancellationTokenSource.Cancel();
			}

			_intellisensePopupTask?.TrySetResult(false);
			if (_dispatcherTimer == null)
			{
				return;
			}

			_dispatcherTimer.Stop();
			_dispatcherTimer.Tick -= OnTimerTick;
		}

		private void RefreshIntellisense()
		{
			ExecuteDelayed();
		}

		/// <summary>
		/// Read-only or button-opened popups request the full list, with empty text, caret 0 and
		/// empty text not ignored. Results arriving after cancellation are dropped.
		/// </summary>
		private async Task ShowIntellisensePopupAsync(bool dropDownButtonClicked, CancellationToken cancellationToken)
		{
			if (_popup == null || _itemsControl == null)
			{
				return;
			}

			var service = Service;
			if (ItemsSource == null && service == null)
			{
				return;
			}

			try
			{
				var ignoreEmptyString = IgnoreEmptyString;
				if (IsReadOnly || dropDownButtonClicked)
				{
					ignoreEmptyString = false;
				}

				var text = IsReadOnly || dropDownButtonClicked ? string.Empty : Text;
				var caretIndex = IsReadOnly || dropDownButtonClicked ? 0 : CaretIndex;
				var completionList = await GetItems(cancellationToken, text, caretIndex, ignoreEmptyString).ConfigureAwait(true);
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				ApplyCompletionResult(dropDownButtonClicked, completionList);
			}
			catch (TaskCanceledException)
			{
				// ignore
			}
			finally
			{
				// The popup closes only when the list has no items at all; a zero-item result for
				// an open popup keeps the previous items visible.
				if (_itemsControl?.ItemsSource?.OfType<object>().Any() != true)
				{
					CloseDropDown();
				}
			}
		}

		/// <summary>
		/// Local mode keeps items whose DisplayText contains the text, ignoring case: "ord" keeps
		/// "Order" and "Coordinates", and empty text keeps everything. The completion info is
		/// copied unchanged. Otherwise the service is asked with a request built from the control's
		/// properties.
		/// </summary>
		private async Task<AutoCompletionCollection> GetItems(CancellationToken cancellationToken, string text, int caretIndex, bool ignoreEmptyText)
		{
			if (ItemsSource != null)
			{
				var filteredAutoCompletionCollection = new AutoCompletionCollection(new AutoCompletionInfo(ItemsSource.AutoCompletionInfo.IdentifierName,
					ItemsSource.AutoCompletionInfo.NormalizedIdentifier,
					ItemsSource.AutoCompletionInfo.CompletionPosition)
				);
				foreach (var item in ItemsSource)
				{
					if (item.DisplayText.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1)
					{
						filteredAutoCompletionCollection.Add(item);
					}
				}

				return filteredAutoCompletionCollection;
			}

			var screenId = ScreenId == Guid.Empty ? null : ScreenId;
			var request = CreateAutoCompletionRequest(text, caretIndex, screenId, ignoreEmptyText);
			return await Service.GetAutoCompletionListAsync(request, cancellationToken).ConfigureAwait(true);
		}

		private AutoCompletionRequest CreateAutoCompletionRequest(string text, int caretIndex, Guid? screenId, bool ignoreEmptyText)
		{
			var request = new AutoCompletionRequest(text, caretIndex, SupportedBindingTypes, BindingType, false, StoreInfo, screenId, TargetObjectType)
			{
				ProviderName = AdditionalProviderName,
				IgnoreEmptyText = ignoreEmptyText,
				DefaultPrefix = DefaultKeyword,
				IdentifiersToInclude = IncludedKeywords,
				ExcludeProperties = ExcludeProperties,
				TargetSubType = TargetSubType
			};
			return request;
		}

		private void ApplyCompletionResult(bool dropDownButtonClicked, AutoCompletionCollection completionList)
		{
			// Stored even for an empty result, so a later commit uses the newest completion
			// position.
			_autoCompletionInfo = completionList?.AutoCompletionInfo;
			if (completionList == null || completionList.Count == 0)
			{
				if (IsDropDownOpen)
				{
					// Delibrately avoid CloseDropDown() calls to avoid flickering. Ref
					// VerifyIntelliSenseTextBox_WhenIntelliSenseIsDisplayed_OnAutoComplete_ProviderReturnsZeroItems for scenario details.
					_itemsControl.SelectedIndex = -1;
				}
			}
			else
			{
				// Positioning also opens the popup.
				PositionPopup(completionList.AutoCompletionInfo.CompletionPosition);
				_dropDownButtonClicked = dropDownButtonClicked;
				var filteredList = ApplyFilter(completionList);
				_itemsControl.ItemsSource = filteredList;
				// Read-only and button-opened lists preselect the item whose DisplayText equals
				// the current text (none if absent); typed lists preselect the first item.
				if (IsReadOnly|| dropDownButtonClicked)
				{
					_itemsControl.SelectedIndex = FindCurrentTextIndex(filteredList);
				}
				else
				{
					_itemsControl.SelectedIndex = filteredList.Count > 0 ? 0 : -1;
				}

				if (_itemsControl.SelectedItem != null)
				{
					_itemsControl.ScrollIntoView(_itemsControl.SelectedItem);
				}
			}
		}

		/// <summary>
		/// Returns the position of the first item whose DisplayText equals Text exactly, or -1.
		/// </summary>
		private int FindCurrentTextIndex(ICollection filteredList)
		{
			var counter = 0;
			foreach (var item in filteredList.OfType<AutoCompletionItem>())
			{
				if (item.DisplayText == Text)
				{
					return counter;
				}

				counter++;
			}

			return -1;
		}

		/// <summary>
		/// CustomFilter runs first; the comparer then orders by PrimaryOrderKey and breaks ties by
		/// SecondaryOrder. The result is materialized with the source count as capacity.
		/// </summary>
		private ICollection ApplyFilter(AutoCompletionCollection completionList)
		{
			var filter = CustomFilter;
			IEnumerable<AutoCompletionItem> filteredList = completionList;
			if (filter != null)
			{
				filteredList = completionList.Where(i => filter(i));
			}

			var sortKeyComparer = SortComparer;
			return sortKeyComparer == null
				? filteredList.ToList(completionList.Count)
				: filteredList.OrderBy(i => i.PrimaryOrderKey, sortKeyComparer).ThenBy(i => i.SecondaryOrder).ToList(completionList.Count);
		}

		/// <summary>
		/// Offsets are relative to the box's top-left, defaulting to directly below it at x 0. Auto
		/// horizontal uses the left edge of the completion character, clamped to the text length;
		/// if that character is on an earlier line than the caret, x becomes 0. Auto vertical uses
		/// the bottom of the caret's character rectangle.
		/// </summary>
		private void PositionPopup(int characterIndex)
		{
			var offset = new Point(0, ActualHeight);
			if (HorizontalPositioning == IntelliSensePositioning.Auto || VerticalPositioning == IntelliSensePositioning.Auto)
			{
				characterIndex = Math.Max(0, Math.Min(Text.Length, characterIndex));
				var tokenBoundingBox = GetRectFromCharacterIndex(characterIndex);
				var tokenIndexAtLine = GetLineIndexFromCharacterIndex(characterIndex);
				var caretLineIndex = GetLineIndexFromCharacterIndex(CaretIndex);
				if (tokenIndexAtLine < caretLineIndex)
				{
					tokenBoundingBox.X = 0;
				}

				if (HorizontalPositioning == IntelliSensePositioning.Auto && characterIndex > 0)
				{
					offset.X = tokenBoundingBox.Left;
				}

				if (VerticalPositioning == IntelliSensePositioning.Auto)
				{
					tokenBoundingBox = GetRectFromCharacterIndex(CaretIndex);
					offset.Y = tokenBoundingBox.Bottom;
				}
			}

			_popup.Placement = PlacementMode.RelativePoint;
			_popup.PlacementTarget = this;
			_popup.HorizontalOffset = offset.X;
			_popup.VerticalOffset = offset.Y;
			IsDropDownOpen = true;
		}

		private static object CoerceMaxDropDownWidth(DependencyObject d, object baseValue)
		{
			return ((IntelliSenseTextBox)d).CoerceMaxDropDownWidth(baseValue);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// The width cap is re-coerced on every size change.
			CoerceValue(MaxDropDownWidthProperty);
			base.OnRenderSizeChanged(sizeInfo);
		}

		private object CoerceMaxDropDownWidth(object baseValue)
		{
			var baseWidth = (double)baseValue;
			return Math.Min(SystemParameters.VirtualScreenWidth / PopupMaxWidthFactor, Math.Max(MinWidth, baseWidth));
		}

		private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IntelliSenseTextBox)d).OnIsDropDownOpenChanged(e);
		}

		private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var textBox = (IntelliSenseTextBox)d;
			if (textBox.IsReadOnly)
			{
				textBox.ApplyEnableSyntaxHighlighting();
			}
		}

		/// <summary>
		/// Read-only mode repaints because the foreground depends on IsDropDownOpen. On close, the
		/// list, the selection, the drop-down flag and the completion info are cleared.
		/// </summary>
		private void OnIsDropDownOpenChanged(DependencyPropertyChangedEventArgs e)
		{
			if (IsReadOnly)
			{
				ApplyEnableSyntaxHighlighting();
			}

			if ((bool)e.NewValue || _itemsControl == null)
			{
				return;
			}

			_dropDownButtonClicked = false;
			_itemsControl.SelectedItem = null;
			_itemsControl.ItemsSource = null;
			_autoCompletionInfo = null;
		}

		private void CloseDropDown()
		{
			IsDropDownOpen = false;
		}

		/// <summary>
		/// Keyboard commits first await a pending debounced refresh, so Enter pressed during the
		/// delay uses the new list. Read-only, button-opened or OpenExpressionBuilder items replace
		/// the whole text with Value and put the caret at its end; the rest replace only the
		/// current word.
		/// </summary>
		private async Task InsertSelected(bool byMouse)
		{
			if (!byMouse)
			{
				var tcs = _intellisensePopupTask?.Task;
				if (tcs != null)
				{
					await tcs.ConfigureAwait(true);
				}
			}

			if (_itemsControl?.SelectedItem is not AutoCompletionItem item)
			{
				return;
			}

			if (_autoCompletionInfo == null)
			{
				return;
			}

			if (IsReadOnly || _dropDownButtonClicked || item.AutoCompleteActionType == AutoCompleteActionType.OpenExpressionBuilder)
			{
				TextBoxUndoHelper.SetTextAndAddToUndoStack(this, item.Value, item.Value?.Length ?? 0);
			}
			else
			{
				AppendItem(item.Value, _autoCompletionInfo);
			}
		}

		private void Insert(AutoCompletionItem item)
		{
			// The caret is clamped to the text, and the caret ends right after the inserted value.
			var index = Math.Min(Text.Length, Math.Max(0, CaretIndex));
			var continueText = Text.Insert(index, item.Value);
			TextBoxUndoHelper.SetTextAndAddToUndoStack(this, continueText, index + item.Value.Length);
		}

		/// <summary>
		/// Replaces from CompletionPosition to the end of the identifier run at the caret. For text
		/// "a.bc d" with caret 3, position 2 and value "bcd": the run ends at the space, rest is "
		/// d", first is "a.", the result is "a.bcd d", and the caret is at 5.
		/// </summary>
		private void AppendItem(string value, AutoCompletionInfo autoCompletionInfo)
		{
			var ci = Math.Max(0, autoCompletionInfo.CompletionPosition);
			// find next language element
			var separatorPosition = Text.Skip(CaretIndex)
			                            .FindIndex(c =>
			                            {
				                            var result = char.IsLetterOrDigit(c);
				                            if (!result)
				                            {
					                            result = c == '$' || c == '_';
				                            }

				                            return !result;
			                            });
			var rest = separatorPosition != -1
				? Text.Substring(Math.Min(Text.Length, separatorPosition + CaretIndex))
				: string.Empty;
			var first = Text.Substring(0, Math.Min(ci, Text.Length));
			var newText = first + value + rest;
			TextBoxUndoHelper.SetTextAndAddToUndoStack(this, newText, first.Length + value.Length);
		}

		/// <summary>
		/// Picks the occurrence-th match (1-based). If there is none, cyclic search with startIndex
		/// above 0 falls back to the first identifier token equal to identifier. A found match is
		/// selected and advances the navigation index; otherwise the index resets to 0.
		/// </summary>
		protected void SelectTextMatch(IList<SimpleToken> matches, bool cyclic, int startIndex, string text, string identifier, int occurrence)
		{
			var firstMatch = matches.Skip(occurrence - 1).FirstOrDefault();
			if (firstMatch.TokenType == SimpleTokenType.None && cyclic && startIndex > 0)
			{
				firstMatch = Tokens.Where(token => FilterIdentifierTokens(token, text, i => identifier.Equals(i, StringComparison.Ordinal)))
				                   .Take(startIndex + 1)
				                   .FirstOrDefault();
				startIndex = 0;
			}

			_navigationIndex = startIndex + 1;
			SelectionLength = 0;
			if (firstMatch.TokenType != SimpleTokenType.None)
			{
				Focus();
				Select(firstMatch.StartIndex, firstMatch.EndIndex - firstMatch.StartIndex);
			}
			else
			{
				_navigationIndex = 0;
			}
		}

		private int GetSearchStartIndex(string undefinedFullPath)
		{
			// Spaces are removed before searching, so "A . B" in the text is found by the path
			// "A.B".
			return Text.Replace(" ", string.Empty).IndexOf(undefinedFullPath, StringComparison.InvariantCulture);
		}

		/// <summary>
		/// Split on "[" and "]": anything other than exactly one bracket pair counts as indirect,
		/// as does a pair whose comma-separated indexes are all "0". "Items", "Items[0]" and
		/// "Grid[0,0]" are indirect; "Items[2]" is not.
		/// </summary>
		private static bool IsIndirectIdentifier(string identifierName)
		{
			var parts = identifierName.Split('[', ']');
			return parts.Length != 3 || parts[1].Split(',').All(i => i == "0");
		}

		/// <summary>
		/// Skips numeric literals after "[" and reports whether "]" comes next: "[3]" is complete,
		/// while "[i]" is not.
		/// </summary>
		private static bool IsCompleteMatch(IEnumerator<SimpleToken> enumerator)
		{
			SimpleToken next;
			do
			{
				if (!enumerator.MoveNext())
				{
					break;
				}

				next = enumerator.Current;
			} while (next.TokenType == SimpleTokenType.NumericLiteral);

			next = enumerator.Current;
			return next.TokenType == SimpleTokenType.ClosedBracket;
		}

		private static string GetRootElementName(string fullText)
		{
			// Returns the text before the first "[": "Items[2].Name" yields "Items"; null or empty
			// is returned as is.
			return string.IsNullOrEmpty(fullText) ? fullText : fullText.Split('[')[0];
		}

		/// <summary>
		/// Clears old marks and then marks every identifier token listed in InvalidIdentifiers;
		/// nothing is marked while highlighting is off or no tokens exist.
		/// </summary>
		private void ShowErrorIndications()
		{
			if (!IsSyntaxHighlightingPossible())
			{
				return;
			}

			ClearErrorIndications();

			var errors = InvalidIdentifiers;
			if (Tokens == null || errors == null || errors.Count == 0)
			{
				return;
			}

			var text = Text;
			Tokens.Where(token => FilterIdentifierTokens(token, text, errors.Contains))
			      .ForEach(token => { _syntaxHighlighter.SetError(token.StartIndex, token.EndIndex - token.StartIndex); });
		}
	}
}
