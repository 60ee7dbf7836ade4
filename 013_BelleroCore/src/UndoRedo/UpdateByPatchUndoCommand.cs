/*
 * Undo command that records a set of patches against objects of one model type and applies them
 * through the service in either direction. Undo and redo both convert PatchesInfo with
 * PatchInfo.ConvertToPatches, passing true for undo and false for redo. They apply the result with
 * ApplyPatchesAsync and update the selection as a Mixed change. The description is built from the
 * patch count plus the object and property names in UpdateByPatchDescriptionInfo.
 */
using Bellero.Core.Localization;
using Domain.Core.Common;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.UndoRedo
{
    /// <summary>
    /// Immutable pair of object and property names, used here to build the command description.
    /// </summary>
    public class UpdateByPatchDescriptionInfo
    {
        public UpdateByPatchDescriptionInfo(string objectName, string propertyName)
        {
            ObjectName = objectName;
            PropertyName = propertyName;
        }

        public string ObjectName { get; }

        public string PropertyName { get; }
    }

    public abstract class UpdateByPatchUndoCommand<TModel> : UndoCommand where TModel : class
    {
        private readonly UpdateByPatchDescriptionInfo _updateByPatchDescriptionInfo;
        protected IList<PatchInfo> PatchesInfo { get; private set; }

        protected virtual string ObjectName => _updateByPatchDescriptionInfo.ObjectName;
        public override string CommandDescription
        {
            get
            {
                // Any count other than one, including zero, uses the multi-item format with the
                // count and the property name. Exactly one uses the single format with ObjectName
                // and the property name. For example, three patches on Width give the multi text
                // with 3 and Width. Null names become empty strings, and formatting uses the
                // invariant culture.
                return PatchesInfo.Count != 1
                        ? string.Format(CultureInfo.InvariantCulture, 
                        LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "Variable_UNDO_REDO_MULTI_MSGFORMAT"),
                            PatchesInfo.Count, _updateByPatchDescriptionInfo.PropertyName ?? string.Empty) : string.Format(CultureInfo.InvariantCulture,
                        LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "UNDO_REDO_MSGFORMAT"),
                        ObjectName ?? string.Empty, _updateByPatchDescriptionInfo.PropertyName ?? string.Empty);
            }
        }

        /// <summary>
        /// Null unless overridden; it is passed to ConvertToPatches in both directions.
        /// </summary>
        protected virtual IPatchFactory PatchFactory => null;

        protected UpdateByPatchUndoCommand(IServiceBase serviceBase, IList<PatchInfo> patchesInfo, UpdateByPatchDescriptionInfo updateByPatchDescriptionInfo, UndoableAction actionType = UndoableAction.Update)
            : base(serviceBase, actionType, null)
        {
            // When null is passed, the field stays null and CommandDescription then throws on
            // reading PropertyName.
            if (updateByPatchDescriptionInfo != null)
            {
                _updateByPatchDescriptionInfo = updateByPatchDescriptionInfo;
            }
            PatchesInfo = patchesInfo;
        }

        protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default) => ConcreteUndoAsync(cancellationToken);

        protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default) => ConcreteRedoAsync(cancellationToken);
        
        public override void CleanUp()
        {
            // After CleanUp, PatchesInfo is null, so the command must not be undone, redone or
            // described again.
            PatchesInfo = null;
            InternalCleanUp();
        }

        protected abstract void InternalCleanUp();

        protected virtual async Task<bool> ConcreteUndoAsync(CancellationToken cancellationToken)
        {
            // Without a service, the step reports false and nothing is applied.
            if (ServiceBase == null)
                return false;
            var changeInfoCollection = await ServiceBase.ApplyPatchesAsync<TModel>(GetPatchesToApplyForUndo(PatchesInfo), cancellationToken).ConfigureAwait(true);
            await PerformObjectSelectionAsync(ChangeType.Mixed, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            return true;
        }

        protected virtual async Task<bool> ConcreteRedoAsync(CancellationToken cancellationToken)
        {
            if (ServiceBase == null)
                return false;
            var changeInfoCollection = await ServiceBase.ApplyPatchesAsync<TModel>(GetPatchesToApplyForRedo(PatchesInfo), cancellationToken).ConfigureAwait(true);
            await PerformObjectSelectionAsync(ChangeType.Mixed, changeInfoCollection, cancellationToken).ConfigureAwait(true);
            return true;
        }

        protected virtual IList<IPatch<TModel>> GetPatchesToApplyForUndo(IList<PatchInfo> patchInfos)
        {
            return PatchInfo.ConvertToPatches<TModel>(patchInfos, PatchFactory, true);
        }

        protected virtual IList<IPatch<TModel>> GetPatchesToApplyForRedo(IList<PatchInfo> patchInfos)
        {
            return PatchInfo.ConvertToPatches<TModel>(patchInfos, PatchFactory, false);
        }
    }
}
