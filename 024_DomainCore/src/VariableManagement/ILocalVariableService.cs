using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Local variables of one screen, with backup to and restore from a file.
    /// </summary>
    public interface ILocalVariableService : IServiceBase, IPagedDataProviderService
    {
        /// <summary>
        /// The screen whose local variables this service handles.
        /// </summary>
        Guid ScreenId { get; }

        /// <summary>
        /// Writes all local variables of the screen, with their children and bindings, to the file.
        /// </summary>
        Task BackupAsync(string filePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Replaces all local variables of the screen with those stored in the file.
        /// </summary>
        Task RestoreAsync(string filePath, LocalVariableRestoreOptions options = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Ids of the screen's array variables.
        /// </summary>
        Task<IList<Guid>> GetAllArrayIdsAsync(CancellationToken cancellationToken = default);
    }
}
