using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Editor;
using Domain.Core.Common;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// Base class for an element which represents an item used in the screen designer.
	/// </summary>
	/// <remarks>
	/// Each element can either be a single element or consisted of multiple elements.
	/// e.g. Elements like a 7-segment can be considered a single element. On the other hand an element for nuts and bolts
	/// will have multiple instances of nuts and bolts and hence is an aggregated element.
	/// 
	/// Each element needs to implement the path generation routines which generates the valid path which the renderer
	/// ultimately draws. e.g. the element for nuts and bolts will have different geometry information for different number
	/// of nuts and bolts.
	/// 
	/// Hence the element needs to generate the correct path for rendering at the local coordinate space.
	/// </remarks>
	public abstract class ElementBase : DrawingVisual, IElement, INotifyPropertyChanged
	{
		#region members

		/// <summary>
		/// Cached on first access to Host and cleared only by ResetHost, so a re-parented element
		/// keeps its old host until then.
		/// </summary>
		private IElementHost _host;
		/// <summary>
		/// A negative actual size means none has been set yet; ActualWidth then falls back to
		/// Width.
		/// </summary>
		private int _actualWidth = -1;
		private int _actualHeight = -1;
		/// <summary>
		/// Sizes as of the last Draw, compared with the actual sizes by
		/// IsRenderedSizeSameAsActualSize.
		/// </summary>
		private int _renderedWidth = -1;
		private int _renderedHeight = -1;

		private RotateTransform _rotateTransform;
		private TranslateTransform _translateTransform;
		private ScaleTransform _scaleTransform;
		private ElementStates _states;
		/// <summary>
		/// Null means X follows Left, and then 0 if Left is also null.
		/// </summary>
		private int? _x;
		private int? _y;
		private const double Two = 2.0;
		/// <summary>
		/// Set when the parent must lay this element out again; consumed and cleared by the next
		/// Arrange.
		/// </summary>
		private bool _reArrangeMe;
		#endregion

		/// <summary>
		/// Gets the element Type
		/// </summary>
		public abstract string Type { get; }

		/// <summary>
		/// Gets the element Id.
		/// </summary>
		/// <remarks>
		/// The id must remain constant as it is used for correlating elements with their
		/// appearance in various parts of the editor.
		/// Typically the id is same everytime the element instance is created/cloned.
		/// </remarks>
		public abstract Guid Id { get; }

		/// <summary>
		/// Perform the actual drawing by invoking the Draw methods on DrawingContext passed.
		/// </summary>
		/// <param name="dc">Drawing Context.</param>
		/// <param name="drawingParams">Drawing parameters.</param>
		protected abstract void DrawOverride(DrawingContext dc, DrawingParams drawingParams);

		/// <summary>
		/// Get the property value from the derived element.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Property value.</returns>
		/// <remarks>
		/// This method will be called when element is queried for property values
		/// and properties are not defined locally.
		/// </remarks>
		protected abstract object GetValueOverride(string propertyName);

		/// <summary>
		/// Set the property value in derived element.
		/// </summary>
		/// <param name="value">New value to be set.</param>
		/// <param name="propertyName">Name of the property.</param><remarks>
		/// This method will be called when element's properties are modified
		/// So that the derived element can invalidate the local properties.
		/// </remarks>
		protected abstract void SetValueOverride(object value, string propertyName);

		public abstract string GetElementDescription();

		#region properties

		/// <summary>
		/// Gets or sets the MaxWidth of the element.
		/// </summary>
		public int? MaxWidth
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the maximum height of the element.
		/// </summary>
		public int? MaxHeight
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the minimum width of the element.
		/// </summary>
		public int? MinWidth
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the MinHeight of the element.
		/// </summary>
		public int? MinHeight
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets the actual width of the element.
		/// </summary>
		public int ActualWidth => GetValueInternal<int>();

		/// <summary>
		/// Gets the actual height of the element.
		/// </summary>
		public int ActualHeight => GetValueInternal<int>();

		/// <summary>
		/// Gets or sets the width of the element.
		/// </summary>
		public int? Width
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the height of the element.
		/// </summary>
		public int? Height
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets the X coordinate relative to its container.
		/// </summary>
		/// <remarks>
		/// The position is relative to the container which contains it.
		/// </remarks>
		public int X => GetValueInternal<int>();

		/// <summary>
		/// Gets Y coordinate relative to its container.
		/// </summary>
		/// <remarks>
		/// The position is relative to the container which contains it.
		/// </remarks>
		public int Y => GetValueInternal<int>();

		/// <summary>
		/// Gets or sets the left position of the element.
		/// </summary>
		public int? Left
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the top position of the element.
		/// </summary>
		public int? Top
		{
			get => GetValueOrNullInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the angle.
		/// </summary>
		public int Angle
		{
			get => GetValueInternal<int>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the IsRotatable flag for the element.
		/// </summary>
		public bool IsRotatable
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the IsMovable flag for the element.
		/// </summary>
		public bool IsMovable
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets the IsResizeable flag for the element.
		/// </summary>
		public bool IsResizable
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets whether this element is visible or not.
		/// </summary>
		public bool IsVisible
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets whether this element is system generated or not.
		/// </summary>
		public bool IsSystem
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets whether this element allow users to add children or not.
		/// </summary>
		/// <remarks>
		/// If set to false, the element won't be able to add child nodes. They can only be added via code. This
		/// is particularly useful for dynamic flattening.
		/// </remarks>
		public bool CanUserAddChildren
		{
			get => GetValueInternal<bool>();
		    set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets whether the properties can be modified via UI.
		/// </summary>
		public bool ArePropertiesEditable
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets whether this element is removable or not.
		/// </summary>
		public bool IsRemovable
		{
			get => GetValueInternal<bool>();
			set => SetValueInternal(value);
		}

		/// <summary>
		/// Gets or sets a property value by its name.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Property value or null if not found.</returns>
		public object this[string propertyName]
		{
			get => GetValue(propertyName);
			set => SetValue(propertyName, value);
		}

		#endregion

		/// <summary>
		/// Gets the PropertyChanged event.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets the host where the element is hosted.
		/// </summary>
		/// <remarks>
		/// The host for the element is found by walking up the visual tree.
		/// </remarks>
		public IElementHost Host => _host ?? (_host = this.FindAncestor<IElementHost>());

		/// <summary>
		/// Gets the path handler for the current element if it exists
		/// </summary>
		/// <returns>PathHandler or null</returns>
		public virtual IPathHandler GetPathHandler() => null;

		/// <summary>
		/// Invokes the derived OnLoaded.
		/// </summary>
		internal void RaiseOnLoaded() => OnLoaded();

		/// <summary>
		/// Performs the necessary action when element is loaded.
		/// </summary>
		protected virtual void OnLoaded() { }

		#region arrange

		/// <summary>
		/// Initializes the element. Derived elements should call base after initialization.
		/// </summary>
		protected virtual void InitializeArrange()
		{
			// Runs once per element: the transforms are seeded from X, Y and Angle only on the
			// first arrange, and later changes go through the OnXChanged, OnYChanged and
			// OnRotationAngleChanged handlers.
			if (HasState(ElementStates.ArrangedOnce))
			{
				return;
			}

			SetState(ElementStates.ArrangedOnce, true);

			InitializeTransform();

			// set the initial translate transform.
			_translateTransform.X
				= X;
			_translateTransform.Y
				= Y;

			_rotateTransform.Angle
				= Angle;
		}

		private void SetState(ElementStates state, bool set = true)
		{
			if (set)
			{
				_states |= state;
			}
			else
			{
				_states &= ~state;
			}
		}

		private bool HasState(ElementStates state)
		{
			// True only when every bit of the given state is set, so a combined flag needs all its
			// parts.
			return (_states & state) == state;
		}

		#endregion

		/// <summary>
		/// Gets the bounds of this element.
		/// </summary>
		/// <returns>Bounds.</returns>
		public Rect GetBounds()
		{
			return new Rect(X, Y, ActualWidth, ActualHeight);
		}

		/// <summary>
		/// Invalidates rendering and rearrange.
		/// </summary>
		public void Invalidate()
		{
			Host?.InvalidateElement(this, true);
		}

		/// <summary>
		/// Forces re-arrange of the element.
		/// </summary>
		public void InvalidateArrange()
		{
			SetArrangeFlagToFalse();
			Host?.InvalidateElement(this, true);
		}

		protected internal void SetArrangeFlagToFalse()
		{
			// During ArrangeOverride the Arranged flag is about to be set anyway; clearing it here
			// would be overwritten and the request lost.
			if (HasState(ElementStates.Arranging))
			{
				return;
			}

			SetState(ElementStates.Arranged, false);
		}

		private void InvalidateParentArrange()
		{
			var parent = this.GetParent();
			// Set before the invalidation so that the redraw this triggers makes the parent run
			// ArrangeChild first.
			_reArrangeMe = true;
			Host?.InvalidateElement(this, true);
			if (parent is ElementBase elementBase)
			{
				elementBase.OnChildrenBoundsChanged();
				Host?.InvalidateElement(parent, true);
			}
		}

		/// <summary>
		/// Handle changes in bounds of the children.
		/// </summary>
		protected virtual void OnChildrenBoundsChanged()
		{

		}


		/// <summary>
		/// Resets the host.
		/// </summary>
		/// <remarks>
		/// A subsequent call to Host will find out a new host if one exists.
		/// </remarks>
		public void ResetHost()
		{
			_host = null;
		}

		/// <summary>
		/// Invokes the derived's DrawOverride which performs
		/// the actual drawing of the element.
		/// </summary>
		/// <remarks>
		/// Called from the parent.
		/// </remarks>
		public void Draw(DrawingParams drawingParams = default)
		{
			// no point in drawing somethingif its not within the 
			// rendered ancestor.
			if (Parent == null)
			{
				return;
			}

			_renderedWidth
				= _actualWidth;
			_renderedHeight
				= _actualHeight;

			// Only the first element in a call chain walks its ancestors; a caller that already
			// passes a value skips the walk, and it is still combined with this element's own
			// visibility below.
			drawingParams.IsVisibleEvaluated
				??= this.EnumerateSelfAndAncestors().All(e => (e as ElementBase)?.IsVisibleOverride() ?? e.IsVisible);

			drawingParams.IsVisibleEvaluated
				= drawingParams.IsVisibleEvaluated == true
				&& IsVisibleOverride();

			// don't re-arrange if the call happens through it.
			if (!drawingParams.IsCalledByArrange)
			{
				// Arrange can end in a Draw with IsCalledByArrange set; skipping it here stops
				// that from recursing.
				Arrange();
			}

			using (var dc = RenderOpen())
			{
				DrawOverride(dc, drawingParams);
			}
		}

		/// <summary>
		/// Verifies whether <see cref="_renderedWidth"/> and <see cref="_renderedHeight"/> is same as
		/// <see cref="_actualWidth"/> and <see cref="_actualHeight"/> or not.
		/// </summary>
		/// <returns>True if same.</returns>
		protected bool IsRenderedSizeSameAsActualSize()
		{
			return _renderedWidth == _actualWidth && _renderedHeight == _actualHeight;
		}

		/// <summary>
		/// Gets whether this element is visible or not.
		/// </summary>
		/// <returns>true or false.</returns>
		/// <remarks>
		/// Derived elements may override this to check for additional
		/// conditions which determine whether the element is visible or not.
		/// </remarks>
		protected virtual bool IsVisibleOverride()
		{
			return IsVisible;
		}

		private void Arrange()
		{
			// The parent places the element before its own arrange, so ArrangeOverride sees the
			// final position and size.
			ReArrangeSelf();

			// Guards against re-entry when a property change made during ArrangeOverride triggers
			// another draw.
			if (HasState(ElementStates.Arranging))
			{
				return;
			}

			if (HasState(ElementStates.Arranged))
			{
				return;
			}

			try
			{
				SetState(ElementStates.Arranging, true);
				InitializeArrange();
				ArrangeOverride();
				SetState(ElementStates.Arranged, true);
			}
			finally
			{
				// Cleared in finally so a throwing ArrangeOverride does not block every later
				// arrange; Arranged stays false then, and the next draw tries again.
				SetState(ElementStates.Arranging, false);
			}
		}

		private void ReArrangeSelf()
		{
			if (_reArrangeMe == false)
			{
				return;
			}

			try
			{
				if (!(Parent is IContainerElement container))
				{
					return;
				}

				container.ArrangeChild(this);
			}
			finally
			{
				// Cleared even when the parent is not a container, so the request does not stay
				// pending.
				_reArrangeMe = false;
			}
		}

		/// <summary>
		/// Arranges the derived element portion.
		/// </summary>
		protected virtual void ArrangeOverride()
		{

		}

		#region transformation

		private void InitializeTransform()
		{
			// The transforms are created together, so one non-null field means all three exist and
			// the Transform is already set.
			if (_scaleTransform != null
				|| _rotateTransform != null
				|| _translateTransform != null)
			{
				return;
			}

			_scaleTransform = new ScaleTransform
			{
				ScaleX = 1.0,
				ScaleY = 1.0
			};

			_rotateTransform = new RotateTransform
			{
				Angle = Angle,
				CenterX = ActualWidth / Two,
				CenterY = ActualHeight / Two
			};

			_translateTransform = new TranslateTransform
			{
				X = X,
				Y = Y
			};

			// Order matters: scale, then rotation about the element centre, then translation, so
			// the element rotates in place before it is moved to X and Y.
			var transformGroup = new TransformGroup();
			transformGroup.Children.Add(_scaleTransform);
			transformGroup.Children.Add(_rotateTransform);
			transformGroup.Children.Add(_translateTransform);

			Transform = transformGroup;
		}

		#endregion

		#region framework overrides

		/// <summary>
		/// Invoked when the visual's parent changes.
		/// </summary>
		/// <param name="oldParent">Previous visual parent.</param>
		/// <remarks>
		/// Derived elements may override this method to get anotification when the parent
		/// of the visual changed.
		/// </remarks>
		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			// A new parent can change the layout, so the element is marked unarranged before the
			// base notification.
			InvalidateArrange();
			base.OnVisualParentChanged(oldParent);
		}

		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
		{
			return base.HitTestCore(hitTestParameters);
		}
		#endregion

		#region convenience methods

		/// <summary>
		/// Tries to convert the given value to an int.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>int value.</returns>
		protected static int ToInt(object value)
		{
			return value.TryConvert(out int result) ? result : 0;
		}

		/// <summary>
		/// Tries to convert the given value to a bool.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>bool value.</returns>
		protected static bool ToBool(object value)
		{
			return value.TryConvert(out bool result) && result;
		}

		/// <summary>
		/// Tries to convert the given value to an int?.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <returns>int? value.</returns>
		protected static int? ToNullOrInt(object value)
		{
			// Null stays null; a non-null value that cannot be converted becomes 0, unlike ToInt,
			// which turns null into 0 as well.
			return value != null ? value.TryConvert(out int result) ? result : 0 : (int?)null;
		}

		#endregion

		#region override

		/// <summary>
		/// Called when any of the properties change.
		/// </summary>
		/// <param name="propertyName"></param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Size, limit, position, angle and visibility changes are fully handled by the base
			// class, and the derived ShouldArrange and ShouldRender hooks are not consulted for
			// them.
			bool handled = OnKnownPropertyChange(propertyName);
			if (!handled)
			{
				if (ShouldArrange(propertyName))
				{
					InvalidateArrange();
				}

				// Re-arranging the parent also invalidates this element, so a separate render is
				// not needed.
				if (ShouldArrangeParent(propertyName))
				{
					InvalidateParentArrange();
				}
				else if (ShouldRender(propertyName))
				{
					Invalidate();
				}
			}

			RaisePropertyChanged(propertyName);

			// Uses the cached _host field, not Host, so this check never walks the visual tree.
			if (_host is ScreenCanvas editor && editor.IsSecondarySelection)
			{
				editor.InvalidateHandles();
			}
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// If the derived class wants to disable rendering on a property change
		/// it should override and return false for the corresponding property name.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		protected virtual bool ShouldRender(string propertyName) => true;

		/// <summary>
		/// If the derived class wants to make the arrange action on a property change
		/// it should override this method and return true.
		/// </summary>
		protected virtual bool ShouldArrange(string propertyName) => false;

		/// <summary>
		/// If the derived class wants to rearrange the parent element on a property change
		/// it should override this method and return true.
		/// </summary>
		protected virtual bool ShouldArrangeParent(string propertyName) => false;

		/// <summary>
		/// Performs standard property coercing and verification.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>true if this method handles the property change; false to look for other places</returns>
		private bool OnKnownPropertyChange(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(ActualWidth):
				case nameof(ActualHeight):
					OnActualSizeChanged();
					return true;

				case nameof(Width):
				case nameof(Height):
					OnSizeChanged();
					return true;

				case nameof(MinWidth):
					OnMinWidthChanged();
					return true;

				case nameof(MaxWidth):
					OnMaxWidthChanged();
					return true;

				case nameof(MinHeight):
					OnMinHeightChanged();
					return true;

				case nameof(MaxHeight):
					OnMaxHeightChanged();
					return true;

				case nameof(Angle):
					OnRotationAngleChanged();
					return true;

				case nameof(Left):
					OnLeftChanged();
					return true;

				case nameof(Top):
					OnTopChanged();
					return true;

				case nameof(X):
					OnXChanged();
					return true;

				case nameof(Y):
					OnYChanged();
					return true;

				case nameof(IsVisible):
					OnIsVisibleChanged();
					return true;
			}

			return false;
		}

		/// <summary>
		/// Coerces the given max width.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private int? CoerceMaxWidth(int? baseValue)
		{
			// A maximum is never below the minimum or below 0; with MinWidth 40, setting MaxWidth
			// 10 gives 40.
			return baseValue.HasValue ? Math.Max(GetUncoercedLimit(nameof(MinWidth)).ToValidMin(0), Math.Max(0, baseValue.Value)) : (int?)null;
		}

		/// <summary>
		/// Reads a size limit as stored, without coercing it against the opposite limit.
		/// </summary>
		/// <param name="propertyName">Name of the limit property.</param>
		/// <returns>Stored or default limit.</returns>
		private int? GetUncoercedLimit(string propertyName)
		{
			return ToNullOrInt(GetValueOverride(propertyName) ?? GetDefaultValue(propertyName));
		}

		/// <summary>
		/// Coerces the given max height.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private int? CoerceMaxHeight(int? baseValue)
		{
			return baseValue.HasValue ? Math.Max(GetUncoercedLimit(nameof(MinHeight)).ToValidMin(0), Math.Max(0, baseValue.Value)) : (int?)null;
		}

		/// <summary>
		/// Coerces the given min width.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private int? CoerceMinWidth(int? baseValue)
		{
			return baseValue.HasValue ? Math.Min(GetUncoercedLimit(nameof(MaxWidth)).ToValidMax(int.MaxValue), Math.Max(0, baseValue.Value)) : (int?)null;
		}

		/// <summary>
		/// Coerces the given min height.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private int? CoerceMinHeight(int? baseValue)
		{
			// A minimum height below 5 is raised to 5, while a minimum width only has a floor of
			// 0.
			return baseValue.HasValue ? Math.Min(GetUncoercedLimit(nameof(MaxHeight)).ToValidMax(int.MaxValue), Math.Max(5, baseValue.Value)) : (int?)null;
		}

		/// <summary>
		/// Coerces the given width.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private int? CoerceWidth(int? baseValue)
		{
			// The maximum wins over the minimum; with MinWidth 50, MaxWidth 100 and an input of
			// 120, the result is 100.
			return baseValue.HasValue ?
				Math.Min(MaxWidth.ToValidMax(int.MaxValue), Math.Max(MinWidth.ToValidMin(0), baseValue.Value)) : (int?)null;
		}

		/// <summary>
		/// Coerces the given height.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		private int? CoerceHeight(int? baseValue)
		{
			return baseValue.HasValue ?
				Math.Min(MaxHeight.ToValidMax(int.MaxValue), Math.Max(MinHeight.ToValidMin(0), baseValue.Value)) : (int?)null;
		}

		/// <summary>
		/// Coerces the given left.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		protected virtual int? CoerceLeft(int? baseValue)
		{
			return baseValue;
		}

		/// <summary>
		/// Coerces the given top value.
		/// </summary>
		/// <param name="baseValue"></param>
		/// <returns></returns>
		protected virtual int? CoerceTop(int? baseValue)
		{
			return baseValue;
		}

		/// <summary>
		/// Performs actions when the min width changes.
		/// </summary>
		protected virtual void OnMinWidthChanged()
		{
			// Setting a limit re-runs coercion on the dependent values so they stay within the new
			// range; setting the same value again raises no change when the result is equal.
			SetValueInternal(MaxWidth, nameof(MaxWidth));
			SetValueInternal(Width, nameof(Width));
		}

		/// <summary>
		/// Performs actions when the min height changes.
		/// </summary>
		protected virtual void OnMinHeightChanged()
		{
			SetValueInternal(MaxHeight, nameof(MaxHeight));
			SetValueInternal(Height, nameof(Height));
		}

		/// <summary>
		/// Performs actions when the max width changes.
		/// </summary>
		protected virtual void OnMaxWidthChanged()
		{
			SetValueInternal(MinWidth, nameof(MinWidth));
			SetValueInternal(Width, nameof(Width));
		}

		/// <summary>
		/// Performs actions when the max height changes.
		/// </summary>
		protected virtual void OnMaxHeightChanged()
		{
			SetValueInternal(MinHeight, nameof(MinHeight));
			SetValueInternal(Height, nameof(Height));
		}

		/// <summary>
		/// Performs actions when the X changes.
		/// </summary>
		protected virtual void OnXChanged()
		{
			InitializeTransform();
			_translateTransform.X = X;
			OnBoundsChanged();
		}

		/// <summary>
		/// Performs actions when the Y changes.
		/// </summary>
		protected virtual void OnYChanged()
		{
			InitializeTransform();
			_translateTransform.Y = Y;
			OnBoundsChanged();
		}

		/// <summary>
		/// Invoked when the width or height of the element changes.
		/// </summary>
		protected virtual void OnSizeChanged()
		{
			OnActualSizeChanged();
			InvalidateParentArrange();
		}

		/// <summary>
		/// Invoked when the <see cref="ActualWidth"/> and <see cref="ActualHeight"/> changes.
		/// </summary>
		protected virtual void OnActualSizeChanged()
		{
			InitializeTransform();
			OnBoundsChanged();
			InvalidateArrange();
		}

		/// <summary>
		/// Invoked when the left position changes.
		/// </summary>
		protected virtual void OnLeftChanged()
		{
			OnXChanged();
			InvalidateParentArrange();
		}

		/// <summary>
		/// Invoked when the top position changes.
		/// </summary>
		protected virtual void OnTopChanged()
		{
			OnYChanged();
			InvalidateParentArrange();
		}

		/// <summary>
		/// Performs actions when the rotation angle changes.
		/// </summary>
		protected virtual void OnRotationAngleChanged()
		{
			// The derived class is told the pre-rotation size before the angle is applied.
			OnActualSizeChanging(ActualWidth, ActualHeight);

			InitializeTransform();
			_rotateTransform.Angle = Angle;

			OnSizeChanged();
		}

		/// <summary>
		/// Invokes when the visibility of the element changes.
		/// </summary>
		protected virtual void OnIsVisibleChanged()
		{
			Invalidate();
		}

		/// <summary>
		/// Invoked when the bounds of the element changes.
		/// </summary>
		protected virtual void OnBoundsChanged()
		{
			InitializeTransform();
			// Keeps the rotation pivot at the element centre; for example, a width of 120 gives
			// CenterX 60.
			_rotateTransform.CenterX = ActualWidth / Two;
			_rotateTransform.CenterY = ActualHeight / Two;
			NotifyBoundsChanged();
		}

		protected void NotifyBoundsChanged()
		{
			Host?.NotifyElementsBoundsChanged();
		}

		#endregion

		#region getters/setters

		/// <summary>
		/// Gets a value for a given property name.
		/// </summary>
		/// <typeparam name="T">Type of the return value</typeparam>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		protected T GetValueInternal<T>([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			return this.GetValueOrDefault<T>(propertyName);
		}

		/// <summary>
		/// Gets the value or null for a given property name.
		/// </summary>
		/// <typeparam name="T">Type of the return value</typeparam>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns></returns>
		protected T? GetValueOrNullInternal<T>([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where T : struct
		{
			return this.GetValueOrNull<T>(propertyName);
		}
		#endregion

		/// <summary>
		/// Gets the value for a given property.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <returns>Value.</returns>
		public object GetValue(string propertyName)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			// X, Y and the actual sizes always come from local state and are never passed to
			// GetValueOverride.
			var value = GetLocalValue(propertyName);
			if (value != null)
			{
				return value;
			}

			value = GetValueOverride(propertyName);
			if (value != null)
			{
				// Derived values are coerced on read as well, so a stored value outside the range
				// is still returned clamped.
				value = CoerceValue(value, propertyName);
			}

			if (value == null)
			{
				value = GetDefaultValue(propertyName);
			}

			return value;
		}

		/// <summary>
		/// Gets the property value with values stored locally.
		/// </summary>
		/// <param name="propertyName">Name of the property to get.</param>
		/// <returns>Property value.</returns>
		private object GetLocalValue(string propertyName)
		{
			switch (propertyName)
			{
				case nameof(X):
					return _x ?? Left ?? 0;

				case nameof(Y):
					return _y ?? Top ?? 0;

				case nameof(ActualWidth):
					{
						const int minWidth = 0;
						var width = _actualWidth >= 0
							? Math.Max(minWidth, _actualWidth)
							: Math.Max(minWidth, Width ?? 0);
						return width;
					}
				case nameof(ActualHeight):
					{
						const int minHeight = 0;
						var height = _actualHeight >= 0
							? Math.Max(minHeight, _actualHeight)
							: Math.Max(minHeight, Height ?? _actualHeight);
						return height;
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Gets the default value.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <returns>Value.</returns>
		protected virtual object GetDefaultValue(string propertyName)
		{
			var result
				= GetDefaultValueOverride(propertyName);
			if (result != null)
			{
				return result;
			}

			switch (propertyName)
			{
				case nameof(IsRotatable):
				case nameof(IsResizable):
				case nameof(IsRemovable):
				case nameof(IsMovable):
				case nameof(IsVisible):
				case nameof(ArePropertiesEditable):
				case nameof(CanUserAddChildren):
					return true;
				case nameof(IsSystem):
					return false;
			}

			return null;
		}

		/// <summary>
		/// Returns the default value from the overriden method.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		protected virtual object GetDefaultValueOverride(string propertyName)
		{
			return null;
		}

		#region SetValue

		/// <summary>
		/// Sets the given value of the property.
		/// </summary>
		/// <param name="propertyName">Name of the property to set.</param>
		/// <param name="value">Value.</param>
		/// <returns>true indicates value changed; false indicates no modification.</returns>
		public bool SetValue(string propertyName, object value)
		{
			if (propertyName == null)
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			return SetValueInternal(value, propertyName);
		}

		/// <summary>
		/// Sets the value internal.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="propertyName">Property name.</param>
		/// <returns>true to indicate that value was modified; false if the value was same and hence was not modified.</returns>
		protected bool SetValueInternal(object value, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			// coerce the value
			value = CoerceValue(value, propertyName);

			// The old value goes through GetValue, so it includes defaults; setting a property to
			// its default value raises no change.
			var oldValue = GetValue(propertyName);

			// no point in doing anything if both are equal
			if (Equals(value, oldValue))
			{
				return false;
			}

			// X, Y and the actual sizes are stored here; every other property is stored only by
			// the derived class.
			if (!SetValueLocal(propertyName, value))
			{
				SetValueOverride(value, propertyName);
			}

			OnPropertyChanged(propertyName);

			return true;
		}

		/// <summary>
		/// Sets the value for the element.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="value">Value.</param>
		private bool SetValueLocal(string propertyName, object value)
		{
			switch (propertyName)
			{
				case nameof(X):
					_x = value != null ? ToInt(value) : (int?)null;
					return true;

				case nameof(Y):
					_y = value != null ? ToInt(value) : (int?)null;
					return true;

				case nameof(ActualWidth):
					// Called before the field changes, so the hook receives the old size.
					OnActualSizeChanging(ActualWidth, ActualHeight);
					_actualWidth = ToInt(value);
					return true;

				case nameof(ActualHeight):
					OnActualSizeChanging(ActualWidth, ActualHeight);
					_actualHeight = ToInt(value);
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Gets called when <see cref="ActualHeight"/> or <see cref="ActualWidth"/> is about to change.
		/// </summary>
		protected virtual void OnActualSizeChanging(int? currentWidth, int? currentHeight)
		{

		}

		/// <summary>
		/// Coerces the value before setting.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="propertyName">Property name.</param>
		/// <returns>Coerced value.</returns>
		protected object CoerceValue(object value, string propertyName)
		{
			switch (propertyName)
			{
				// verify that width falls within the allowed range
				case nameof(ActualWidth):
					// ActualWidth is clamped between MinWidth and MaxWidth, while Width is only
					// converted and is clamped when it is read as ActualWidth.
					value = CoerceWidth(ToInt(value));
					break;
				case nameof(Width):
					value = ToNullOrInt(value);
					break;

				// verify that Height falls within the allowed range
				case nameof(ActualHeight):
					value = CoerceHeight(ToInt(value));
					break;
				case nameof(Height):
					value = ToNullOrInt(value);
					break;

				case nameof(MinWidth):
					value = CoerceMinWidth(ToNullOrInt(value));
					break;

				case nameof(MaxWidth):
					value = CoerceMaxWidth(ToNullOrInt(value));
					break;

				case nameof(MinHeight):
					value = CoerceMinHeight(ToNullOrInt(value));
					break;

				case nameof(MaxHeight):
					value = CoerceMaxHeight(ToNullOrInt(value));
					break;

				case nameof(Angle):
					value = ToInt(value);
					break;

				case nameof(Left):
					value = CoerceLeft(ToNullOrInt(value));
					break;

				case nameof(X):
					// X and Y go through the same coercion hooks as Left and Top, but a null X or
					// Y becomes 0 here and never null.
					value = CoerceLeft(ToInt(value));
					break;

				case nameof(Top):
					value = CoerceTop(ToNullOrInt(value));
					break;

				case nameof(Y):
					value = CoerceTop(ToInt(value));
					break;
			}

			// Runs for every property, including ones not listed here, after the base coercion.
			value = CoerceValueOverride(value, propertyName);
			return value;
		}

		/// <summary>
		/// Coerces the value for derived class.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		protected virtual object CoerceValueOverride(object value, string propertyName)
		{
			return value;
		}
		#endregion

		void IElement.Initialize()
		{
			// initialize once.
			if (HasState(ElementStates.Initialized))
			{
				return;
			}

			SetState(ElementStates.Initialized, true);
			InitializeOverride();
		}

		protected virtual void InitializeOverride()
		{
		}

		void IElement.Cleanup()
		{
			// Cleanup only runs for an initialized element, and it allows Initialize to run again
			// afterwards.
			if (!HasState(ElementStates.Initialized))
			{
				return;
			}

			SetState(ElementStates.Initialized, false);
			CleanupOverride();
		}

		protected virtual void CleanupOverride()
		{

		}
	}
}
