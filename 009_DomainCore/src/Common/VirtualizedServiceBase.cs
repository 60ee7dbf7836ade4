/*
 * Provides store-backed reads and writes for any model type. Each public method forwards to a
 * protected virtual "Override" method, and by default that method asks the repository factory for
 * a new repository bound to this service's StoreInfo. Reads pass straight through. Adds, updates,
 * patches and deletes go through a private core method that opens a shared validation context for
 * the length of the call and passes its current validation context to the override. The core
 * method then returns only the change collection. The default write overrides call the repository,
 * then FinalizeChangesAndNotifyAsync, then an optional completion hook.
 */
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using static Bellero.Shared.Exceptions;

#nullable enable

namespace Domain.Core.Common
{
  /// <summary>
  /// 可虚拟的服务基类，用于实现依赖于存储的服务
  /// </summary>
  abstract class VirtualizedServiceBase : NonVirtualizedServiceBase, IServiceBase
  {
    /// <summary>
    /// 初始化一个新的 <see cref="VirtualizedServiceBase"/> 类的实例
    /// </summary>
    /// <param name="storeInfo">存储实例信息</param>
    /// <param name="repositoryFactory">仓储工厂</param>
    protected VirtualizedServiceBase(StoreInfo storeInfo, IRepositoryFactory repositoryFactory,
      IServiceDependencies serviceDependencies) : base(storeInfo, serviceDependencies)
    {
      // A null factory is rejected at construction, so CreateRepository can call the factory
      // without a check. The thrown exception is whatever the imported ArgumentNull helper builds.
      RepositoryFactory = repositoryFactory ?? throw ArgumentNull(nameof(repositoryFactory));
    }

    /// <summary>
    /// 获取服务的仓储工厂
    /// </summary>
    protected IRepositoryFactory RepositoryFactory { get; }

    #region GetXXX Interface Implementation

    /// <summary>
    /// 获取指定ID的对象。
    /// 该方法为 <see cref="GetByIdOverrideAsync{TObject}(Guid, GetOptions, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="id">对象ID</param>
    /// <param name="options">获取的选项</param>
    public Task<TModel?> GetByIdAsync<TModel>(Guid id, GetOptions? options = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // Every public read method only forwards its arguments. Overriding the matching Override
      // method changes the behaviour for all callers of the public method.
      return GetByIdOverrideAsync<TModel>(id, options, cancellationToken);
    }

    /// <summary>
    /// 派生类实现指定ID的对象获取逻辑。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <param name="id">对象ID</param>
    /// <param name="options">获取的选项</param>
    protected virtual Task<TModel?> GetByIdOverrideAsync<TModel>(Guid id, GetOptions? options,
      CancellationToken cancellationToken) where TModel : class
    {
      // CreateRepository asks the factory on every call, and this class holds no repository of its
      // own, so each operation works through the repository returned for that call.
      return CreateRepository<TModel>().GetByIdAsync(id, options, cancellationToken);
    }

    /// <summary>
    /// 获取指定ID集合中的对象集合。
    /// 该方法为 <see cref="GetByIdsOverrideAsync{TModel}(ICollection{Guid}, GetOptions, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="ids">对象ID集合</param>
    /// <param name="options">获取的选项</param>
    public IAsyncEnumerable<TModel?> GetByIdsAsync<TModel>(ICollection<Guid> ids = null, GetOptions? options = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // ids defaults to null and is forwarded unchanged. Neither this method nor the default
      // override checks it, so the repository decides what a null or empty collection returns.
      return GetByIdsOverrideAsync<TModel>(ids, options, cancellationToken);
    }

    /// <summary>
    /// 派生类实现指定ID集合中的对象集合获取逻辑。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <param name="ids">对象ID集合</param>
    /// <param name="options">获取的选项</param>
    protected virtual IAsyncEnumerable<TModel?> GetByIdsOverrideAsync<TModel>(ICollection<Guid> ids,
      GetOptions? options, CancellationToken cancellationToken) where TModel : class
    {
      // Enumeration is deferred to the repository's async sequence. This method does not await or
      // buffer the results.
      return CreateRepository<TModel>().GetByIdsAsync(ids, options, cancellationToken);
    }

    /// <summary>
    /// 获取指定名称（不合并父目录获取的名称）集合中的对象集合。
    /// 该方法为 <see cref="GetByNamesOverrideAsync{TModel}(ICollection{string}, GetOptions, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="fullNames">名称集合</param>
    /// <param name="options">获取的选项</param>
    public IAsyncEnumerable<TModel?> GetByNamesAsync<TModel>(ICollection<string> fullNames, GetOptions? options = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // fullNames is forwarded without a null check, so any validation happens in the override or
      // the repository.
      return GetByNamesOverrideAsync<TModel>(fullNames, options, cancellationToken);
    }

    /// <summary>
    /// 派生类实现指定名称（不合并父目录获取的名称）集合中的对象集合获取逻辑。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <param name="fullNames">路径集合</param>
    /// <param name="options">获取的选项</param>
    protected virtual IAsyncEnumerable<TModel?> GetByNamesOverrideAsync<TModel>(ICollection<string> fullNames,
      GetOptions? options, CancellationToken cancellationToken = default) where TModel : class
    {
      // This override, unlike its siblings, gives cancellationToken a default, so a derived call
      // may omit it.
      return CreateRepository<TModel>().GetByNamesAsync(fullNames, options, cancellationToken);
    }

    /// <summary>
    /// 通过筛选条件获取列表。
    /// 该方法为 <see cref="GetByFilterOverrideAsync{TModel}(Expression{Func{TModel, bool}}, GetOptions, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="predicate">筛选条件——筛选语句</param>
    /// <param name="options">获取的选项</param>
    public IAsyncEnumerable<TModel?> GetByFilterAsync<TModel>(Expression<Func<TModel, bool>> predicate = null,
      GetOptions? options = null, CancellationToken cancellationToken = default) where TModel : class
    {
      // A null predicate is passed through as is. The repository decides whether null means no
      // filter.
      return GetByFilterOverrideAsync<TModel>(predicate, options, cancellationToken);
    }

    /// <summary>
    /// 派生类实现通过筛选条件获取列表的逻辑。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <param name="predicate">筛选条件——筛选语句</param>
    /// <param name="options">获取的选项</param>
    protected virtual IAsyncEnumerable<TModel?> GetByFilterOverrideAsync<TModel>(Expression<Func<TModel, bool>> predicate,
      GetOptions? options, CancellationToken cancellationToken) where TModel : class
    {
      return CreateRepository<TModel>().GetByFilterAsync(predicate, options, cancellationToken);
    }

    /// <summary>
    /// 通过筛选条件获取列表。
    /// 该方法为 <see cref="GetByFilterOverrideAsync{TModel, TResult}(Expression{Func{TModel, bool}}, Expression{Func{TModel, TResult}}, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="predicate">筛选条件——筛选语句</param>
    /// <param name="selector">对象的数据投影筛选表达式</param>
    public IAsyncEnumerable<TResult> GetByFilterAsync<TModel, TResult>(Expression<Func<TModel, bool>> predicate,
      Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken = default) where TModel : class
    {
      // TModel and TResult are inferred from the two expressions, so this call binds to the
      // projecting override and not to the GetOptions overload.
      return GetByFilterOverrideAsync(predicate, selector, cancellationToken);
    }

    /// <summary>
    /// 派生类实现通过筛选条件获取列表的逻辑。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作。
    /// </summary>
    /// <param name="predicate">筛选条件——筛选语句</param>
    /// <param name="selector">对象的数据投影筛选表达式</param>
    protected virtual IAsyncEnumerable<TResult> GetByFilterOverrideAsync<TModel, TResult>(
      Expression<Func<TModel, bool>> predicate, Expression<Func<TModel, TResult>> selector,
      CancellationToken cancellationToken) where TModel : class
    {
      // The selector goes to the repository as an expression tree. It is not compiled here, which
      // leaves the repository free to translate the projection.
      return CreateRepository<TModel>().GetByFilterAsync(predicate, selector, cancellationToken);
    }

    /// <summary>
    /// 通过Name获取ID集合。
    /// </summary>
    /// <param name="names">Name集合</param>
    public IAsyncEnumerable<NameIdPair?> GetIdsByNamesAsync<TModel>(ICollection<string> names,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // Each name maps to at most one NameIdPair entry in the sequence. Entries are nullable, and
      // the repository decides how unmatched names are reported.
      return GetIdsByNamesOverrideAsync<TModel>(names, cancellationToken);
    }

    /// <summary>
    /// 派生类实现通过Name获取ID集合的逻辑。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    /// <param name="names">Name集合</param>
    protected virtual IAsyncEnumerable<NameIdPair?> GetIdsByNamesOverrideAsync<TModel>(ICollection<string> names,
      CancellationToken cancellationToken) where TModel : class
    {
      // Like the other reads, this builds a fresh repository for TModel on each call.
      return CreateRepository<TModel>().GetIdsByNamesAsync(names, cancellationToken);
    }

    /// <summary>
    /// 通过筛选条件获取ID，并返回ID与Name的数据
    /// 该方法为 <see cref="GetNamesAndIdsOverrideAsync{TModel}(Expression{Func{TModel,bool}}, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="predicate">筛选条件</param>
    public IAsyncEnumerable<NameIdPair?> GetNamesAndIdsAsync<TModel>(Expression<Func<TModel, bool>> predicate = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // A null predicate is forwarded unchanged, just as in the GetByFilter methods.
      return GetNamesAndIdsOverrideAsync<TModel>(predicate, cancellationToken);
    }

    /// <summary>
    /// 派生类实现通过筛选条件获取ID的逻辑，并返回ID与Name的数据
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    /// <param name="predicate">筛选条件</param>
    protected virtual IAsyncEnumerable<NameIdPair?> GetNamesAndIdsOverrideAsync<TModel>(Expression<
      Func<TModel, bool>> predicate, CancellationToken cancellationToken) where TModel : class
    {
      return CreateRepository<TModel>().GetNamesAndIdsAsync(predicate, cancellationToken);
    }

    /// <summary>
    /// 获取指定ID集合中对象的元数据信息 (CreatorId, CreateTime, ModifierId, ModifyTime)。
    /// 该方法为 <see cref="GetSourceMetadataOverrideAsync{TModel}(ICollection{Guid}, CancellationToken)"/> 的代理方法。
    /// </summary>
    public Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync<TModel>(ICollection<Guid> objectIds,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // The returned dictionary is keyed by object ID. Which IDs appear for unknown objects is
      // left to the repository.
      return GetSourceMetadataOverrideAsync<TModel>(objectIds, cancellationToken);
    }

    /// <summary>
    /// 派生类实现指定ID集合中对象的元数据信息 (CreatorId, CreateTime, ModifierId, ModifyTime)。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    protected virtual Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataOverrideAsync<TModel>(
      ICollection<Guid> objectIds, CancellationToken cancellationToken) where TModel : class
    {
      return CreateRepository<TModel>().GetSourceMetadataAsync(objectIds, cancellationToken);
    }

    #endregion

    #region GetXXXCount Interface Implementation

    /// <summary>
    /// 获取指定的对象种类中所有对象的数量。
    /// 该方法为 <see cref="GetAllCountOverrideAsync{TObject}(CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <typeparam name="TModel">要获取数量的对象种类</typeparam>
    public Task<int> GetAllCountAsync<TModel>(CancellationToken cancellationToken = default) where TModel : class
    {
      // The count is for the whole TModel set with no filter, so it can differ from GetCountAsync
      // with a predicate.
      return GetAllCountOverrideAsync<TModel>(cancellationToken);
    }

    /// <summary>
    /// 派生类实现指定的对象种类中所有对象的数量获取。
    /// 基类中使用 <see cref="CreateRepository{TObject}"/> 进行操作
    /// </summary>
    protected virtual Task<int> GetAllCountOverrideAsync<TModel>(CancellationToken cancellationToken)
      where TModel : class
    {
      // The count is delegated to the repository for TModel.
      return CreateRepository<TModel>().GetAllCountAsync(cancellationToken);
    }

    /// <summary>
    /// 获取所有满足指定筛选条件的对象数量（不考虑分页设置）。
    /// 该方法为 <see cref="GetCountOverrideAsync{TModel}(Expression{Func{TModel, bool}}, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="predicate">筛选条件，为空时获取所有满足类型的对象数量</param>
    public Task<int> GetCountAsync<TModel>(Expression<Func<TModel, bool>> predicate,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // The two GetCountAsync overloads forward to two separate virtual overrides. A derived
      // service that changes counting must override both, or callers of the other overload keep
      // the repository behaviour.
      return GetCountOverrideAsync<TModel>(predicate, cancellationToken);
    }

    /// <summary>
    /// 获取所有满足指定筛选条件的对象数量（不考虑分页设置）。
    /// 该方法为 <see cref="GetCountOverrideAsync{TModel}(Expression{Func{TModel, bool}}, GetCountOptions, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="predicate">筛选条件，为空时获取所有满足类型的对象数量</param>
    /// <param name="options">获取对象数量的选项</param>
    public Task<int> GetCountAsync<TModel>(Expression<Func<TModel, bool>> predicate, GetCountOptions options,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // options is passed through without a null check or a default, unlike the add and update
      // paths.
      return GetCountOverrideAsync<TModel>(predicate, options, cancellationToken);
    }

    /// <summary>
    /// 派生类实现所有满足指定筛选条件的对象数量（不考虑分页设置）获取。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <param name="predicate">筛选条件，为空时获取所有满足类型的对象数量</param>
    protected virtual Task<int> GetCountOverrideAsync<TModel>(Expression<Func<TModel, bool>> predicate,
      CancellationToken cancellationToken) where TModel : class
    {
      // The counting rules for this overload come entirely from the repository.
      return CreateRepository<TModel>().GetCountAsync(predicate, cancellationToken);
    }

    /// <summary>
    /// 派生类实现所有满足指定筛选条件的对象数量（不考虑分页设置）获取。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    protected virtual Task<int> GetCountOverrideAsync<TModel>(Expression<Func<TModel, bool>> predicate,
      GetCountOptions options, CancellationToken cancellationToken) where TModel : class
    {
      // This is the options-aware variant. A derived override of only the other
      // GetCountOverrideAsync leaves this one on the repository.
      return CreateRepository<TModel>().GetCountAsync(predicate, options, cancellationToken);
    }

    /// <summary>
    /// 获取所有满足指定筛选条件的对象数量（考虑分页设置）。
    /// 该方法为 <see cref="GetCountForPagingOverrideAsync{TModel}(PageFilters, CancellationToken)"/> 的代理方法。
    /// </summary>
    public Task<int> GetCountForPagingAsync<TModel>(PageFilters filters, CancellationToken cancellationToken = default)
      where TModel : class
    {
      // PageFilters, not a predicate, carries the filter here, so the count matches what paging
      // over the same filters would return.
      return GetCountForPagingOverrideAsync<TModel>(filters, cancellationToken);
    }

    /// <summary>
    /// 派生类实现所有满足指定筛选条件的对象数量（考虑分页设置）。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    protected virtual Task<int> GetCountForPagingOverrideAsync<TModel>(PageFilters filters,
      CancellationToken cancellationToken) where TModel : class
    {
      // The count for paging is delegated to the repository for TModel.
      return CreateRepository<TModel>().GetCountForPagingAsync(filters, cancellationToken);
    }

    #endregion

    #region GetXXXByYY Interface Implementation

    /// <summary>
    /// 获取满足指定筛选条件以及要求的页的数据。
    /// 该方法为 <see cref="GetByPageOverrideAsync{TModel}(PageRequest, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <returns>查询并分页后得到的对象表达式，由调用者负责调用对应的表达式解析</returns>
    /// <param name="pageRequest">分页要求</param>
    public IAsyncEnumerable<TModel?> GetByPageAsync<TModel>(PageRequest pageRequest,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // The result is an async sequence of the requested page only. Nothing is read until the
      // caller enumerates it.
      return GetByPageOverrideAsync<TModel>(pageRequest, cancellationToken);
    }

    /// <summary>
    /// 根据查询条件和下标序号寻找对应的单个对象。
    /// 该方法为 <see cref="GetByIndexOverrideAsync{TModel}(PageRequest, int, CancellationToken)"/>代理方法。
    /// </summary>
    /// <param name="pageRequest">查询条件，可用来指定每页的数据数量、排序方式等信息</param>
    /// <param name="index">下标序号</param>
    /// <returns>下标序号不在有效范围时不返回任何数据，返回对应的查询结果表达式。</returns>
    public Task<TModel?> GetByIndexAsync<TModel>(PageRequest pageRequest, int index,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // index is forwarded unchecked. Range handling for negative or too-large values belongs to
      // the override.
      return GetByIndexOverrideAsync<TModel>(pageRequest, index, cancellationToken);
    }

    /// <summary>
    /// 派生类实现根据查询条件和下标序号寻找对应的单个对象。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <param name="pageRequest">查询条件，可用来指定每页的数据数量、排序方式等信息</param>
    /// <param name="index">下标序号</param>
    protected virtual Task<TModel?> GetByIndexOverrideAsync<TModel>(PageRequest pageRequest, int index,
      CancellationToken cancellationToken) where TModel : class
    {
      // The repository applies the pageRequest ordering before selecting the single item at index.
      return CreateRepository<TModel>().GetByIndexAsync(pageRequest, index, cancellationToken);
    }

    /// <summary>
    /// 派生类实现获取指定筛选条件以及要求的页的数据。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    /// <returns>查询并分页后得到的对象</returns>
    /// <param name="pageRequest">分页要求</param>
    protected virtual IAsyncEnumerable<TModel?> GetByPageOverrideAsync<TModel>(PageRequest pageRequest,
      CancellationToken cancellationToken) where TModel : class
    {
      // The page is delegated to the repository for TModel.
      return CreateRepository<TModel>().GetByPageAsync(pageRequest, cancellationToken);
    }

    /// <summary>
    /// 获取满足指定筛选条件以及要求的范围页的对象ID集合。
    /// 该方法为 <see cref="GetIdsByRangeOverrideAsync{TModel}(PageRequest, RangeCollection, bool, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="pageRequest">分页要求</param>
    /// <param name="ranges">范围集合</param>
    /// <param name="onlyParents">是否只获取顶级父对象，若为false，则将子对象也作为父对象一起获取</param>
    public Task<IList<Guid>> GetIdsByRangeAsync<TModel>(PageRequest pageRequest, RangeCollection ranges,
      bool onlyParents, CancellationToken cancellationToken = default) where TModel : class
    {
      // onlyParents is forwarded as is; the parent and child handling it selects is carried out by
      // the repository.
      return GetIdsByRangeOverrideAsync<TModel>(pageRequest, ranges, onlyParents, cancellationToken);
    }

    /// <summary>
    /// 派生类实现获取指定筛选条件以及要求的范围页的对象ID集合。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    /// <param name="pageRequest">分页要求</param>
    /// <param name="ranges">范围集合</param>
    /// <param name="onlyParents">是否只获取顶级父对象，若为false，则将子对象也作为父对象一起获取</param>
    protected virtual Task<IList<Guid>> GetIdsByRangeOverrideAsync<TModel>(PageRequest pageRequest, RangeCollection ranges,
      bool onlyParents, CancellationToken cancellationToken) where TModel : class
    {
      // The result is a materialized list of IDs, not a lazy sequence like the other range-free
      // reads.
      return CreateRepository<TModel>().GetIdsByRangeAsync(pageRequest, ranges, onlyParents, cancellationToken);
    }

    /// <summary>
    /// 根据筛选条件查询指定对象的下标序号。
    /// 该方法为 <see cref="GetIndexByIdOverrideAsync{TModel}(PageRequest, Guid, CancellationToken)"/> 代理方法。
    /// </summary>
    /// <param name="pageRequest">查询条件，可用来指定每页的数据数量、排序方式等信息</param>
    /// <param name="id">要查询的对象ID</param>
    public Task<int?> GetIndexByIdAsync<TModel>(PageRequest pageRequest, Guid id, CancellationToken cancellationToken = default)
      where TModel : class
    {
      // The result is a nullable int. Its meaning when the ID does not match is set by the
      // repository.
      return GetIndexByIdOverrideAsync<TModel>(pageRequest, id, cancellationToken);
    }

    /// <summary>
    /// 派生类实现根据筛选条件查询指定对象的下标序号。
    /// 基类中使用 <see cref="CreateRepository{TModel}"/> 进行操作
    /// </summary>
    protected virtual Task<int?> GetIndexByIdOverrideAsync<TModel>(PageRequest pageRequest, Guid id, CancellationToken cancellationToken)
      where TModel : class
    {
      // The index is computed under the same pageRequest ordering that GetByIndexAsync uses, so
      // the two can be paired by a caller.
      return CreateRepository<TModel>().GetIndexByIdAsync(pageRequest, id, cancellationToken);
    }

    /// <summary>
    /// 根据查询条件和下标序号寻找对应对象的ID知道Index的键值对的集合。
    /// 该方法为 <see cref="GetIndicesByIdsOverrideAsync{TModel}(PageRequest, ICollection{Guid}, CancellationToken)"/> 代理方法。
    /// </summary>
    /// <param name="pageRequest">查询条件，可用来指定每页的数据数量、排序方式等信息</param>
    /// <param name="ids">ID集合</param>
    public IAsyncEnumerable<IndexIdPair?> GetIndicesByIdsAsync<TModel>(PageRequest pageRequest, ICollection<Guid> ids,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // Each requested ID yields a nullable IndexIdPair, again resolved against the ordering in
      // pageRequest.
      return GetIndicesByIdsOverrideAsync<TModel>(pageRequest, ids, cancellationToken);
    }

    /// <summary>
    /// 派生类根据查询条件和下标序号寻找对应对象的ID知道Index的键值对的集合
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    /// <param name="pageRequest">查询条件，可用来指定每页的数据数量、排序方式等信息</param>
    /// <param name="ids">ID集合</param>
    protected virtual IAsyncEnumerable<IndexIdPair?> GetIndicesByIdsOverrideAsync<TModel>(
      PageRequest pageRequest, ICollection<Guid> ids, CancellationToken cancellationToken) where TModel : class
    {
      // The lookup is delegated to the repository for TModel.
      return CreateRepository<TModel>().GetIndicesByIdsAsync(pageRequest, ids, cancellationToken);
    }

    #endregion

    #region GetPropertyValues Interface Implementation

    /// <summary>
    /// 获取满足指定筛选条件的对象的指定属性值。
    /// </summary>
    /// <param name="propertyName">属性名称</param>
    /// <param name="filters">筛选条件</param>
    public IAsyncEnumerable<object?> GetPropertyValuesAsync<TModel>(string propertyName, PageFilters filters,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // propertyName is a string, so the property is chosen at run time. Values come back boxed as
      // object.
      return GetPropertyValuesOverrideAsync<TModel>(propertyName, filters, cancellationToken);
    }

    /// <summary>
    /// 派生类实现获取满足指定筛选条件的对象的指定属性值。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    /// <param name="propertyName">属性名称</param>
    /// <param name="filters">筛选条件</param>
    protected virtual IAsyncEnumerable<object?> GetPropertyValuesOverrideAsync<TModel>(string propertyName,
      PageFilters filters, CancellationToken cancellationToken) where TModel : class
    {
      // Resolving the property name is entirely up to the repository.
      return CreateRepository<TModel>().GetPropertyValuesAsync(propertyName, filters, cancellationToken);
    }

    /// <summary>
    /// 获取满足指定筛选条件以及要求的范围页的对象集合。
    /// 该方法为 <see cref="GetPropertiesByRangeOverrideAsync{TResult, TModel}(PageRequest, RangeCollection, Expression{Func{TModel, TResult}}, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="pageRequest">分页要求</param>
    /// <param name="indexRanges">范围集合</param>
    /// <param name="selector">返回的集合选择器</param>
    public Task<IList<TResult?>> GetPropertiesByRangeAsync<TResult, TModel>(PageRequest pageRequest, RangeCollection indexRanges,
      Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken = default) where TModel : class
    {
      // The type parameters are declared TResult first and TModel second, but both are inferred
      // from selector, so callers rarely write them.
      return GetPropertiesByRangeOverrideAsync(pageRequest, indexRanges, selector, cancellationToken);
    }

    /// <summary>
    /// 派生类实现获取指定筛选条件以及要求的范围页的对象集合。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    /// <param name="pageRequest">分页要求</param>
    /// <param name="indexRanges">范围集合[[12345, 12350], [12351,12362]]</param>
    /// <param name="selector">返回的集合选择器</param>
    protected virtual Task<IList<TResult?>> GetPropertiesByRangeOverrideAsync<TResult, TModel>(PageRequest pageRequest,
      RangeCollection indexRanges, Expression<Func<TModel, TResult>> selector, CancellationToken cancellationToken)
      where TModel : class
    {
      // The ranges and the selector are forwarded together, so one repository call returns
      // projected values for all ranges.
      return CreateRepository<TModel>().GetPropertiesByRangeAsync(pageRequest, indexRanges, selector, cancellationToken);
    }

    #endregion

    #region AddXXX Interface Implementation

    /// <summary>
    /// 添加指定对象到源中。
    /// 该方法为 <see cref="AddRangeOverrideAsync{TModel}(IList{TModel}, AddOperationOptions, IValidationContext, CancellationToken)"/> 的代理方法。
    /// </summary>
    public Task<ChangeInfoCollection> AddAsync<TModel>(TModel model, AddOperationOptions? operationOptions = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // A single add is checked for null here because wrapping it would otherwise pass a
      // one-element array holding null.
      if (model is null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      // Wrapping the model in a one-element array routes it through the same pipeline as a range
      // add. That pipeline includes the limit check, the shared validation context and
      // finalization.
      return AddRangeCoreAsync(new[] { model }, operationOptions, cancellationToken);
    }

    /// <summary>
    /// 添加一系列对象到源中。
    /// 该方法为 <see cref="AddRangeOverrideAsync{TModel}(IList{TModel}, AddOperationOptions, IValidationContext, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="models">要添加的对象的集合</param>
    /// <param name="operationOptions">操作选项，控制集合操作行为（如StopOnFirstFailure(首次失败即停止)，LimitResultCount(限制结果数量)等</param>
    public Task<ChangeInfoCollection> AddRangeAsync<TModel>(IList<TModel> models, AddOperationOptions? operationOptions = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // Both null and an empty list raise ArgumentException, not ArgumentNullException. Because of
      // this check and the null check in AddAsync, the core method always receives at least one
      // model from the public add methods.
      if (models is null || !models.Any())
      {
        throw new ArgumentException($"{nameof(models)} cannot be null or empty");
      }

      return AddRangeCoreAsync(models, operationOptions, cancellationToken);
    }

    /// <summary>
    /// The steps are: default the options, run the derived limit and preparation hook, open the
    /// shared validation context, call the add override, and return only its change collection.
    /// </summary>
    private async Task<ChangeInfoCollection> AddRangeCoreAsync<TModel>(IList<TModel> models,
      AddOperationOptions? operationOptions, CancellationToken cancellationToken) where TModel : class
    {
      // A default options object is created when none is given. The override's parameter is not
      // nullable, and it calls ReportProgress on it.
      operationOptions ??= AddOperationOptions.CreateDefault();

      // 添加前的特殊验证与准备工作（如限额检查）
      await ValidateLimitAndPrepareForAddAsync(models, operationOptions).ConfigureAwait(false);

      using ISharedContext context = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
      // The limit check above runs before the shared context exists. The using declaration
      // disposes the context only after this awaited override has finished.
      ChangeResult<TModel> changeResult = await AddRangeOverrideAsync(models, operationOptions, context.Current, cancellationToken)
        .ConfigureAwait(false);
      // Only the change collection leaves the service. The typed ChangeResult stays inside the
      // class and its overrides.
      return changeResult.Changes;
    }

    /// <summary>
    /// 派生类实现添加一系列对象到源中。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    protected virtual async Task<ChangeResult<TModel>> AddRangeOverrideAsync<TModel>(IList<TModel> models,
      AddOperationOptions operationOptions, IValidationContext validationContext,
      CancellationToken cancellationToken) where TModel : class
    {
      // The repository performs the actual insert. Everything after it works on the returned
      // result.
      ChangeResult<TModel> results = await CreateRepository<TModel>()
        .AddRangeAsync(models, operationOptions, cancellationToken).ConfigureAwait(false);
      // The progress key is reported once the repository step has returned and before finalization
      // starts.
      operationOptions.ReportProgress("FINALIZING_CHANGES");
      // Finalization is told the operation type, so the same helper serves add, update, patch and
      // delete.
      await FinalizeChangesAndNotifyAsync(results, ServiceOperationType.Add, validationContext).ConfigureAwait(false);
      // The hook is awaited after FinalizeChangesAndNotifyAsync has completed and receives the
      // same result object.
      await OnAddCompletedAsync(results, cancellationToken).ConfigureAwait(false);
      // The full ChangeResult is returned so the core method can take Changes from it.
      return results;
    }

    /// <summary>
    /// 当添加操作完成后调用（在事件通知发出之前）。
    /// 子类可重写此方法执行实体特定操作，例如数据树关闭器导入文物集合后的集合级结构维护。
    /// </summary>
    protected virtual Task OnAddCompletedAsync<TModel>(ChangeResult<TModel> results, CancellationToken cancellationToken)
      where TModel : class => Task.CompletedTask;

    #endregion

    #region UpdateXXX Interface Implementation

    /// <summary>
    /// 更新指定对象到源中。
    /// 该方法为 <see cref="UpdateRangeOverrideAsync{TModel}(IList{TModel}, AddOperationOptions, IValidationContext, CancellationToken)"/> 的代理方法。
    /// </summary>
    public Task<ChangeInfoCollection> UpdateAsync<TModel>(TModel model, AddOperationOptions? operationOptions = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // A null model is rejected before it is wrapped, for the same reason as in AddAsync.
      if (model is null)
      {
        throw new ArgumentNullException(nameof(model));
      }

      // The single model follows the range update path.
      return UpdateRangeCoreAsync(new[] { model }, operationOptions, cancellationToken);
    }

    /// <summary>
    /// 更新一系列对象到源中。
    /// 该方法为 <see cref="UpdateRangeOverrideAsync{TModel}(IList{TModel}, AddOperationOptions, IValidationContext, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="models">要更新的对象的集合</param>
    /// <param name="operationOptions">操作选项，控制集合操作行为（如StopOnFirstFailure(首次失败即停止)，LimitResultCount(限制结果数量)等</param>
    public Task<ChangeInfoCollection> UpdateRangeAsync<TModel>(ICollection<TModel> models,
      AddOperationOptions? operationOptions = null, CancellationToken cancellationToken = default) where TModel : class
    {
      // The update range must be non-null and non-empty, matching the rule for adds.
      if (models is null || !models.Any())
      {
        throw new ArgumentException($"{nameof(models)} cannot be null or empty");
      }

      return UpdateRangeCoreAsync(models, operationOptions, cancellationToken);
    }

    /// <summary>
    /// Unlike the add core, this path runs no limit or preparation hook before opening the
    /// validation context.
    /// </summary>
    private async Task<ChangeInfoCollection> UpdateRangeCoreAsync<TModel>(ICollection<TModel> models,
      AddOperationOptions? operationOptions, CancellationToken cancellationToken) where TModel : class
    {
      // A default is created because the update override calls ReportProgress on the options.
      operationOptions ??= AddOperationOptions.CreateDefault();

      // The override takes an IList while the public method accepts any ICollection. ToList builds
      // a new list of the same model instances to bridge the two.
      List<TModel> modelsList = models.ToList();

      using ISharedContext context = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
      // The call is awaited inside the using scope, so the shared context outlives the whole
      // override.
      ChangeResult<TModel> changeResult = await UpdateRangeOverrideAsync(modelsList, operationOptions, context.Current, cancellationToken)
        .ConfigureAwait(false);
      // Only the changes are returned, as in the add path.
      return changeResult.Changes;
    }

    /// <summary>
    /// 派生类实现更新一系列对象到源中。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    protected virtual async Task<ChangeResult<TModel>> UpdateRangeOverrideAsync<TModel>(IList<TModel> models,
      AddOperationOptions operationOptions, IValidationContext validationContext,
      CancellationToken cancellationToken) where TModel : class
    {
      // The repository applies the update first.
      ChangeResult<TModel> results = await CreateRepository<TModel>()
        .UpdateRangeAsync(models, operationOptions, cancellationToken).ConfigureAwait(false);
      // This reports the same progress key as the add path, after the repository step.
      operationOptions.ReportProgress("FINALIZING_CHANGES");
      // Finalization for updates uses ServiceOperationType.Update.
      await FinalizeChangesAndNotifyAsync(results, ServiceOperationType.Update, validationContext).ConfigureAwait(false);
      // This hook receives no cancellation token, unlike the add and patch hooks.
      await OnUpdateRangeCompletedAsync(results).ConfigureAwait(false);
      // The typed result is returned to the core method.
      return results;
    }

    /// <summary>
    /// 当更新范围操作完成后调用（在事件通知发出之前）。
    /// 子类可重写此方法执行实体特定操作，例如数据树关闭器更新文物后的集合级结构维护。
    /// </summary>
    protected virtual Task OnUpdateRangeCompletedAsync<TModel>(ChangeResult<TModel> results) where TModel : class => Task.CompletedTask;

    #endregion

    #region ApplyPatchXXX Interface Implementation

    /// <summary>
    /// 应用某个给定的补丁到对应的对象。
    /// 该方法为 <see cref="ApplyPatchesOverrideAsync{TModel}(ICollection{IPatch{TModel}}, IValidationContext, CancellationToken)"/> 的代理方法。
    /// 补丁将由基类内部进行克隆。
    /// </summary>
    public Task<ChangeInfoCollection> ApplyPatchAsync<TModel>(IPatch<TModel> patch, CancellationToken cancellationToken = default)
      where TModel : class
    {
      // A null patch is rejected before cloning, since Clone would otherwise be called on null.
      if (patch is null)
      {
        throw new ArgumentNullException(nameof(patch));
      }

      // The pipeline works on the clone, never on the caller's patch instance.
      patch = patch.Clone();

      // The cloned patch travels the same path as a batch of one.
      return ApplyPatchesCoreAsync(new[] { patch }, cancellationToken);
    }

    /// <summary>
    /// 应用一系列给定的补丁到对应的对象。
    /// 该方法为 <see cref="ApplyPatchesOverrideAsync{TModel}(ICollection{IPatch{TModel}}, IValidationContext, CancellationToken)"/> 的代理方法。
    /// 补丁将由基类内部进行克隆。
    /// </summary>
    public Task<ChangeInfoCollection> ApplyPatchesAsync<TModel>(ICollection<IPatch<TModel>>? patches,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // Only a null collection is rejected. An empty collection is accepted, and a null element
      // would fail on its Clone call.
      if (patches is null)
      {
        throw new ArgumentNullException(nameof(patches));
      }

      // ToList forces every Clone to run here, before the shared context opens. The override then
      // gets a new list that the caller does not hold.
      patches = patches.Select(x => x.Clone()).ToList();

      return ApplyPatchesCoreAsync(patches, cancellationToken);
    }

    /// <summary>
    /// Patches have no options parameter, so no default options are created on this path.
    /// </summary>
    private async Task<ChangeInfoCollection> ApplyPatchesCoreAsync<TModel>(ICollection<IPatch<TModel>> patches,
      CancellationToken cancellationToken) where TModel : class
    {
      using ISharedContext context = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
      // The await is needed here. Returning the task without awaiting it would dispose the shared
      // context while the override was still running.
      return await ApplyPatchesOverrideAsync(patches, context.Current, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// 派生类实现应用给定的补丁到对应的对象。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    protected virtual async Task<ChangeInfoCollection> ApplyPatchesOverrideAsync<TModel>(ICollection<IPatch<TModel>> patches,
      IValidationContext validationContext, CancellationToken cancellationToken) where TModel : class
    {
      // The repository applies the patches and returns a typed ChangeResult.
      ChangeResult<TModel> patchResults = await CreateRepository<TModel>().ApplyPatchesAsync(patches, cancellationToken)
        .ConfigureAwait(false);
      // Finalization for patches uses ServiceOperationType.Patch.
      await FinalizeChangesAndNotifyAsync(patchResults, ServiceOperationType.Patch, validationContext).ConfigureAwait(false);
      // The completion hook runs after finalization and receives the cancellation token.
      await OnApplyPatchesCompletedAsync(patchResults, cancellationToken).ConfigureAwait(false);
      // This override returns the change collection itself, unlike the add, update and delete
      // overrides, which return the full ChangeResult.
      return patchResults.Changes;
    }

    /// <summary>
    /// 当补丁应用操作完成后调用（在事件通知发出之前）。
    /// 子类可重写此方法执行实体特定操作，例如数据树关闭器补丁应用后的集合级结构维护。
    /// </summary>
    protected virtual Task OnApplyPatchesCompletedAsync<TModel>(ChangeResult<TModel> patchResult, CancellationToken cancellationToken) where TModel : class => Task.CompletedTask;

    #endregion

    #region DeleteXXX Interface Implementation

    /// <summary>
    /// 根据ID在源中删除指定对象。
    /// 该方法为 <see cref="DeleteByIdsOverrideAsync{TModel}(ICollection{Guid}, IValidationContext, DeleteOperationOption, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="id">对象ID</param>
    /// <param name="deleteOptions">删除操作选项</param>
    public Task<ChangeInfoCollection> DeleteByIdAsync<TModel>(Guid id, DeleteOperationOption? deleteOptions = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // Guid is a value type, so no null check is needed; the ID is wrapped into a one-element
      // array for the range path.
      return DeleteByIdsCoreAsync<TModel>(new[] { id }, deleteOptions, cancellationToken);
    }

    /// <summary>
    /// 根据ID序列在源中删除一系列对象。
    /// 该方法为 <see cref="DeleteByIdsOverrideAsync{TModel}(ICollection{Guid}, IValidationContext, DeleteOperationOption, CancellationToken)"/> 的代理方法。
    /// </summary>
    /// <param name="ids">对象ID的序列</param>
    /// <param name="deleteOptions">删除操作选项</param>
    public Task<ChangeInfoCollection> DeleteByIdsAsync<TModel>(ICollection<Guid>? ids, DeleteOperationOption? deleteOptions = null,
      CancellationToken cancellationToken = default) where TModel : class
    {
      // A null ID collection is rejected, but an empty one is forwarded to the repository.
      if (ids is null)
      {
        throw new ArgumentNullException(nameof(ids));
      }

      // Delete options may be null and are forwarded unchanged. Neither path supplies a default
      // for them.
      return DeleteByIdsCoreAsync<TModel>(ids, deleteOptions, cancellationToken);
    }

    /// <summary>
    /// This opens the shared validation context for the delete and returns only the change
    /// collection.
    /// </summary>
    private async Task<ChangeInfoCollection> DeleteByIdsCoreAsync<TModel>(ICollection<Guid> ids,
      DeleteOperationOption? deleteOption, CancellationToken cancellationToken) where TModel : class
    {
      using ISharedContext context = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo);
      // The override's parameter order differs from the public method's: the validation context
      // comes before the delete options.
      ChangeResult<TModel> changeResult = await DeleteByIdsOverrideAsync<TModel>(ids, context.Current, deleteOption, cancellationToken)
        .ConfigureAwait(false);
      // Only the changes leave the service.
      return changeResult.Changes;
    }

    /// <summary>
    /// 派生类实现根据ID删除一系列对象。
    /// 基类中使用 <see cref="CreateRepository{TModel}()"/> 进行操作
    /// </summary>
    ///<param name="ids">对象ID的序列</param>
    /// <param name="deleteOptions">删除操作选项</param>
    protected virtual async Task<ChangeResult<TModel>> DeleteByIdsOverrideAsync<TModel>(ICollection<Guid> ids,
      IValidationContext validationContext, DeleteOperationOption? deleteOptions, CancellationToken cancellationToken)
      where TModel : class
    {
      // The repository performs the deletion with the given options.
      ChangeResult<TModel> results = await CreateRepository<TModel>()
        .DeleteByIdsAsync(ids, deleteOptions, cancellationToken).ConfigureAwait(false);
      // Delete has no completion hook after finalization. A derived service that needs extra work
      // must override this method.
      await FinalizeChangesAndNotifyAsync(results, ServiceOperationType.Delete, validationContext).ConfigureAwait(false);
      // The typed result is returned to the core method.
      return results;
    }

    #endregion

    #region CreateXXX Interface Implementation

    /// <summary>
    /// 派生类调用基类（本类）方法构建一个基于源的对象仓储
    /// </summary>
    /// <returns>对象访问仓储</returns>
    protected IRepositoryBase<TModel> CreateRepository<TModel>() where TModel : class
    {
      // Each repository is built for the StoreInfo handed to the base constructor, so every
      // default override targets this service's store.
      return RepositoryFactory.CreateRepository<TModel>(StoreInfo);
    }

    #endregion

    /// <summary>
    /// 在添加对象前进行限额检查和准备。
    /// 子类（如 SchemeService）可重写此方法实现限额检查逻辑。
    /// </summary>
    /// <typeparam name="TModel">对象类型</typeparam>
    /// <param name="models">待添加的对象集合</param>
    /// <param name="operationOptions">操作选项</param>
    /// <returns>空等待的任务</returns>
    protected virtual Task ValidateLimitAndPrepareForAddAsync<TModel>(ICollection<TModel> models, AddOperationOptions operationOptions)
      where TModel : class => Task.CompletedTask;
  }
}
