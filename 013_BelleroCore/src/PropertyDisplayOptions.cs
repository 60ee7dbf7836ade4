/*
 * Settings for a property view: read-only mode, the provider used to localize property names,
 * which sections and the toolbar appear, and whether name, type and description are shown and
 * editable.
 */
using Bellero.Core.Localization;

namespace Bellero.Core
{
  public class PropertyDisplayOptions
  {
    public bool ShowPropertiesInReadOnlyMode { get; set; }
    /// <summary>
    /// Starts as the shared LocalizationTextProvider.Default instance unless it is replaced.
    /// </summary>
    public ILocalizationTextProvider PropertyNameLocalizationTextProvider { get; set; } = LocalizationTextProvider.Default;

    public bool ShowToolbar { get; set; } = true;
    public bool ShowPropertiesSection { get; set; } = true;

    public bool IsNamePropertyEditable { get; set; } = true;
    public string TypeNameToDisplay { get; set; }
    public bool ShowNameProperty { get; set; } = true;
    public bool ShowTypeProperty { get; set; } = true;

    public bool ShowPropertyDescriptionArea { get; set; } = true;
    public bool ShowDescriptionProperty { get; set; } = true;
    public bool IsDescriptionPropertyEditable { get; set; } = true;
    public MultiSelectErrorState MultiSelectErrorState { get; set; }
    public bool CanCutCopyName { get; set; } = true;
  }
}
