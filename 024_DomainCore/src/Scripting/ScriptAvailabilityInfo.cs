using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Provides metadata for script availability.
    /// </summary>
    public class ScriptAvailabilityInfo : FreezableBase
    {
        private ScriptAvailability _availability;

        private string _supportedBrand;

        private SupportedTargetInfo _supportedTargets;

        /// <summary>
        /// Gets or sets the supported targets by script block.
        /// </summary>
        public SupportedTargetInfo SupportedTargets
        {
            get => _supportedTargets;
            set => SetProperty(ref _supportedTargets, value);
        }

        /// <summary>
        /// Gets or sets the availability.
        /// </summary>
        public ScriptAvailability Availability
        {
            get => _availability;
            set => SetProperty(ref _availability, value);
        }

        /// <summary>
        /// Gets or sets the supported brand.
        /// </summary>
        public string SupportedBrand
        {
            get => _supportedBrand;
            set => SetProperty(ref _supportedBrand, value);
        }

        /// <summary>
        /// Called when the object becomes read-only.
        /// </summary>
        protected override void FreezeOverride()
        {
            // May be null; only the supported targets need freezing here.
            SupportedTargets?.Freeze();
        }
    }
}
