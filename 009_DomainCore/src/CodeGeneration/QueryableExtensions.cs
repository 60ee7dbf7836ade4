using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    internal static class QueryableExtensions
    {
        /// <summary>
        /// True when the query yields at least one row; the check runs in the database.
        /// </summary>
        internal static Task<bool> IsNotEmptyAsync<T>(this IQueryable<T> source, CancellationToken cancellationToken = default)
        {
            return source.AnyAsync(cancellationToken);
        }
    }
}
