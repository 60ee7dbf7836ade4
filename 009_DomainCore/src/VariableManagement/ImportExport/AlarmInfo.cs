/*
 * Holds the alarm groups keyed by Guid and the alarm records grouped under string keys, exactly as
 * passed to the constructor; neither property can be reassigned afterward.
 */
using System;
using System.Collections.Generic;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement.ImportExport
{
    internal class AlarmInfo
    {
        public AlarmInfo(IDictionary<Guid, AlarmGroup> alarmGroups, IMultiValueDictionary<string, AlarmObject> alarmRecords)
        {
            AlarmGroups = alarmGroups;
            AlarmRecords = alarmRecords;
        }

        public IMultiValueDictionary<string, AlarmObject> AlarmRecords { get; }

        public IDictionary<Guid, AlarmGroup> AlarmGroups { get; }
    }
}
