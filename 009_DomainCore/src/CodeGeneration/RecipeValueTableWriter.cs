/*
 * Writes recipe ingredient values into one table per recipe inside a single transaction. For each
 * mapping that has values, it creates the table named by the mapping if needed and inserts each
 * pair with a parameterized command. Mappings with no values create no table. The commit happens
 * only after all mappings are done, so an exception anywhere leaves the transaction uncommitted
 * when it is disposed.
 */
using Domain.Core.Common;
using Domain.Core.Internals;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    internal class RecipeValueTableWriter : TableWriterBase<RecipeValueGenEntity>
    {
        private readonly RecipeTableWriterSupportingInfo _tableGenSupportingInfo;

        public RecipeValueTableWriter(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, RecipeTableWriterSupportingInfo tableGenSupportingInfo)  
           : base(serviceFactory, codeGenerationContext, tableGenSupportingInfo.DbFullPath)
        {
            _tableGenSupportingInfo = tableGenSupportingInfo;
        }

        /// <summary>
        /// Pairs each mapping's TableName with its value list; two mappings with the same table
        /// name both write into that one table.
        /// </summary>
        private IEnumerable<KeyValuePair<string, IList<RecipeValueGenEntity>>> GetRecipeTableValues()
        {
            return _tableGenSupportingInfo.RecipeValueMappingColl.Select(r => new KeyValuePair<string, IList<RecipeValueGenEntity>>(r.TableName, r.RecipeValues));
        }

        private DbContextBase GetDbContext()
        {
            return new RecipeCodeGenDbContext(DbFullName) { StoreInfo = CodeGenerationContext.StoreInfo };
        }

        public override async Task WriteAsync(CancellationToken cancellationToken)
        {
            var dbContext = GetDbContext();
            // The context is disposed asynchronously when WriteAsync ends, after the transaction's
            // own disposal.
            await using var _ = dbContext.ConfigureAwait(false);
            var tx = await dbContext.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            await using var txDisposal = tx.ConfigureAwait(false);

            foreach (var recipeTableValue in GetRecipeTableValues())
            {
                // Empty lists are skipped, so a recipe with no values gets no table.
                if (recipeTableValue.Value.Any())
                {
                    await CreateTable(dbContext, recipeTableValue.Key).ConfigureAwait(false);
                    await InsertValuesAsync(cancellationToken, recipeTableValue, dbContext).ConfigureAwait(false);
                }
            }

            await tx.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        private static async Task CreateTable(DbContext dbContext, string tableName)
        {
            // The table name cannot be a SQL parameter and is pasted into the statement, so it is
            // checked first.
            SqlHelper.CheckForSqlInjection(tableName);
            using var command = dbContext.Database.GetDbConnection().CreateCommand();
            // Commands made directly on the connection do not join the EF transaction on their
            // own, so the current transaction is attached explicitly.
            command.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
            // ingredient_name is the primary key, so a repeated ingredient name in one mapping
            // fails its insert and aborts the whole write.
            command.CommandText = $@"
                  CREATE TABLE IF NOT EXISTS [{tableName}] (
	                'ingredient_name' TEXT NOT NULL,
	                'value'	TEXT NOT NULL,	                
	                PRIMARY KEY('ingredient_name'));";
            await command.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        private static async Task InsertValuesAsync(CancellationToken cancellationToken, KeyValuePair<string, IList<RecipeValueGenEntity>> recipeTableValue, DbContextBase dbContext)
        {
            using var command = dbContext.Database.GetDbConnection().CreateCommand();
            command.Transaction = dbContext.Database.CurrentTransaction?.GetDbTransaction();
            // The two parameters are created once and reused for every row; only their values
            // change per insert.
            var ingredientName = command.CreateParameter("@P1", DBNull.Value);
            command.Parameters.Add(ingredientName);
            var value = command.CreateParameter("@P2", DBNull.Value);
            command.Parameters.Add(value);

            foreach (var recipeValue in recipeTableValue.Value)
            {
                command.CommandText = $"INSERT INTO [{recipeTableValue.Key}] ([ingredient_name],[value]) VALUES(@P1,@P2);";
                command.Parameters[0].Value = recipeValue.IngredientName;
                // A null Value is sent as DBNull.
                command.Parameters[1].Value = recipeValue.Value ?? (object)DBNull.Value;

                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
