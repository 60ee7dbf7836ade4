using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Internals;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Produces AlarmGroupEntity objects; GetObjectType reports AlarmGroup for the same objects.
    /// </summary>
    internal class AlarmGroupTableMigrator : DbToDbMigratorBase<AlarmGroupEntity>
    {
        private static readonly Version Version3_3_120 = new Version("3.3.120.0");
        /// <summary>
        /// UNACKLabel text used when the source query returns no unacknowledged label column.
        /// </summary>
        private const string UnAckDefault = "UnAck";
        /// <summary>
        /// Starts at 1 and grows by one per converted row, so the third row read gets Order 3;
        /// since it lives on the instance, reusing the instance continues the numbering.
        /// </summary>
        private int _order = 1;

        public AlarmGroupTableMigrator(string destinationDbPath, string sourceDbPath, MigrationContext migrationContext) :
            base(destinationDbPath, sourceDbPath, migrationContext)
        {
        }

        protected override DbContextBase GetDbContext(bool isOldDb = false)
        {
            // isOldDb selects the source path for reading and the destination path otherwise;
            // StoreInfo is left null when there is no migration context.
            return new AlarmDbContext(isOldDb ? SourceDbPath : DestinationDbPath)
            {
                StoreInfo = MigrationContext?.StoreInfo
            };
        }

        /// <summary>
        /// Gets whether the source database comes from the mandatory acknowledgement hotfix version
        /// </summary>
        private bool IsMandatoryAckHotfixVersion => MigrationContext.ProjectVersion.Equals(Version3_3_120);

        protected override string GetSelectQuery()
        {
            // Both queries return one row per group with the same aliases, except that the hotfix
            // query adds AlarmBehavior, UnACKLabel and UnAckLabelIndex, which
            // ConvertToEntitiesAsync reads only under the same version check.
            if (!IsMandatoryAckHotfixVersion)
            {
                return SelectQueryWithoutMandatoryAckHotfix();
            }

            return SelectQueryWithMandatoryAckHotfix();
        }

        private static string SelectQueryWithoutMandatoryAckHotfix()
        {
            // Pivots state_label rows with state_id 1 to 3 into Active, Ack and Return columns,
            // and type_label rows with type_id 1 to 4 into HiHi, Hi, Lo and LoLo columns, each
            // paired with its index. Because the state_id 1 and type_id 1 subqueries are the base
            // of each pivot and are inner joined, a group lacking either row is left out. group by
            // ag.group_id reduces the result to one row per group.
            return @"select ag.group_id as Group_Id, ag.group_name as GroupName, ag.parameter as Parameter,
                        sl.Active as ActiveLabel, sl.Ack as ACKLabel, sl.Return as RTNLabel, sl.ActiveIndex as ActiveLabelIndex,
                        sl.AckIndex as AckLabelIndex, sl.ReturnIndex as ReturnLabelIndex, tl.HiHi as HiHiLabel, tl.Hi as HiLabel, 
                        tl.Lo as LoLabel, tl.LoLo as LoLoLabel, tl.HiHiIndex as HiHiLabelIndex, tl.HiIndex as HiLabelIndex, 
                        tl.LoIndex as LoLabelIndex, tl.LoLoIndex as LoLoLabelIndex
                        from alarm_group ag
                        inner join (select
                          a.group_id,
                          a.state_label as 'Active',
                          b.state_label as 'Ack',
                          c.state_label as 'Return',
                          a.state_label_index as 'ActiveIndex',
                          b.state_label_index as 'AckIndex',
                          c.state_label_index as 'ReturnIndex'
                        from
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 1
                           ) as a
                        left join
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 2
                           ) as b   
                        on a.group_id = b.group_id
                        left join
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 3
                           ) as c
                         on b.group_id = c.group_id) sl
                         on ag.group_id = sl.group_id
                         inner join ( select
                          a.group_id,
                          a.type_label as 'HiHi',
                          b.type_label as 'Hi',
                          c.type_label as 'Lo',
                          d.type_label as 'LoLo',
                          a.type_label_index as 'HiHiIndex',
                          b.type_label_index as 'HiIndex',
                          c.type_label_index as 'LoIndex',
                          d.type_label_index as 'LoLoIndex'
                        from
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 1
                           ) as a
                        left join
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 2
                           ) as b   
                        on a.group_id = b.group_id
                        left join
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 3
                           ) as c
                         on b.group_id = c.group_id
                         left join
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 4
                           ) as d
                         on c.group_id = d.group_id) tl                         
                        on tl.group_id = sl.group_id
                        group by ag.group_id;";
        }

        private static string SelectQueryWithMandatoryAckHotfix()
        {
            // Same pivot as the older query, plus a fourth state (state_id 4) pivoted into UnAck
            // and UnAckIndex, and the group's group_alarm_behavior column read as AlarmBehavior.
            return @"select ag.group_id as Group_Id, ag.group_name as GroupName, ag.parameter as Parameter, ag.group_alarm_behavior as AlarmBehavior,
                        sl.Active as ActiveLabel, sl.Ack as ACKLabel, sl.UnAck as UnACKLabel, sl.Return as RTNLabel, sl.ActiveIndex as ActiveLabelIndex,
                        sl.AckIndex as AckLabelIndex,sl.UnAckIndex as UnAckLabelIndex, sl.ReturnIndex as ReturnLabelIndex, tl.HiHi as HiHiLabel, tl.Hi as HiLabel, 
                        tl.Lo as LoLabel, tl.LoLo as LoLoLabel, tl.HiHiIndex as HiHiLabelIndex, tl.HiIndex as HiLabelIndex, 
                        tl.LoIndex as LoLabelIndex, tl.LoLoIndex as LoLoLabelIndex
                        from alarm_group ag
                        inner join (select
                          a.group_id,
                          a.state_label as 'Active',
                          b.state_label as 'Ack',
                          c.state_label as 'Return',
                          d.state_label as 'UnAck',
                          a.state_label_index as 'ActiveIndex',
                          b.state_label_index as 'AckIndex',
                          c.state_label_index as 'ReturnIndex',
                          d.state_label_index as 'UnAckIndex'
                        from
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 1
                           ) as a
                        left join
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 2
                           ) as b   
                        on a.group_id = b.group_id
                        left join
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 3
                           ) as c
                         on b.group_id = c.group_id
                        left join
                          (select group_id, state_label, state_label_index
                           from state_label
                           where state_id = 4
                           ) as d
                         on c.group_id = d.group_id) sl
                         on ag.group_id = sl.group_id
                         inner join ( select
                          a.group_id,
                          a.type_label as 'HiHi',
                          b.type_label as 'Hi',
                          c.type_label as 'Lo',
                          d.type_label as 'LoLo',
                          a.type_label_index as 'HiHiIndex',
                          b.type_label_index as 'HiIndex',
                          c.type_label_index as 'LoIndex',
                          d.type_label_index as 'LoLoIndex'
                        from
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 1
                           ) as a
                        left join
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 2
                           ) as b   
                        on a.group_id = b.group_id
                        left join
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 3
                           ) as c
                         on b.group_id = c.group_id
                         left join
                          (select group_id, type_label, type_label_index
                           from type_label
                           where type_id = 4
                           ) as d
                         on c.group_id = d.group_id) tl                         
                        on tl.group_id = sl.group_id
                        group by ag.group_id;";
        }

        /// <summary>
        /// Yields exactly one pair per record, with the source group_id serving both as the entity
        /// Id and as the LegacyId returned beside it.
        /// </summary>
        protected override async IAsyncEnumerable<(AlarmGroupEntity, LegacyId)> ConvertToEntitiesAsync(
            DbContextBase dbContext,
            DbDataReader record)
        {
            // Nothing here awaits real work; awaiting an already completed task keeps the body a
            // valid async iterator without changing behavior.
            await Task.CompletedTask.ConfigureAwait(false);
            // The invariant culture keeps the conversion independent of the machine's locale.
            var groupId = Convert.ToInt64(record["Group_Id"], CultureInfo.InvariantCulture);
            var uniqueId = GetUniqueId(null);
            // ToString on a DBNull label column gives an empty string, so a label missing from the
            // left joins becomes empty text; Parameter falls back to 0 when it cannot be converted
            // to int.
            var entity = new AlarmGroupEntity()
            {
                UniqueId = uniqueId,
                Id = groupId,
                Name = record["GroupName"].ToString(),
                Order = _order++,
                ActiveLabel = record["ActiveLabel"].ToString(),
                ACKLabel = record["ACKLabel"].ToString(),
                RTNLabel = record["RTNLabel"].ToString(),
                HiHiLabel = record["HiHiLabel"].ToString(),
                HiLabel = record["HiLabel"].ToString(),
                LoLabel = record["LoLabel"].ToString(),
                LoLoLabel = record["LoLoLabel"].ToString(),
                UNACKLabel = UnAckDefault,
                Parameter = PrimitiveValueConverter.TryConvertToNumber<int>(record["Parameter"]) ?? default
            };
            // Only the hotfix query returns UnACKLabel and AlarmBehavior, so other sources keep
            // the UnAck default and the entity's default AlarmBehavior instead of reading columns
            // that are not there.
            if (IsMandatoryAckHotfixVersion)
            {
                entity.UNACKLabel = record["UnACKLabel"].ToString();
                entity.AlarmBehavior = PrimitiveValueConverter.TryConvertToNumber<int>(record["AlarmBehavior"]) ?? default;
            }
            // All eight label properties are passed by nameof so they match the switch in
            // CreateLanguageBindingForLabel, which skips UNACKLabel for sources without the
            // hotfix.
            new[]
                {
                    nameof(AlarmGroupEntity.HiHiLabel),
                    nameof(AlarmGroupEntity.HiLabel),
                    nameof(AlarmGroupEntity.LoLabel),
                    nameof(AlarmGroupEntity.LoLoLabel),
                    nameof(AlarmGroupEntity.ActiveLabel),
                    nameof(AlarmGroupEntity.ACKLabel),
                    nameof(AlarmGroupEntity.UNACKLabel),
                    nameof(AlarmGroupEntity.RTNLabel)
                }
                .ForEach(almLabel =>
                {
                    CreateLanguageBindingForLabel(record, entity, almLabel);
                });

            // By the time the entity is yielded, every binding for its labels has already been
            // registered with MigrationContext.
            yield return (entity, new LegacyId(groupId));
        }

        private void CreateLanguageBindingForLabel(DbDataReader record, AlarmGroupEntity entity, string propertyName)
        {
            // Maps each label property to the alias of its index column in the select query, so
            // these strings must stay in step with both queries; unknown names, and UNACKLabel
            // outside the hotfix version, map to null.
            var indexName = propertyName switch
            {
                nameof(AlarmGroupEntity.HiHiLabel) => "HiHiLabelIndex",
                nameof(AlarmGroupEntity.HiLabel) => "HiLabelIndex",
                nameof(AlarmGroupEntity.LoLabel) => "LoLabelIndex",
                nameof(AlarmGroupEntity.LoLoLabel) => "LoLoLabelIndex",
                nameof(AlarmGroupEntity.ActiveLabel) => "ActiveLabelIndex",
                nameof(AlarmGroupEntity.ACKLabel) => "AckLabelIndex",
                nameof(AlarmGroupEntity.UNACKLabel) => IsMandatoryAckHotfixVersion ? "UnAckLabelIndex" : null,
                nameof(AlarmGroupEntity.RTNLabel) => "ReturnLabelIndex",
                _ => null
            };
            // Without an index column there is nothing to bind to, so the label keeps only its
            // plain text.
            if (indexName == null)
            {
                return;
            }

            var langMsgKey = PrimitiveValueConverter.ConvertToString(record[indexName]);
            // A label whose text index is null or empty gets no binding.
            if (string.IsNullOrEmpty(langMsgKey))
            {
                return;
            }

            CreateLanguageBinding(entity, langMsgKey, propertyName);
        }

        /// <summary>
        /// Builds a one-way language binding from one alarm group label property to the language
        /// text whose legacy id is msgIndex, then registers it with the migration context.
        /// </summary>
        private void CreateLanguageBinding(AlarmGroupEntity groupEntity, string msgIndex, string propertyName)
        {
            // msgKey holds the parsed id for AddBinding; the cache lookup below converts msgIndex
            // on its own.
            msgIndex.TryParseToInt64(out var msgKey);
            var allLanguages = MigrationContext.Cache.GetAllItems(ObjectType.Language);
            // A DefaultLanguageTableId of -1 or lower means no default language, so no translated
            // text is picked and the binding text stays msgIndex.
            var defaultLanguageId = MigrationContext.DefaultLanguageTableId <= -1L
                ? default(int?)
                : PrimitiveValueConverter.TryConvertToNumber<int>(MigrationContext.DefaultLanguageTableId);
            // Finds the migrated language text by its source id, so an index of "42" looks up the
            // text migrated with legacy id 42.
            var labelMigratedItem = MigrationContext.Cache.GetItemById(
                ObjectType.LanguageText,
                new LegacyId(Convert.ToInt64(msgIndex, CultureInfo.InvariantCulture)));
            // The raw index string is the binding text unless a migrated text and a default
            // language are both found.
            var langValue = msgIndex;
            if (labelMigratedItem is LanguageTextMigratedItem item)
            {
                if (defaultLanguageId.HasValue && allLanguages.Count > 0)
                {
                    var cachedItem = MigrationContext.Cache.GetItemById(
                        ObjectType.Language,
                        new LegacyId(defaultLanguageId.Value));
                    // The default language's position in the cached language list selects the
                    // matching entry of LanguageTexts: with languages [A, B, C] and default B, the
                    // index is 1 and the second text is used. This relies on LanguageTexts being
                    // in the same order as the cached languages.
                    var languageIndex = allLanguages.IndexOf(cachedItem);
                    langValue = item.LanguageTexts.ElementAt(languageIndex);
                }
            }

            // Each binding gets a new Guid; the group's Name and UniqueId, already set by
            // ConvertToEntitiesAsync, identify the target object, and PropertyFullName names the
            // label property.
            var bindEntity = new BindingEntity
            {
                Id = Guid.NewGuid(),
                ObjectType = Domain.Core.Common.ObjectType.AlarmGroup,
                BindingText = langValue,
                BindingMode = BindingMode.OneWay,
                BindingType = BindingType.Language,
                ObjectFullName = groupEntity.Name,
                ObjectId = groupEntity.UniqueId,
                PropertyFullName = propertyName
            };
            // The binding goes to the context with the LanguageText type, the parsed key and the
            // raw index, which leaves linking it to the migrated text to the context.
            MigrationContext.AddBinding(bindEntity, ObjectType.LanguageText, new LegacyId(msgKey), msgIndex);
        }

        /// <summary>
        /// Tags the migrated objects as alarm groups, the same ObjectType set on each binding.
        /// </summary>
        protected override ObjectType GetObjectType() => ObjectType.AlarmGroup;
    }
}
