/*
 * Chooses between two values: 0 for AssignNewNameIfEmpty and 1 for AssignNewNameIfConflicted.
 * Every member after these two is an alias of 1, so the enum holds only those two values whatever
 * name a caller writes.
 */
namespace Domain.Core.Common
{
    public enum AddOperationOption
    {
        /// <summary>
        /// Value 0, which is also what an uninitialized field of this type holds.
        /// </summary>
        AssignNewNameIfEmpty,
        /// <summary>
        /// The aliases below share this value. A switch can therefore carry only one case label for
        /// 1. ToString or Enum.GetName on 1 may return any of the names that share it, so code that
        /// stores or logs the name cannot rely on which one comes back.
        /// </summary>
        AssignNewNameIfConflicted,
        // Names the callers and repositories use for the non-default option (a copy, a paste, an
        // import or a restore that takes new ids and new names where they clash).
        AddAndReplace = AssignNewNameIfConflicted,
        AddCopy = AssignNewNameIfConflicted,
        AddDuplicate = AssignNewNameIfConflicted,
        AddIfFolderContainsName = AssignNewNameIfConflicted,
        AddOrUpdate = AssignNewNameIfConflicted,
        AllowNew = AssignNewNameIfConflicted,
        CopyPaste = AssignNewNameIfConflicted,
        DoNothing = AssignNewNameIfConflicted,
        Empty = AssignNewNameIfConflicted,
        Force = AssignNewNameIfConflicted,
        ForceAdd = AssignNewNameIfConflicted,
        ForceAddWithNewIds = AssignNewNameIfConflicted,
        ForceAssignNewGuid = AssignNewNameIfConflicted,
        GenerateNewId = AssignNewNameIfConflicted,
        GenerateNewUniqueId = AssignNewNameIfConflicted,
        Import = AssignNewNameIfConflicted,
        Insert = AssignNewNameIfConflicted,
        LastInList = AssignNewNameIfConflicted,
        NextGenerationOperation = AssignNewNameIfConflicted,
        Override = AssignNewNameIfConflicted,
        Overwrite = AssignNewNameIfConflicted,
        OverwriteExisting = AssignNewNameIfConflicted,
        Paste = AssignNewNameIfConflicted,
        RenameIfExists = AssignNewNameIfConflicted,
        ThrowErrorIfAlreadyExits = AssignNewNameIfConflicted,
        WithNewUniqueId = AssignNewNameIfConflicted
    }
}
