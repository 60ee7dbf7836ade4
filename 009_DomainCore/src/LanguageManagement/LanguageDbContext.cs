using System;
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;
using Bellero.Shared.Helpers;

namespace Domain.Core.LanguageManagement
{
    internal class LanguageDbContext : DbContextBase
    {
        private static readonly object SchemaLock = new object();

        [CoverageExclude]
        public DbSet<LanguageTableEntity> LanguageTables { get; set; } = null!;

        [CoverageExclude]
        public DbSet<LanguageTextEntity> LanguageTexts { get; set; } = null!;

        public LanguageDbContext(string dbFullPath)
            : base(dbFullPath)
        {
        }

        /// <summary>
        /// Each open creates the schema if the database has no tables. The build's generators, run two at a time, are
        /// the first to open a new project's Language.db (the language table and resource generators): one open at a
        /// time, so the later one finds the tables the first created instead of creating them again.
        /// </summary>
        protected override void InitializeDb()
        {
            lock (SchemaLock)
            {
                base.InitializeDb();
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // These keyless view mappings give lightweight name/id and index/id projections over
            // the same tables. ParentId has no column in the view.
            modelBuilder.Entity<NameIdPair>()
                .ToView("LanguageTables", "NameIdPairs")
                .HasNoKey()
                .Ignore(x => x.ParentId);
            modelBuilder.Entity<IndexIdPair>()
                .ToView("LanguageTexts", "IndexIdPairs")
                .HasNoKey();

            // Maps the type holding the default language table's Id.
            modelBuilder.Entity<DefaultLanguageTable>().ToTable("default_language_region_table");

            modelBuilder.Entity<LanguageTableEntity>(entity => 
            {
                // UniqueId is the key. Name, Id and Order must each be unique too, so inserting a
                // duplicate of any of them fails at the database.
                entity.HasKey(e => e.UniqueId);
                entity.HasIndex(e => e.Name).IsUnique();
                entity.HasIndex(e => e.Id).IsUnique();
                entity.HasIndex(e => e.Order).IsUnique();
            });

            modelBuilder.Entity<LanguageTextEntity>(entity => 
            {
                // Texts have no name, so uniqueness is enforced on Id and Order only, next to the
                // UniqueId key.
                entity.HasIndex(e => e.Id).IsUnique();
                entity.HasKey(e => e.UniqueId);
                entity.HasIndex(e => e.Order).IsUnique();
            });

            base.OnModelCreating(modelBuilder);
        }
    }
    internal class DefaultLanguageTable
    {
        public long Id { get; set; }
    }

    /// <summary>
    /// Language entity class.
    /// </summary>
    public class LanguageTableEntity : INamedEntity
    {
        /// <summary>
        /// Font type.
        /// </summary>
        public int FontType { get; set; }

        /// <inheritdoc/>
        public long Id { get; set; }

        /// <inheritdoc/>
        public Guid UniqueId { get; set; }

        /// <inheritdoc/>
        public string? Name { get; set; }

        /// <inheritdoc/>
        public long Order { get; set; }
    }

    /// <summary>
    /// LanguageText entity class.
    /// </summary>
    public class LanguageTextEntity : IEntity
    {
        /// <inheritdoc/>
        public long Id { get; set; }

        /// <inheritdoc/>
        public Guid UniqueId { get; set; }

        /// <inheritdoc/>
        public long Order { get; set; }
    }

    /// <summary>
    /// Texts holds one entry per language for the text with this Id. An entry may be null.
    /// </summary>
    internal class ImportLanguageText
    {
        public long Id { get; set; }
        public List<string?>? Texts { get; set; }
    }
}
