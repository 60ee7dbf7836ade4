using System;
using MELSALIO.Swf.CommonControls.Localization;

namespace MELSALIO.Swf.VariableBindingManagementUI.Localization
{
    /// <summary>
    /// Provides a localized string or image resource based on the given object factory
    /// which resolves a translation source appropriate for the UI element.
    /// </summary>
    public class BindingLocExtension : LocExtensionBase
    {
        /// <summary>
        /// The name is the resource key looked up in this screen's translation source.
        /// </summary>
        public BindingLocExtension(String name)
            : base(name)
        {
            base.Source = BindingTranslationSource.Instance;
        }
    }
}
