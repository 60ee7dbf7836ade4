/*
 * Migrates a pipe's legacy Path struct child by child. Commands, Width and Height are copied by
 * name. Data has its Points list turned into the Data property's type by the deserialization
 * converter registered for that type. OriginData and unknown names are dropped, and properties
 * other than Path go to the base converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Serialization;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    class PipeConverter : ObjectCompatibleBaseConverter
    {
        public PipeConverter(VersionMigration._3_4.MigrationContext migrationContext, ScreenModelSchemaConverter screenModelSchemaConverter) : base(migrationContext, screenModelSchemaConverter)
        {
        }

        public override SetValueResult TrySetPropertyValue(PropertyObject propertyObject, string fullName, IDictionary<string, object> value)
        {
            if (fullName == Constants.Path)
            {
                if (!value.TryGetValue(Constants.Value, out List<object> objValue))
                {
                    return SetValueResult.Ignore;
                }

                var structProperty = (StructProperty) propertyObject.GetProperty(Constants.Path);
                foreach (var propertyDictionary in objValue.OfType<Dictionary<string, object>>())
                {
                    // A missing Name leaves name null, so the entry matches no case and is
                    // dropped.
                    propertyDictionary.TryGetValue(Constants.Name, out string name);
                    propertyDictionary.TryGetValue(Constants.Value, out object value1);
                    // A null Value is skipped, so the struct keeps its current value for that
                    // child.
                    if (value1 == null)
                        continue;

                    switch (name)
                    {
                        case "Commands":
                        case "Width":
                        case "Height":
                            structProperty.SetValue(name, value1);
                            break;
                        // OriginData is not converted. Entries that come after it in the list are
                        // still applied.
                        case "OriginData":
                            break;
                        case "Data":
                            // Data is converted only when it is a dictionary holding a Points list
                            // and a converter exists that accepts the property type. Otherwise
                            // Data keeps its current value.
                            if (!(value1 is Dictionary<string, object> oldDataValue))
                                break;

                            var dataProperty = structProperty.GetDirectProperty("Data");
                            var converter = SerializationConverters.GetDeserializationPropertyValueConverter(dataProperty.Type);
                            if (converter == null || !converter.CanCovert(dataProperty.Type) || !oldDataValue.TryGetValue("Points", out List<object> pointValue))
                                break;

                            if (!(dataProperty is IPropertyInternal propertyInternal))
                                break;

                            propertyInternal.SetValueInternal(converter.Covert(dataProperty.Type, pointValue));
                            break;
                    }
                }

                // Children were set directly, so the caller ignores the Path entry.
                return SetValueResult.Ignore;
            }
            else
            {
                return base.TrySetPropertyValue(propertyObject, fullName, value);
            }
        }
    }
}
