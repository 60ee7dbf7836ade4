using System;
using System.Globalization;
using Bellero.ScriptServices.Interfaces;
using Bellero.ScriptServices.Interfaces.Services;

namespace Bellero.ScriptServices.Core
{
    /// <summary>
    /// Helpers for script values, made in the program's engine (<see cref="ScriptProvider.Instance"/>).
    /// </summary>
    public static class NeoLuaHelper
    {
        private static IScriptTableFactory Factory => ScriptProvider.Instance;

        /// <summary>
        /// A number (or a script value holding one) as an int, rounded to the nearest (halves to even); null is 0.
        /// </summary>
        public static int ToInt(object value)
        {
            if (value is IScriptTable scriptTable)
            {
                value = scriptTable.ToValue();
            }

            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new empty table.
        /// </summary>
        public static IScriptTable CreateTable()
        {
            return Factory.CreateTable();
        }

        /// <summary>
        /// <paramref name="value"/> as a script value: a script value or a wrapped table stands for itself (a table
        /// a script handed over), any other object is handed to the scripts as it is; null for null.
        /// </summary>
        public static IScriptTable Wrap(object value)
        {
            return Factory.Wrap(value);
        }
    }
}
