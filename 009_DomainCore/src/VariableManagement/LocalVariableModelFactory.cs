/*
 * Converts local variables between the LocalVariable model and LocalVariableEntity, in both
 * directions, for the whole tree. CreateModel builds each model through the injected factory,
 * formats values for display by data type, and recurses into children sorted by Order.
 * CreateEntity and UpdateEntity go the other way. They format values for the database and link
 * each child to its parent's UniqueId.
 */
using System;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal class LocalVariableModelFactory
    {
        private readonly IPropertyObjectFactory _propertyObjectFactory;

        public LocalVariableModelFactory(IPropertyObjectFactory propertyObjectFactory)
        {
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
        }

        internal LocalVariable CreateModel(LocalVariableEntity entity)
        {
            if (entity == null) throw Exceptions.ArgumentNull(nameof(entity));

            // The model is made through the injected factory with ObjectType.LocalVariable, not
            // constructed directly.
            LocalVariable model = _propertyObjectFactory.CreatePropertyObject<LocalVariable>(ObjectType.LocalVariable);

            model.UniqueId = entity.UniqueId;
            model.Name = entity.Name;
            model.IsArray = entity.IsArray;
            model.DataType = entity.DataType;
            model.Dimension = entity.Dimension;
            model.Size = entity.Size;
            model.InitialValue = VariableHelper.GetFormattedDisplayValue(entity.InitialValue, entity.DataType);
            model.InputRange = entity.InputRange;
            model.Min = VariableHelper.GetFormattedDisplayValue(entity.Min, entity.DataType);
            model.Max = VariableHelper.GetFormattedDisplayValue(entity.Max, entity.DataType);
            model.EnableVariableLength = entity.EnableVariableLength;
            model.Comments = entity.Comments;
            // This is set only when the entity was read through the pagination view. The table
            // mapping ignores the column, so it stays null otherwise.
            model.NoOfElements = entity.NoOfElements;
            model.ParentId = entity.ParentId;
            model.Value = entity.Value;
            model.Order = entity.Order;

            // With no children loaded, the model keeps an empty Children list.
            if (entity.Children == null || entity.Children.Count == 0) return model;
            model.Children.EnsureCapacity(entity.Children.Count);
            // Children are sorted by Order before recursion, so siblings stored with Order 3, 1, 2
            // appear as 1, 2, 3.
            model.Children.AddRange(entity.Children.OrderBy(e => e.Order).Select(CreateModel));
            return model;
        }

        /// <summary>
        /// This is static because building entities does not need the property object factory.
        /// </summary>
        internal static LocalVariableEntity CreateEntity(LocalVariable model)
        {
            if (model == null) throw Exceptions.ArgumentNull(nameof(model));

            var entity = new LocalVariableEntity();
            entity = UpdateEntity(entity, model);
            if (model.Children.Count == 0) return entity;

            foreach (var localVariableModel in model.Children)
            {
                entity.Children.EnsureCapacity(model.Children.Count);
                var childEntity = CreateEntity(localVariableModel);
                // The parent's UniqueId overrides whatever ParentId the child model carried, so
                // the links follow the nesting of the tree.
                childEntity.ParentId = entity.UniqueId;

                entity.Children.Add(childEntity);
            }
            return entity;
        }

        public static LocalVariableEntity UpdateEntity(LocalVariableEntity entity, LocalVariable model)
        {
            entity.Name = model.Name;
            // The key is not generated by the database, so the model must already carry the
            // UniqueId.
            entity.UniqueId = model.UniqueId;
            // Setting DataType also recomputes the entity's Type code.
            entity.DataType = model.DataType;
            entity.Size = model.Size;
            // InitialValue is stored as a string, so it is converted here. Min and Max stay
            // objects until NumberToStringConverter runs when they are saved.
            entity.InitialValue = PrimitiveValueConverter.ConvertToString(VariableHelper.GetFormattedDbValue(model.InitialValue, model.DataType));
            entity.InputRange = model.InputRange;
            // Range bounds are kept only when InputRange is true. Otherwise both are set to null.
            if (model.InputRange)
            {
                entity.Min = VariableHelper.GetFormattedDbValue(model.Min, model.DataType);
                entity.Max = VariableHelper.GetFormattedDbValue(model.Max, model.DataType);
            }
            else
            {
                // To use defaults
                entity.Min = entity.Max = null;
            }

            entity.EnableVariableLength = model.EnableVariableLength;
            entity.ParentId = model.ParentId;
            entity.Comments = model.Comments;
            entity.IsArray = model.IsArray;
            entity.Dimension = model.Dimension;
            entity.Value = model.Value;
            entity.Order = model.Order;
            // This is copied for completeness, but the base context does not persist it.
            entity.NoOfElements = model.NoOfElements;
            return entity;
        }
    }
}
