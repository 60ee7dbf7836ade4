/*
 * Exposes one shared instance that reads this project's Resources.ResourceManager, so keys such as
 * "Instance" used by the converter and BindingLocExtension resolve to localized strings.
 */
using MELSALIO.Swf.CommonControls.Localization;
using MELSALIO.Swf.VariableBindingManagementUI.Properties;

namespace MELSALIO.Swf.VariableBindingManagementUI.Localization
{
    /// <summary>
    /// Provides globally access to translations.
    /// </summary>
    public class BindingTranslationSource : TranslationSourceBase
    {
        public static BindingTranslationSource Instance { get; } = new BindingTranslationSource();

        public BindingTranslationSource()
        {
            _resManager = Resources.ResourceManager;
        }
    }
}
