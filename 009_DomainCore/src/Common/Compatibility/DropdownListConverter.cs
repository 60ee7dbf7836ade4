/*
 * Migrates a dropdown's legacy Items and ContentIdList lists into the list property of the same
 * name. It resizes the list to the legacy count and then writes each entry's "Item" child into the
 * struct at the matching slot through the schema converter. Every other property name goes to the
 * base converter.
 */
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    class DropdownListConverter : ObjectCompatibleBaseConverter
    {
        public DropdownListConverter(VersionMigration._3_4.MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter) : base(migrationContext, screenModelSchemaConverter)
        {
        }

        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if ((fullName == "Items") || (fullName == "ContentIdList"))
            {
                if (!value.TryGetValue(Constants.Value, out List<object> objValue))
                {
                    return SetValueResult.Ignore;
                }

                var listProperty = (IListProperty) propertyObject.GetProperty(fullName);
                // An empty legacy list leaves the existing list as it is, with no clearing.
                if (objValue.Count != 0)
                {
                    // One element per legacy entry, so that the slot indices match the entry
                    // positions used below.
                    listProperty.RemoveRange(0, listProperty.Count);
                    listProperty.Add(objValue.Count);
                }

                var index = 0;
                foreach (var morePropertyObject in objValue)
                {
                    if (morePropertyObject is Dictionary<string, object> propertyDictionary)
                    {
                        var innerValue = propertyDictionary[Constants.Value] as List<object>;
                        if (innerValue != null)
                        {
                            // An entry with an empty inner list still takes up its slot.
                            if (innerValue.Count == 0)
                                index++;
                            else
                            {
                                foreach (var moreInnerValue in innerValue.OfType<Dictionary<string, object>>())
                                {
                                    if (moreInnerValue.TryGetValue(Constants.Name, out string name) && name == "Item")
                                    {
                                        // Rewrites the full name into indexed form. For example,
                                        // the second entry of Items becomes "Items[1].Item".
                                        moreInnerValue[Constants.FullName] = string.Format("{0}[{1}].{2}", fullName, index, name);

                                        // An Item with no Value keeps its rewritten full name but
                                        // sets nothing.
                                        if (!moreInnerValue.ContainsKey(Constants.Value))
                                            continue;

                                        // Only a slot that holds a StructProperty is updated; any
                                        // other kind of slot is left untouched.
                                        if (listProperty[index] is StructProperty charmChildStructProperty)
                                        {
                                            ScreenModelSchemaConverter.UpdateValue(propertyObject, moreInnerValue, charmChildStructProperty);
                                        }
                                    }
                                }

                                // The index moves on once per entry, so an entry with several
                                // inner values still takes up one slot.
                                index++;
                            }
                        }
                    }
                }
                return SetValueResult.Ignore;
            }
            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }
    }
}
