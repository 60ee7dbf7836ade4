/*
 * Converts variables, variable types and variable folders between domain objects and stored
 * entities in both directions, walking their child trees recursively. Models are built through the
 * property object factory, and their children are sorted by Order. Initial, Min and Max values are
 * formatted for display, and folder id chains are rebuilt from the stored parent id string plus
 * the folder's own id. On the way to storage, values are formatted for the database, and missing
 * initial values and string sizes are filled with type defaults. Optional callbacks can adjust
 * each new entity after its fields are copied but before any child entities are built. Folder
 * entities hang their top-level variables directly under the folder, and CreateChildren passes
 * parent, root and folder ids down to the deeper levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    internal static class VariableModelFactory
    {
        /// <summary>
        /// CreateVariable checks for null and copies the fields, then a model is appended for each
        /// child entity, recursing to any depth. Children are sorted by ascending Order, so the
        /// stored Order and not the list position decides their place. A null or empty Children
        /// list yields a leaf variable.
        /// </summary>
        internal static Variable CreateModel(VariableEntity entity, IPropertyObjectFactory propertyObjectFactory)
        {
            var variable = CreateVariable(entity, propertyObjectFactory);

            if (entity.Children == null || entity.Children.Count == 0)
            {
                return variable;
            }

            foreach (var child in entity.Children.OrderBy(d => d.Order))
            {
                variable.Children.Add(CreateModel(child, propertyObjectFactory));
            }

            return variable;
        }

        private static Variable CreateVariable(VariableEntity entity, IPropertyObjectFactory propertyObjectFactory)
        {
            if (entity == null)
            {
                throw Exceptions.ArgumentNull(nameof(entity));
            }

            if (propertyObjectFactory == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyObjectFactory));
            }

            // The factory receives only the name and the object type; every other field is
            // assigned afterwards.
            var variable = propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, null, entity.Name, null);
            variable.UniqueId = entity.UniqueId;
            variable.IsArray = entity.IsArray;
            variable.DataType = entity.DataType;
            variable.Dimension = entity.Dimension;
            variable.Size = entity.Size;
            // Initial value, Min and Max are turned into display form for the variable's DataType.
            // SetEntityProperties reverses this with GetFormattedDbValue when writing the entity.
            variable.InitialValue = VariableHelper.GetFormattedDisplayValue(entity.InitialValue, entity.DataType);
            variable.InputRange = entity.InputRange;
            variable.Min = VariableHelper.GetFormattedDisplayValue(entity.Min, entity.DataType);
            variable.Max = VariableHelper.GetFormattedDisplayValue(entity.Max, entity.DataType);
            variable.EnableVariableLength = entity.EnableVariableLength;
            variable.Comments = entity.Comments;
            variable.ParentId = entity.ParentId;
            variable.Value = entity.Value;
            variable.Order = entity.Order;
            variable.FolderId = entity.FolderId;
            variable.RootParentId = entity.RootParentId;
            variable.FolderName = entity.FolderName;
            variable.SetFullName(entity.FullName);
            variable.NoOfElements = entity.NoOfElements;
            variable.Retentive = entity.Retentive;
            variable.DataSharing = entity.DataSharing;
            variable.StringEncode = entity.StringEncode;
            variable.DeviceAddress = entity.DeviceAddress;
            variable.BaseAddress = entity.BaseAddress;
            variable.IsSymbolVariable = entity.IsSymbolVariable;
            variable.UdtType = entity.UdtType;
            variable.HasExternalChildren = entity.HasExternalChildren;
            // Folder ids are set only for a variable inside a folder. The stored FolderParentIds
            // string is parsed, and the folder's own id is appended last, so parents [A, B] with
            // FolderId C give [A, B, C]. If parsing returns null, the folder ids are left unset.
            if (entity.FolderId.HasValue)
            {
                var list = Utils.ConvertStringToIds(entity.FolderParentIds);
                if (list != null)
                {
                    list.Add(entity.FolderId.Value);
                    variable.SetFolderIds(list);
                }
            }

            return variable;
        }

        /// <summary>
        /// Builds a variable from a symbol view row rather than from a stored entity. Initial
        /// value, Min and Max are copied without display formatting. Value, DataSharing, UdtType
        /// and HasExternalChildren are not set, while ScanRate and Source are. No children and no
        /// folder ids are built.
        /// </summary>
        internal static Variable CreateVariable(AllSymbolView entity, IPropertyObjectFactory propertyObjectFactory)
        {
            if (entity == null)
            {
                throw Exceptions.ArgumentNull(nameof(entity));
            }

            if (propertyObjectFactory == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyObjectFactory));
            }

            var variable = propertyObjectFactory.CreatePropertyObject<Variable>(ObjectType.Variable, null, entity.Name, null);
            variable.UniqueId = entity.UniqueId;
            variable.IsArray = entity.IsArray;
            variable.DataType = entity.DataType;
            variable.Dimension = entity.Dimension;
            variable.Size = entity.Size;
            variable.InitialValue = entity.InitialValue;
            variable.InputRange = entity.InputRange;
            variable.Min = entity.Min;
            variable.Max = entity.Max;
            variable.EnableVariableLength = entity.EnableVariableLength;
            variable.Comments = entity.Comments;
            variable.ParentId = entity.ParentId;
            variable.Order = entity.Order;
            variable.FolderId = entity.FolderId;
            variable.RootParentId = entity.RootParentId;
            variable.FolderName = entity.FolderName;
            variable.SetFullName(entity.FullName);
            variable.NoOfElements = entity.NoOfElements;
            variable.Retentive = entity.Retentive;
            variable.Retentive = entity.Retentive;
            variable.ScanRate = entity.ScanRate;
            variable.Source = entity.Source;
            variable.StringEncode = entity.StringEncode;
            variable.DeviceAddress = entity.DeviceAddress;
            variable.BaseAddress = entity.BaseAddress;
            variable.IsSymbolVariable = entity.IsSymbolVariable;
            return variable;
        }

        /// <summary>
        /// Builds a variable type and then its children recursively in ascending Order, in the same
        /// way as the variable overload. Folder ids use the same rule: parsed parent ids followed
        /// by the type's own FolderId.
        /// </summary>
        internal static VariableType CreateModel(VariableTypeEntity entity, IPropertyObjectFactory propertyObjectFactory)
        {
            if (entity == null)
            {
                throw Exceptions.ArgumentNull(nameof(entity));
            }

            var variableType =
                propertyObjectFactory.CreatePropertyObject<VariableType>(ObjectType.VariableType, null, entity.Name, null);

            variableType.UniqueId = entity.UniqueId;
            variableType.Name = entity.Name;
            variableType.Order = entity.Order;
            variableType.ElementTypeName = entity.ElementTypeName;
            variableType.Dimension = entity.Dimension;
            variableType.FolderName = entity.FolderName;
            variableType.FolderId = entity.FolderId;
            variableType.ParentId = entity.ParentId;
            variableType.ParentName = entity.ParentName;
            variableType.StringLength = entity.StringLength;
            variableType.IsSymbolType = entity.IsSymbolType;
            variableType.NoOfElements = entity.NoOfElements;

            if (entity.FolderId.HasValue)
            {
                var list = Utils.ConvertStringToIds(entity.FolderParentIds);
                if (list != null)
                {
                    list.Add(entity.FolderId.Value);
                    variableType.SetFolderIds(list);
                }
            }

            if (entity.Children == null || entity.Children.Count == 0)
            {
                return variableType;
            }

            foreach (var child in entity.Children.OrderBy(d => d.Order))
            {
                variableType.Children.Add(CreateModel(child, propertyObjectFactory));
            }

            return variableType;
        }

        /// <summary>
        /// Copies a single variable through SetEntityProperties without converting its children.
        /// The callback runs last, so it can override any copied field, for example to reset ids or
        /// parent links.
        /// </summary>
        internal static VariableEntity CreateEntity(Variable model,
            Action<Variable, VariableEntity> entityCreatedCallback = null)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }

            var entity = new VariableEntity();
            SetEntityProperties(entity, model);
            entityCreatedCallback?.Invoke(model, entity);
            return entity;
        }

        /// <summary>
        /// Converts the whole child tree in the model's list order; Order values are copied, not
        /// renumbered. Each child entity's ParentId is then set to its parent entity's UniqueId,
        /// replacing the value SetEntityProperties took from the model's Parent or ParentId.
        /// </summary>
        internal static VariableEntity CreateEntityWithChildren(Variable model)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }

            var entity = new VariableEntity();
            SetEntityProperties(entity, model);
            if (model.Children.Count == 0)
            {
                return entity;
            }

            foreach (var child in model.Children)
            {
                entity.Children.EnsureCapacity(model.Children.Count);
                var childEntity = CreateEntityWithChildren(child);
                childEntity.ParentId = entity.UniqueId;
                entity.Children.Add(childEntity);
            }

            return entity;
        }

        /// <summary>
        /// ElementTypeName is stored qualified with the folder name by GetFullElementTypeName. With
        /// includeChildren false, only this type is converted.
        /// </summary>
        internal static VariableTypeEntity CreateEntity(VariableType model, bool includeChildren = true,
            Action<VariableType, VariableTypeEntity> entityCreatedCallback = null)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }

            var entity = new VariableTypeEntity
            {
                Name = model.Name,
                Order = model.Order,
                UniqueId = model.UniqueId,
                Dimension = model.Dimension,
                ElementTypeName = GetFullElementTypeName(model),
                FolderName = model.FolderName,
                ParentName = model.ParentName,
                ParentId = model.ParentId,
                FolderId = model.FolderId,
                StringLength = model.StringLength,
                IsSymbolType = model.IsSymbolType
            };

            entityCreatedCallback?.Invoke(model, entity);

            // This runs after the callback, so any UniqueId the callback set is replaced. A model
            // with an empty id gets a new Guid here, and the children below use that Guid as their
            // ParentId. The model keeps its empty id, so each call produces a different Guid.
            entity.UniqueId = model.UniqueId != Guid.Empty
                ? model.UniqueId
                : Guid.NewGuid();

            if (!includeChildren)
            {
                return entity;
            }

            // The callbacks share this counter, so the children are renumbered 1, 2, 3 in list
            // order and their model Order is ignored. For example, children with Order 5, 0 and 9
            // are stored as 1, 2 and 3. Each recursive call has its own counter, so numbering
            // starts again at 1 on every level.
            var order = 0;
            foreach (var child in model.Children)
            {
                var childEntity = CreateEntity(child, true,
                    (m, e) =>
                    {
                        e.UniqueId = m.UniqueId != Guid.Empty
                            ? m.UniqueId
                            : Guid.NewGuid();

                        e.Order = ++order;
                        e.ParentId = entity.UniqueId;
                    });

                entity.Children.Add(childEntity);
            }

            return entity;
        }

        /// <summary>
        /// Primitive element types and UDT structures keep their plain name. Any other name is
        /// prefixed with the folder name unless the folder name is empty or the name already
        /// carries that prefix. For example, folder "Types" with element "Motor" gives
        /// "Types.Motor", while "Types.Motor" stays unchanged.
        /// </summary>
        internal static string GetFullElementTypeName(VariableType variableType)
        {
            if (VariableType.IsPrimitiveType(variableType.ElementTypeName) ||
                variableType.IsUdtStructure)
            {
                return variableType.ElementTypeName;
            }

            if (string.IsNullOrEmpty(variableType.FolderName) ||
                variableType.ElementTypeName.StartsWith(
                    FormattableString.Invariant($"{variableType.FolderName}.")))
            {
                return variableType.ElementTypeName;
            }

            return variableType.FolderName + "." + variableType.ElementTypeName;
        }

        /// <summary>
        /// Updates childVariable in place and returns the same instance. Folder, data sharing and
        /// symbol flag are taken from the parent, and ParentId becomes the parent's UniqueId. Name,
        /// type, order and root id are taken from the arguments.
        /// </summary>
        internal static Variable CreateOrUpdateChildModel(Variable parent, Variable childVariable, Guid? rootParentId,
            string name,
            long order, string dataType)
        {
            if (parent == null)
            {
                throw Exceptions.ArgumentNull(nameof(parent));
            }

            childVariable.Name = name;
            childVariable.DataType = dataType;
            childVariable.RootParentId = rootParentId;
            childVariable.ParentId = parent.UniqueId;
            childVariable.Order = order;
            childVariable.FolderId = parent.FolderId;
            childVariable.FolderName = parent.FolderName;
            childVariable.DataSharing = parent.DataSharing;
            // Only an empty initial value is replaced with the data type's default; an existing
            // value is kept.
            if (string.IsNullOrEmpty(childVariable.InitialValue.ConvertToString()))
            {
                childVariable.InitialValue = VariableHelper.GetDefaultInitialValue(dataType);
            }

            childVariable.IsSymbolVariable = parent.IsSymbolVariable;
            // Only String and WString children with no size, or a size of zero or less, get the
            // default size. Other types keep whatever Size they had.
            if (childVariable.DataType is PropertyTypeMapper.String or PropertyTypeMapper.WString &&
                (!childVariable.Size.HasValue || childVariable.Size.Value <= 0))
            {
                childVariable.Size = VariableHelper.GetDefaultSize(dataType);
            }

            childVariable.SetFullName(parent.FullName.RemoveIfEndsWith(parent.Name) + childVariable.Name);
            // The child takes over the parent's folder id chain, which matches the FolderId and
            // FolderName copied above.
            childVariable.SetFolderIds(parent.GetFolderIds());
            return childVariable;
        }

        /// <summary>
        /// Shared by both variable entity builders. It copies the scalar fields and formats values
        /// for the database, but it does not touch Children.
        /// </summary>
        private static void SetEntityProperties(VariableEntity entity, Variable model)
        {
            entity.Name = model.Name;
            entity.UniqueId = model.UniqueId;
            entity.DataType = model.DataType;
            entity.Size = model.Size;
            entity.InitialValue =
                VariableHelper.GetFormattedDbValue(model.InitialValue, model.DataType).ConvertToString();
            entity.InputRange = model.InputRange;
            entity.Min = VariableHelper.GetFormattedDbValue(model.Min, model.DataType);
            entity.Max = VariableHelper.GetFormattedDbValue(model.Max, model.DataType);
            entity.EnableVariableLength = model.EnableVariableLength;
            // A live Parent reference takes precedence; the stored ParentId is used only when
            // Parent is null.
            entity.ParentId = model.Parent?.UniqueId ?? model.ParentId;
            entity.Comments = model.Comments;
            entity.IsArray = model.IsArray;
            entity.Dimension = model.Dimension;
            entity.Value = model.Value;
            entity.Order = model.Order;
            entity.FolderId = model.FolderId;
            entity.RootParentId = model.RootParentId;
            entity.FolderName = model.FolderName;
            entity.NoOfElements = model.NoOfElements;
            entity.Retentive = model.Retentive;
            entity.DataSharing = model.DataSharing;
            entity.StringEncode = model.StringEncode;
            entity.DeviceAddress = model.DeviceAddress;
            entity.BaseAddress = model.BaseAddress;
            entity.IsSymbolVariable = model.IsSymbolVariable;
            // The test is on the formatted entity value, so a model value that formats to an empty
            // string also receives the data type's default.
            if (string.IsNullOrEmpty(entity.InitialValue))
            {
                entity.InitialValue = VariableHelper.GetDefaultInitialValue(model.DataType);
            }

            // A fixed-length string without a size is stored with the type's default size; the
            // model is left as it is, and variable-length strings are left without a size.
            if (model.DataType is PropertyTypeMapper.String or PropertyTypeMapper.WString &&
                    !model.Size.HasValue &&
                    !entity.EnableVariableLength)
            {
                entity.Size = VariableHelper.GetDefaultSize(model.DataType);
            }
        }

        /// <summary>
        /// The full name is set only when the stored one is non-empty. Child variables are built
        /// with CreateModel in ascending Order, and a null Children list leaves the folder empty.
        /// </summary>
        internal static VariableFolder CreateVariableFolderModel(VariableFolderEntity entity,
            IPropertyObjectFactory propertyObjectFactory)
        {
            if (entity == null)
            {
                throw Exceptions.ArgumentNull(nameof(entity));
            }

            if (propertyObjectFactory == null)
            {
                throw Exceptions.ArgumentNull(nameof(propertyObjectFactory));
            }

            var model = propertyObjectFactory.CreatePropertyObject<VariableFolder>(ObjectType.VariableFolder, null, entity.Name, null);
            model.UniqueId = entity.UniqueId;
            model.Order = entity.Order;
            model.Id = entity.Id;
            model.IsSymbol = entity.IsSymbol;
            model.SymbolFilePath = entity.SymbolFilePath;
            model.SymbolFileFormat = entity.SymbolFileFormat;
            model.ParentId = entity.ParentId;
            if (!string.IsNullOrEmpty(entity.FullName))
            {
                model.SetFullName(entity.FullName);
            }

            // Unlike the variable path, the folder's own id is not appended; only the parsed
            // parent folder ids are set.
            var list = Utils.ConvertStringToIds(entity.ParentIds);
            if (list != null)
            {
                model.SetParentFolderIds(list);
            }

            if (entity.Children != null)
            {
                foreach (var variableEntity in entity.Children.OrderBy(c => c.Order))
                {
                    model.Children.Add(CreateModel(variableEntity, propertyObjectFactory));
                }
            }

            return model;
        }

        /// <summary>
        /// The callback runs before any children are converted. A UniqueId it assigns therefore
        /// becomes the FolderId of every variable in the folder. With includeChildren false,
        /// Children stays as the entity initializer left it.
        /// </summary>
        internal static VariableFolderEntity CreateVariableFolderEntity(VariableFolder model, bool includeChildren,
            Action<VariableFolder, VariableFolderEntity> entityCreatedCallback = null)
        {
            if (model == null)
            {
                throw Exceptions.ArgumentNull(nameof(model));
            }

            var entity = new VariableFolderEntity
            {
                Name = model.Name,
                Order = model.Order,
                Id = model.Id,
                UniqueId = model.UniqueId,
                IsSymbol = model.IsSymbol,
                SymbolFilePath = model.SymbolFilePath,
                SymbolFileFormat = model.SymbolFileFormat,
                ParentId = model.ParentId
            };

            entityCreatedCallback?.Invoke(model, entity);
            
            if (!includeChildren)
            {
                return entity;
            }

            entity.Children = new List<VariableEntity>();
            foreach (var child in model.Children)
            {
                // Top-level variables of a folder are stored with no parent reference and no
                // ParentId. Their UniqueId is copied from the model again after
                // SetEntityProperties.
                var childEntity = CreateEntity(child, (m, e) =>
                {
                    e.UniqueId = m.UniqueId;
                    e.Parent = null;
                    e.ParentId = null;
                });

                // The folder's id is applied after the callback, so the callback cannot override
                // it. The top-level variable then becomes the root of its subtree, whose entities
                // CreateChildren rebuilds.
                childEntity.FolderId = entity.UniqueId;
                childEntity.Children.Clear();
                CreateChildren(childEntity.UniqueId, entity.UniqueId, childEntity, child.Children);
                entity.Children.Add(childEntity);
            }

            return entity;
        }

        /// <summary>
        /// Rebuilds a subtree after clearing the parent entity's children. Each child is converted
        /// on its own with CreateEntity and linked to its parent entity by both reference and id.
        /// rootParentId and folderId stay the same at every depth. For example, with folder F, top
        /// variable T, child C and grandchild G, both C and G get RootParentId T and FolderId F,
        /// while their ParentIds are T and C.
        /// </summary>
        private static void CreateChildren(Guid? rootParentId, Guid folderId, VariableEntity parent,
            IList<Variable> childModel)
        {
            parent.Children.Clear();
            childModel.ForEach(c =>
            {
                var childEntity = CreateEntity(c);
                childEntity.FolderId = folderId;
                childEntity.Parent = parent;
                childEntity.ParentId = parent.UniqueId;
                childEntity.RootParentId = rootParentId;
                parent.Children.Add(childEntity);
                if (c.Children.Count > 0)
                {
                    CreateChildren(rootParentId, folderId, childEntity, c.Children);
                }
            });
        }

        /// <summary>
        /// Overwrites the entity's fields in place, including UniqueId, and qualifies
        /// ElementTypeName the same way CreateEntity does. Children and NoOfElements are left as
        /// they were.
        /// </summary>
        internal static VariableTypeEntity UpdateVariableTypeEntity(VariableTypeEntity entity, VariableType model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            entity.Name = model.Name;
            entity.Order = model.Order;
            entity.UniqueId = model.UniqueId;
            entity.Dimension = model.Dimension;
            entity.ElementTypeName = GetFullElementTypeName(model);
            entity.FolderName = model.FolderName;
            entity.ParentId = model.ParentId;
            entity.ParentName = model.ParentName;
            entity.FolderId = model.FolderId;
            entity.StringLength = model.StringLength;
            entity.IsSymbolType = model.IsSymbolType;
            return entity;
        }

        /// <summary>
        /// Copies the same scalar fields model to model without qualifying ElementTypeName, and
        /// also copies the folder id chain. Children and NoOfElements are not copied.
        /// </summary>
        internal static void CopyValue(VariableType source, VariableType destination)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            destination.Name = source.Name;
            destination.Order = source.Order;
            destination.UniqueId = source.UniqueId;
            destination.Dimension = source.Dimension;
            destination.ElementTypeName = source.ElementTypeName;
            destination.FolderName = source.FolderName;
            destination.ParentId = source.ParentId;
            destination.ParentName = source.ParentName;
            destination.FolderId = source.FolderId;
            destination.StringLength = source.StringLength;
            destination.IsSymbolType = source.IsSymbolType;
            destination.SetFolderIds(source.GetFolderIds());
        }
    }
}
