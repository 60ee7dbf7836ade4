/*
 * Holds a dictionary from Guid keys to driver name strings next to the base existing-entity info;
 * the constructor stores the reference as given, with no null check.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Additional contextual info for equipment
    /// </summary>
    internal class EquipmentExistingInfo : ExistingEntityInfo
    {
        public IDictionary<Guid, string> DriverNames { get; }

        public EquipmentExistingInfo(IDictionary<Guid, string> driverNames)
        {
            DriverNames = driverNames;
        }
    }
}
