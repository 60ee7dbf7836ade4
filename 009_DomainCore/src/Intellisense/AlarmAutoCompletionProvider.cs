/*
 * Supplies autocompletion items for alarm references in the project store: the root keywords,
 * alarm group names, alarm object names found through the variables bound to them, alarm type
 * names and alarm properties. The outer provider says where it applies and creates a new core
 * object for each request. In the core, GetAutoCompletionListOverrideAsync takes the normalized
 * identifier, ParseText splits it into an AlarmParseResult, and a switch on its ObjectType sends
 * it either to property lists from the property definition store or to queries through
 * IAlarmService and the binding service. A null result means nothing is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.BindingSystem;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Intellisense
{
    internal partial class AlarmAutoCompletionProvider : AutoCompletionProviderBase
    {
        /// <summary>
        /// Names of every AlarmType member, used to prefix-match the type segment of the search
        /// text and later turned back into values with Enum.Parse.
        /// </summary>
        private static readonly string[] AlarmTypes = Enum.GetNames(typeof(AlarmType));
        /// <summary>
        /// The only property offered after an alarm type segment; a property segment that isn't a
        /// prefix of one of these gives no property completion.
        /// </summary>
        private static readonly string[] AlarmProperties = new[] { "Message" };
        private static readonly string AlarmObjectType = ObjectType.Alarm.ToString();
        /// <summary>
        /// $SystemErrorGroup is only in AllKeywords, which is used only when the request's
        /// IdentifiersToInclude contains that keyword.
        /// </summary>
        private static readonly string[] DefaultKeywords = { "$AlarmGroup", "$Alarm", "$AllAlarm", "$OperationLog" };
        private static readonly string[] AllKeywords = { "$AlarmGroup", "$Alarm", "$AllAlarm", "$OperationLog", "$SystemErrorGroup" };
        private readonly IServiceFactory _serviceFactory;

        public override string ProviderName => "Alarm";
        internal AlarmAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            // A null factory fails here instead of at the first request.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        }
        /// <summary>
        /// This provider works only for the project store.
        /// </summary>
        public override bool CanUseInStore(StoreType storeType) => storeType == StoreType.Project;

        public override bool RequireScreenContext() => false;

        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            // Alarm, Expression and AlarmGroups bindings return true; every other binding type
            // returns false.
            switch (bindingType)
            {
                case BindingType.Alarm:
                case BindingType.Expression:
                    return true;
                default:
                    // Besides Alarm and Expression, only AlarmGroups bindings are supported.
                    return bindingType == BindingType.AlarmGroups;
            }
        }

        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo, AutoCompletionRequest autoCompletionRequest)
        {
            // Each request gets its own core, so the request, its info and the resolved services
            // are never shared between requests.
            return new AlarmAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }
        private sealed partial class AlarmAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            /// <summary>
            /// Index of the first part after the keyword and group name; for parts "$Alarm", "G1",
            /// "Tank1", "Hi", the parts from index 2 on ("Tank1", "Hi") become the search text.
            /// </summary>
            private const int StartIndex = 2;

            private readonly IAlarmService _alarmService;

            public AlarmAutoCompletionProviderCore(IServiceFactory serviceFactory, AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo)
                : base(serviceFactory, autoCompletionRequest, autoCompletionInfo)
            {
                // Resolved for the request's store, so every alarm query below reads that store.
                _alarmService = serviceFactory.GetService<IAlarmService>(autoCompletionRequest.StoreInfo);
            }
            public override async Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(CancellationToken cancellationToken)
            {
                var normalizedIdentifiers = AutoCompletionInfo.NormalizedIdentifier;

                var keywords = DefaultKeywords;
                // Same keyword choice as in IsValidKeyword, so the listed keywords and the
                // accepted roots stay the same set.
                if (AutoCompletionRequest.IdentifiersToInclude?.Contains("$SystemErrorGroup") ?? false)
                {
                    keywords = AllKeywords;
                }
                // With no text typed yet, all keywords in the chosen set are offered unfiltered.
                if (String.IsNullOrEmpty(normalizedIdentifiers))
                {
                    return AutoCompletionHelper.CreateItemsFromKeywords(keywords, null, AutoCompletionRequest.IdentifiersToInclude);
                }
                AlarmParseResult parseResult = ParseText(normalizedIdentifiers);
                if (parseResult == null)
                {
                    // Null here means the root part is not an allowed keyword.
                    return null;
                }

                // Any request that would list properties gives nothing when the caller excludes
                // properties.
                if (parseResult.ShowProperties && AutoCompletionRequest.ExcludeProperties)
                    return null;

                if (parseResult.ShowKeyword)
                {
                    // A single part is still the keyword itself, so keywords are filtered by that
                    // text.
                    return AutoCompletionHelper.CreateItemsFromKeywords(keywords, parseResult.SearchText, AutoCompletionRequest.IdentifiersToInclude);
                }
                switch (parseResult.ObjectType)
                {
                    case ObjectType.AllAlarm:
                    case ObjectType.OperationLog:
                        return CreatePropertyItems(parseResult.ObjectType.Value, parseResult);
                    case ObjectType.SystemErrorGroup:
                        // System error group properties are offered only when the group exists and
                        // its Enable is true; a missing group and a disabled one both give null.
                        var systemErrorGroup = await _alarmService.GetSystemErrorGroupAsync(cancellationToken).ConfigureAwait(false);
                        if (systemErrorGroup?.Enable != true)
                            return null;
                        return CreatePropertyItems(parseResult.ObjectType.Value, parseResult);
                    case ObjectType.AlarmGroup:
                        // With more than two parts the group name is checked and its properties
                        // are listed; otherwise group names matching the typed prefix are listed.
                        return parseResult.ShowProperties ? await GetAlarmGroupPropertyItems(parseResult, cancellationToken).ConfigureAwait(false) : await GetAlarmGroupNames(parseResult, cancellationToken).ConfigureAwait(false);
                    default:
                        // Reached by ObjectType.Alarm, that is "$Alarm.Group.rest", which looks up
                        // alarms inside the named group.
                        return parseResult.ObjectType == ObjectType.AlarmGroup ? await GetAlarmGroupNames(parseResult, cancellationToken).ConfigureAwait(false) : await GetAlarmAutoCompletionItems(parseResult, cancellationToken).ConfigureAwait(false);
                }
            }
            /// <summary>
            /// The order of checks matters: the root must be allowed before it is classified, and
            /// an allowed root that matches none of the specific keywords is treated as $Alarm.
            /// </summary>
            private AlarmParseResult ParseText(string text)
            {
                // The first part is the keyword; the rest is group, names and type or property.
                var splitted = text.SplitPropertyNames();
                var rootName = splitted[0];

                if (splitted.Length == 1)
                {
                    return new AlarmParseResult
                    {
                        ShowKeyword = true,
                        SearchText = text
                    };
                }
                if (!IsValidKeyword(rootName))
                {
                    return null;
                }
                if (IsAllAlarm(rootName))
                {
                    return CreateResult(ObjectType.AllAlarm, splitted);
                }
                if (IsOperationLog(rootName))
                {
                    return CreateResult(ObjectType.OperationLog, splitted);
                }
                if (IsSystemErrorGroup(rootName))
                {
                    return CreateResult(ObjectType.SystemErrorGroup, splitted);
                }
                return IsAlarmGroup(rootName) ? CreateAlarmGroupResult(splitted) : CreateAlarmResult(splitted);
            }

            /// <summary>
            /// Uses the same keyword set as the list method, so $SystemErrorGroup is rejected as a
            /// root unless the request asked for it.
            /// </summary>
            private bool IsValidKeyword(string keyword)
            {
                var keywords = DefaultKeywords;
                if (AutoCompletionRequest.IdentifiersToInclude?.Contains("$SystemErrorGroup") ?? false)
                {
                    keywords = AllKeywords;
                }

                return AutoCompletionHelper.IsKeywordAllowed(keywords, keyword, AutoCompletionRequest);
            }
            /// <summary>
            /// "$Alarm.G" (two parts) is a group name search and is marked as AlarmGroup so it
            /// lists names. "$Alarm.G1.Tank1.Hi" sets GroupName "G1", ObjectType Alarm and joins
            /// "Tank1" and "Hi" as the search text.
            /// </summary>
            private static AlarmParseResult CreateAlarmResult(string[] parts)
            {
                var result = new AlarmParseResult
                {
                    ShowProperties = parts.Length > 2
                };
                if (parts.Length == 2)
                {
                    result.ObjectType = ObjectType.AlarmGroup;
                    result.SearchText = parts[1];
                }
                else
                {
                    result.GroupName = parts[1];
                    result.ObjectType = ObjectType.Alarm;
                    result.SearchText = parts.CombinePropertyNames(StartIndex);
                }
                return result;
            }

            /// <summary>
            /// "$AlarmGroup.G" searches group names. "$AlarmGroup.G1.Na" sets GroupName "G1" and
            /// search text "Na", and lists that group's properties.
            /// </summary>
            private static AlarmParseResult CreateAlarmGroupResult(string[] parts)
            {
                var result = new AlarmParseResult
                {
                    ObjectType = ObjectType.AlarmGroup,
                    ShowProperties = parts.Length > 2
                };

                if (result.ShowProperties)
                {
                    result.GroupName = parts[1];
                    result.SearchText = parts.CombinePropertyNames(StartIndex);
                }
                else
                {
                    result.SearchText = parts[1];
                }

                return result;
            }

            /// <summary>
            /// For keywords with no group level, everything after the keyword is the property
            /// filter and properties are always shown.
            /// </summary>
            private static AlarmParseResult CreateResult(ObjectType objectType, string[] parts)
            {
                return new AlarmParseResult
                {
                    ObjectType = objectType,
                    SearchText = parts.CombinePropertyNames(1),
                    ShowProperties = true
                };
            }

            private async Task<ICollection<AutoCompletionItem>> GetAlarmGroupNames(AlarmParseResult parseResult, CancellationToken cancellationToken)
            {
                var typeName = ObjectType.AlarmGroup.ToString();
                // The pattern is the search text followed by the '%' wildcard, so it matches names
                // by prefix. Each name becomes an Object item of type AlarmGroup.
                return await _alarmService.GetByFilterAsync<AlarmGroup, string>(a => EF.Functions.LikeEx(a.Name, parseResult.SearchText + '%'), a => a.Name, cancellationToken)
                    .Select(name => new AutoCompletionItem(name, typeName, Kind.Object), cancellationToken)
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            private async Task<ICollection<AutoCompletionItem>> GetAlarmGroupPropertyItems(AlarmParseResult parseResult, CancellationToken cancellationToken)
            {
                // An existence check only; properties are listed only if a group with exactly that
                // name is found.
                var isExist = await _alarmService.GetByFilterAsync<AlarmGroup, bool>(g => g.Name == parseResult.GroupName, _ => true, cancellationToken).AnyAsync(cancellationToken)
                    .ConfigureAwait(false);
                return isExist ? CreatePropertyItems(ObjectType.AlarmGroup, parseResult) : null;
            }

            /// <summary>
            /// Resolves the group by exact name, reads the variable names bound to its alarms and
            /// compares them with the search text. A variable that starts with the text gives a
            /// name item. Otherwise the text may be "variable.typePrefix" or
            /// "variable.Type.propertyPrefix", and the matching alarms are kept for type or
            /// property items.
            /// </summary>
            private async Task<ICollection<AutoCompletionItem>> GetAlarmAutoCompletionItems(AlarmParseResult parseResult, CancellationToken cancellationToken)
            {
                var groupId = await _alarmService.GetByFilterAsync<AlarmGroup, Guid?>(g => g.Name == parseResult.GroupName, g => g.UniqueId, cancellationToken).FirstOrDefaultAsync(cancellationToken)
                    .ConfigureAwait(false);
                if (!groupId.HasValue)
                {
                    return null;
                }

                var bindingSourceParseResult = await GetBindingSourceInfo(groupId.Value).ConfigureAwait(false);
                // Without bound variables there is nothing to match against, so nothing is
                // offered.
                if (bindingSourceParseResult.Count == 0)
                {
                    return null;
                }

                // Items are kept unique by Value with ordinal comparison, so several variables
                // sharing the same next segment give one item.
                var items = new HashSet<AutoCompletionItem>(new ObjectPropertyEqualityComparer<AutoCompletionItem, string>(i => i.Value, StringComparer.Ordinal));

                var searchInfo = PrepareSearchInfo(parseResult);

                var alarmIds = new HashSet<Guid>();
                string alarmType = null;
                string property = null;

                foreach (var result in bindingSourceParseResult)
                {
                    // 1. 객체 이름(Alarm1)을 자동완성 항목으로 옵션으로 추가.
                    if (result.SourceFullName.StartsWith(parseResult.SearchText, StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, text "Area.Ta" and variable "Area.Tank1.Level" add the item
                        // "Tank1". Name matching is case-insensitive.
                        items.Add(CreateItemFromMatchingBindingSource(parseResult, result));
                    }
                    else if (!AutoCompletionRequest.ExcludeProperties)
                    {
                        // The variable equals the text without its last part; the alarm is kept
                        // only if that last part is a prefix of an alarm type name.
                        if (result.SourceFullName == searchInfo.PossibleVariableName1)
                        {
                            if (searchInfo.AlarmType != null)
                            {
                                alarmType = searchInfo.AlarmType;
                                alarmIds.Add(result.TargetObjectId);
                            }
                        }
                        else if (result.SourceFullName == searchInfo.PossibleVariableName2)
                        {
                            // alarmType and property always come from the same searchInfo, so
                            // overwriting them on a later match keeps the same values.
                            alarmType = searchInfo.AlarmType;
                            property = searchInfo.Property;
                            alarmIds.Add(result.TargetObjectId);
                        }
                    }
                }

                // The type or property query runs only when at least one alarm matched a variable.
                if (alarmIds.Count > 0)
                {
                    await AddAlarmPropertyItems(alarmIds, alarmType, property, items, cancellationToken).ConfigureAwait(false);
                }
                return items;
            }

            private async Task<IList<BindingSourceSearchResult>> GetBindingSourceInfo(Guid groupId)
            {
                var bindingService = ServiceFactory.GetService<IBindingServiceInternal>(AutoCompletionRequest.StoreInfo);

                // Only alarms whose ParentIds contain the group, and only Property bindings
                // targeting their VariableName, are read; each becomes the alarm's id paired with
                // the full name of its first binding source.
                return await bindingService.GetByTargetFilterAsync(t => t.ObjectType == ObjectType.Alarm && t.ParentIds.Contains(groupId),
                    b => b.Type == BindingType.Property && b.TargetProperty == "VariableName",
                    b => new BindingSourceSearchResult(b.BindingTarget.ObjectId, b.BindingSources[0].ObjectFullName));
            }

            /// <summary>
            /// Takes the search text apart for the type and property checks. "Tank1.X" sets
            /// PossibleVariableName1 "Tank1", and AlarmType "X" if an AlarmType name starts with
            /// "X" (case-insensitive). "Tank1.T.Mes" also sets PossibleVariableName2 "Tank1",
            /// AlarmType "T" and Property "Mes", but only if "T" is exactly a type name
            /// (case-sensitive) and "Mes" is a prefix of a listed property.
            /// </summary>
            private static AlarmSearchInfo PrepareSearchInfo(AlarmParseResult parseResult)
            {
                var result = new AlarmSearchInfo();
                var splitted = parseResult.SearchText.SplitPropertyNames();

                // A single part holds no type segment, so both variable names stay null and
                // nothing can match them.
                if (splitted.Length <= 1)
                {
                    return result;
                }

                // 마지막 단어가 Alarm Type인지 검사.
                result.PossibleVariableName1 = splitted.CombinePropertyNames(0, splitted.Length - 1);
                var possibleAlarmType1 = splitted[splitted.Length - 1];
                if (AlarmTypes.Any(i => i.StartsWith(possibleAlarmType1, StringComparison.OrdinalIgnoreCase)))
                {
                    result.AlarmType = possibleAlarmType1;
                }

                if (splitted.Length <= 2)
                {
                    return result;
                }

                // 마지막에서 두번째 단어가 Alarm Type인지 검사.
                var possibleAlarmType2 = splitted[splitted.Length - 2];
                // When this check or the property check fails, the AlarmType prefix from the
                // previous step is kept.
                if (!AlarmTypes.Contains(possibleAlarmType2))
                {
                    return result;
                }

                // 마지막 단어는 Property 처리
                var possibleProperty = splitted[splitted.Length - 1];

                // 잘못된 Alarm Property 항목이면 AutoCompletion을 제공하지 않음.
                if (!AlarmProperties.Any(i => i.StartsWith(possibleProperty, StringComparison.OrdinalIgnoreCase)))
                {
                    return result;
                }

                result.PossibleVariableName2 = splitted.CombinePropertyNames(0, splitted.Length - 2);
                result.AlarmType = possibleAlarmType2;
                result.Property = possibleProperty;

                return result;
            }

            /// <summary>
            /// Returns only the next segment of the matching variable. With text "Area.Ta" and
            /// variable "Area.Tank1.Level" it cuts after the text's last period to "Tank1.Level",
            /// then before the first period to "Tank1". If the variable is no longer than the text,
            /// its last segment is used.
            /// </summary>
            private static AutoCompletionItem CreateItemFromMatchingBindingSource(AlarmParseResult parseResult, BindingSourceSearchResult result)
            {
                string autoCompletionName;
                if (result.SourceFullName.Length > parseResult.SearchText.Length)
                {
                    int lastPeriod = parseResult.SearchText.LastIndexOf('.');
                    // The check is lastPeriod > 0, so a period at index 0 does not count and the
                    // whole name is used.
                    autoCompletionName = lastPeriod > 0 ? result.SourceFullName.Substring(lastPeriod + 1) : result.SourceFullName;
                    int firstPeriod = autoCompletionName.IndexOf('.');
                    if (firstPeriod > 0)
                        autoCompletionName = autoCompletionName.Substring(0, firstPeriod);
                }
                else
                {
                    var lastPeriod = result.SourceFullName.LastIndexOf('.');
                    autoCompletionName = lastPeriod > 0 ? result.SourceFullName.Substring(lastPeriod + 1) : result.SourceFullName;
                }
                return new AutoCompletionItem(autoCompletionName, AlarmObjectType, Kind.Value);
            }

            /// <summary>
            /// With no property it lists the alarm type names that start with the typed prefix,
            /// limited to types that the matched alarms actually have. With a property it parses
            /// the exact type name and lists matching properties if any matched alarm has that
            /// type.
            /// </summary>
            private async Task AddAlarmPropertyItems(HashSet<Guid> alarmIds, string alarmType, string property, HashSet<AutoCompletionItem> items, CancellationToken cancellationToken)
            {
                var clrType = typeof(AlarmType);
                if (property == null)
                {
                    // Turns the typed prefix into candidate enum values, for example every type
                    // whose name starts with "H", ignoring case.
                    var matchingTypes = AlarmTypes.Where(t => t.StartsWith(alarmType, StringComparison.OrdinalIgnoreCase)).Select(t => (AlarmType)Enum.Parse(clrType, t)).ToList();

                    List<AlarmType?> filterTypes = await _alarmService.GetByFilterAsync<AlarmObject, AlarmType?>(a => alarmIds.Contains(a.UniqueId), a => a.AlarmType, cancellationToken)
                        .ToListAsync(cancellationToken).ConfigureAwait(false);

                    if (filterTypes != null)
                    {
                        items.AddRange(matchingTypes.Where(i => filterTypes.Contains(i))
                            .Select(i => new AutoCompletionItem(i.ToString(), AlarmObjectType, Kind.Value)), 0);
                    }
                }
                else
                {
                    // Enum.Parse here needs an exact member name; PrepareSearchInfo sets a
                    // property only after finding the type name in AlarmTypes.
                    var type = (AlarmType)Enum.Parse(clrType, alarmType);

                    // Only whether such an alarm exists matters; the id is not used beyond
                    // HasValue.
                    var alarmId = await _alarmService.GetByFilterAsync<AlarmObject, Guid?>(a => alarmIds.Contains(a.UniqueId) && (int)a.AlarmType == (int)type, a => a.UniqueId, cancellationToken)
                        .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                    if (alarmId.HasValue)
                    {
                        items.AddRange(AlarmProperties.Where(p => p.StartsWith(property, StringComparison.OrdinalIgnoreCase)).Select(i => new AutoCompletionItem(i, AlarmObjectType, Kind.Value)), 0);
                    }
                }
            }

            private ICollection<AutoCompletionItem> CreatePropertyItems(ObjectType objectType, AlarmParseResult parseResult)
            {
                // Filters the property definitions stored for the object type by the search text.
                return AutoCompletionHelper.FilterAndCreatePropertyItems(PropertyDefinitionStore, objectType, null, parseResult.SearchText);
            }

            /// <summary>
            /// Keyword checks are ordinal, so "$alarmgroup" in a different case is not recognized
            /// here.
            /// </summary>
            private static bool IsAlarmGroup(string keyword) => "$AlarmGroup".Equals(keyword, StringComparison.Ordinal);

            private static bool IsAllAlarm(string keyword) => "$AllAlarm".Equals(keyword, StringComparison.Ordinal);

            private static bool IsOperationLog(string keyword) => "$OperationLog".Equals(keyword, StringComparison.Ordinal);

            private static bool IsSystemErrorGroup(string keyword) => "$SystemErrorGroup".Equals(keyword, StringComparison.Ordinal);
        }

        internal class AlarmSearchInfo
        {
            /// <summary>
            /// Search text without its last part, compared with a variable name when the last part
            /// may be a type prefix.
            /// </summary>
            public string PossibleVariableName1 { get; set; }
            /// <summary>
            /// Search text without its last two parts, set only when the parts form variable, exact
            /// type name and property prefix.
            /// </summary>
            public string PossibleVariableName2 { get; set; }
            public string AlarmType { get; set; }
            public string Property { get; set; }

        }

        internal class AlarmParseResult : ParseResult
        {
            /// <summary>
            /// Set only for three or more parts, where part 1 names the group being searched.
            /// </summary>
            public string GroupName { get; set; }
        }

        /// <summary>
        /// Pairs an alarm object's id with the full name of the variable bound to its VariableName.
        /// </summary>
        private sealed class BindingSourceSearchResult
        {
            public string SourceFullName { get; }
            public Guid TargetObjectId { get; }
            public BindingSourceSearchResult(Guid targetObjectId, string sourceFullName)
            {
                TargetObjectId = targetObjectId;
                SourceFullName = sourceFullName;
            }
        }
    }

}
