/*
 * Holds everything one editor item needs about a property across the edited objects: identity,
 * type, categories, write and binding rules, the merged value state and validation errors.
 * Builders fill the settable members, and CheckAndPrepareForObject is called for each object to
 * decide whether it can share this editor. The enum subclass uses that check to take the allowed
 * values from the primary object and to reject objects whose allowed values differ.
 */
using Caliburn.Micro;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Core.Localization;
using Bellero.Shared.Extensions;

namespace Bellero.Core.PropertyInspector
{
  public class PropertyEditorItemContext
  {
    /// <summary>
    /// Read only through GetPrimaryPropertyDefinition.
    /// </summary>
    private readonly PropertyDefinition _primaryPropertyDefinition;

    public string Name { get; }

    public string FullName { get; }

    /// <summary>
    /// Set in the constructor and changed only through SetType, which also rejects null.
    /// </summary>
    public string Type { get; private set; }

    public PrimitiveType PrimitiveType { get; set; }

    public string PresentationType { get; set; }

    public string LocalizationKey { get; set; }

    public string DescriptionLocalizationKey { get; set; }
	public string AltDescriptionLocalizationKey { get; set; }

	public FirstLevelCategory FirstLevelCategory { get; set; }

    public SecondLevelCategory SecondLevelCategory { get; set; }

    public bool IsEditable { get; set; } = true;

    public bool IsVisible { get; set; } = true;

    public bool IsList { get; set; }

    public bool IsStruct { get; set; }

    public int ListStartIndex { get; set; }

    public WriteMode WriteMode { get; set; }

    public bool CanShowBindingMarker { get; set; }

    public bool CanSetAsFavorite { get; set; }

    public BindingMode SupportedBindingMode { get; set; }

    public BindingTypeCollection SupportedBindingTypes { get; } = new BindingTypeCollection();

    public BindingMetadata BindingMetadata { get; set; }

    public IList<PropertyObject> PropertyObjects { get; }

    public object Value { get; set; }

    public bool IsValueDefault { get; set; } = true;

    public bool HasDifferentValue { get; set; }

    public bool HasBindingValue { get; set; }

    public bool HasBothDefaultAndNonDefaultValue { get; set; }

    public bool IsValueBinding { get; set; }

    public ErrorLevel ErrorLevel { get; set; }

    public ILocalizationTextProvider LocalizationProvider { get; set; }

    public ObjectValidationModelCollection Errors { get; set; }

    /// <summary>
    /// A value that was set explicitly wins; otherwise the message is rebuilt from Errors on every
    /// read.
    /// </summary>
    public string ErrorMessage
    {
      get { return _errorMessage ?? BuildErrorMessage(); }
      set { _errorMessage = value; }
    }

    public StoreInfo StoreInfo { get; }

    public object DefaultValue { get; set; }

    /// <summary>
    /// StoreInfo is not a parameter; it is taken from the current application context when the
    /// context is created.
    /// </summary>
    public PropertyEditorItemContext(string name, string fullName, string type, IList<PropertyObject> propertyObjects, PropertyDefinition primaryPropertyDefinition)
    {
      _primaryPropertyDefinition = primaryPropertyDefinition ??
                                   throw new ArgumentNullException(nameof(primaryPropertyDefinition));

      Name = name ?? throw new ArgumentNullException(nameof(name));
      FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));
      Type = type ?? throw new ArgumentNullException(nameof(type));
      PropertyObjects = propertyObjects ?? throw new ArgumentNullException(nameof(propertyObjects));

      StoreInfo = AppContextProvider.CurrentContext.CurrentStoreInfo;
    }

    public void SetType(string type)
    {
      Type = type ?? throw new ArgumentNullException(nameof(type));
    }

    public PropertyDefinition GetPrimaryPropertyDefinition()
    {
      return _primaryPropertyDefinition;
    }

    /// <summary>
    /// Returns false when the object cannot share this editor. The base class accepts every object
    /// and subclasses override the hook.
    /// </summary>
    public bool CheckAndPrepareForObject(PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject)
    {
      return CheckAndPrepareForObjectOverride(propertyObject, editorContext, primaryObject);
    }

    protected virtual bool CheckAndPrepareForObjectOverride(PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject)
    {
      return true;
    }

    /// <summary>
    /// A message is built only for exactly one edited object with an error level other than None.
    /// Errors are looked up by that object's UniqueId and then by FullName.
    /// </summary>
    private string BuildErrorMessage()
    {
      if (PropertyObjects.Count != 1 || ErrorLevel == ErrorLevel.None)
      {
        return null;
      }

      var errors = Errors;
      if (errors != null && errors.TryGetValue(PropertyObjects[0].UniqueId, out ValidationModelCollection list))
      {
        return PropertyItemValidationHelper.BuildErrorMessage(list[FullName]);
      }

      return null;
    }

    private string _errorMessage;
  }

  /// <summary>
  /// Context for enum properties that also tracks which enum values the edited objects allow.
  /// </summary>
  public class EnumPropertyEditorItemContext : PropertyEditorItemContext
  {
    public EnumDefinition EnumDefinition { get; }

    public IList<EnumValueDefinition> SupportedEnums { get; private set; }

    public EnumPropertyEditorItemContext(string name, string fullName, string type, IList<PropertyObject> propertyObjects, PropertyDefinition primaryPropertyDefinition, EnumDefinition enumDefinition)
      : base(name, fullName, type, propertyObjects, primaryPropertyDefinition)
    {
      EnumDefinition = enumDefinition;
    }

    /// <summary>
    /// The primary object's allowed values become SupportedEnums, and each other object must match
    /// them. The primary object has to be checked first: until then SupportedEnums is null, and any
    /// non-null list fails the comparison.
    /// </summary>
    protected override bool CheckAndPrepareForObjectOverride(PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject)
    {
      if (propertyObject == null) throw new ArgumentNullException(nameof(propertyObject));
      if (editorContext == null) throw new ArgumentNullException(nameof(editorContext));

      IList<EnumValueDefinition> supportedEnums = TryGetSupportedEnumValues(propertyObject, editorContext);
      if (primaryObject)
      {
        SupportedEnums = supportedEnums;
        return true;
      }

      return HasSameEnumValues(supportedEnums);
    }

    /// <summary>
    /// Without condition actions for this object and property, all values of the enum definition
    /// are allowed. Otherwise the last SetAllowedEnumValues action wins, and if it is not a
    /// SetAllowedValueAction the full definition is used as well.
    /// </summary>
    private IList<EnumValueDefinition> TryGetSupportedEnumValues(PropertyObject propertyObject, PropertyEditorContext context)
    {
      if (propertyObject == null) throw new ArgumentNullException(nameof(propertyObject));
      if (context == null) throw new ArgumentNullException(nameof(context));

      var actions = context.Actions;
      var objectActions = actions?.GetValueOrDefault(propertyObject.UniqueId);
      if (objectActions == null || !objectActions.TryGetValue(FullName, out PropertyConditionActions propertyActions))
      {
        return EnumDefinition.ValueDefinitions;

      }

      var result = propertyActions.LastOrDefault(a => a.ActionType == ConditionActionType.SetAllowedEnumValues) as SetAllowedValueAction;
      return result != null ? result.AllowedEnums : EnumDefinition.ValueDefinitions;
    }

    /// <summary>
    /// Two null lists match and one null list does not. Otherwise the lists must hold equal
    /// elements in the same order, so the same values in another order count as different.
    /// </summary>
    private bool HasSameEnumValues(IList<EnumValueDefinition> supportedEnums)
    {
      if (supportedEnums == null && SupportedEnums == null)
      {
        return true;
      }
      if (supportedEnums == null || SupportedEnums == null)
      {
        return false;
      }

      return supportedEnums.SequenceEqual(SupportedEnums);
    }
  }
}
