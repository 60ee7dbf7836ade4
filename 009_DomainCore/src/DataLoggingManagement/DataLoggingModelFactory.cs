/*
 * Converts logging groups and their records between database entities and property-object models,
 * in both directions. Entity-to-model conversion is an instance operation because models come from
 * the injected property object factory. Model-to-entity conversion is static and builds new
 * entities or overwrites existing ones. Group export settings are flat columns on the entity but
 * dotted property paths such as ExportData.FileName on the model, written with SetValue and read
 * back with GetValueOrDefault. A group converts its records through the matching record overload,
 * so group and record mappings should change together.
 */
using System.Linq;
using System;

using Bellero.Shared;
using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.DataLoggingManagement
{
	internal class DataLoggingModelFactory
	{
		private readonly IPropertyObjectFactory _propertyObjectFactory;

		public DataLoggingModelFactory(IPropertyObjectFactory propertyObjectFactory)
		{
			_propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
		}

		/// <summary>
		/// Builds a group model from an entity, copying scalar columns directly and export settings
		/// into property paths; a null entity throws before the factory is called.
		/// </summary>
		public LoggingGroup ConvertToModel(LoggingGroupEntity entity)
		{
			if (entity == null)
			{
				throw Exceptions.ArgumentNull(nameof(entity));
			}

			var model = _propertyObjectFactory.CreatePropertyObject<LoggingGroup>(ObjectType.LoggingGroup);
			model.Id = entity.Id;
			model.UniqueId = entity.UniqueId;
			model.Name = entity.Name;
			model.MaxRecord = entity.MaxRecord;
			model.ConditionType = entity.ConditionType;
			model.Condition = entity.Condition;
			model.Frequency = entity.Frequency;
			model.Units = entity.Units;
			model.Interlock = entity.Interlock;
			model.Order = entity.Order;

			// export data
			model.SetValue("ExportData.Enabled", entity.ExportDataEnabled);
			model.SetValue("ExportData.WriteDataTo", entity.WriteDataTo);
			model.SetValue("ExportData.AppendDateTime", entity.AppendDateTime);
			model.SetValue("ExportData.DetectModification", entity.DetectModification);
			model.SetValue("ExportData.FolderName", entity.FolderName);
			model.SetValue("ExportData.FileName", entity.FileName);
			// status
			model.SetValue("ExportStatus.Enabled", entity.ExportStatusEnabled);
			model.SetValue("ExportStatus.SaveStatus", entity.SaveStatus);
			model.SetValue("ExportStatus.ErrorStatus", entity.ErrorStatus);

			// The null-conditional comparison is false for a null list and for an empty one, so in
			// both cases the model keeps the record list the factory created.
			if (entity.LoggingRecords?.Count > 0)
			{
				model.Children.EnsureCapacity(entity.LoggingRecords.Count);
				// Records are added sorted by ascending Order, so entity orders 3, 1, 2 arrive as
				// 1, 2, 3; OrderBy is stable, so records with equal Order keep their entity
				// sequence.
				model.LoggingRecords.AddRange(entity.LoggingRecords.OrderBy(e => e.Order).Select(ConvertToModel));
			}

			return model;
		}

		internal LoggingRecord ConvertToModel(LoggingRecordEntity entity)
		{
			if (entity == null)
			{
				throw Exceptions.ArgumentNull(nameof(entity));
			}

			var model = _propertyObjectFactory.CreatePropertyObject<LoggingRecord>(ObjectType.LoggingRecord);
			model.Id = entity.Id;
			model.UniqueId = entity.UniqueId;
			model.LoggingGroupId = entity.LoggingGroupId;
			model.LoggingGroupName = entity.LoggingGroupName;
			model.Source = entity.Source;
			model.DeviceAddress = entity.DeviceAddress;
			model.Comments = entity.Comments;
			model.Order = entity.Order;

			return model;
		}

		/// <summary>
		/// Creates a fresh record entity; setting Name also sets VariableName, because the entity's
		/// Name property forwards to it.
		/// </summary>
		internal static LoggingRecordEntity ConvertToEntity(LoggingRecord model)
		{
			if (model is null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			return new LoggingRecordEntity
			{
				Id = model.Id,
				UniqueId = model.UniqueId,
				LoggingGroupId = model.LoggingGroupId,
				LoggingGroupName = model.LoggingGroupName,
				Name = model.Name,
				Order = model.Order
			};
		}

		/// <summary>
		/// UpdateEntity runs first and throws on a null model, so Children is read only for a
		/// non-null model; record entities are then appended in the model's LoggingRecords order.
		/// </summary>
		internal static LoggingGroupEntity ConvertToEntity(LoggingGroup model)
		{
			var entity = UpdateEntity(new LoggingGroupEntity(), model);
			entity.LoggingRecords.EnsureCapacity(model.Children.Count);
			entity.LoggingRecords.AddRange(model.LoggingRecords.Select(ConvertToEntity));
			return entity;
		}

		/// <summary>
		/// Overwrites the entity's scalar columns from the model and returns the same instance.
		/// Export settings missing from the model fall back to fixed defaults: false for flags, 1
		/// for WriteDataTo, empty strings for folder and file names, and 0 for both statuses.
		/// </summary>
		internal static LoggingGroupEntity UpdateEntity(LoggingGroupEntity entity, LoggingGroup model)
		{
			if (entity == null)
			{
				throw Exceptions.ArgumentNull(nameof(entity));
			}

			if (model == null)
			{
				throw Exceptions.ArgumentNull(nameof(model));
			}

			entity.Id = model.Id;
			entity.UniqueId = model.UniqueId;
			entity.Order = model.Order;
			entity.Name = model.Name;
			entity.MaxRecord = model.MaxRecord;
			entity.ConditionType = model.ConditionType;
			entity.Condition = model.Condition;
			entity.Frequency = model.Frequency;
			entity.Units = model.Units;
			entity.Interlock = model.Interlock;
			entity.ExportDataEnabled = model.GetValueOrDefault("ExportData.Enabled", false);
			entity.WriteDataTo = model.GetValueOrDefault("ExportData.WriteDataTo", 1);
			entity.AppendDateTime = model.GetValueOrDefault("ExportData.AppendDateTime", false);
			entity.DetectModification = model.GetValueOrDefault("ExportData.DetectModification", false);
			entity.FolderName = model.GetValueOrDefault("ExportData.FolderName", "");
			entity.FileName = model.GetValueOrDefault("ExportData.FileName", "");
			entity.ExportStatusEnabled = model.GetValueOrDefault("ExportStatus.Enabled", false);
			entity.SaveStatus = model.GetValueOrDefault("ExportStatus.SaveStatus", 0);
			entity.ErrorStatus = model.GetValueOrDefault("ExportStatus.ErrorStatus", 0);

			return entity;
		}

		internal static LoggingRecordEntity UpdateEntity(LoggingRecordEntity entity, LoggingRecord model)
		{
			if (entity == null)
			{
				throw Exceptions.ArgumentNull(nameof(entity));
			}

			if (model == null)
			{
				throw Exceptions.ArgumentNull(nameof(model));
			}

			entity.Id = model.Id;
			entity.UniqueId = model.UniqueId;
			entity.LoggingGroupId = model.LoggingGroupId;
			entity.LoggingGroupName = model.LoggingGroupName;
			entity.Name = model.Name;
			entity.Order = model.Order;

			return entity;
		}
	}
}
