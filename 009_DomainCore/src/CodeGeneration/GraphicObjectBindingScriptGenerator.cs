/*
 * Generates both binding sides for graphic objects in a container, addressing them as
 * Container.<name>. On both sides the property path goes through
 * CodeGeneratorHelper.GetFormattedProperties with the object's subtype. On the target side, a
 * scroll or zoom canvas placed directly on a screen, content or popup screen has Width and Height
 * renamed to their scroll area forms. On the source side, an AlarmSummary object's row colour
 * properties become a path through a row converter's parameter values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.BindingSystem;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class GraphicObjectBindingScriptGenerator : BindingScriptGeneratorBase
    {
        #region Public Methods and Operators

        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            // GetScrollProperties is lazy, so ToList materializes it into an IList before it
            // reaches the formatter. The other branch already returns an IList.
            var properties = IsScrollableRootObject(bindingContext)
                                 ? GetScrollProperties(bindingContext.PropertyFullName).ToList()
                                 : GetProperties(bindingContext.PropertyFullName);
            properties = CodeGeneratorHelper.GetFormattedProperties(bindingContext.SubType, bindingContext.PropertyFullName, properties);

            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { "Container", bindingContext.TargetObjectName },
                                       Property = properties
                                   });
        }

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            if (source is not null)
            {
                // The AlarmSummary check is an exact, case-sensitive match on the source's
                // subtype; other subtypes use the plain parsed path.
                var properties = source.SubType == "AlarmSummary"
                                     ? GetPropertiesForAlarmSummary(source)
                                     : GetProperties(source.PropertyFullName);
                return Task.FromResult(new BindingPointItem
                                       {
                                           Object = new List<string> { "Container", source.ObjectFullName },
                                           Property = CodeGeneratorHelper.GetFormattedProperties(source.SubType, source.PropertyFullName, properties)
                                       });
            }

            // With no source the result is an empty point.
            return Task.FromResult(new BindingPointItem());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keys are full property paths, matched exactly with the default string comparer. Each
        /// value pairs a parameter number with a converter: fill colours use the background
        /// converter and text colours the foreground one. Fill and text entries with the same
        /// prefix share the same number.
        /// </summary>
        private readonly Dictionary<string, (int ParamValue, string ConverterName)> _alarmSummaryPropertyNameDictionary = new Dictionary<string, (int ParamValue, string ConverterName)>
                                                                                                                           {
                                                                                                                               { "ActiveFillColor.Color.Value", (1, "RowBackgroundConverter")},
                                                                                                                               { "AckFillColor.Color.Value", (2, "RowBackgroundConverter")},
                                                                                                                               { "ReturnFillColor.Color.Value", (3, "RowBackgroundConverter")},
                                                                                                                               { "UnAckFillColor.Color.Value", (4, "RowBackgroundConverter")},
                                                                                                                               { "ActiveTextColor.Color.Value", (1, "RowForegroundConverter")},
                                                                                                                               { "AckTextColor.Color.Value", (2, "RowForegroundConverter")},
                                                                                                                               { "ReturnTextColor.Color.Value", (3, "RowForegroundConverter") },
                                                                                                                               { "UnAckTextColor.Color.Value", (4, "RowForegroundConverter") }
                                                                                                                           };

        /// <summary>
        /// A matched path becomes a fixed seven-segment path, with the number kept as an int. For
        /// example, AckFillColor.Color.Value gives [RowBackgroundConverter, ConverterParameter,
        /// Values, 2, rowcolor, Color, Value]. Unmatched paths fall back to GetProperties.
        /// </summary>
        private IList<object> GetPropertiesForAlarmSummary(BindingSource source)
        {
            return this._alarmSummaryPropertyNameDictionary.TryGetValue(source.PropertyFullName, out var textAndConverterNameTouple)
                       ? 
                   new List<object> { textAndConverterNameTouple.ConverterName, "ConverterParameter", "Values", textAndConverterNameTouple.ParamValue, "rowcolor", "Color", "Value" }
                       : GetProperties(source.PropertyFullName);
        }

        /// <summary>
        /// Maps each segment on its own, so Width or Height in any position is renamed; [Width]
        /// becomes [ScrollAreaWidth]. Null segments and all other segments pass through unchanged.
        /// </summary>
        protected IEnumerable<object> GetScrollProperties(string propertyFullName)
        {
            var properties = GetProperties(propertyFullName);
            foreach (var path in properties)
            {
                switch (path?.ToString())
                {
                    case "Width":
                        yield return "ScrollAreaWidth";
                        break;
                    case "Height":
                        yield return "ScrollAreaHeight";
                        break;
                    default:
                        yield return path;
                        break;
                }
            }
        }

        /// <summary>
        /// True only when the target's parent type is Screen, Content or PopupScreen and the
        /// target's subtype is exactly ScrollCanvas, ScrollGrid or ZoomCanvas. A missing parent
        /// gives false.
        /// </summary>
        private static bool IsScrollableRootObject(BindingGeneratorContext context)
        {
            var target = context.SubType;
            var source = context.TargetParent?.Type;
            var isParentScrollableType = source.HasValue == true &&
                                         (source.GetValueOrDefault() == ObjectType.Screen ||
                                          source.GetValueOrDefault() == ObjectType.Content ||
                                          source.GetValueOrDefault() == ObjectType.PopupScreen);
            return isParentScrollableType && (target == "ScrollCanvas" || target == "ScrollGrid" || target == "ZoomCanvas");
        }

        #endregion
    }
}
