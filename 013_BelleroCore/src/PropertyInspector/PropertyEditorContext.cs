/*
 * Holds what one property-inspector session edits: the edited objects, the store, an optional
 * screen id and a localization provider, which are fixed at construction, plus validation models,
 * per-object condition actions and a custom editor provider, which can be set later. The
 * constructor picks one object as primary.
 */
using Bellero.Core.Localization;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
  public sealed class PropertyEditorContext
  {
    public IList<PropertyObject> PropertyObjects { get; }

    public StoreInfo StoreInfo { get; }

    public Guid? ScreenId { get; }

    public PropertyObject PrimaryObject { get; }

    public ObjectValidationModelCollection ValidationModels { get; set; }

    public IDictionary<Guid, PropertyConditionActionsCollection> Actions { get; set; }

    public IPropertyEditorProvider CustomEditorProvider { get; set; }

    public ILocalizationTextProvider LocalizationProvider { get; }

    public PropertyEditorContext(IList<PropertyObject> propertyObjects, StoreInfo storeInfo, Guid? screenId, ILocalizationTextProvider localizationProvider)
    {
      PropertyObjects = propertyObjects ?? throw new ArgumentNullException(nameof(propertyObjects));
      StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
      ScreenId = screenId;
      LocalizationProvider = localizationProvider;
      PrimaryObject = GetPrimaryObject(propertyObjects);
    }

    /// <summary>
    /// Picks the object with the fewest properties, and the earliest one on a tie; for counts 5, 3,
    /// 3 the second object wins. The list must hold at least one object, because index 0 is read
    /// first.
    /// </summary>
    private static PropertyObject GetPrimaryObject(IList<PropertyObject> propertyObjects)
    {
      PropertyObject result = propertyObjects[0];

      foreach (var propertyObject in propertyObjects)
      {
        if (propertyObject.Properties.Count < result.Properties.Count)
        {
          result = propertyObject;
        }
      }

      return result;
    }
  }
}
