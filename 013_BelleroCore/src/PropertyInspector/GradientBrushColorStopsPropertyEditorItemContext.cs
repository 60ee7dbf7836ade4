/*
 * Merges the gradient-stop lists of one or more selected property objects into a single editable
 * list. The primary object fills GradientStops first. Each further object is then compared with it
 * stop by stop through BuildCommonState, which blanks colors and transparencies that disagree. A
 * different stop count or a different offset makes the list non-configurable, which clears it and
 * marks the value as different.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Bellero.Core.Controls;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;
using BRASANO.Core.Contracts;
using static Domain.Core.PropertySystem.PropertyCollectionExtensions;
using static Domain.Core.PropertySystem.PropertyExtensions;
using static Bellero.Core.PropertyInspector.GradientBrushColorStopsPropertyItem;

namespace Bellero.Core.PropertyInspector
{
    public class GradientBrushColorStopsPropertyEditorItemContext : PropertyEditorItemContext
    {
        #region Properties
        /// <summary>
        /// Filled from the primary object and then narrowed in place by each further object;
        /// cleared once the selection cannot be edited as one list.
        /// </summary>
        public IList<GradientStopItem> GradientStops { get; } = new List<GradientStopItem>();
        /// <summary>
        /// Once set to false, it stays false for later objects, because each call starts its local
        /// flag from this value.
        /// </summary>
        public bool IsConfigurable { get; set; } = true;
        #endregion

        #region Constructors
        public GradientBrushColorStopsPropertyEditorItemContext(string name, string fullName, string type, IList<PropertyObject> propertyObjects,
            PropertyDefinition primaryPropertyDefinition)
            : base(name, fullName, type, propertyObjects, primaryPropertyDefinition)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Every path that does not throw returns true, including the one that marks the selection
        /// as non-configurable.
        /// </summary>
        protected override bool CheckAndPrepareForObjectOverride(PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            // Check if property is valid
            if (!(propertyObject.GetProperty(FullName) is IListProperty property))
            {
                throw new NotSupportedException("Property not supported");
            }

            var isCommonState = true;
            var isConfigurable = IsConfigurable;
            
            // Check if configurable
            if (primaryObject)
            {
                // The primary object seeds GradientStops, so it has to be processed before the
                // others, whose comparisons index into this list.
                isConfigurable = true;
                GradientStops.AddRange(EnumerateGradientStops(property));
            }
            else if (isConfigurable)
            {
                // Case: lists have different size => common state is not available
                if (property.Count != GradientStops.Count)
                {
                    isConfigurable = false;
                }
                else
                {
                    // Build common state
                    (isConfigurable, isCommonState) = BuildCommonState(property);
                }
            }

            if (!isConfigurable)
            {
                IsConfigurable = false;
                HasDifferentValue = true;
                GradientStops.Clear();
            }
            else
            {
                // Check for default value
                if (IsValueDefault != property.IsDefault())
                {
                    // When this object's default flag disagrees with the current one, the mixed
                    // state is recorded and IsValueDefault stays false.
                    IsValueDefault = false;
                    HasBothDefaultAndNonDefaultValue = true;
                }

                // Has different value
                HasDifferentValue = !isCommonState;
            }

            return true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Walks this object's stops alongside the existing ones by position, so it relies on the
        /// caller's count check; indexing past GradientStops would throw. An offset mismatch
        /// returns (false, false) at once, while color and transparency differences only blank the
        /// affected values.
        /// </summary>
        private (bool IsConfigurable, bool IsCommonState) BuildCommonState(IListProperty property)
        {
            var index = 0;
            var isCommonState = true;

            foreach (var gradientStop in EnumerateGradientStops(property))
            {
                var existing = GradientStops[index++];

                if (existing.OffsetPercentage != gradientStop.OffsetPercentage)
                {
                    // Not allowed
                    return (false, false);
                }

                if (existing.ColorElement != null &&
                    existing.ColorElement.Value != gradientStop.ColorElement?.Value)
                {
                    isCommonState = false;
                    // The placeholder's UseColorId is true if either stop uses a color id: false
                    // against true gives true, and false against false stays false.
                    var useColorId = existing.ColorElement.UseColorId;
                    existing.ColorElement = new ColorElement(Colors.Transparent)
                    {
                        IsIntermediate = true,
                        UseColorId = useColorId != gradientStop.ColorElement?.UseColorId || useColorId
                    };
                }

                if (existing.Transparency != gradientStop.Transparency)
                {
                    // Null marks a mixed transparency without making the stops non-configurable.
                    existing.Transparency = null;
                }
            }
            return (true, isCommonState);
        }

        private static IEnumerable<GradientStopItem> EnumerateGradientStops(IListProperty property)
        {
            // Items are converted in list order, which the positional matching in BuildCommonState
            // depends on.
            return property.Select(p => ToGradientStop(p.Cast<IStructProperty>()));
        }

        private static GradientStopItem ToGradientStop(IStructProperty colorStop)
        {
            var color = DependencyProvider.BrushConverter.ConvertToColor(colorStop.GetValue("Color"));
            var colorIndexEnabled = colorStop.GetValueOrDefault("Color".AppendPropertyName("ColorIndexEnabled"), false);
            var colorIndex = colorStop.GetValueOrDefault("Color".AppendPropertyName("Value"), 0);
            var transparency = colorStop.GetValueOrDefault("Color".AppendPropertyName("Transparency"), 0);

            // A color index is kept only when ColorIndexEnabled is set; for example, Value 3 with
            // the flag off yields -1. Missing Offset and Transparency values default to 0.
            return new GradientStopItem
            {
                Offset = colorStop.GetValueOrDefault("Offset", 0),
                Transparency = transparency,
                ColorElement = new ColorElement(color, colorIndexEnabled ? colorIndex : -1)
                {
                    UseColorId = colorIndexEnabled
                }
            };
        }
        #endregion
    }
}
