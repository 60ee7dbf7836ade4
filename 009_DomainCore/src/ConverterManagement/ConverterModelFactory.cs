/*
 * Moves converters between the domain model and the database row: the Data column carries the
 * serialized converter, while identity, name, description and order also live in their own
 * columns.
 */
using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using static Bellero.Shared.Exceptions;

namespace Domain.Core.ConverterManagement
{
    internal class ConverterModelFactory
    {
        private readonly IPropertyObjectSerializer _propertyObjectSerializer;

        public ConverterModelFactory(IPropertyObjectSerializer propertyObjectSerializer) 
        {
            _propertyObjectSerializer = propertyObjectSerializer ?? throw new ArgumentNullException(nameof(propertyObjectSerializer));
        }

        internal Converter ConvertToModel(ConverterEntity entity)
        {
            if (entity == null)
                throw ArgumentNull(nameof(entity));

            // After deserializing Data, the column values are written over the model, so they win
            // over whatever the serialized copy holds.
            var converter = _propertyObjectSerializer.DeserializeFromString<Converter>(entity.Data);
            converter.UniqueId = entity.UniqueId;
            converter.Name = entity.Name;
            converter.Description = entity.Description;
            // The display name comes only from the row and is never written back by UpdateEntity.
            converter.ConverterTypeDisplayName = entity.ConverterTypeDisplayName;
            converter.Order = entity.Order;
            return converter;
        }

        internal static ConverterEntity ConvertToEntity(Converter model)
        {
            return UpdateEntity(new ConverterEntity(), model);
        }

        internal static ConverterEntity UpdateEntity(ConverterEntity converterEntity, Converter model)
        {
            if (model == null)
                throw ArgumentNull(nameof(model));
            if (converterEntity == null)
                throw ArgumentNull(nameof(converterEntity));

            converterEntity.UniqueId = model.UniqueId;
            converterEntity.Name = model.Name;

            converterEntity.ConverterType = model.ConverterType;
            converterEntity.Description = model.Description;
            converterEntity.Order = model.Order;
            // The whole model is serialized, so Data duplicates the column fields set above.
            converterEntity.Data = PropertyObjectSerializer.SerializeAsString(model);
            return converterEntity;
        }

        internal static void UpdateRangeListProperties(Converter converter)
        {
            if (converter == null)
                throw ArgumentNull(nameof(converter));

            // Only a list with exactly one item gets a second, default-valued item at index 1
            // flagged as the else condition; lists of zero, two or more items are left alone.
            if (converter.GetListItemCount(Constants.RangeProperty) != 1)
                return;

            converter.AddListElement(Constants.RangeProperty, 1, PropertyCopyOption.Defaults);
            converter.SetValue(Constants.RangeElseConditionForElseRange, true);
        }
    }
}
