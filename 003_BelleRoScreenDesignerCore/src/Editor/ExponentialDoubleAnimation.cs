using System.Windows;
using System.Windows.Media.Animation;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    /// <summary>
    /// Animates a double from one value to another along an exponential curve, as the zoom
    /// animation does.
    /// </summary>
    internal class ExponentialDoubleAnimation : DoubleAnimation
    {
        public ExponentialDoubleAnimation(double from, double to, double exponent, EasingMode easingMode, Duration duration)
            : base(from, to, duration)
        {
            EasingFunction = new ExponentialEase { Exponent = exponent, EasingMode = easingMode };
        }

        private ExponentialDoubleAnimation()
        {
        }

        /// <summary>
        /// Clones, such as the frozen copy an animation clock takes, keep this type.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new ExponentialDoubleAnimation();
    }
}
