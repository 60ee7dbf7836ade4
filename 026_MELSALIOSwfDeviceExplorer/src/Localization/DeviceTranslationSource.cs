/*
 * Translation source for the device explorer that looks texts up through the project's generated
 * resource manager.
 */
using MELSALIO.Swf.CommonControls.Localization;

namespace MELSALIO.Swf.DeviceExplorer.Localization
{
    public class DeviceTranslationSource : TranslationSourceBase
    {
        /// <summary>
        /// Both the markup extension and the code that sets the locale use this one instance.
        /// </summary>
        public static DeviceTranslationSource Instance { get; } = new DeviceTranslationSource();

        public DeviceTranslationSource()
        {
            _resManager = Properties.Resources.ResourceManager;
        }
    }
}
