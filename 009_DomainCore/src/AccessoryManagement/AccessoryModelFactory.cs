/*
 * Converts between the Accessory model and its stored AccessoryEntity row. Identity, name, type,
 * interface and order go into their own columns, and the remaining model properties are serialized
 * into the Data text. Reading reverses this: Data is deserialized as the subtype named by the
 * stored AccessoryType, then the column values are restored. Only ConvertToModel uses the injected
 * serializer, and the entity-building methods are static.
 */
using System;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.AccessoryManagement
{
    public class AccessoryModelFactory
    {
        private readonly IPropertyObjectSerializer _serializer;

        public AccessoryModelFactory(IPropertyObjectSerializer serializer)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public static AccessoryEntity ConvertToEntity(Accessory model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            return UpdateEntity(new AccessoryEntity(), model);
        }

        public static AccessoryEntity UpdateEntity(AccessoryEntity entity, Accessory model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            
            // Type name, unique id and name are kept out of Data because the id and name have
            // their own columns and the type name is supplied again when reading. CLR properties
            // are not serialized.
            var options = new PropertyObjectSerializationOptions
            {
                ExcludeTypeName = true,
                ExcludeUniqueId = true,
                ExcludeName = true,
                IncludeClrProperties = false
            };
            entity.UniqueId = model.UniqueId;
            entity.Name = model.Name;
            entity.AccessoryType = model.AccessoryType;
            entity.Interface = model.Interface;
            entity.Order = model.Order;
            entity.Data = PropertyObjectSerializer.SerializeAsString(model, options);
            return entity;
        }

        public Accessory ConvertToModel(AccessoryEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            var options = new PropertyObjectDeserializationOptions
            {
                TypeName = "Accessory",
                SubTypeName = entity.AccessoryType.ToString()
            };
            // The AccessoryType member name is passed as the subtype name, so it decides which
            // Accessory subtype Data is read as.
            var result = _serializer.DeserializeFromString<Accessory>(entity.Data, options);
            // Column values are applied after deserialization, so they take precedence over
            // anything Data holds for the same properties.
            result.Name = entity.Name;
            result.UniqueId = entity.UniqueId;
            result.Order = entity.Order;
            result.Interface = entity.Interface;
            return result;
        }
    }
}
