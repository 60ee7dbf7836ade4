using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a writer to write table data into the database.
    /// </summary>
    internal interface ITableWriter
    {
        /// <summary>
        /// Writes the table data into the database.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task object.</returns>
        Task WriteAsync(CancellationToken cancellationToken);
    }
}
