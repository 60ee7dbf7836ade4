/*
 * Supplies auto-completion items for variable names in project stores by querying variables and
 * variable folders through the variable service. The provider decides where it applies and creates
 * one core object per request. The core turns the typed identifier into one of four lookups:
 * everything at the root, a prefix search in the root or in a folder, the properties of a
 * non-array primitive variable, or a prefix search among the children of a structured variable. To
 * choose a lookup it first resolves the text before the last dot into a folder, a variable, or
 * both, matching folder paths from the deepest segment upward. Variable queries also pull in the
 * elements of matched arrays, level by level, keyed to the top array's name so they can be grouped
 * under it.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.Intellisense
{
    #region VariableAutoCompletionProvider

    internal class VariableAutoCompletionProvider : AutoCompletionProviderBase
    {
        #region Fields

        /// <summary>
        /// Kept only to hand to each per-request core, which uses it to get the store-scoped
        /// services.
        /// </summary>
        private readonly IServiceFactory _serviceFactory;

        #endregion

        #region Construction

        public VariableAutoCompletionProvider(IServiceFactory serviceFactory)
        {
            // Fails at construction, so a missing factory is not discovered later at the first
            // completion request.
            _serviceFactory = serviceFactory ??
                              throw new ArgumentNullException(nameof(serviceFactory));
        }

        #endregion

        #region Properties

        public override string ProviderName => "Variable";

        #endregion

        #region Methods

        /// <summary>
        /// This provider queries the project store's tables, so it is offered only for project
        /// stores.
        /// </summary>
        public override bool CanUseInStore(StoreType storeType)
        {
            return storeType == StoreType.Project;
        }

        public override bool RequireScreenContext()
        {
            return false;
        }

        /// <summary>
        /// Variable names can appear in these six binding types. Any other binding type gets no
        /// items from this provider.
        /// </summary>
        public override bool CanUseWithBindingType(BindingType bindingType)
        {
            switch (bindingType)
            {
                case BindingType.Variable:
                case BindingType.LanguageTableId:
                case BindingType.LocalVariable:
                case BindingType.Expression:
                case BindingType.LevelAlarm:
                case BindingType.DigitalAlarm:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// A fresh core is built for every request, so its services and request data are never
        /// shared between requests.
        /// </summary>
        protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo,
            AutoCompletionRequest autoCompletionRequest)
        {
            return new VariableAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
        }

        #endregion

        /// <summary>
        /// Holds the state of one completion request and runs the queries for it. Both services are
        /// resolved for the request's store, so every query runs against that store only.
        /// </summary>
        private sealed class VariableAutoCompletionProviderCore : AutoCompletionProviderCore
        {
            /// <summary>
            /// Source of every variable and folder query made by this core.
            /// </summary>
            private readonly IVariableService _variableService;
            /// <summary>
            /// Used only to read a variable's properties with their status when the parent of the
            /// typed name is a non-array primitive variable.
            /// </summary>
            private readonly IConditionChecker _conditionChecker;

            public VariableAutoCompletionProviderCore(IServiceFactory serviceFactory,
                AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo) : base(
                serviceFactory,
                autoCompletionRequest, autoCompletionInfo)
            {
                _variableService = serviceFactory.GetService<IVariableService>(autoCompletionRequest.StoreInfo);
                _conditionChecker = serviceFactory.GetService<IConditionChecker>(autoCompletionRequest.StoreInfo);
            }

            public override Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(
                CancellationToken cancellationToken)
            {
                // If the request does not accept variable items, nothing is queried at all.
                if (!AutoCompletionHelper.CanIncludeItems(AutoCompletionRequest, BindingType.Variable))
                    return Task.FromResult<ICollection<AutoCompletionItem>>(Array.Empty<AutoCompletionItem>());

                // Data-type whitelist for the variable queries. Level alarms accept only BOOL
                // variables, level alarm triggers accept the supported level-alarm types, and an
                // empty array means no data-type filter at all.
                var dataTypes = AutoCompletionRequest.TargetObjectType switch
                {
                    ObjectType.LevelAlarm => new[] {"BOOL"},
                    ObjectType.LevelAlarmTrigger => VariableAutoCompleteDataType.GetSupportedTypesForLevelAlarm(),
                    _ => Array.Empty<string>()
                };

                // Nothing typed yet, so the root folders and the root variables are offered.
                if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
                {
                    return GetAllVariableItems(dataTypes, cancellationToken);
                }

                // A leading '$' is accepted only as part of the global key. Any other '$' prefix
                // gets an empty list.
                if (AutoCompletionInfo.NormalizedIdentifier[0] == '$' &&
                    !AutoCompletionInfo.NormalizedIdentifier.StartsWith(BindingConstants.GlobalKey,
                        StringComparison.Ordinal))
                    return AutoCompletionProviderBase.Empty();

                // Text that is not a valid object name cannot match a variable, so no query is
                // made.
                if (!AutoCompletionHelper.IsValidObjectName(AutoCompletionInfo.NormalizedIdentifier))
                    return AutoCompletionProviderBase.Empty();

                // The search uses the non-zero-based-index form of the identifier, not the
                // normalized form checked above.
                return GetVariableAutoCompletionListAsync(AutoCompletionInfo.NonZeroBasedIndexIdentifier, dataTypes,
                    cancellationToken);
            }

            private Task<ICollection<AutoCompletionItem>> GetAllVariableItems(
                ICollection<string> dataTypes, CancellationToken cancellationToken)
            {
                // No whitelist means every root variable qualifies. With a whitelist, variables
                // with a UDT type pass whatever their data type, and the others must have a listed
                // data type.
                if (dataTypes.Count == 0)
                {
                    return GetItemsByFilterAsync(
                        v => v.FolderId == null && v.ParentId == null,
                        f => f.ParentId == null, false, cancellationToken);
                }

                return GetItemsByFilterAsync(
                    v => v.FolderId == null && v.ParentId == null && (v.UdtType != null || dataTypes.Contains(v.DataType)),
                    f => f.ParentId == null, false, cancellationToken);
            }

            private async Task<ICollection<AutoCompletionItem>> GetVariableAutoCompletionListAsync(string identifier,
                ICollection<string> dataTypes, CancellationToken cancellationToken)
            {
                // In a text editor the global key is stripped anywhere in the identifier, so the
                // name lookups below see the name without it.
                if (AutoCompletionRequest.IsTextEditor)
                {
                    identifier = identifier.Replace(BindingConstants.GlobalKey, string.Empty);
                }

                var lastSepIndex = identifier.LastIndexOf('.');
                // A leading dot leaves an empty parent path, so the method returns null instead of
                // a list.
                if (lastSepIndex == 0)
                    return null;

                if (lastSepIndex < 0)
                {
                    // 没有分隔符的情况下只需要查询根目录下的变量，不需要再查询对应的属性及子对象。
                    return await GetRootVariables(identifier, null, dataTypes, cancellationToken).ConfigureAwait(false);
                }

                // Everything before the last dot is the parent path. For example, "M1.X.V" gives
                // the parent "M1.X" and the search fragment "V". The fragment may be empty, as
                // with "M1.", and then the prefix match takes every name.
                var folderAndVariableIdName = identifier.Substring(0, lastSepIndex);
                var parentInfo = await GetParentFolderAndVariableIdAsync(folderAndVariableIdName, cancellationToken)
                    .ConfigureAwait(false);
                // An unresolved parent path yields null, not an empty list.
                if (parentInfo == null)
                    return null;

                var varName = identifier.Substring(lastSepIndex + 1);

                // The parent resolved to a folder only, so the fragment is searched among that
                // folder's variables and subfolders.
                if (parentInfo.VariableId == null)
                {
                    return await GetRootVariables(varName, parentInfo.FolderId, dataTypes, cancellationToken)
                        .ConfigureAwait(false);
                }
                
                // A non-array primitive variable has no child variables, so only its properties
                // can follow the dot. When the request excludes properties, the result is null.
                if (!parentInfo.IsArray && VariableType.IsPrimitiveType(parentInfo.DataType))
                {
                    return AutoCompletionRequest.ExcludeProperties
                        ? null
                        : await GetProperties(varName, parentInfo.VariableId.Value).ConfigureAwait(false);
                }

                // 如果不是基本类型，那就带上父级对象名
                varName = PropertySystem.PropertyExtensions.JoinPropertyNames(parentInfo.VariableName, varName);

                // The search text now holds the parent's name joined with the fragment, so the
                // prefix match runs against the child's stored name, which includes the parent
                // part.
                return await GetChildVariables(varName, parentInfo.FolderId, parentInfo.VariableId.Value,
                    dataTypes, cancellationToken).ConfigureAwait(false);
            }

            /// <summary>
            /// A null folderId selects the root. Variables must have no parent variable, and both
            /// variables and subfolders are matched by name prefix (searchText + "%"). The
            /// data-type rule is the same as for the all-root query.
            /// </summary>
            private Task<ICollection<AutoCompletionItem>> GetRootVariables(string searchText, Guid? folderId,
                ICollection<string> dataTypes, CancellationToken cancellationToken)
            {
                Task<ICollection<AutoCompletionItem>> variablesTask;
                if (dataTypes.Count == 0)
                {
                    variablesTask = GetItemsByFilterAsync(
                        v => v.FolderId == folderId && v.ParentId == null && EF.Functions.LikeEx(v.Name, searchText + "%"),
                        f => f.ParentId == folderId && EF.Functions.LikeEx(f.Name, searchText + "%"), false,
                        cancellationToken);
                }
                else
                {
                    variablesTask = GetItemsByFilterAsync(
                        v => v.FolderId == folderId && v.ParentId == null &&
                             (v.UdtType != null || dataTypes.Contains(v.DataType)) &&
                             EF.Functions.LikeEx(v.Name, searchText + "%"),
                        f => f.ParentId == folderId && EF.Functions.LikeEx(f.Name, searchText + "%"),
                        false,
                        cancellationToken);
                }

                return variablesTask;
            }

            /// <summary>
            /// Subfolders are not searched here (null folder filter). isChildVariable is true, so
            /// the names shown are cut to the part after the last dot.
            /// </summary>
            private Task<ICollection<AutoCompletionItem>> GetChildVariables(string searchText, Guid? folderId,
                Guid parentId, ICollection<string> dataTypes, CancellationToken cancellationToken)
            {
                Task<ICollection<AutoCompletionItem>> variablesTask;
                if (dataTypes.Count == 0)
                {
                    variablesTask = GetItemsByFilterAsync(
                        v => v.FolderId == folderId && v.ParentId == parentId &&
                             EF.Functions.LikeEx(v.Name, searchText + "%"),
                        null, true, cancellationToken);
                }
                else
                {
                    variablesTask = GetItemsByFilterAsync(
                        v => v.FolderId == folderId && v.ParentId == parentId &&
                             (v.UdtType != null || dataTypes.Contains(v.DataType)) &&
                             EF.Functions.LikeEx(v.Name, searchText + "%"),
                        null, true, cancellationToken);
                }

                return variablesTask;
            }

            /// <summary>
            /// Either filter may be null, and a null filter skips that query. Folder items are
            /// built from the folder name alone and are listed before the variables. Union drops
            /// items that AutoCompletionItem's equality treats as the same. If both filters are
            /// null, the result is an empty array without any query.
            /// </summary>
            private async Task<ICollection<AutoCompletionItem>> GetItemsByFilterAsync(
                Expression<Func<Variable, bool>> variableFilter,
                Expression<Func<VariableFolder, bool>> folderFilter, bool isChildVariable,
                CancellationToken cancellationToken)
            {
                const string folderObjectType = nameof(ObjectType.VariableFolder);

                var folder = folderFilter == null
                    ? null
                    : _variableService.GetByFilterAsync(folderFilter, f => f.Name, cancellationToken)
                        .Select(f => new AutoCompletionItem(f, folderObjectType, Kind.Variable),
                            cancellationToken);

                var variables = variableFilter == null
                    ? null
                    : GetVariableItemsAsync(variableFilter, isChildVariable, cancellationToken);

                if (variables == null && folder == null)
                    return Array.Empty<AutoCompletionItem>();
                
                var data = folder == null ? variables : (variables == null ? folder : folder.Union(variables));
                return await data.ToListAsync(cancellationToken).ConfigureAwait(false);
            }

            /// <summary>
            /// Yields the variables that match the filter. For each matched array it then walks
            /// down its elements one level per query, until a level contains no arrays.
            /// </summary>
            private async IAsyncEnumerable<AutoCompletionItem> GetVariableItemsAsync(
                Expression<Func<Variable, bool>> variableFilter, bool isChildVariable,
                [EnumeratorCancellation] CancellationToken cancellationToken)
            {
                // Each top-level array's id is mapped to its displayed name, which becomes the
                // primary order key of all its descendants.
                var variableObjectType = nameof(ObjectType.Variable);
                var parentIds = new Dictionary<Guid, string>();
                await foreach (var item in _variableService.GetByFilterAsync(variableFilter,
                        v => new VInfo {IsArray = v.IsArray, VariableId = v.UniqueId, VariableName = v.Name}, cancellationToken)
                    .ConfigureAwait(false))
                {
                    var variableName = TrimParentName(item.VariableName, isChildVariable);
                    yield return new AutoCompletionItem(variableName, variableObjectType, Kind.Variable);

                    // Only arrays with an id are remembered. A non-array match ends here and its
                    // children are not fetched.
                    if (item.IsArray && item.VariableId != null)
                        parentIds.Add(item.VariableId.Value, variableName); // 为了子集变量对称变量时查找父级
                }

                // No array matched, so no element queries are made.
                if (parentIds.Count <= 0)
                    yield break;

                var secondCollection = new Dictionary<Guid, string>();
                var thirdCollection = new Dictionary<Guid, string>();
                var l = parentIds.Keys;
                // A single query fetches the direct elements of all matched arrays through a
                // Contains over their ids.
                await foreach (var item in _variableService.GetByFilterAsync<Variable, VInfo>(
                        v => v.ParentId != null && l.Contains(v.ParentId.Value),
                        v => new VInfo
                        {
                            IsArray = v.IsArray, VariableId = v.UniqueId, ParentVariableId = v.ParentId, VariableName = v.Name,
                            Order = v.Order
                        }, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    // Element names are always cut after the last dot, whatever isChildVariable
                    // says. Each element sorts under its array's displayed name, then by its own
                    // Order.
                    yield return new AutoCompletionItem(
                        TrimParentName(item.VariableName, true), variableObjectType, Kind.Variable)
                    {
                        PrimaryOrderKey = parentIds[item.ParentVariableId!.Value],
                        SecondaryOrder = item.Order
                    };

                    // Nested arrays go forward to the next level. thirdCollection keeps their ids,
                    // and secondCollection maps each id to the order key of its top-level array,
                    // not its own name.
                    if (item.IsArray && item.VariableId != null)
                    {
                        var variableName = TrimParentName(item.VariableName, isChildVariable);
                        thirdCollection.Add(item.VariableId.Value, variableName);
                        secondCollection.Add(item.VariableId.Value, parentIds[item.ParentVariableId.Value]);
                    }
                }

                // From here on, parentIds gives only the ids to query, and orderKeys gives the
                // inherited key for each id.
                parentIds = thirdCollection;
                var orderKeys = secondCollection;

                // Example: array A, shown as "Arr", has element B, which is itself an array. The
                // elements of B are fetched in the first pass of this loop and get "Arr" as their
                // PrimaryOrderKey, so the whole tree stays grouped under "Arr".
                while (parentIds.Count > 0)
                {
                    // The current level is copied to a local so the query expression does not see
                    // the swaps made at the end of this pass.
                    var levelParentIds = parentIds;
                    secondCollection = new();
                    thirdCollection = new();
                    await foreach (var item in _variableService.GetByFilterAsync<Variable, VInfo>(
                            v => v.ParentId != null && levelParentIds.Keys.Contains(v.ParentId.Value),
                            v => new VInfo
                            {
                                IsArray = v.IsArray, VariableId = v.UniqueId, ParentVariableId = v.ParentId,
                                VariableName = v.Name, Order = v.Order
                            }, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
                    {
                        yield return new AutoCompletionItem(
                                TrimParentName(item.VariableName, true),
                                variableObjectType, Kind.Variable)
                        {
                            PrimaryOrderKey = orderKeys[item.ParentVariableId!.Value],
                            SecondaryOrder = item.Order
                        };

                        if (item.IsArray && item.VariableId != null)
                        {
                            var variableName = TrimParentName(item.VariableName, isChildVariable);
                            thirdCollection.Add(item.VariableId.Value, variableName);
                            secondCollection.Add(item.VariableId.Value, orderKeys[item.ParentVariableId!.Value]);
                        }
                    }

                    // The arrays found at this level become the parents for the next pass. The
                    // loop ends when a level holds no arrays.
                    parentIds = thirdCollection;
                    orderKeys = secondCollection;
                }
            }

            /// <summary>
            /// Example: "Arr.E1" gives "E1" when isChildVariable is true. A name without a dot, or
            /// any name when isChildVariable is false, comes back unchanged.
            /// </summary>
            private static string TrimParentName(string name, bool isChildVariable)
            {
                if (!isChildVariable)
                    return name;

                var lastSepIndex = name.LastIndexOf('.');
                return lastSepIndex >= 0 ? name.Substring(lastSepIndex + 1) : name;
            }
            
            #region Methods For Full Variable Name

            /// <summary>
            /// 主要用来做变量属性的自动完成。
            /// 在进行查询时需要用全名称去查询。
            /// </summary>
            private async Task<VInfo> GetParentFolderAndVariableIdAsync(string fullName,
                CancellationToken cancellationToken)
            {
                // 分割收集到的字符，如 M1.V1 就会分割成 [M1, V1]
                var names = fullName.SplitPropertyNames();

                // index is the position of the deepest path segment that matched a folder, or -1
                // when no folder matched.
                var (folderInfo, index) =
                    await GetLastFolderIdByNamesAsync(names, cancellationToken).ConfigureAwait(false);
                if (folderInfo == null)
                {
                    // No folder on the path, so the whole path is looked up as a variable at the
                    // root (null folder id).
                    return await GetVariableByNameAsync(fullName, null, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // The whole path is a folder. Returning only FolderId, with VariableId null,
                    // makes the caller search inside that folder.
                    if (index == names.Length - 1)
                        return new VInfo {FolderId = folderInfo.Id};

                    // 重新用找到路径的节点的下位的名称来组成完整名称。
                    var newName = names.CombinePropertyNames(index + 1);
                    // For example, "M1.X.V1" with folder "M1.X" found at index 1 looks up "V1"
                    // inside folder X.
                    return await GetVariableByNameAsync(newName, folderInfo, cancellationToken)
                        .ConfigureAwait(false);
                }
            }

            /// <summary>
            /// 通过单个名称逐级匹配所有层级的目录算法。
            /// </summary>
            private async Task<(FInfo f, int index)> GetLastFolderIdByNamesAsync(IList<string> names,
                CancellationToken cancellationToken)
            {
                // One query loads every folder whose name equals any segment. Folders with the
                // same name elsewhere in the tree are told apart below by their full names.
                var folderNames = await _variableService
                    .GetByFilterAsync<VariableFolder, FInfo>(
                        f => names.Contains(f.Name),
                        f => new()
                        {
                            Id = f.UniqueId, Name = f.Name, FullName = f.FullName
                        }, cancellationToken)
                    .ToListAsync(cancellationToken).ConfigureAwait(false);

                // 匹配时，只要匹配到一个等于变量路径所包含的文件夹的数量即为匹配目录成功。
                // 如 M1.X.V1，可能会匹配到 M1，M1.X，那么从右往左先寻找 X。
                for (var i = names.Count - 1; i >= 0; i--)
                {
                    // A folder matches only if its own name equals segment i and its split full
                    // name equals segments 0 through i, compared ordinally.
                    var folder = folderNames.FirstOrDefault(f =>
                        string.Equals(f.Name, names[i], StringComparison.Ordinal) &&
                        f.FullName.SplitPropertyNames().SequenceEqual(names.Take(i + 1), StringComparer.Ordinal));
                    if (folder != null)
                    {
                        return (folder, i);
                    }
                }

                // (null, -1) tells the caller that no segment prefix names a folder.
                return (null, -1);
            }

            /// <summary>
            /// 在获得变量路径以后，选择一个按名称获得变量的方法。
            /// </summary>
            private Task<VInfo> GetVariableByNameAsync(string name, FInfo folderInfo,
                CancellationToken cancellationToken)
            {
                // A name that contains the indirect-variable separator is resolved by full name
                // through the service, and any other name by an exact match inside the folder.
                return name.IndexOf(BindingConstants.IndirectVariableSeparatorCh) >= 0
                    ? GetVariableInfoByIndirectNameAsync(name, folderInfo, cancellationToken)
                    : GetVariableByExactNameAsync(name, folderInfo, cancellationToken);
            }

            /// <summary>
            /// 处理完整名称的匹配算法。
            /// </summary>
            private async Task<VInfo> GetVariableByExactNameAsync(string name, FInfo folderInfo,
                CancellationToken cancellationToken)
            {
                // With no folder, the id is null, so the exact-name match is made among root
                // variables.
                var folderId = folderInfo?.Id;
                var vInfo = await _variableService.GetByFilterAsync<Variable, VInfo>(
                        v => v.FolderId == folderId && v.Name == name,
                        v => new VInfo
                        {
                            VariableId = v.UniqueId,
                            DataType = v.DataType, IsArray = v.IsArray
                        }, cancellationToken)
                    .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

                // null tells the caller that the parent path names no variable.
                if (vInfo == null)
                    return null;

                // VariableName here is the name relative to the folder, the same text that was
                // matched.
                vInfo.FolderId = folderId;
                vInfo.VariableName = name;

                return vInfo;
            }

            /// <summary>
            /// 处理间接名称的匹配算法。
            /// </summary>
            private async Task<VInfo> GetVariableInfoByIndirectNameAsync(string name, FInfo folderInfo,
                CancellationToken cancellationToken)
            {
                // The service is given a full name: the folder's full name with the name appended,
                // or the bare name when no folder was found.
                var names = folderInfo == null
                    ? new[] {name}
                    : new[] {folderInfo.FullName.AppendObjectName(name)};
                var variable = await _variableService.GetByNamesAsync<Variable>(names, null, cancellationToken)
                    .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

                if (variable == null)
                    return null;

                // Unlike the exact lookup, VariableName here is the variable's full name. This is
                // the value the caller joins with the fragment for the child search.
                return new VInfo
                {
                    VariableId = variable.UniqueId,
                    DataType = variable.DataType,
                    IsArray = variable.IsArray,
                    FolderId = variable.FolderId, // 注意 这里不能使用传入的目录 Id，因为此时 name 可能是名称，也有可能是间接名称。
                    VariableName = variable.FullName
                };
            }

            /// <summary>
            /// Properties come from the condition checker together with their status. The helper
            /// then keeps those that match searchText and turns them into items.
            /// </summary>
            private async Task<ICollection<AutoCompletionItem>> GetProperties(string searchText,
                Guid variableId)
            {
                var objectInfo = new ObjectInfo(ObjectType.Variable, null, variableId);
                var props = await _conditionChecker
                    .GetPropertiesWithStatusAsync(objectInfo, AutoCompletionRequest.StoreInfo)
                    .ConfigureAwait(false);
                return AutoCompletionHelper.FilterAndCreatePropertyItems(
                    PropertyDefinitionStore, ObjectType.Variable, null, searchText, props);
            }

            /// <summary>
            /// One projection shape for every variable query. Each query fills only the members it
            /// needs, for example Order and ParentVariableId only in the element queries, and
            /// FolderId only in the name-resolution methods.
            /// </summary>
            private sealed class VInfo
            {
                public Guid? VariableId { get; set; }
                public Guid? ParentVariableId { get; set; }
                public Guid? FolderId { get; set; }
                public string DataType { get; set; }
                public bool IsArray { get; set; }
                public string VariableName { get; set; }
                public long Order { get; set; }
            }

            /// <summary>
            /// Folder projection used to match path segments. FullName is split and compared
            /// against the leading segments of the typed path.
            /// </summary>
            private sealed class FInfo
            {
                public Guid Id { get; set; }
                public string Name { get; set; }
                public string FullName { get; set; }
            }

            #endregion
        }
    }

    #endregion
}
