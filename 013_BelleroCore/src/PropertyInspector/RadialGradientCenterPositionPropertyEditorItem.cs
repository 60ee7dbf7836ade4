/*
 * Edits a radial gradient's center as one of five preset positions. It stores no value of its own:
 * it reads and writes the sibling HorizontalCenter and VerticalCenter items of the parent brush
 * editor. The getter turns the pair into a position index, with -1 when no preset matches. The
 * setter and the reset build a RadialGradientCenterPositionValue that carries the index plus the
 * new sibling values keyed by their full names. This lets one update change all three properties.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bellero.Core.PropertyInspector;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    public class RadialGradientCenterPositionPropertyEditorItem : SingleValuePropertyEditorItem
    {
        /// <summary>
        /// Maps each preset index to percentage centers; GetCenterValue below is its inverse and
        /// must stay in step with it.
        /// </summary>
        private static readonly Dictionary<int, CenterValues> CenterPositionToHorizontalAndVerticalCenterMap = new Dictionary<int, CenterValues>
        {
            { 0, new CenterValues{ HorizontalCenter = 0, VerticalCenter = 0 } },
            { 1, new CenterValues{ HorizontalCenter = 100, VerticalCenter = 0 } },
            { 2, new CenterValues{ HorizontalCenter = 50, VerticalCenter = 50 } },
            { 3, new CenterValues{ HorizontalCenter = 100, VerticalCenter = 100 } },
            { 4, new CenterValues{ HorizontalCenter = 0, VerticalCenter = 100 } }
        };

        public RadialGradientCenterPositionPropertyEditorItem(PropertyEditorItemContext editorContext) : base(editorContext)
        {
        }

        public override bool IsValueDefault
        {
            get
            {
                // If either value fails to convert, the item is not reported as default.
                if (Value.TryConvert(out int val) &&
                    DefaultValue.TryConvert(out int defaultVal))
                {
                    return val == defaultVal;
                }
                return false;
            }
        }

        public override object Value
        {
            get
            {
                if (!(Parent is BrushPropertyEditorItem brushEditorItem))
                {
                    // Without a brush parent there are no sibling centers, so the position is
                    // unknown.
                    return -1;
                }

                var horizontalCenterVal = brushEditorItem.Children.GetItem("HorizontalCenter")?.Value;
                var verticalCenterVal = brushEditorItem.Children.GetItem("VerticalCenter")?.Value;
                if (!horizontalCenterVal.TryConvert(out int horizontalCenter ) ||
                    !verticalCenterVal.TryConvert(out int verticalCenter))
                {
                    return -1;
                }

                // For example H=100, V=0 gives 1, and H=30, V=70 matches no preset and gives -1.
                return GetCenterValue(horizontalCenter, verticalCenter);
            }
            set
            {
                // Values that are not ints, or indexes outside 0–4, are ignored silently.
                if (!value.TryConvert(out int center))
                {
                    return;
                }

                if (!CenterPositionToHorizontalAndVerticalCenterMap.TryGetValue(center, out var hvValues))
                {
                    return;
                }

                if (!(Parent is BrushPropertyEditorItem brushEditorItem))
                {
                    return;
                }

                // Setting 3, for example, carries 3 plus HorizontalCenter 100 and VerticalCenter
                // 100 for the siblings that exist.
                var boxedCenterPosition = new RadialGradientCenterPositionValue { Value = center };
                var horizontalCenterItem = brushEditorItem.Children.GetItem("HorizontalCenter");
                if (horizontalCenterItem != null)
                {
                    boxedCenterPosition.AdditionalValues.Add(horizontalCenterItem.FullName, hvValues.HorizontalCenter);
                }
                var verticalCenterItem = brushEditorItem.Children.GetItem("VerticalCenter");
                if (verticalCenterItem != null)
                {
                    boxedCenterPosition.AdditionalValues.Add(verticalCenterItem.FullName, hvValues.VerticalCenter);
                }
                base.Value = boxedCenterPosition;
            }
        }

        protected override async Task ResetToDefaultOverrideAsync()
        {
            // Defaults come only from the first selected property object.
            var propertyObject = Context.PropertyObjects[0];
            if (!PropertyHelper.GetDefaultValue(propertyObject, FullName).TryConvert(out int defaultVal))
            {
                return;
            }

            if (!(Parent is BrushPropertyEditorItem brushEditorItem))
            {
                return;
            }

            var boxedValues = new RadialGradientCenterPositionValue { Value = defaultVal };
            var horizontalCenterItem = brushEditorItem.Children.GetItem("HorizontalCenter");
            // A sibling whose default can't be read as an int is left out, so only the items that
            // resolved are reset.
            if (horizontalCenterItem != null && PropertyHelper.GetDefaultValue(propertyObject, horizontalCenterItem.FullName).TryConvert(out int horizontalCenter))
            {
                boxedValues.AdditionalValues.Add(horizontalCenterItem.FullName, horizontalCenter);
            }
            var verticalCenterItem = brushEditorItem.Children.GetItem("VerticalCenter");
            if (verticalCenterItem != null && PropertyHelper.GetDefaultValue(propertyObject, verticalCenterItem.FullName).TryConvert(out int verticalCenter))
            {
                boxedValues.AdditionalValues.Add(verticalCenterItem.FullName, verticalCenter);
            }
            try
            {
                //Defer updating the PreviousValue until just before setting the value back to the default.
                PreviousValue = boxedValues;
                Context.Value = Context.DefaultValue;
                // ConfigureAwait(true) resumes on the captured context, so the property-changed
                // notice below runs there.
                await SetValueOverrideAsync(boxedValues).ConfigureAwait(true);
            }
            finally
            {
                // Value is derived from the siblings, so the view is told to reread it even if the
                // update threw.
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Any pair not in the preset table gives -1.
        /// </summary>
        private static int GetCenterValue(int horizontalCenter, int verticalCenter)
        {
            switch (horizontalCenter)
            {
                case 0 when verticalCenter == 0:
                    return 0;
                case 100 when verticalCenter == 0:
                    return 1;
                case 50 when verticalCenter == 50:
                    return 2;
                case 100 when verticalCenter == 100:
                    return 3;
                case 0 when verticalCenter == 100:
                    return 4;
            }
            return -1;
        }

        private struct CenterValues
        {
            public int HorizontalCenter { get; set; }

            public int VerticalCenter { get; set; }
        }
    }
}
