/*
 * Prism module base that does all its work in OnInitialized and leaves type registration empty.
 * Subclasses supply the configuration setting name, dependency setup and screen controller.
 */
using Bellero.UI.Shared.Common;
using Prism.Ioc;
using Prism.Modularity;

namespace Bellero.Core.ViewManagement
{
  public abstract class ModuleBase : IModule
  {
    protected readonly IUIServiceProvider UiServiceProvider;

    protected ModuleBase(IUIServiceProvider uiServiceProvider)
    {
      UiServiceProvider = uiServiceProvider;
    }

    protected abstract ScreenControllerBase ScreenController { get; }

    protected abstract string ConfigurationFileMapSettingName();
    protected abstract void InitializeDependencies();

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
    }

    /// <summary>
    /// The order matters: configuration loads before dependencies are initialized, and view
    /// composition keys are stored before the application views are shown.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider)
    {
      UiServiceProvider.LoadConfiguration(ConfigurationFileMapSettingName());
     
      InitializeDependencies();

      ScreenController.StoreViewCompositionKeysForSharing();
      
      ScreenController?.ShowApplicationViews();
    }
  }
}
