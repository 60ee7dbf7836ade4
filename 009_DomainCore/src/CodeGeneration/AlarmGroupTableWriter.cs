/*
 * Builds the alarm tables of a generated database from the property cache. Each alarm group's
 * properties become a group entity with four state labels and four type labels. Each alarm's
 * properties then become a definition, which is attached to its group by group name and gets an
 * active-org row and an optional bool or level child. GenerateOverrideAsync produces this list of
 * groups, and InsertBulkOverride describes how the whole graph is bulk inserted. WriteAsync then
 * merges a system error database into the same file. Groups must be built before alarms, because
 * each alarm looks up its group in a dictionary keyed by name.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    internal class AlarmGroupTableWriter : StaticTableWriterBase<AlarmGroupGenEntity>
    {
        /// <summary>
        /// Same path that is passed to the base constructor; WriteAsync uses it as the target of
        /// the system error merge.
        /// </summary>
        private readonly string _dbFullPath;

        public AlarmGroupTableWriter(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, TableWriterSupportingInfo tableGenSupportingInfo) : base(serviceFactory, codeGenerationContext, tableGenSupportingInfo.DbFullPath)
        {
            _dbFullPath = tableGenSupportingInfo.DbFullPath;
        }

        /// <summary>
        /// Describes the graph for the bulk insert: each Include names related rows to write with
        /// the groups. The paths reach through AlarmDefinitions to the active-org row, and the
        /// Where filters reach only the bool or level children that were actually created, since a
        /// definition gets at most one of them.
        /// </summary>
        protected override InsertOperation<AlarmGroupGenEntity> InsertBulkOverride(DbContextBase dbContext, IList<AlarmGroupGenEntity> entities)
        {
            return dbContext.InsertBulk(entities)
                .Include(aGroup => aGroup.StateLabels)
                .Include(aGroup => aGroup.TypeLabels)
                .Include(aGroup => aGroup.AlarmDefinitions)
                .Include(aGroup => aGroup.AlarmDefinitions.Select(def => def.AlarmActiveOrg))
                .Include(aGroup => aGroup.AlarmDefinitions
                    .Where(def => def.BoolAlarmGenEntity != null).Select(def => def.BoolAlarmGenEntity)!)
                .Include(aGroup => aGroup.AlarmDefinitions
                    .Where(def => def.LevelAlarmGenEntity != null).Select(def => def.LevelAlarmGenEntity)!);
        }
        /// <summary>
        /// Loads every AlarmGroup property set and every Alarm property set from the shared cache,
        /// then turns them into group entities with their alarm definitions attached.
        /// </summary>
        protected override async Task<IList<AlarmGroupGenEntity>> GenerateOverrideAsync(CancellationToken cancellationToken)
        {
            var alarmGroupPropCollection = await CodeGenerationContext
                .PropertyValueCache
                .GetAllObjectPropertiesAsync(ObjectType.AlarmGroup).ConfigureAwait(false);

            var alarmPropertyCollection = await CodeGenerationContext
                .PropertyValueCache
                .GetAllObjectPropertiesAsync(ObjectType.Alarm).ConfigureAwait(false);

            var entities = await InsertDataToTablesAsync(alarmGroupPropCollection, alarmPropertyCollection, CodeGenerationContext).ConfigureAwait(false);

            return entities;
        }

        /// <summary>
        /// Creates a new alarm context on each call, carrying the store info from the generation
        /// context.
        /// </summary>
        protected override DbContextBase GetDbContext() => new AlarmCodeGenDbContext(DbFullName) { StoreInfo = CodeGenerationContext.StoreInfo };

        /// <summary>
        /// The name-to-group dictionary must be complete before alarms are attached, because each
        /// alarm finds its group by name. The result holds one group per distinct group name.
        /// </summary>
        private static async Task<IList<AlarmGroupGenEntity>> InsertDataToTablesAsync(ICollection<PropertyInfoCollection> alarmGroupPropCollection, ICollection<PropertyInfoCollection> alarmPropertyCollection, CodeGenerationContext codeGenerationContext)
        {
            var alarmGroupGenEntities = GetAlarmGroupEntitiesAndMapping(alarmGroupPropCollection);
            await UpdateAlarmGroupsWithAlarmEntitiesAsync(alarmPropertyCollection, alarmGroupGenEntities, codeGenerationContext).ConfigureAwait(true);

            return alarmGroupGenEntities.Values.ToList();
        }

        /// <summary>
        /// Id and Name are required and throw when absent; Parameter and AlarmBehavior fall back to
        /// a default. The long Id is narrowed to int for GroupId. Four state labels (ids 1 to 4
        /// from ActiveLabel, ACKLabel, RTNLabel, UNACKLabel) and four type labels (ids 1 to 4 from
        /// HiHiLabel, HiLabel, LoLabel, LoLoLabel) are always added. When a label property is
        /// missing, that row has no text or index.
        /// </summary>
        private static AlarmGroupGenEntity GetAlarmGroupGenEntities(PropertyInfoCollection propertyCollection)
        {
            if (!propertyCollection.TryGetPropertyValue("Id", out long alarmGroupId))
                throw new InvalidOperationException("Id property not found");
            if (!propertyCollection.TryGetPropertyValue("Name", out string? alarmGroupName))
                throw new InvalidOperationException("Name property not found");
            var alarmParameter = propertyCollection.GetPropertyValueOrDefault<int>("Parameter");
            var alarmBehavior = propertyCollection.GetPropertyValueOrDefault<int>("AlarmBehavior");

            var alarmGroup = new AlarmGroupGenEntity
            {
                GroupId = (int)alarmGroupId,
                GroupName = alarmGroupName,
                GroupType = 1,
                Parameter = alarmParameter,
                AlarmBehavior = alarmBehavior
            };

            var stateLabelEntities = new List<StateLabelGenEntity>
            {
                GetStateLabelEntities(alarmGroupId, propertyCollection, 1, "ActiveLabel"),
                GetStateLabelEntities(alarmGroupId, propertyCollection, 2, "ACKLabel"),
                GetStateLabelEntities(alarmGroupId, propertyCollection, 3, "RTNLabel"),
                GetStateLabelEntities(alarmGroupId, propertyCollection, 4, "UNACKLabel")
            };

            var typeLabelEntities = new List<TypeLabelGenEntity>
            {
                GetTypeLabelEntities(alarmGroupId, propertyCollection, 1, "HiHiLabel"),
                GetTypeLabelEntities(alarmGroupId, propertyCollection, 2, "HiLabel"),
                GetTypeLabelEntities(alarmGroupId, propertyCollection, 3, "LoLabel"),
                GetTypeLabelEntities(alarmGroupId, propertyCollection, 4, "LoLoLabel")
            };

            alarmGroup.StateLabels.AddRange(stateLabelEntities);
            alarmGroup.TypeLabels.AddRange(typeLabelEntities);

            return alarmGroup;
        }

        /// <summary>
        /// A missing property yields a row with only GroupId and StateId set, so each group still
        /// gets all four state rows.
        /// </summary>
        private static StateLabelGenEntity GetStateLabelEntities(long id, PropertyInfoCollection propertyInfoCollection, int stateId, string propertyName)
        {
            var stateLabelEntity = new StateLabelGenEntity { GroupId = (int)id, StateId = stateId};
            if (!propertyInfoCollection.TryGetValue(propertyName, out var messagePropertyInfo))
                return stateLabelEntity;

            (stateLabelEntity.StateLabel, stateLabelEntity.StateLabelIndex) = GetMessageAndIndex(messagePropertyInfo);
            return stateLabelEntity;
        }

        /// <summary>
        /// Plain values become their string form with no index. For a binding value, the part of
        /// BindingText before the first ':' is parsed. If it is an integer, say 42 from "42:Start",
        /// the result is the converter's string for 42 plus index 42; otherwise both are null.
        /// </summary>
        private static (string? message, int? messageIndex) GetMessageAndIndex(PropertyInfo messagePropertyInfo)
        {
            var messageBindingValue = messagePropertyInfo.Value as BindingValue;

            if (messageBindingValue == null)
                return (messagePropertyInfo.Value?.ToString(), null);

            if (TryGetLanguageTextId(messageBindingValue, out var id))
                return (null, null);

            return (PrimitiveValueConverter.ConvertToString(id), id);
        }

        /// <summary>
        /// Returns true when the first ':'-separated segment of the binding text does not parse as
        /// an integer, and intValue holds the parse result. Split always yields at least one
        /// segment, so FirstOrDefault never returns null here.
        /// </summary>
        private static bool TryGetLanguageTextId(BindingValue bindingValue, out int intValue)
        {
            return !bindingValue.BindingText.Split(':')
                      .FirstOrDefault()
                      .TryParseToInt32(out intValue);
        }

        /// <summary>
        /// Same parsing as GetMessageAndIndex, done inline. A binding whose text starts with an
        /// integer before ':' sets both TypeLabelIndex and TypeLabel from it, and a non-numeric
        /// binding leaves both null. Any other value sets only TypeLabel, to its string form.
        /// </summary>
        private static TypeLabelGenEntity GetTypeLabelEntities(long id, PropertyInfoCollection propertyInfoCollection, int typeId, string propertyName)
        {
            var entity = new TypeLabelGenEntity {
                GroupId = (int)id, TypeId = typeId
            };
            if (!propertyInfoCollection.TryGetValue(propertyName, out var typeGenPropery))
                return entity;
            
            if (typeGenPropery.Value is BindingValue typeGenBindingValue)
            {
                if (!typeGenBindingValue.BindingText.Split(':')
                    .FirstOrDefault().TryParseToInt32(out var intValue))
                    return entity; 
                
                entity.TypeLabelIndex = intValue;
                entity.TypeLabel = PrimitiveValueConverter.ConvertToString(intValue);
            }
            else
                entity.TypeLabel = typeGenPropery.Value?.ToString();
            return entity;
        }

        /// <summary>
        /// Groups are keyed by GroupName. If two groups share a name, the later one replaces the
        /// earlier, so only one is written and alarms naming it attach to that one.
        /// </summary>
        private static IDictionary<string, AlarmGroupGenEntity> GetAlarmGroupEntitiesAndMapping(ICollection<PropertyInfoCollection> propertyCollections)
        {
            var alarmGroups = new Dictionary<string, AlarmGroupGenEntity>();
            foreach (var propertyInfoCollection in propertyCollections)
            {
                var alarmGroup = GetAlarmGroupGenEntities(propertyInfoCollection);
                alarmGroups[alarmGroup.GroupName] = alarmGroup;
            }

            return alarmGroups;
        }

        /// <summary>
        /// Alarms are handled one at a time, each awaiting a lookup of its bound variable's
        /// properties. An alarm whose AlarmGroupName matches no built group makes the dictionary
        /// indexer throw, which stops the whole generation.
        /// </summary>
        private static async Task UpdateAlarmGroupsWithAlarmEntitiesAsync(ICollection<PropertyInfoCollection> alarmPropertyCollections, IDictionary<string, AlarmGroupGenEntity> alarmGroupGenEntities, CodeGenerationContext context)
        {
            foreach (var propertyInfo in alarmPropertyCollections)
            {
                var alarmGroupName = GetPropertyValue<string>(propertyInfo, "AlarmGroupName");
                var id = GetPropertyValue<long>(propertyInfo, "Id");
                var variablePropertyInfo = await context.PropertyValueCache.GetPropertiesAsync(ObjectType.Variable, GetVariableId(propertyInfo)).ConfigureAwait(false);
                var alarmGroup = alarmGroupGenEntities[alarmGroupName];

                var alarmDefinition = CreateAlarmDefinitionEntity(propertyInfo, alarmGroup.GroupId, id, variablePropertyInfo);
                alarmDefinition.AlarmActiveOrg = CreateAlarmActiveOrgEntity(id);
                alarmGroup.AlarmDefinitions.Add(alarmDefinition);
            }
        }

        /// <summary>
        /// The variable is found through the first binding source of the alarm's VariableName; a
        /// missing source or a null ObjectId throws.
        /// </summary>
        private static Guid GetVariableId(PropertyInfoCollection propertyInfo)
        {
            var variableBindingSource = GetPropertyValue<BindingValue>(propertyInfo, "VariableName").BindingSources.FirstOrDefault();
            if (variableBindingSource?.ObjectId == null)
                throw new InvalidOperationException("Variable Id cannot be null");
            
            return variableBindingSource.ObjectId.Value;
        }

        /// <summary>
        /// Variable Id, Source and FullName come from the variable's properties, the rest from the
        /// alarm's, and Message is required. Message line breaks are normalized from CRLF to LF.
        /// AlarmRecordType 1 adds a bool alarm whose Condition is 1 when IsOnTrigger is true, else
        /// 0. Type 2 adds a level alarm with the Value text and Deadband, and any other value adds
        /// neither, which the null filters in InsertBulkOverride allow for.
        /// </summary>
        private static AlarmDefinitionGenEntity CreateAlarmDefinitionEntity(PropertyInfoCollection alarmPropertyInfo, int alarmGroupId, long alarmId, PropertyInfoCollection variablePropertyInfo)
        {
            var variableId = GetPropertyValue<long>(variablePropertyInfo, "Id");
            var variableSource = GetPropertyValue<object>(variablePropertyInfo, "Source");
            var variableName = GetPropertyValue<string>(variablePropertyInfo, "FullName");

            var alarmParameter = GetPropertyValue<int>(alarmPropertyInfo, "Parameter");
            var severity = GetPropertyValue<int>(alarmPropertyInfo, "Severity");
            var alarmTypeId = GetPropertyValue<int>(alarmPropertyInfo, "AlarmType");
            var alarmRecordTypeId = GetPropertyValue<int>(alarmPropertyInfo, "AlarmRecordType");

            if (!alarmPropertyInfo.TryGetValue("Message", out var messagePropertyInfo))
                throw new InvalidOperationException("Cannot find Message property");
            
            var (message, messageIndex) = GetMessageAndIndex(messagePropertyInfo);

            var alarmDefinition = new AlarmDefinitionGenEntity
            {
                AlarmId = (int)alarmId,
                GroupId = alarmGroupId,
                TypeId = alarmTypeId,
                VariableId = (int)variableId,
                Variable = variableName,
                Parameter = alarmParameter,
                EquipmentName = GetEquipmentName(variableSource),
                Severity = severity,
                Message = message?.Replace("\r\n", "\n"),
                MessageIndex = messageIndex
            };

            switch (alarmRecordTypeId)
            {
                case 1: // Boolean Alarm
                    var isOnTrigger = GetPropertyValue<bool>(alarmPropertyInfo, "IsOnTrigger");
                    alarmDefinition.BoolAlarmGenEntity = new BoolAlarmGenEntity { AlarmId = (int)alarmId, Condition = isOnTrigger ? 1 : 0 };
                    break;

                case 2: // Level Alarm
                    var alarmValue = GetPropertyValue<string>(alarmPropertyInfo, "Value");
                    var deadBand = GetPropertyValue<int>(alarmPropertyInfo, "Deadband");
                    alarmDefinition.LevelAlarmGenEntity = new LevelAlarmGenEntity { AlarmId = (int)alarmId, DeadBand = deadBand, Level = alarmValue };
                    break;
                default:
                    return alarmDefinition;
            }

            return alarmDefinition;
        }

        /// <summary>
        /// One active-org row per alarm, with ActiveId equal to AlarmId and fixed StateId 3 and
        /// EventTypeId 1. State id 3 is also the id this writer gives the RTNLabel state label.
        /// </summary>
        private static AlarmActiveOrgGenEntity CreateAlarmActiveOrgEntity(long alarmId)
        {
            return new AlarmActiveOrgGenEntity
            {
                ActiveId = (int)alarmId,
                AlarmId = (int)alarmId,
                StateId = 3,
                EventTypeId = 1
            };
        }

        /// <summary>
        /// The equipment name is the text after the last dot of a binding's text, so "Line1.Pump3"
        /// gives "Pump3". With no dot the whole text is used, and a trailing dot gives an empty
        /// string. Non-binding sources use their string form, or null.
        /// </summary>
        private static string? GetEquipmentName(object? variableSource)
        {
            if (variableSource is not BindingValue variableSourceBindingValue)
                return variableSource?.ToString();
            
            var lastIndexOfDot = variableSourceBindingValue.BindingText.LastIndexOf('.');
            return lastIndexOfDot < 0 ? variableSourceBindingValue.BindingText : variableSourceBindingValue.BindingText.Substring(lastIndexOfDot +1);
        }

        /// <summary>
        /// The system error database is merged into the target file only after the base write has
        /// finished.
        /// </summary>
        public override async Task WriteAsync(CancellationToken cancellationToken)
        {
            await base.WriteAsync(cancellationToken).ConfigureAwait(false);
            var driverToAlarmSystemErrorDbMerger = new DriverToAlarmSystemErrorDbMerger(ServiceFactory, CodeGenerationContext);
            await driverToAlarmSystemErrorDbMerger.CopySystemErrorDbAsync(_dbFullPath).ConfigureAwait(false);
        }
    }
}
