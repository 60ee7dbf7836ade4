/*
 * Options for building property editor items: a required store, an optional screen id and property
 * definitions, and settable editor and localization providers.
 */
using Domain.Core.Common;
using System;
using Bellero.Core.Localization;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.PropertyInspector
{
  public sealed class PropertyItemBuildOptions
  {
    public IPropertyEditorProvider CustomEditorProvider { get; set; }

    public StoreInfo StoreInfo { get; }

    public Guid? ScreenId { get; }

    public ILocalizationTextProvider LocalizationProvider { get; set; }

    /// <summary>
    /// Each options instance starts with its own empty collection, which can be filled but not
    /// replaced.
    /// </summary>
    public ObjectValidationModelCollection ValidationData { get; } = new ObjectValidationModelCollection();

    public PropertyDefinitionCollection PropertyDefinitions { get; }

    /// <summary>
    /// Only storeInfo is required; a missing screen id or definitions collection stays null.
    /// </summary>
    public PropertyItemBuildOptions(StoreInfo storeInfo, Guid? screenId = null, PropertyDefinitionCollection propertyDefinitions = null)
    {
      StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
      ScreenId = screenId;
      PropertyDefinitions = propertyDefinitions;
    }
  }
}
