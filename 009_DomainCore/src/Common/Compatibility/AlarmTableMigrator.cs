/*
 * Reads legacy alarm definitions from a source database and turns each one into an AlarmEntity
 * paired with its legacy id for the database-to-database migrator base. The query unions level
 * alarms and boolean alarms into one row shape, with Record_Type 2 or 1 telling them apart and
 * unused columns filled with 0. Group and variable ids are resolved through the migration context
 * cache; when a lookup misses, the group id becomes Guid.Empty and the variable name falls back to
 * the row's Variable text. Every alarm gets a variable binding, and its message is either copied
 * as plain text or replaced by a language binding.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility;

internal class AlarmTableMigrator : DbToDbMigratorBase<AlarmEntity>
{
        /// <summary>
        /// Assigned to each entity's Order and then incremented, so rows are numbered 0, 1, 2 in
        /// reader order; it is never reset, so a reused instance keeps counting.
        /// </summary>
        private int _order;

        /// <inheritdoc />
        public AlarmTableMigrator(
            string destinationDbPath,
            string sourceDbPath,
            MigrationContext migrationContext) : base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        /// <inheritdoc />
        protected override string GetSelectQuery() =>
            @"select ad.alarm_id as Alarm_Id, ad.group_id as Group_Id, at.type_name as Alarm_Type, 2 as Record_Type,
                    ad.variable as Variable, ad.variable_id as Variable_Id,
                    la.level as Value, la.deadband as Dead_Band, 0 as Condition,
                    ad.severity as Severity, ad.parameter as Parameter, ad.msg as Message, ad.msg_index as Message_Index
                    from alarm_definition ad
                    inner join level_alarm la
                    on la.alarm_id = ad.alarm_id
                    inner join alarm_type at
                    on ad.type_id = at.type_id
					UNION
					select ad.alarm_id as Alarm_Id, ad.group_id as Group_Id, at.type_name as Alarm_Type, 1 as Record_Type,
                    ad.variable as Variable, ad.variable_id as Variable_Id,
                    0 as Value, 0 as Dead_Band, ba.condition as Condition,
                    ad.severity as Severity, ad.parameter as Parameter, ad.msg as Message, ad.msg_index as Message_Index
                    from alarm_definition ad
                    inner join bool_alarm ba
                    on ba.alarm_id = ad.alarm_id
                    inner join alarm_type at
                    on ad.type_id = at.type_id";

        /// <inheritdoc />
        protected override async IAsyncEnumerable<(AlarmEntity, LegacyId)> ConvertToEntitiesAsync(
            DbContextBase dbContext,
            DbDataReader record)
        {
                // Gives the async iterator an await, since all the work below runs synchronously.
                await Task.CompletedTask.ConfigureAwait(false);
                // Columns go through ToString before Convert, so a NULL column arrives as an empty
                // string, which Convert.ToInt64 rejects with a FormatException.
                var legacyId = Convert.ToInt64(record["Alarm_Id"].ToString(), CultureInfo.InvariantCulture);
                var groupId = Convert.ToInt64(record["Group_Id"].ToString(), CultureInfo.InvariantCulture);
                // The new entity gets a fresh unique id, while the legacy alarm_id is kept in Id
                // and also returned as the LegacyId below.
                var newUniqueId = GetUniqueId();
                // Record_Type comes from the query's literals: 2 for level rows and 1 for bool
                // rows. Level rows carry Condition 0, so IsOnTrigger is false for them, and bool
                // rows carry Value 0 and Dead_Band 0.
                var alarmEntity = new AlarmEntity
                                  {
                                          UniqueId = newUniqueId,
                                          Id = legacyId,
                                          Order = _order++,
                                          AlarmGroupId = GetAlarmGroupUniqueId(groupId),
                                          AlarmType = GetAlarmType(record["Alarm_Type"].ToString()),
                                          AlarmRecordType = (AlarmRecordType)Convert.ToInt32(record["Record_Type"].ToString(), CultureInfo.InvariantCulture),
                                          IsOnTrigger = Convert.ToBoolean(record["Condition"], CultureInfo.InvariantCulture),
                                          Value = record["Value"].ConvertToString(),
                                          Deadband = Convert.ToInt32(record["Dead_Band"].ToString(), CultureInfo.InvariantCulture),
                                          Parameter = Convert.ToInt32(record["Parameter"].ToString(), CultureInfo.InvariantCulture),
                                          Severity = Convert.ToInt32(record["Severity"].ToString(), CultureInfo.InvariantCulture)
                                  };

                var variableId = Convert.ToInt64(record["Variable_Id"].ToString(), CultureInfo.InvariantCulture);

                // A variable already migrated and found in the cache supplies its FullName;
                // otherwise the name stored in the alarm row is used as-is.
                var variableName = MigrationContext.Cache.GetItemById(ObjectType.BasicDataVariable, new LegacyId(variableId))?.FullName ??
                                   record["Variable"].ToString();

                // Must run before the message handling below, because it sets Name, VariableName
                // and AlarmGroupName, which CreateResultItem later joins into the migrated item's
                // name.
                CreateVariableBinding(alarmEntity, variableId, variableName, groupId);

                //if msg_index is null or empty, use msg as language text
                var msgIndex = record["Message_Index"].ToString();
                // A whitespace-only index is not empty, so it still goes down the language-binding
                // path.
                if (string.IsNullOrEmpty(msgIndex))
                {
                        alarmEntity.Message = record["Message"].ToString();
                }
                else
                {
                        CreateLanguageBinding(alarmEntity, groupId, msgIndex, variableName);
                }

                // Exactly one entity is yielded per source row.
                yield return (alarmEntity, new LegacyId(legacyId));
        }

        /// <summary>
        /// Gets the type of the alarm.
        /// </summary>
        /// <param name="alarmType">Type of the alarm.</param>
        /// <returns>AlarmType.</returns>
        private static AlarmType GetAlarmType(string alarmType)
        {
                // Any type name that does not parse to an AlarmType member falls back to Bit.
                if (!alarmType.TryParseToEnum(out AlarmType value))
                {
                        return AlarmType.Bit;
                }

                return value;
        }

        /// <inheritdoc />
        protected override DbContextBase GetDbContext(bool isOldDb = false) =>
            new AlarmDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            {
                    StoreInfo = MigrationContext?.StoreInfo
            };

        /// <inheritdoc />
        protected override ObjectType GetObjectType() => ObjectType.AlarmEntity;

        /// <inheritdoc />
        protected override MigratedItem CreateResultItem(AlarmEntity entity) =>
            new(entity.UniqueId, entity.AlarmGroupName + "." + entity.Name, entity.AlarmRecordType.ToString(),
                new Guid?[]
                {
                        entity.AlarmGroupId
                });

        /// <summary>
        /// Returns Guid.Empty when the legacy group is not in the cache, and that value then also
        /// becomes the bindings' ParentIds.
        /// </summary>
        private Guid GetAlarmGroupUniqueId(long groupId) =>
            MigrationContext.Cache.GetItemById(ObjectType.AlarmGroup, new LegacyId(groupId))?.UniqueId ?? Guid.Empty;

        private void CreateVariableBinding(
            AlarmEntity alarmEntity,
            long legacyVariableId,
            string variableName,
            long alarmGroupId)
        {
                // When the group is not cached, the name is null and the interpolation below
                // yields a leading dot, for example ".Tank1.Level.Bit".
                var alarmGroupFullName = MigrationContext.Cache.GetItemById(ObjectType.AlarmGroup, new LegacyId(alarmGroupId))
                                                         ?.FullName;

                // For group "G1", variable "Tank1.Level" and type Bit, this gives
                // "G1.Tank1.Level.Bit", which matches the entity Name set below once the group
                // prefix is added.
                var fullName = $"{alarmGroupFullName}.{variableName}.{alarmEntity.AlarmType}";
                // PropertyFullName names the entity's VariableName property, so the binding
                // targets that property, with the variable name as its text.
                var binding = new BindingEntity
                              {
                                      Id = Guid.NewGuid(),
                                      ParentIds = alarmEntity.AlarmGroupId.ToString(),
                                      ObjectType = ObjectType.AlarmEntity,
                                      SubType = alarmEntity.AlarmRecordType.ToString(),
                                      BindingText = variableName,
                                      BindingMode = BindingMode.TwoWay,
                                      BindingType = BindingType.Variable,
                                      ObjectFullName = fullName,
                                      ObjectId = alarmEntity.UniqueId,
                                      PropertyFullName = nameof(alarmEntity.VariableName)
                              };

                alarmEntity.VariableName = variableName;
                alarmEntity.Name = $"{variableName}.{alarmEntity.AlarmType}";
                alarmEntity.AlarmGroupName = alarmGroupFullName;
                // The binding is handed to the context keyed by the legacy variable id under
                // BasicDataVariable, together with the name it was resolved to.
                MigrationContext.AddBinding(binding, ObjectType.BasicDataVariable, new LegacyId(legacyVariableId), variableName);
        }

        private void CreateLanguageBinding(AlarmEntity alarmEntity, long alarmGroupId, string msgIndex, string variableName)
        {
                // The parse result is not checked. BindingText below keeps the raw msgIndex string
                // whatever languageId ends up holding.
                msgIndex.TryParseToInt64(out var languageId);

                var alarmGroupFullName = MigrationContext.Cache.GetItemById(ObjectType.AlarmGroup, new LegacyId(alarmGroupId))
                                                         ?.FullName;

                var fullName = $"{alarmGroupFullName}.{variableName}.{alarmEntity.AlarmType}";
                var binding = new BindingEntity
                              {
                                      Id = Guid.NewGuid(),
                                      ParentIds = alarmEntity.AlarmGroupId.ToString(),
                                      ObjectType = ObjectType.AlarmEntity,
                                      SubType = alarmEntity.AlarmRecordType.ToString(),
                                      BindingText = msgIndex,
                                      BindingMode = BindingMode.TwoWay,
                                      BindingType = BindingType.Language,
                                      ObjectFullName = fullName,
                                      ObjectId = alarmEntity.UniqueId,
                                      PropertyFullName = nameof(alarmEntity.Message)
                              };

                // The language binding targets the entity's Message property, which is why Message
                // is not set on this path.
                MigrationContext.AddBinding(binding, ObjectType.Language, new LegacyId(languageId), msgIndex);
        }
}
