/*
 * Provides the base for writers that fill one database table during code generation.
 * TableWriterBase holds the shared services and the database path, and it defines a hook for
 * building the bulk insert. StaticTableWriterBase fixes the write sequence: a subclass generates
 * the rows in GenerateOverrideAsync. Only if rows come back does it get a fresh context from
 * GetDbContext, run the bulk insert and dispose the context asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using EfCore.Extensions;

using Domain.Core.Common;
using Domain.Core.Internals;

namespace Domain.Core.CodeGeneration
{
    internal class TableWriterSupportingInfo
    {
        #region Properties

        public String DbFullPath { get; }

        #endregion Properties

		#region Constructor

        public TableWriterSupportingInfo(String dbFullPath)
        {
            DbFullPath = dbFullPath ?? throw new ArgumentNullException(nameof(dbFullPath));
        }

        #endregion Constructor
    }

    internal abstract class TableWriterBase<TEntity> : ITableWriter
        where TEntity : class
    {
        #region Properties

        protected IServiceFactory ServiceFactory { get; }

        protected CodeGenerationContext CodeGenerationContext { get; }

        public String DbFullName { get; }

        #endregion Properties

        #region Constructor

        protected TableWriterBase(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, String dbFullPath)
        {
            ServiceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            CodeGenerationContext = codeGenerationContext ?? throw new ArgumentNullException(nameof(codeGenerationContext));
            DbFullName = dbFullPath ?? throw new ArgumentNullException(nameof(dbFullPath));
        }

        #endregion

        #region Methods

        public abstract Task WriteAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Hook that returns the insert operation BulkInsertData executes; subclasses can override
        /// it to configure the operation instead of the plain InsertBulk of the whole list.
        /// </summary>
        protected virtual InsertOperation<TEntity> InsertBulkOverride(DbContextBase dbContext, IList<TEntity> entities)
            => dbContext.InsertBulk(entities);

        protected static T GetPropertyValue<T>(PropertyInfoCollection propertyInfo, String propertyName)
        {
            // A missing property throws KeyNotFoundException naming the key instead of handing
            // back a default T, so callers never get a silent zero or null.
            if (!propertyInfo.TryGetPropertyValue(propertyName, out T value))
            {
                throw new KeyNotFoundException("Could not find the key: " + propertyName);
            }

            return value;
        }

        #endregion Methods
    }

    internal abstract class StaticTableWriterBase<TEntity> : TableWriterBase<TEntity>
        where TEntity : class
    {
        protected StaticTableWriterBase(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, String dbFullPath)
            : base(serviceFactory, codeGenerationContext, dbFullPath)
        {
        }

        protected abstract Task<IList<TEntity>> GenerateOverrideAsync(CancellationToken cancellationToken);

        protected abstract DbContextBase GetDbContext();

        public override async Task WriteAsync(CancellationToken cancellationToken)
        {
            var entities = await GenerateOverrideAsync(cancellationToken).ConfigureAwait(false);

            // GenerateOverrideAsync must not return null, since Any is called on the result; an
            // empty list skips the insert entirely, so no context is created.
            if (entities.Any())
            {
                await BulkInsertData(entities).ConfigureAwait(false);
            }
        }

        protected async Task BulkInsertData(IList<TEntity> entities)
        {
            var dbContext = GetDbContext();
            // A new context is taken from GetDbContext on each call and is disposed once the
            // insert finishes or throws.
            await using (dbContext.ConfigureAwait(false))
            {
                await InsertBulkOverride(dbContext, entities).ExecuteAsync().ConfigureAwait(false);
            }
        }
    }
}
