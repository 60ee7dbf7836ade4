/*
 * Migrates a slide content display's legacy Items and ContentIdList lists into the list property
 * of the same name. For each entry, every inner dictionary gets the indexed full name, has its
 * bindings and resources checked by the schema converter, and has any Value written into the list
 * slot at that index.
 */
using System.Collections.Generic;
using System.Linq;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    class SlideContentDisplayConverter : ObjectCompatibleBaseConverter
    {
        public SlideContentDisplayConverter(VersionMigration._3_4.MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter) : base(migrationContext, screenModelSchemaConverter)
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
                // An empty legacy list leaves the existing list as it is.
                if (objValue.Count != 0)
                {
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
                            var values = from morInnerValue in innerValue.OfType<Dictionary<string, object>>() select morInnerValue;
                            foreach (var moreInnerValue in values)
                            {
                                // Example: the third entry of Items gets "Items[2]", with no child
                                // suffix.
                                moreInnerValue[Constants.FullName] = string.Format("{0}[{1}]", fullName, index);
                                // Bindings and resources are registered even for inner
                                // dictionaries that carry no Value.
                                ScreenModelSchemaConverter.CheckAndAddBindingAndResources(propertyObject, moreInnerValue[Constants.FullName].ToString(), moreInnerValue);

                                // When several inner dictionaries carry a Value, each one writes
                                // to the same slot, so the last one wins.
                                if (!moreInnerValue.TryGetValue(Constants.Value, out var tagname))
                                    continue;

                                // Update value
                                var item = (SingleValueProperty) listProperty[index];
                                ((IPropertyInternal) item).SetValueInternal(tagname);
                            }
                        }
                    }

                    // Every legacy entry takes up one list slot, whatever it holds, so the later
                    // entries stay in their own slots.
                    index++;
                }
                return SetValueResult.Ignore;
            }
            return base.TrySetPropertyValue(propertyObject, fullName, value);
        }
    }
}
