using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement;

/// <summary>
/// Represents the full name and parent Ids of a variable folder.
/// </summary>
internal class VariableFolderFullNameAndParentIdsInfo
{
    /// <summary>
    /// This class is a workaround for ambiguity of tupples naming.
    /// Could not use anonymous class, so I created this class.
    /// </summary>
    public VariableFolderFullNameAndParentIdsInfo(string fullName, IList<Guid> parentIds)
    {
        // The given list is kept as passed, so null stays null here.
        FullName = fullName;
        ParentIds = parentIds;
    }
    public VariableFolderFullNameAndParentIdsInfo(string fullName, string parentIds)
    {
        FullName = fullName;
        // A null result from the text list becomes an empty list, so ParentIds is never null on
        // this path.
        ParentIds = Utils.ConvertStringToIds(parentIds) ?? new List<Guid>();
    }
    public string FullName { get; }
    public IList<Guid> ParentIds { get; }
}
