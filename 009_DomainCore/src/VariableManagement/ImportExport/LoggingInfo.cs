/*
 * Holds the logging groups keyed by Guid and the logging records grouped under string keys,
 * exactly as passed to the constructor; neither property can be reassigned later.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal class LoggingInfo
    {
        public LoggingInfo(IDictionary<Guid, LoggingGroup> loggingGroups, IMultiValueDictionary<string, LoggingRecord> loggingRecords)
        {
            LoggingGroups = loggingGroups;
            LoggingRecords = loggingRecords;
        }

        public IMultiValueDictionary<string, LoggingRecord> LoggingRecords { get; }

        public IDictionary<Guid, LoggingGroup> LoggingGroups { get; }
    }
}
