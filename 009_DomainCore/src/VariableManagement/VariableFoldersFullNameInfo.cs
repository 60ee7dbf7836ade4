using System;
using System.Collections.Generic;

namespace Domain.Core.VariableManagement;

/// <summary>
/// This class represents the full names of the folders.
/// It is a dictionary, having as Key the ID of the folder and as value the full name of the folder.
/// It is meant to improve performance, avoding queries to the DB when the full name of the parent is calculated.
/// </summary>
internal class VariableFoldersFullNameInfo : Dictionary<Guid, VariableFolderFullNameAndParentIdsInfo>
{
}
