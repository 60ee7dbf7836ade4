/*
 * A flags result where Success is zero and Failure is the single bit 16.
 */
using System;

namespace Domain.Core.ImportExport;

[Flags]
public enum LoggingImportResultStatus
{
    Success = 0,
    Failure = 16
}
