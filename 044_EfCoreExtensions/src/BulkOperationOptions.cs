using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace EfCore.Extensions
{
    internal class BulkOperationOptions
    {
        // This value is set to true through 'HasExplicitTransaction' when the user has begun a transaction
        // via 'BeginTransactionForBulkInsert'; the bulk operation then does not manage the transaction.
        public bool HasExplicitTransaction { get; set; }

        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local")]
        [ExcludeFromCodeCoverage]
        public int BatchSize { get; set; } = 2000;
        /// <summary>
        /// Receives (processed primary entities, total primary entities).
        /// </summary>
        public Action<int, int>? ProgressCallback { get; set; }
        /// <summary>
        /// Keyed by CLR entity type; a second WithTableName for the same type replaces the earlier
        /// name.
        /// </summary>
        public IDictionary<Type, string?> EntityTable { get; } = new Dictionary<Type, string?>();
    }
}
