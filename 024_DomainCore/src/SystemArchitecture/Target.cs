/*
 * Target object whose series, model and resolution are read as strings from TargetInfo property
 * values. Device details are attached separately through a settable property.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.SystemArchitecture
{
    public class Target : PropertyObject
    {
        internal Target(string name)
            : base(ObjectType.Target, null, name)
        {
        }

        /// <summary>
        /// Always empty for targets.
        /// </summary>
        public override string SubType => "";

        public string Series => GetPropertyValue<string>("TargetInfo.RuntimeSeries");

        public string Model => GetPropertyValue<string>("TargetInfo.RuntimeModel");

        public string Resolution => GetPropertyValue<string>("TargetInfo.Resolution");

        public TargetDeviceInfo TargetDeviceInfo { get; set; }

        /// <summary>
        /// Falls back to Landscape when the stored value is missing or does not convert to a
        /// ScreenOrientation.
        /// </summary>
        public ScreenOrientation Orientation => PrimitiveValueConverter.TryConvert(GetValue("TargetInfo.Orientation"), out ScreenOrientation parsed)
                    ? parsed : ScreenOrientation.Landscape;
    }
}
