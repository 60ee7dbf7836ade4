/*
 * Base view model for one row of the property inspector. Most of its state is read from a
 * PropertyEditorItemContext that can be swapped, and subclasses supply Value, RevertValue and the
 * reset and copy hooks. CopyPropertiesFrom moves a freshly built item's context into this live
 * item and raises change notifications only for the properties whose values differ. SetBinding
 * gives the same binding to every edited object, keeps each object's old value as the fallback,
 * and sends all of them to PropertyItemCommands as one change set.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.Core.Localization;
using Bellero.Core.TabManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace Bellero.Core.PropertyInspector
{
  [DebuggerDisplay("{FullName}")]
  public abstract class PropertyEditorItem : BindableBase
  {
    private DataBoundBehavior _dataBoundBehavior;
    private bool _isFavorite;
    private bool _isSelected;
    private bool _isExpanded;
    private DataTemplate _viewTemplate;
    private DataTemplate _nameTemplate;

    /// <summary>
    /// For these types the binding marker is also shown when a reset to default or to constant is
    /// possible; other types show it only when binding types are supported.
    /// </summary>
    private static readonly HashSet<ObjectType> TypesSupportsBindingMarker = new HashSet<ObjectType>
    {
      ObjectType.String,
      ObjectType.Guid,
      ObjectType.Byte,
      ObjectType.Character,
      ObjectType.Decimal,
      ObjectType.Double,
      ObjectType.Int16,
      ObjectType.Int32,
      ObjectType.Int64
    };

    /// <summary>
    /// Items start in the overlay-with-intellisense mode until CopyPropertiesFrom or a caller sets
    /// another one.
    /// </summary>
    protected PropertyEditorItem(PropertyEditorItemContext editorContext)
    {
      Context = editorContext ?? throw new ArgumentNullException(nameof(editorContext));
      _dataBoundBehavior = DataBoundBehavior.OverlayWithIntellisenseWhenDataBound;
    }

    public PropertyEditorItemContext Context { get; private set; }

    public PropertyEditorItem Parent { get; set; }

    public virtual string LocalizationKey => Context.LocalizationKey;

    public virtual string LocalizationAssembly => null;

    public IPropertyEditorItemOwner PropertyItemOwner { get; set; }

    public string Name => Context.Name;

    public string FullName => Context.FullName;

    public bool IsList => Context.IsList;

    public bool IsStruct => Context.IsStruct;

    public string PresentationType => Context.PresentationType;

    public FirstLevelCategory FirstLevelCategory => Context.FirstLevelCategory;

    public SecondLevelCategory SecondLevelCategory => Context.SecondLevelCategory;

    public virtual object DefaultValue => Context.DefaultValue;

    public bool IsSelected
    {
      get { return _isSelected; }
      set { SetProperty(ref _isSelected, value); }
    }

    public DataTemplate ViewTemplate
    {
      get { return _viewTemplate; }
      set { SetProperty(ref _viewTemplate, value); }
    }

    public DataTemplate NameTemplate
    {
      get { return _nameTemplate; }
      set { SetProperty(ref _nameTemplate, value); }
    }

    /// <summary>
    /// Counts ancestors through Parent: a root is 0 and a grandchild is 2. The value is computed on
    /// every read.
    /// </summary>
    public int Level => Parent != null ? Parent.Level + 1 : 0;

    public bool IsExpanded
    {
      get { return _isExpanded; }
      set { SetProperty(ref _isExpanded, value); }
    }

    public virtual bool IsMarkerVisible
    {
      get
      {
        if (!Context.CanShowBindingMarker)
        {
          return false;
        }

        // Only the first edited object's type is checked, so with several objects the decision
        // rests on that one.
        var type = Context.PropertyObjects[0].Type;
        if (TypesSupportsBindingMarker.Contains(type))
        {
          return SupportedBindingTypes.Count > 0 || CanShowResetToDefault || CanShowResetToConstant;
        }

        return SupportedBindingTypes.Count > 0;
      }
    }

    public virtual bool IsEditable => Context.IsEditable;

    public virtual bool IsVisible => Context.IsVisible;

    public bool CanSetAsFavorite => Context.CanSetAsFavorite;

    public bool IsFavorite
    {
      get { return _isFavorite; }
      set { SetProperty(ref _isFavorite, value); }
    }

    public static readonly int BindingDelay = 500;

    public virtual bool CanExpand => false;

    /// <summary>
    /// Needs everything that CanShowResetToDefault needs, plus the Constant write mode and at least
    /// one supported binding type.
    /// </summary>
    public virtual bool CanShowResetToConstant => CanShowResetToDefault && Context.WriteMode.HasFlag(WriteMode.Constant) && SupportedBindingTypes.Count > 0;

    /// <summary>
    /// When there is no BindingMetadata the binding counts as removable.
    /// </summary>
    public virtual bool CanShowResetToDefault => !IsList && !IsStruct && (Context.BindingMetadata?.CanRemoveBinding ?? true);

    public DataBoundBehavior DataBoundBehavior
    {
      get { return _dataBoundBehavior; }
      set { SetProperty(ref _dataBoundBehavior, value); }
    }

    public ErrorLevel ErrorLevel => Context.ErrorLevel;

    public string ErrorMessage => Context.ErrorMessage;

    public bool IsValueBinding => Context.IsValueBinding;

    public bool IsValueConstant => !IsValueBinding;

    public bool HasBindingValue => Context.HasBindingValue;

    public bool HasDifferentValue => Context.HasDifferentValue;

    public bool HasBothDefaultAndNonDefaultValue => Context.HasBothDefaultAndNonDefaultValue;

    public virtual bool IsValueDefault => Context.IsValueDefault;

    /// <summary>
    /// Any Value that is not a BindingValue, null included, reports Constant.
    /// </summary>
    public BindingType BindingType => (Value as BindingValue)?.BindingType ?? BindingType.Constant;

    public BindingTypeCollection SupportedBindingTypes => Context.SupportedBindingTypes;

    public abstract object Value { get; set; }

	public virtual bool ExcludeProperties => Context.BindingMetadata?.BindToObject == true;

    public virtual object ActualValue => Context.Value;

    protected object PreviousValue { get; set; }

    public virtual string BindingText { get; set; }

		/// <summary>
		/// Computed once and cached in _displayName; ApplyApplicationLanguage clears the cache so
		/// the next read localizes the name again.
		/// </summary>
		public string DisplayName => _displayName ?? (_displayName = GetDisplayNameOverride());

		protected virtual string GetDisplayNameOverride()
		{
			var displayName = PropertyNameLocalizationHelper.GetDisplayName(this);
			return displayName;
		}

		/// <summary>
		/// Falls back to the default provider when the context has none. The assembly is the
		/// argument, otherwise LocalizationAssembly, otherwise the fixed name, and a null or empty
		/// value moves on to the next choice.
		/// </summary>
		protected string Localize(string key, string localizationAssembly = null)
    {
      if (key == null) throw new ArgumentNullException(nameof(key));

      var provider = Context.LocalizationProvider ?? LocalizationTextProvider.Default;

      var assembly = localizationAssembly ?? LocalizationAssembly;
      assembly = assembly != null && assembly.Length > 0 ? assembly : "Bellero.PropertyInspector.Localization";

      return provider.GetLocalizedText(assembly, key);
    }

    /// <summary>
    /// The diff is taken before Context is replaced, because almost every compared getter reads
    /// Context. The notifications are raised only after the subclass hook has run, so listeners see
    /// the finished state. ErrorMessage is always raised, because it can change without any
    /// compared property changing.
    /// </summary>
    public void CopyPropertiesFrom(PropertyEditorItem sourcePropertyItem)
    {
      if (sourcePropertyItem == null) throw new ArgumentNullException(nameof(sourcePropertyItem));

      var changedProperties = PreparePropertiesToRefreshOnChange(sourcePropertyItem);
      var oldContext = Context;
      Context = sourcePropertyItem.Context;
      DataBoundBehavior = sourcePropertyItem.DataBoundBehavior;

      ViewTemplate = sourcePropertyItem.ViewTemplate;
      NameTemplate = sourcePropertyItem.NameTemplate;

      CopyPropertiesFromOverride(sourcePropertyItem, oldContext);

      changedProperties.DoForAll(OnPropertyChanged);
      OnPropertyChanged(nameof(ErrorMessage));
    }

    /// <summary>
    /// Compares this item, still on its old context, with the source item. A change in ActualValue
    /// is reported under the name Value. This item's binding text and type are read from
    /// ActualValue, while the source's are read through its BindingText and BindingType properties.
    /// </summary>
    protected virtual IList<string> PreparePropertiesToRefreshOnChange(PropertyEditorItem sourcePropertyItem)
    {
      var properties = new List<string>();

      TackChanges(IsEditable != sourcePropertyItem.IsEditable, nameof(IsEditable), properties);
      TackChanges(IsMarkerVisible != sourcePropertyItem.IsMarkerVisible, nameof(IsMarkerVisible), properties);
      TackChanges(LocalizationKey != sourcePropertyItem.LocalizationKey, nameof(LocalizationKey), properties);
      TackChanges(ErrorLevel != sourcePropertyItem.ErrorLevel, nameof(ErrorLevel), properties);

      TackChanges(IsValueDefault != sourcePropertyItem.IsValueDefault, nameof(IsValueDefault), properties);
      TackChanges(IsValueConstant != sourcePropertyItem.IsValueConstant, nameof(IsValueConstant), properties);
      TackChanges(HasBindingValue != sourcePropertyItem.HasBindingValue, nameof(HasBindingValue), properties);
      TackChanges(HasBothDefaultAndNonDefaultValue != sourcePropertyItem.HasBothDefaultAndNonDefaultValue, nameof(HasBothDefaultAndNonDefaultValue), properties);

      TackChanges(IsVisible != sourcePropertyItem.IsVisible, nameof(IsVisible), properties);
      TackChanges(CanShowResetToConstant != sourcePropertyItem.CanShowResetToConstant, nameof(CanShowResetToConstant), properties);
      TackChanges(CanShowResetToDefault != sourcePropertyItem.CanShowResetToDefault, nameof(CanShowResetToDefault), properties);

      TackChanges(!Equals(ActualValue, sourcePropertyItem.ActualValue), nameof(Value), properties);
      TackChanges(!Equals(HasDifferentValue, sourcePropertyItem.HasDifferentValue), nameof(HasDifferentValue), properties);

      string bindingText = null;
      BindingType bindingType = BindingType.Constant;
      if (ActualValue is BindingValue value)
      {
        bindingText = value.BindingText;
        bindingType = value.BindingType;
      }

      TackChanges(!Equals(bindingText, sourcePropertyItem.BindingText), nameof(BindingText), properties);
      TackChanges(bindingType != sourcePropertyItem.BindingType, nameof(BindingType), properties);

      return properties;
    }


    private static void TackChanges(bool isValueChanged, string propertyName, ICollection<string> properties)
    {
      if (isValueChanged)
      {
        properties.Add(propertyName);
      }
    }

    protected virtual void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
    {

    }

    /// <summary>
    /// Raises every value-related property without checking whether it changed, so bound views read
    /// them all again.
    /// </summary>
    public virtual void RefreshValue()
    {
      OnPropertyChanged(nameof(Value));
      OnPropertyChanged(nameof(BindingText));
      OnPropertyChanged(nameof(BindingType));
      OnPropertyChanged(nameof(IsValueBinding));
      OnPropertyChanged(nameof(IsValueDefault));
      OnPropertyChanged(nameof(IsValueConstant));
      OnPropertyChanged(nameof(HasBothDefaultAndNonDefaultValue));
      OnPropertyChanged(nameof(CanShowResetToConstant));
      OnPropertyChanged(nameof(CanShowResetToDefault));
    }

    /// <summary>
    /// A null name is passed on as an empty string.
    /// </summary>
    public void RaisePropertyChanged(string propertyName)
    {
      OnPropertyChanged(propertyName ?? string.Empty);
    }

    public void SetPropertyAttributeValue(string attributeName, object value)
    {
      SetPropertyAttributeValueOverride(attributeName, value);
    }

    protected virtual void SetPropertyAttributeValueOverride(string attributeName, object value)
    {

    }

    /// <summary>
    /// The override runs only when CanResetToConstant allows it; otherwise a completed task is
    /// returned. ResetToDefaultAsync below follows the same pattern.
    /// </summary>
    public Task ResetToConstantAsync()
    {
      if (CanResetToConstant())
      {
        return ResetToConstantOverrideAsync();
      }

      return Task.CompletedTask;
    }

    protected virtual Task ResetToConstantOverrideAsync()
    {
      return Task.CompletedTask;
    }

    public abstract void RevertValue();

    public Task ResetToDefaultAsync()
    {
      if (CanResetToDefault())
      {
        return ResetToDefaultOverrideAsync();
      }

      return Task.CompletedTask;
    }

    protected virtual Task ResetToDefaultOverrideAsync()
    {
      return Task.CompletedTask;
    }

    /// <summary>
    /// Lists and structs are never reset, and a value that is already the default needs no reset.
    /// </summary>
    public virtual bool CanResetToDefault()
    {
      return !IsList && !IsStruct && !IsValueDefault;
    }

    /// <summary>
    /// Only a value that is currently bound can be reset to a constant, and only when the write
    /// mode includes Binding.
    /// </summary>
    public virtual bool CanResetToConstant()
    {
      return !IsList && !IsStruct && IsValueBinding && Context.WriteMode.HasFlag(WriteMode.Binding);
    }

    public virtual void ApplyApplicationLanguage()
    {
      _displayName = null;
      OnPropertyChanged(nameof(DisplayName));
      OnPropertyChanged(nameof(ErrorMessage));
    }

    /// <summary>
    /// PreviousValue and Context.Value are updated before the change set is sent. The notifications
    /// are in finally, so the view refreshes even when building or sending the change set throws.
    /// </summary>
    public void SetBinding(BindingValue bindingValue)
    {
      if (bindingValue == null) throw new ArgumentNullException(nameof(bindingValue));
      try
      {
        PreviousValue = Context.Value;
        Context.Value = bindingValue;

        SetBindingCoreAsync(bindingValue);
      }
      finally
      {
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(BindingText));
        OnPropertyChanged(nameof(BindingType));
      }
    }

    /// <summary>
    /// Each object gets its own clone of the binding. Its fallback is the object's old value, or,
    /// if that was already a binding, the old binding's fallback: an old value of 5 gives fallback
    /// 5, and an old binding with fallback 3 gives 3. All values are keyed by UniqueId and sent in
    /// one SetValuesAsync call.
    /// </summary>
    private Task SetBindingCoreAsync(BindingValue bindingValue)
    {
      var valueCollection = new UndoRedoValueCollection();
      foreach (var propertyObject in Context.PropertyObjects)
      {
        var oldValue = propertyObject.GetValue(FullName);

        var binding = bindingValue.Clone();
        binding.FallbackValue = oldValue is BindingValue oldBinding ? oldBinding.FallbackValue : oldValue;

        valueCollection.SetValue(propertyObject.UniqueId, binding);
      }

      return PropertyItemCommands.SetValuesAsync(this, FullName, valueCollection);
    }

		private string _displayName;
	}
}
