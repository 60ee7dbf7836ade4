/*
 * Manages the local variables of one screen on top of the shared virtualized service base, adding
 * backup, restore and an array-id query. Backup reads local variables with their children and
 * streams them, with bindings, into a serializer that writes the file. Restore deletes the
 * repository's local variables first, then deserializes the file into a list and adds it back,
 * optionally under new ids. The public entry points are not async, so their argument checks throw
 * straight to the caller rather than inside the returned task.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.VariableManagement
{
    internal partial class LocalVariableService : VirtualizedServiceBase, ILocalVariableService
    {
        #region Constructor
        public LocalVariableService(Guid screenId, StoreInfo storeInfo, IServiceDependencies serviceDependencies)
            : base(storeInfo,
                   new LocalVariableRepositoryFactory(screenId, serviceDependencies.ServiceProvider),
                   serviceDependencies)
        {
            // The base constructor has already run by this point. A null store and an empty screen
            // id both fail here, and an empty id raises ArgumentCannotBeEmpty.
            if (storeInfo is null) { throw new ArgumentNullException(nameof(storeInfo)); }
            ScreenId = screenId is Guid id && id != Guid.Empty ? id
                : throw Exceptions.ArgumentCannotBeEmpty(nameof(screenId));
        }
        #endregion //Constructor

        /// <summary>
        /// The screen whose local variables this service handles.
        /// </summary>
        public Guid ScreenId { get; }

        #region Methods
        protected override Guid? GetScreenId() => ScreenId;

        public Task BackupAsync(string filePath, CancellationToken cancellationToken = default)
        {
            if (filePath is null) { throw new ArgumentNullException(nameof(filePath)); }
            return BackupCoreAsync(filePath, cancellationToken);
        }

        private async Task BackupCoreAsync(string filePath, CancellationToken cancellationToken = default)
        {
            // The query result is passed straight to SerializeAllAsync, which consumes it while
            // writing the file. IncludeChildren also reads each variable's child objects, and
            // IncludeBinding keeps binding data in the output.
            var results = GetByIdsAsync<LocalVariable>(options: new GetOptions { IncludeChildren = true }, cancellationToken: cancellationToken);
            await ServiceDependencies.ServiceProvider.GetService<IPropertyObjectSerializer>().SerializeAllAsync(filePath,
                results, new PropertyObjectSerializationOptions { IncludeBinding = true }).ConfigureAwait(false);
        }

        public Task RestoreAsync(string filePath, LocalVariableRestoreOptions options = null, CancellationToken cancellationToken = default)
        {
            if (filePath == null) { throw new ArgumentNullException(nameof(filePath)); }
            // The file is checked before anything is deleted, so a missing file leaves the current
            // variables untouched. A null options argument becomes a default instance.
            if (!File.Exists(filePath)) { throw new FileNotFoundException(); }
            return RestoreCoreAsync(filePath, options ?? new LocalVariableRestoreOptions(), cancellationToken);
        }

        private async Task RestoreCoreAsync(string filePath, LocalVariableRestoreOptions options, CancellationToken cancellationToken)
        {
            // Deletion finishes before the file is read, so if the file then fails to deserialize
            // or add, the screen is left without the deleted variables.
            await DeleteAllVariablesAsync(cancellationToken).ConfigureAwait(false);
            await RestoreFromFileAsync(filePath, options, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// DeleteAllAsync is reached through the concrete LocalVariableRepository type, so the
        /// factory must produce that type.
        /// </summary>
        private Task DeleteAllVariablesAsync(CancellationToken cancellationToken) => CreateRepository<LocalVariable>().Cast<LocalVariableRepository>().DeleteAllAsync(cancellationToken);

        private async Task RestoreFromFileAsync(string filePath, LocalVariableRestoreOptions options, CancellationToken cancellationToken)
        {
            var localVariables = await RestoreToListAsync(filePath, cancellationToken).ConfigureAwait(false);
            // An empty file adds nothing, and the earlier deletion still stands.
            if (localVariables.Count == 0) { return; }
            var operationOptions = AddOperationOptions.CreateDefault();
            // With AssignNewIds set, each restored variable gets a generated unique id. Otherwise
            // the default add options apply.
            if (options.AssignNewIds) { operationOptions = new AddOperationOptions(AddOperationOption.GenerateNewUniqueId); }
            await AddRangeAsync(localVariables, operationOptions, cancellationToken).ConfigureAwait(false);
        }

        private async Task<IList<LocalVariable>> RestoreToListAsync(string filePath, CancellationToken cancellationToken)
        {
            // The whole file is materialized into a list so that its count can be checked before
            // adding.
            return await ServiceDependencies.ServiceFactory.GetService<IPropertyObjectSerializer>(StoreInfo)
                   .DeserializeAllAsync<LocalVariable>(filePath).ToListAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<IList<Guid>> GetAllArrayIdsAsync(CancellationToken cancellationToken = default)
        {
            // For example, with three local variables of which two are arrays, this returns those
            // two UniqueIds.
            Expression<Func<LocalVariable, bool>> predicate = x => x.IsArray;
            Expression<Func<LocalVariable, Guid>> selector = x => x.UniqueId;
            return await GetByFilterAsync(predicate, selector, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
        }
        #endregion
    }
}
