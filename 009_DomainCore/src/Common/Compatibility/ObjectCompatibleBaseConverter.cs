/*
 * Base for the legacy screen object converters; it holds the migration context and the schema
 * converter that subclasses use. TrySetPropertyValue first drops any property that a system
 * graphic object takes from the screen folder. It then patches two legacy shapes in place,
 * ObjectAlignment and Shadow, and returns Continue. Initialize runs before the per-property pass
 * and, inside the Animation entry, moves the fill-level back color's Color children up one level
 * in the legacy dictionary tree. Subclasses handle their own property names and fall back to these
 * methods for the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.CodeGeneration;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Widgets;

namespace Domain.Core.Common.Compatibility
{
    class ObjectCompatibleBaseConverter
    {
        /// <summary>
        /// Value written in place of a legacy vertical alignment equal to InvalidVerticalAlignment.
        /// </summary>
        private const int VerticalAlignmentTop = 0x20;
        private const int InvalidVerticalAlignment = 0x04;

        protected MigrationContext MigrationContext { get; }

        protected ScreenModelSchemaConverter ScreenModelSchemaConverter { get; }

        public ObjectCompatibleBaseConverter(MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter)
        {
            MigrationContext = migrationContext;
            ScreenModelSchemaConverter = screenModelSchemaConverter;
        }

        /// <summary>
        /// Returns Ignore only for system properties. Every other case returns Continue, including
        /// entries with no Name, after any in-place edits to the value dictionary.
        /// </summary>
        public virtual SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if (IsSystemProperty(propertyObject, fullName))
            {
                return SetValueResult.Ignore;
            }
            if (!value.TryGetValue(Constants.Name, out string name))
            {
                return SetValueResult.Continue;
            }

            switch (name)
            {
                case nameof(PictureBase.ObjectAlignment):
                {
                    // Change VerticalAlignment 4 to 32
                    TrySetPropertyValueForObjectAlignment(value);
                    break;
                }

                case "Shadow":
                {
                    // The preset is written to Shadow.Shadow on the object, while the alignments
                    // are read from the legacy Shadow entry.
                    var shadowProperty = propertyObject.GetProperty("Shadow.Shadow");
                    TrySetPropertyValueForShadowPreset(value, shadowProperty);
                    break;
                }
            }

            return SetValueResult.Continue;
        }

        /// <summary>
        /// True only for a GraphicObject with IsSystem set whose subtype is listed in
        /// PropertiesFromScreenFolder and whose list contains the name. For Grid objects, three
        /// dotted names are first rewritten to indexed form, for example "Columns.0.Width" becomes
        /// "Columns[0].Width". Any other name is compared exactly as given.
        /// </summary>
        private static bool IsSystemProperty( PropertyObject propertyObject, string fullName)
        {
            if (propertyObject.SubType == "Grid")
            {
                switch (fullName)
                {
                    case "Columns.0.Width":
                        fullName = "Columns[0].Width";
                        break;
                    case "Rows.0.Height":
                        fullName = "Rows[0].Height";
                        break;
                    case "Rows.2.Height":
                        fullName = "Rows[2].Height";
                        break;
                }
            }

            return propertyObject is GraphicObject graphicObject && graphicObject.IsSystem
                && GraphicObjectDefaultValueManager.PropertiesFromScreenFolder.TryGetValue(graphicObject.SubType, out var systemPropertiesFullNames)
                && systemPropertiesFullNames.Contains(fullName);
        }

        private static void TrySetPropertyValueForShadowPreset(IDictionary<string, object> value, IProperty shadowProperty)
        {
            if (!value.TryGetValue(Constants.Value, out var objects))
            {
                return;
            }


            // Only a collection value is read; any other value leaves the shadow property
            // unchanged.
            if (!(objects is ICollection<object> dorpShadowInlineMenuItemDictonary))
            {
                return;
            }

            // Starts from right/bottom. Each HorizontalAlignment or VerticalAlignment child that
            // converts to an int overrides its part, and when a name appears twice the last one
            // wins.
            var shadowLocation = (AlignmentX:DropShadowBase.AlignmentXRight, AlignmentY:DropShadowBase.AlignmentYBottom);
            dorpShadowInlineMenuItemDictonary.OfType<IDictionary<string, object>>()
                .Where(x => x.ContainsKey(Constants.Name) && x.ContainsKey(Constants.Value))
                .ForEach(x =>
                {
                    if (x[Constants.Name]?.ToString()== nameof(IAlignmentItemTable.HorizontalAlignment))
                    {
                        if (PrimitiveValueConverter.TryConvert(x[Constants.Value], out int horizontalAlignment))
                        {
                            shadowLocation.AlignmentX = horizontalAlignment;
                        }
                    }

                    if (x[Constants.Name]?.ToString()== nameof(IAlignmentItemTable.VerticalAlignment))
                    {
                        if (PrimitiveValueConverter.TryConvert(x[Constants.Value], out int verticalAlignment))
                        {
                            shadowLocation.AlignmentY = verticalAlignment;
                        }
                    }
                });
                
            var shadowPreset = GetShadowPresetValue(shadowLocation);
            (shadowProperty as ISingleValueProperty)?.SetValue(shadowPreset);
        }

        /// <summary>
        /// Maps the pair to one of nine presets. For example, (AlignmentXCenter, AlignmentYTop)
        /// gives CenterTop. Any value outside the known left/center/right or top/center/bottom
        /// constants falls back to RightBottom.
        /// </summary>
        private static ShadowLocation GetShadowPresetValue((int AlignmentX, int AlignmentY) shadowLocation)
        {
            ShadowLocation shadowPreset;
            switch (shadowLocation.AlignmentX)
            {
                case DropShadowBase.AlignmentXLeft:
                    switch (shadowLocation.AlignmentY)
                    {
                        case DropShadowBase.AlignmentYTop:
                            shadowPreset = ShadowLocation.LeftTop;
                            break;

                        case DropShadowBase.AlignmentYCenter:
                            shadowPreset = ShadowLocation.LeftCenter;
                            break;

                        case DropShadowBase.AlignmentYBottom:
                            shadowPreset = ShadowLocation.LeftBottom;
                            break;

                        default:
                            shadowPreset = ShadowLocation.RightBottom;
                            break;
                    }

                    break;

                case DropShadowBase.AlignmentXCenter:
                    switch (shadowLocation.AlignmentY)
                    {
                        case DropShadowBase.AlignmentYTop:
                            shadowPreset = ShadowLocation.CenterTop;
                            break;

                        case DropShadowBase.AlignmentYCenter:
                            shadowPreset = ShadowLocation.CenterCenter;
                            break;

                        case DropShadowBase.AlignmentYBottom:
                            shadowPreset = ShadowLocation.CenterBottom;
                            break;

                        default:
                            shadowPreset = ShadowLocation.RightBottom;
                            break;
                    }

                    break;

                case DropShadowBase.AlignmentXRight:
                    switch (shadowLocation.AlignmentY)
                    {
                        case DropShadowBase.AlignmentYTop:
                            shadowPreset = ShadowLocation.RightTop;
                            break;

                        case DropShadowBase.AlignmentYCenter:
                            shadowPreset = ShadowLocation.RightCenter;
                            break;

                        case DropShadowBase.AlignmentYBottom:
                            shadowPreset = ShadowLocation.RightBottom;
                            break;

                        default:
                            shadowPreset = ShadowLocation.RightBottom;
                            break;

                    }

                    break;

                default:
                    shadowPreset = ShadowLocation.RightBottom;
                    break;
            }

            return shadowPreset;
        }

        /// <summary>
        /// Edits the legacy dictionary in place so that the caller later applies the corrected
        /// value. Only children named "Vertical" whose value parses to InvalidVerticalAlignment
        /// change; every other child is left as it is.
        /// </summary>
        private static void TrySetPropertyValueForObjectAlignment(IDictionary<string, object> value)
        {
            if (!value.TryGetValue(Constants.Value, out var objects))
            {
                return;
            }

            if (!(objects is ICollection<object> objAlignmentdDictionary))
            {
                return;
            }

            // Items that are not dictionaries are skipped.
            objAlignmentdDictionary.ForEach(item =>
            {
                if (!(item is IDictionary<string, object> objAligmentdDictionary))
                {
                    return;
                }

                if (objAligmentdDictionary.TryGetValue(Constants.Name, out var nameObj)
                    && (string) nameObj == "Vertical"
                    && objAligmentdDictionary.TryGetValue(Constants.Value, out var valueObj)
                    && PrimitiveValueConverter.ConvertToString(valueObj).TryParseToInt32OrDefault() == InvalidVerticalAlignment)
                {
                    objAligmentdDictionary[Constants.Value] = VerticalAlignmentTop;
                }
            });
        }

        /// <summary>
        /// Only the first legacy entry named Animation is rewritten. Without one, nothing changes.
        /// </summary>
        internal virtual void Initialize(PropertyObject propertyObject, IEnumerable<IDictionary<string, object>> enumerable)
        {
            var animationObj = enumerable.FirstOrDefault(x => x.TryGetValue(Constants.Name, out var name) && name?.ToString() == "Animation");
            if (animationObj == null)
            {
                return;
            }

            UpdateAnimationFillLevelBackColorProperty(animationObj);
        }

        /// <summary>
        /// Searches depth first through nested Value lists for the entry whose FullName is
        /// "Animation.FillLevel.BackColor". When it finds it, it takes that entry's Color child,
        /// renames each of the Color child's children to
        /// "Animation.FillLevel.BackColor.&lt;Name&gt;", and puts that list in place of the
        /// back-color entry's Value. Returns true once the rewrite is done, so that every level of
        /// the recursion stops.
        /// </summary>
        private static bool UpdateAnimationFillLevelBackColorProperty(IDictionary<string, object> propertyDictionary)
        {
            // An entry whose Value is not a list ends this branch of the search with false.
            if (GetValueCollectionFromDictionary(propertyDictionary) is var childObjCollection && childObjCollection == null)
            {
                return false;
            }

            IDictionary<string, object> fillLevelBackColorDictionary = null;
            IDictionary<string, object> fillLevelBackColorItemDictionary = null;
            var dictionaryCollection = childObjCollection.OfType<IDictionary<string, object>>();
            foreach (var dictionary in dictionaryCollection)
            {
                if (dictionary.TryGetValue(Constants.FullName, out var fullName) && fullName?.ToString() == "Animation.FillLevel.BackColor")
                {
                    fillLevelBackColorDictionary = dictionary;

                    fillLevelBackColorItemDictionary = GetValueCollectionFromDictionary(fillLevelBackColorDictionary)?.OfType<IDictionary<string, object>>()
                        .FirstOrDefault(x => x.TryGetValue(Constants.Name, out var itemsName) && itemsName?.ToString() == Constants.Color);
                    break;
                }

                // Recurses into each sibling that comes before the match. The first subtree that
                // reports success ends the whole search.
                if (UpdateAnimationFillLevelBackColorProperty(dictionary))
                {
                    return true;
                }
            }

            if (fillLevelBackColorDictionary == null)
            {
                return false;
            }

            // With no Color child, this is null, and the back-color Value below is set to null.
            var colorPropertyCollection = GetValueCollectionFromDictionary(fillLevelBackColorItemDictionary);
            colorPropertyCollection?.OfType<IDictionary<string, object>>()
                .ForEach(x => {
                    if (!(x.ContainsKey(Constants.FullName) && x.ContainsKey(Constants.Name)))
                        return;

                    var name = x[Constants.Name]?.ToString() ?? string.Empty;
                    // Entries without both a FullName and a Name are left unchanged.
                    x[Constants.FullName] = "Animation.FillLevel.BackColor." + name;
                });

            fillLevelBackColorDictionary[Constants.Value] = colorPropertyCollection;

            return true;
        }

        /// <summary>
        /// Returns the Value only when it is an IList of objects. A null dictionary, a missing key
        /// or any other type gives null.
        /// </summary>
        private static IList<object> GetValueCollectionFromDictionary(IDictionary<string, object> propertyDictionary)
        {
            if (propertyDictionary != null && propertyDictionary.TryGetValue(Constants.Value, out var value))
            {
                if (value is IList<object> valueCollection)
                {
                    return valueCollection;
                }
            }

            return null;
        }
    }
}
