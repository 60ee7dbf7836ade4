/*
 * Changes how an IntegerUpDown steps when values are not deferred to the Enter key, stepping from
 * the current Value within Minimum and Maximum.
 */
using System;
using System.Linq;

using System.Windows;

using Bellero.ThemesShared.Controls;

namespace Bellero.Core.Controls
{
    public class DimensionUpDown : IntegerUpDown
    {
        public int? CurrentValue
        {
            get { return (int?)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(int?), typeof(DimensionUpDown), new FrameworkPropertyMetadata());

        /// <summary>
        /// With UpdateValueOnEnterKey set, the base class stepping is used unchanged.
        /// </summary>
        protected override void OnDecrement()
        {
            if (UpdateValueOnEnterKey)
            {
                base.OnDecrement();
                return;
            }

            ApplyChange(false);
        }

        protected override void OnIncrement()
        {
            if (UpdateValueOnEnterKey)
            {
                base.OnIncrement();
                return;
            }

            ApplyChange(true);
        }

        /// <summary>
        /// A click on an empty control only fills Value from CurrentValue, then DefaultValue, then
        /// 0, without stepping or clamping. Later clicks add Increment (default 1) and clamp the
        /// result; for example, Value 5, Increment 2 and Maximum 6 give 6.
        /// </summary>
        private void ApplyChange(bool increase)
        {
            DelayChangeHandler.Commit(false);
            var min = Minimum ?? int.MinValue;
            var max = Maximum ?? int.MaxValue;
            var increment = Increment ?? 1;
            if (!increase)
            {
                increment = -increment;
            }
            var current = Value ?? CurrentValue ?? DefaultValue ?? 0;
            var newValue = Value.HasValue ? Math.Max(min, Math.Min(current + increment, max)) : current;
            if (newValue != Value)
            {
                Value = newValue;
            }
        }
    }
}
