/*
 * Maps alarm groups and alarms between their domain models and the stored entities. The static
 * methods go from model to entity: ConvertToEntity creates a fresh entity and hands the field
 * copying to UpdateEntity, which can also refresh an entity that already exists. The instance
 * methods go from entity to model and need the injected property object factory, because each
 * model is created through it with its object type rather than constructed directly. Converting a
 * group in either direction also converts that group's alarms with the matching single-alarm
 * method.
 */
using System;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.AlarmManagement
{
    internal class AlarmObjectFactory
    {
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        public AlarmObjectFactory(IPropertyObjectFactory propertyObjectFactory)
        {
            // Only the ConvertToModel methods use this factory, since the static methods cannot
            // reach an instance field.
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
        }

        public static AlarmGroupEntity ConvertToEntity(AlarmGroup model)
        {
            // The scalar fields are copied first, then the empty Alarms list is filled. Capacity
            // is reserved from the model's Children count, while the items appended come from
            // model.Alarms.
            var entity = UpdateEntity(new AlarmGroupEntity(), model);
            entity.Alarms.EnsureCapacity(model.Children.Count);
            entity.Alarms.AddRange(model.Alarms.Select(ConvertToEntity));

            return entity;
        }

        /// <summary>
        /// Overwrites every scalar field of the given entity with the model's values and returns
        /// that same instance. The Alarms list is left as it is, so an existing entity keeps its
        /// current alarms. A null entity or model throws ArgumentNullException before anything is
        /// written.
        /// </summary>
        public static AlarmGroupEntity UpdateEntity(AlarmGroupEntity entity, AlarmGroup model)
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
            entity.Id = model.Id;
            entity.Name = model.Name;
            entity.ACKLabel = model.ACKLabel;
            entity.UNACKLabel = model.UNACKLabel;
            entity.ActiveLabel = model.ActiveLabel;
            entity.Parameter = model.Parameter;
            entity.CumulativeActiveCount = model.CumulativeActiveCount;
            entity.CurrentActiveCount = model.CurrentActiveCount;
            entity.CurrentAckCount = model.CurrentACKCount;
            entity.CurrentUnAckCount = model.CurrentUNACKCount;
            entity.CurrentLogCount = model.CurrentLogCount;
            entity.CurrentRtnCount = model.CurrentRTNCount;
            entity.HiHiLabel = model.HiHiLabel;
            entity.HiLabel = model.HiLabel;
            entity.LoLabel = model.LoLabel;
            entity.LoLoLabel = model.LoLoLabel;
            entity.Enable = model.Enable;
            entity.RTNLabel = model.RTNLabel;
            entity.Order = model.Order;
            entity.AlarmBehavior = model.AlarmBehavior;
            return entity;
        }

        public static AlarmEntity ConvertToEntity(AlarmObject model)
        {
            return UpdateEntity(new AlarmEntity(), model);
        }

        /// <summary>
        /// Follows the same contract as the group overload: both arguments must be non-null, the
        /// fields are copied onto the passed entity, and that instance is returned.
        /// </summary>
        public static AlarmEntity UpdateEntity(AlarmEntity entity, AlarmObject model)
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
            entity.Id = model.Id;
            entity.Name = model.Name;
            // Only the binding text is stored, and a model without a variable yields null instead
            // of throwing.
            entity.VariableName = model.VariableName?.BindingText;
            entity.AlarmType = model.AlarmType;
            entity.Message = model.Message;
            entity.Parameter = model.Parameter;
            entity.Severity = model.Severity;
            entity.IsOnTrigger = model.IsOnTrigger;
            entity.Value = model.Value;
            entity.AlarmGroupId = model.AlarmGroupId;
            entity.AlarmRecordType = model.AlarmRecordType;
            entity.AlarmGroupName = model.AlarmGroupName;
            entity.Order = model.Order;
            entity.Deadband = model.Deadband;

            return entity;
        }

        /// <summary>
        /// Builds a new AlarmGroup through the property object factory, copies the stored fields,
        /// then converts the alarms. A null entity throws.
        /// </summary>
        public AlarmGroup ConvertToModel(AlarmGroupEntity entity)
        {
            if (entity is null)
            {
                throw Exceptions.ArgumentNull(nameof(entity));
            }

            var model = _propertyObjectFactory.CreatePropertyObject<AlarmGroup>(ObjectType.AlarmGroup);
            model.Id = entity.Id;
            model.UniqueId = entity.UniqueId;
            model.Name = entity.Name;
            model.Parameter = entity.Parameter;
            model.ACKLabel = entity.ACKLabel;
            model.UNACKLabel = entity.UNACKLabel;
            model.CurrentACKCount = entity.CurrentAckCount;
            model.CurrentUNACKCount = entity.CurrentUnAckCount;
            model.CurrentActiveCount = entity.CurrentActiveCount;
            model.CumulativeActiveCount = entity.CumulativeActiveCount;
            model.CurrentLogCount = entity.CurrentLogCount;
            model.CurrentRTNCount = entity.CurrentRtnCount;
            model.Enable = entity.Enable;
            model.RTNLabel = entity.RTNLabel;
            model.ActiveLabel = entity.ActiveLabel;
            model.HiHiLabel = entity.HiHiLabel;
            model.HiLabel = entity.HiLabel;
            model.LoLabel = entity.LoLabel;
            model.LoLoLabel = entity.LoLoLabel;
            model.Order = entity.Order;
            model.AlarmBehavior = entity.AlarmBehavior;
            // A null or empty Alarms list skips this block and leaves the model's children as the
            // factory created them.
            if (entity.Alarms?.Count > 0)
            {
                model.Children.EnsureCapacity(entity.Alarms.Count);
                // The alarms are sorted by ascending Order before conversion, so stored orders 3,
                // 1, 2 appear in the model as 1, 2, 3. Each alarm is converted by the instance
                // overload below.
                model.Alarms.AddRange(entity.Alarms.OrderBy(e => e.Order).Select(ConvertToModel));
            }

            return model;
        }

        /// <summary>
        /// Creates the alarm model through the factory using the name of the record type, then
        /// copies the stored fields onto it. A null entity throws.
        /// </summary>
        public AlarmObject ConvertToModel(AlarmEntity entity)
        {
            if (entity is null)
            {
                throw Exceptions.ArgumentNull(nameof(entity));
            }

            // Intend to ignore the ObjectName from configuration store. Override it by ALarmRecordType.
            var model = _propertyObjectFactory.CreatePropertyObject<AlarmObject>(ObjectType.Alarm, entity.AlarmRecordType.ToString());
            model.AlarmRecordType = entity.AlarmRecordType;
            model.Id = entity.Id;
            model.UniqueId = entity.UniqueId;
            model.AlarmType = entity.AlarmType;
            model.AlarmRecordType = entity.AlarmRecordType;
            model.IsOnTrigger = entity.IsOnTrigger;
            model.Message = entity.Message;
            model.MessageString = entity.MessageString;
            model.Parameter = entity.Parameter;
            model.Severity = entity.Severity;
            model.Value = entity.Value;
            model.Deadband = entity.Deadband;
            model.AlarmGroupId = entity.AlarmGroupId;
            model.AlarmGroupName = entity.AlarmGroupName;
            model.Order = entity.Order;
            return model;
        }
    }
}
