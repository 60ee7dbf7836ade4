/*
 * Static constants: a fixed script Guid with its name, a list of equipment internal names, and an
 * id check against that Guid.
 */
using System;

namespace Domain.Core.Scripting
{
    public static class ScriptBlockHelper
    {
        /// <summary>
        /// Parsed once when the type is first initialised.
        /// </summary>
        public static readonly Guid GlobalScriptId = Guid.Parse("{7D4FF423-B47E-4DDD-8090-556FB806999C}");
        public static readonly string GlobalScriptName = "GlobalScripts";

        public static readonly string[] SupportedSaveActionsEquipmentInternalNames = new[]
        {
            "ModbusTCPDriver",
            "ModbusSIODriver",
            "ModbusASCIIDriver",
            "GeneralModbusTCPEquipment",
            "ZallanexModbusTCPEquipment",
            "GeneralModbusAsciiEquipment",
            "ZallanexModbusSIOEquipment",
            "GeneralModbusSIOEquipment",
        };

        public static bool IsGlobalScript(Guid id)
        {
            // Guid value equality, so any Guid holding the same value matches.
            return GlobalScriptId == id;
        }
    }
}
