/*
 * Maps drivers and their equipments between property-object models and flat persistence entities.
 * The static ConvertToEntity and UpdateEntity methods copy column fields and serialize the
 * remaining properties into Data; a driver's equipments are converted one by one after the
 * driver's own fields. An equipment whose frame list exists but is empty first receives four
 * default frames, and those frames are stored with it. The instance ConvertToModel methods go the
 * other way: they deserialize Data or, when it is empty, create a fresh object from InternalName
 * through the injected factory, then overwrite the column fields from the entity.
 */
#nullable disable

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;

namespace Domain.Core.SystemArchitecture
{
    using System;

    using Bellero.Shared.Extensions;

    /// <summary>
    /// Only the ConvertToModel methods use the injected factory and serializer, so the entity
    /// direction works without an instance.
    /// </summary>
    internal class DriverModelFactory
    {
        /// <summary>
        /// Matches every character that is not a word character, so a Replace with an empty string
        /// keeps only letters, digits and underscores.
        /// </summary>
        private static readonly Regex NameFormatter = new Regex(@"[^\w\d]", RegexOptions.Compiled);

        /// <summary>
        /// Name and unique id are left out because both are copied into their own entity fields.
        /// Children are left out too, so equipments are stored only as separate entities.
        /// EmitDefaultValue keeps properties that still hold their defaults in Data.
        /// </summary>
        private static readonly PropertyObjectSerializationOptions SerializationOptions =
            new PropertyObjectSerializationOptions
            {
                ExcludeName = true,
                ExcludeChildren = true,
                ExcludeUniqueId = true,
                Format = false,
                EmitDefaultValue = true
            };

        /// <summary>
        /// Strips separators and punctuation, so "Port-1 A" becomes "Port1A". A null input makes
        /// Regex.Replace throw ArgumentNullException.
        /// </summary>
        public static string NormalizeName(string input)
        {
            return NameFormatter.Replace(input, string.Empty);
        }

        internal static DriverEntity ConvertToEntity(Driver model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // UpdateEntity copies only the driver's own fields, so the equipment list has to be
            // filled separately here.
            var entity = UpdateEntity(new DriverEntity(), model);

            // Each equipment passes through ConvertToEntity(Equipment), so any equipment with an
            // empty frame list gets its default frames here too.
            entity.Equipments.EnsureCapacity(model.Equipments.Count);
            entity.Equipments.AddRange(
                model.Equipments.Select(ConvertToEntity),
                0);

            return entity;
        }

        internal static DriverEntity UpdateEntity(DriverEntity entity, Driver model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The shared UpdateEntity can refresh an existing tracked entity as well as a new one;
            // it leaves the entity's Equipments untouched.
            entity.UniqueId = model.UniqueId;
            entity.Name = model.Name;
            // SubType is stored as InternalName, which ConvertToModel later passes to the factory
            // when Data is empty.
            entity.InternalName = model.SubType;
            entity.Id = model.Id;
            entity.PortName = model.PortName;
            entity.Order = model.Order;
            entity.DisplayName = model.DisplayName;
            // Data carries every property not excluded by SerializationOptions, including values
            // that are also copied into columns above.
            entity.Data = PropertyObjectSerializer.SerializeAsString(model, SerializationOptions);

            return entity;
        }

        internal static EquipmentEntity UpdateEntity(EquipmentEntity entity, Equipment model)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            entity.UniqueId = model.UniqueId;
            entity.Name = model.Name;
            entity.InternalName = model.SubType;
            entity.ParentId = model.ParentId;
            entity.Id = model.Id;
            // The address is formatted by DriverEquipmentHelper rather than copied directly from
            // the model.
            entity.IpAddress = DriverEquipmentHelper.GetIpAddressString(model);
            entity.Order = model.Order;
            entity.Data = PropertyObjectSerializer.SerializeAsString(model, SerializationOptions);

            return entity;
        }

        internal static EquipmentEntity ConvertToEntity(Equipment model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // The defaults are added only when the property exists, is a list, and holds no items.
            // A filled list or a missing property is left as it is. The frames are added to the
            // model itself, so the caller's object changes as well.
            if (model.GetProperty("CommOpt.Frames") is IListProperty framesProperty && framesProperty.Count == 0)
            {
                AddDefaultFrames(framesProperty);
            }

            var entity = UpdateEntity(new EquipmentEntity(), model);
            return entity;
        }

        /// <summary>
        /// Fills an empty frame list with the four default frames, each with its
        /// start address, range, read and write function codes and boundaries.
        /// </summary>
        /// <remarks>
        /// 线圈读取 (FC 01)
        /// HoldingRegister(客户读取) (FC 02)
        /// InputRegister(设备读取） (FC 04)
        /// RegisterRead(客户读取) FC 01, 02
        /// RegisterWrite(设备读取)FC 03,04,10
        /// </remarks>
        private static void AddDefaultFrames(IListProperty framesProperty)
        {
            // The indexed reads below assume the list was empty, so the four new items sit at
            // positions 0 to 3.
            framesProperty.Add(4);

            // 线圈
            var coil = (IPropertyCollection)(IStructProperty)framesProperty[0];
            // Each frame is reached through IStructProperty and filled by name. All four get Range
            // 65536, with start addresses "000001", "100001", "300001" and "400001".
            coil.SetValue("StartAddress", "000001");
            coil.SetValue("Range", 65536);
            coil.SetValue("ReadFunctionCode", "01");
            coil.SetValue("ReadBoundary", 2000);
            coil.SetValue("WriteFunctionCode", "0F");
            coil.SetValue("WriteBoundary", 800);
            
            // HoldingRegister(客户读取)
            var holding = (IPropertyCollection)(IStructProperty)framesProperty[1];
            holding.SetValue("StartAddress", "100001");
            holding.SetValue("Range", 65536);
            holding.SetValue("ReadFunctionCode", "02");
            holding.SetValue("ReadBoundary", 2000);
            // This frame and the next get an empty write code and a WriteBoundary of 0, unlike the
            // first and last frames.
            holding.SetValue("WriteFunctionCode", "");
            holding.SetValue("WriteBoundary", 0);

            // RegisterWrite(设备) 04
            var input = (IPropertyCollection)(IStructProperty)framesProperty[2];
            input.SetValue("StartAddress", "300001");
            input.SetValue("Range", 65536);
            input.SetValue("ReadFunctionCode", "04");
            input.SetValue("ReadBoundary", 125);
            input.SetValue("WriteFunctionCode", "");
            input.SetValue("WriteBoundary", 0);

            // RegisterRead(客户读取) 03
            var register = (IPropertyCollection)(IStructProperty)framesProperty[3];
            register.SetValue("StartAddress", "400001");
            register.SetValue("Range", 65536);
            register.SetValue("ReadFunctionCode", "03");
            register.SetValue("ReadBoundary", 125);
            register.SetValue("WriteFunctionCode", "10");
            register.SetValue("WriteBoundary", 100);
        }

        internal Driver ConvertToModel(DriverEntity entity)
        {
            // Empty Data means there is no serialized state, so a default object is built from the
            // stored sub type. Otherwise the stored properties are restored, and the column values
            // below then take precedence over them.
            var model = string.IsNullOrEmpty(entity.Data)
                            ? _propertyObjectFactory.CreatePropertyObject<Driver>(
                                ObjectType.Driver,
                                entity.InternalName,
                                null,
                                null)
                            : _propertyObjectSerializer.DeserializeFromString<Driver>(entity.Data, null);

            model.UniqueId = entity.UniqueId;
            model.Id = entity.Id;
            model.Name = entity.Name;
            model.PortName = entity.PortName;
            model.DisplayName = entity.DisplayName;
            model.Order = entity.Order;

            // A null or empty equipment list leaves the model's equipments unchanged. Otherwise
            // the equipments are sorted by Order first, so the stored Order decides their position
            // whatever order the entities arrive in.
            if (entity.Equipments?.Count > 0)
            {
                model.Children.EnsureCapacity(entity.Equipments.Count);
                model.Equipments.AddRange(
                    (from e in entity.Equipments orderby e.Order select e).Select(ConvertToModel),
                    0);
            }

            return model;
        }

        internal Equipment ConvertToModel(EquipmentEntity entity)
        {
            var model = string.IsNullOrEmpty(entity.Data)
                            ? _propertyObjectFactory.CreatePropertyObject<Equipment>(
                                ObjectType.Equipment,
                                entity.InternalName,
                                null,
                                null)
                            : _propertyObjectSerializer.DeserializeFromString<Equipment>(entity.Data, null);

            model.UniqueId = entity.UniqueId;
            model.Name = entity.Name;
            model.Order = entity.Order;
            model.ParentId = entity.ParentId;
            model.IpAddress = entity.IpAddress;
            model.Id = (int)entity.Id;
            model.DriverName = entity.DriverName;
            model.DriverName = entity.DriverName;
            return model;
        }

        internal DriverEquipmentBase ConvertToModel(DriverEquipmentView entity)
        {
            // The comparison is exact and case-sensitive; every other Type value, including null,
            // is built as an Equipment.
            if (entity.Type == "Driver")
            {
                Driver model = string.IsNullOrEmpty(entity.Data)
                                ? _propertyObjectFactory.CreatePropertyObject<Driver>(
                                    ObjectType.Driver,
                                    entity.InternalName,
                                    null,
                                    null)
                                : _propertyObjectSerializer.DeserializeFromString<Driver>(entity.Data, null);

                model.UniqueId = entity.UniqueId;
                model.Name = entity.Name;
                model.PortName = entity.PortName;
                model.Order = entity.Order;
                return model;
            }
            else
            {
                var model = string.IsNullOrEmpty(entity.Data)
                                ? _propertyObjectFactory.CreatePropertyObject<Equipment>(
                                    ObjectType.Equipment,
                                    entity.InternalName,
                                    null,
                                    null)
                                : _propertyObjectSerializer.DeserializeFromString<Equipment>(entity.Data, null);

                model.UniqueId = entity.UniqueId;
                model.Name = entity.Name;
                model.Order = entity.Order;
                // A row treated as equipment must carry a ParentId; a null ParentId stops the
                // conversion with InvalidOperationException.
                model.ParentId = entity.ParentId ?? throw new InvalidOperationException("ParentId missing for driver.");
                model.IpAddress = entity.IpAddress;
                return model;
            }
        }

        private readonly IPropertyObjectFactory _propertyObjectFactory;

        private readonly IPropertyObjectSerializer _propertyObjectSerializer;

        /// <summary>
        /// Both dependencies are required up front, so a missing one fails at construction rather
        /// than at the first ConvertToModel call.
        /// </summary>
        public DriverModelFactory(
            IPropertyObjectFactory propertyObjectFactory,
            IPropertyObjectSerializer propertyObjectSerializer)
        {
            this._propertyObjectFactory =
                propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
            this._propertyObjectSerializer = propertyObjectSerializer
                                             ?? throw new ArgumentNullException(nameof(propertyObjectSerializer));
        }
    }
}
