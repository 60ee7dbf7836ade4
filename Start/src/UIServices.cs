using Bellero.Core;
using Bellero.Core.ApplicationServices;
using Bellero.Core.BindingManagement;
using Bellero.Core.CutCopyPaste;
using Bellero.Core.PropertyInspector;
using Bellero.Core.ScreenDesign;
using Bellero.Core.ViewManagement;
using Bellero.Start.Shell;
using Bellero.TextScriptAgent.Common;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;
using BRASANO.Core.Contracts;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.Serialization;
using Domain.Core.TextScripting;
using Prism.Events;

namespace Bellero.Start
{
    /// <summary>
    /// Fills the UI container (UIServiceProvider.Instance) that the editor framework resolves from: the domain's
    /// provider and the services the editors share, the shell's services and the text-script editor's managers (which
    /// the domain's container hands out as its text-script validator and legacy migrator too). The graphic objects get
    /// their brush converter and theme service.
    /// </summary>
    public static class UIServices
    {
        public static IUIServiceProvider Register(IDomainServiceProvider domain)
        {
            var ui = UIServiceProvider.Instance;
            ui.RegisterInstance(domain);
            ui.RegisterInstance(domain.GetService<IEventManager>());
            ui.RegisterInstance(HostServices.EventAggregator);
            ui.Register<IPropertyObjectSerializer>(() => domain.GetService<IPropertyObjectSerializer>());
            ui.RegisterSingleton<IApplicationContext, ApplicationContext>();
            ui.RegisterSingleton<IPropertyEditorItemFactory, PropertyEditorItemFactory>();
            ui.RegisterSingleton<IPropertyEditorBuilder, PropertyEditorBuilder>();
            ui.RegisterSingleton<IServiceClientFactory, ServiceClientFactory>();
            ui.RegisterSingleton<IBindingSelectorDialogManager, BindingSelectorDialogManager>();
            ui.RegisterSingleton<IClipboardService, ClipboardService>();

            ui.RegisterManySingleton<GlobalViewNavigationService>(typeof(IGlobalViewNavigationService));
            ui.RegisterManySingleton<ProgressService>(typeof(IProgressService));
            ui.RegisterManySingleton<StatusNotificationService>(typeof(IStatusNotificationService));
            ui.RegisterManySingleton<StartPageManager>(typeof(IStartPageManager));
            ui.RegisterManySingleton<ProjectTitleService>(typeof(IProjectTitleService));
            ui.RegisterSingleton<IMessageDialogService, MessageDialogService>();
            ui.RegisterSingleton<IDialogService, DialogService>();
            ui.RegisterSingleton<IApplicationService, ApplicationService>();
            ui.RegisterSingleton<IAboutBoxService, AboutBoxService>();
            ui.RegisterSingleton<IAppSettings>(() => new AppSettings(domain.GetService<IAppEnvService>().ApplicationData));

            // The text-script editor (035): its views and the manager that answers the page. The domain validates and
            // migrates text scripts through the same manager.
            ui.RegisterSingleton<IScriptViewManager, ScriptViewManager>();
            ui.RegisterSingleton<IScriptMessageManager, ScriptMessageManager>();
            ui.Register<IVariableAddAction, VariableAddAction>();
            domain.AddSingleton<ITextScriptValidator, ScriptMessageManager>(_ => (ScriptMessageManager)ui.Resolve<IScriptMessageManager>());
            domain.AddSingleton<ILegacyTextScriptCodeMigrator, ScriptMessageManager>(_ => (ScriptMessageManager)ui.Resolve<IScriptMessageManager>());

            DependencyProvider.SetBrushConverter(new BrushValueConverter(domain.GetService<IColorSetService>()));
            DependencyProvider.SetThemeService(domain.GetService<IThemeService>());
            return ui;
        }
    }
}
