/*
 * Configures the model for a table whose name and database file path are passed to the base
 * context, with VariableGenerationEntity as its entity type. FolderId is left out of the model,
 * and Lower and Upper are stored through NumberToStringConverter.
 */
using System;
using Domain.Core.Internals;
using Domain.Core.VariableManagement;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    internal class SymbolGenerationDynamicDbContext : DynamicDbContextBase
    {
        public SymbolGenerationDynamicDbContext(string tableName, string dbFullPath) : base(tableName, dbFullPath) { }

        protected override Type GetDynamicEntityType()
        {
            return typeof(VariableGenerationEntity);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VariableGenerationEntity>(entity =>
            {
                // Ignoring FolderId keeps it out of the model, so no column is expected for it in
                // this table.
                entity.Ignore(e => e.FolderId);
            });
            
            modelBuilder.Entity<VariableGenerationEntity>(entity => 
            {
                entity.Property(p => p.Lower).HasConversion(new NumberToStringConverter());
                entity.Property(p => p.Upper).HasConversion(new NumberToStringConverter());
            });
            
            // The base configuration runs after the entity settings above have been registered.
            base.OnModelCreating(modelBuilder);
        }
        
        protected override bool Optimize => false;
    }
}
