/*
 * Lets one context class be mapped onto a table chosen at run time. The subclass supplies the CLR
 * entity type, the constructor supplies the table name, and OnModelCreating maps that type to the
 * table. Entity Framework Core caches the built model per context type by default, so
 * OnConfiguring swaps in a cache key factory whose key combines the context type with the table
 * name. Each table then gets its own model instead of reusing the first one built.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Domain.Core.Internals
{
    abstract class DynamicDbContextBase : DbContextBase
    {
        public String TableName { get; }

        protected DynamicDbContextBase(String tableName, String dbFullPath) : base(dbFullPath)
        {
            // A null table name throws at construction, so both the mapping and the cache key
            // always have a name.
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.ReplaceService<IModelCacheKeyFactory, CacheKeyFactory>();
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity(GetDynamicEntityType(), buildAction => buildAction.ToTable(TableName));
            base.OnModelCreating(modelBuilder);
        }

        protected abstract System.Type GetDynamicEntityType();

        sealed class CacheKeyFactory : IModelCacheKeyFactory
        {
            public object Create(DbContext context)
            {
                var repository = (DynamicDbContextBase)context;
                return new CacheKey(repository.GetType(), repository.TableName);
            }

            readonly struct CacheKey : IEquatable<CacheKey>
            {
                System.Type ContextType { get; }
                String TableName { get; }

                public CacheKey(System.Type contextType, String tableName)
                {
                    ContextType = contextType;
                    TableName = tableName;
                }

                public override bool Equals(object obj)
                {
                    return obj is CacheKey key
                           && Equals(key);
                }

                public bool Equals(CacheKey other)
                {
                    // Keys are equal only for the same context type and a table name that matches
                    // ignoring case.
                    return other.ContextType == ContextType
                           && String.Equals(other.TableName, TableName, StringComparison.OrdinalIgnoreCase);
                }

                public override int GetHashCode()
                {
                    return System.HashCode.Combine(ContextType, TableName);
                }
            }
        }
    }
}
