/*
 * Localization markup extension that reads its text by name from the device explorer's single
 * shared translation source.
 */
using MELSALIO.Swf.CommonControls.Localization;

namespace MELSALIO.Swf.DeviceExplorer.Localization
{
    public class DeviceLocExtension : LocExtensionBase
    {
        public DeviceLocExtension(string name) : base(name)
        {
            this.Source = DeviceTranslationSource.Instance;
        }
    }
}
