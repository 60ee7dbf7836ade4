/*
 * Builds the ObjectSelectionArg that undo commands use to choose what to select after a change. It
 * draws on the changes of one change type, filtered to one object type.
 */
using Bellero.Core.TabManagement;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Bellero.Core.UndoRedo
{
    public static class UndoCommandHelper
    {
        public static ObjectSelectionArg CreateObjectSelectionArg(ObjectType objectType, ChangeType changeType, [Core.Annotations.NotNull] ChangeInfoCollection changes, bool isInitialExecution, ICollection<Guid> changedIds = null)
        {
            if (changes == null) 
                throw new ArgumentNullException(nameof(changes));

            var objectSelectionArg = new ObjectSelectionArg(changes)
            {
                ObjectType = objectType,
                ChangeType = changeType,
                IsFirstTimeExecution = isInitialExecution
            };

            // For Mixed, Mixed entries are preferred and Update entries are the fallback. If
            // neither exists, Add entries are used and the argument's ChangeType becomes Add, so a
            // Mixed request whose changes hold only Add entries yields an Add selection.
            var typedChanges = changeType != ChangeType.Mixed
                ? changes.GetChanges(changeType)
                : changes.GetChanges(ChangeType.Mixed) ?? changes.GetChanges(ChangeType.Update);
            if (changeType == ChangeType.Mixed)
            {
                if (typedChanges == null)
                {
                    typedChanges = changes.GetChanges(ChangeType.Add);
                    if (typedChanges != null)
                    {
                        objectSelectionArg.ChangeType = ChangeType.Add;
                    }
                }
                else
                {
                    var addedChanges = changes.GetChanges(ChangeType.Add);
                    if (addedChanges != null)
                    {
                        // When Mixed or Update entries were found, the parent ids of Add entries
                        // for the object type are added too.
                        objectSelectionArg.ParentIds.AddRange(
                            addedChanges.Where(x => x.ObjectType == objectType).SelectMany(x => x.ParentIds));
                    }
                }
            }

            // Without matching entries, the argument carries no ids or property names.
            if (typedChanges == null) 
                return objectSelectionArg;

            // A supplied changedIds list is used as is, without the object type filter that the
            // other lists get.
            objectSelectionArg.ChangedIds.AddRange(changedIds ?? typedChanges.Where(x => x.ObjectType == objectType).Select(x => x.ObjectId));
            objectSelectionArg.ParentIds.AddRange(typedChanges.Where(x => x.ObjectType == objectType).SelectMany(x => x.ParentIds));
            objectSelectionArg.PropertyNames.AddRange(typedChanges.Where(x => x.ObjectType == objectType).SelectMany(x => x.PropertyFullNames));
            return objectSelectionArg;
        }
    }
}
