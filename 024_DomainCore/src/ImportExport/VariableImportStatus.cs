/*
 * A flags status where VariableTypeNotFound (1) and Failure (2) can combine into 3.
 */
using System;

namespace Domain.Core.ImportExport;

[Flags]
public enum VariableImportStatus
{
    Success = 0,
    VariableTypeNotFound = 1,
    Failure = 2
}
