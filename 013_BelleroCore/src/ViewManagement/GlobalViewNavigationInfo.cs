/*
 * Bindable entry that pairs a GlobalView with its navigation command and a display name. The name
 * is looked up from the default localization provider on every read. Because the name is computed,
 * OnLanguageChanged must be called so bound views refresh it.
 */
using System.Windows.Input;
using Bellero.Core.Localization;

namespace Bellero.Core.ViewManagement
{
  public class GlobalViewNavigationInfo : BindableBase
  {
    private readonly string _localizationAssembly;
    private readonly string _localizationKey;

    public GlobalViewNavigationInfo(ICommand navigateToGlobalViewCommand, GlobalView globalView, string localizationAssembly, string localizationKey)
    {
      NavigateToGlobalViewCommand = navigateToGlobalViewCommand;
      _localizationAssembly       = localizationAssembly;
      _localizationKey            = localizationKey;
      GlobalView                  = globalView;
    }

    public GlobalView GlobalView { get; }

    public ICommand NavigateToGlobalViewCommand { get; }

    public string GlobalViewDisplayName => GetDisplayName();

    public void OnLanguageChanged() => OnPropertyChanged(nameof(GlobalViewDisplayName));

    private string GetDisplayName()
    {
      var localizedText = LocalizationTextProvider.Default.GetLocalizedText(_localizationAssembly, _localizationKey);
      // Missing or empty localized text falls back to GlobalView.ToString().
      return string.IsNullOrEmpty(localizedText) ? GlobalView.ToString() : localizedText;
    }
  }
}
