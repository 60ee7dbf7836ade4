/*
 * Holds one group of entities for a bulk run, with its optional column settings and whether it is
 * the caller's primary list or an included navigation group.
 */
using System.Collections;

namespace EfCore.Extensions
{
    public class BulkOperationEntry
    {
        public BulkOperationEntry(IEnumerable entities, InsertOperationParams? operationParams, bool isPrimary)
        {
            Entities = entities;
            OperationParams = operationParams;
            IsPrimary = isPrimary;
        }

        public bool IsPrimary { get; }
        public IEnumerable Entities { get; }
        public InsertOperationParams? OperationParams { get; }
    }
}
