using System;
using System.Globalization;

namespace Domain.Core.SystemArchitecture
{
#pragma warning disable CA1710
    /// <summary>
    /// Screen size kept as the width and height given at construction. ResolutionX and ResolutionY
    /// swap them while IsPortrait is true. DisplayValue always shows the unswapped values, with an
    /// optional name, and a height of -1 is printed as "[unspecified]".
    /// </summary>
    public class TargetResolution
    {
        private readonly int _resolutionX;

        private readonly int _resolutionY;

        public TargetResolution(int width, int height, bool isPortrait = false)
        {
            _resolutionX = width;
            _resolutionY = height;
            ResolutionName = string.Empty;
            IsPortrait = isPortrait;
        }

        public TargetResolution(int width, int height, string hint, bool isPortrait = false)
            : this(width, height, isPortrait)
        {
            ResolutionName = hint;
        }

        public string DisplayValue
        {
            get
            {
                if (!string.IsNullOrEmpty(ResolutionName))
                {
                    // The name is appended in parentheses, for example "800 x 480 ( name )".
                    return FormattableString.Invariant($"{_resolutionX} x {GetHeight()} ( {ResolutionName} )");
                }

                return FormattableString.Invariant($"{_resolutionX} x {GetHeight()}");
            }
        }

        /// <summary>
        /// With width 800, height 480 and IsPortrait true, ResolutionX is 480 and ResolutionY is
        /// 800. The stored fields and DisplayValue stay "800 x 480".
        /// </summary>
        public int ResolutionX => IsPortrait ? _resolutionY : _resolutionX;

        public int ResolutionY => IsPortrait ? _resolutionX : _resolutionY;

        public string ResolutionName { get; }

        /// <summary>
        /// Settable, so flipping it changes ResolutionX and ResolutionY without altering the stored
        /// size.
        /// </summary>
        public bool IsPortrait { get; set; }

        public bool IsPortraitSupported { get; set; }

        public TargetResolution Clone()
        {
            // Passes the raw fields rather than ResolutionX and ResolutionY, so the portrait swap
            // is not applied twice in the copy.
            var resolution =
                new TargetResolution(_resolutionX, _resolutionY, ResolutionName, IsPortrait)
                {
                    IsPortraitSupported = this.IsPortraitSupported
                };

            return resolution;
        }

        private string GetHeight()
        {
            // -1 is the only height value given special text. Any other value, even negative, is
            // printed as a number.
            return (_resolutionY == -1)
                ? "[unspecified]"
                : _resolutionY.ToString(CultureInfo.InvariantCulture);
        }
    }
#pragma warning restore CA1710
}
