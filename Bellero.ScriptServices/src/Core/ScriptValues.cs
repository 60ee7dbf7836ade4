using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;

namespace Bellero.ScriptServices.Core
{
    /// <summary>
    /// Conversions between the values of the script engine (MoonSharp) and .NET, shared by every script value, and
    /// the lock that keeps the engine to one thread at a time.
    /// </summary>
    internal static class ScriptValues
    {
        /// <summary>
        /// The engine may be reached from the UI thread and from background loads; every read, write and call of a
        /// script value takes this lock. It is re-entrant, so a script calling .NET that calls a script again is
        /// fine.
        /// </summary>
        internal static readonly object Sync = new object();

        private static bool _configured;

        /// <summary>
        /// Sets up the process-wide interop once: any .NET object may be handed to the scripts, a type with a
        /// string indexer answers obj.name through its indexer when it has no member of that name, and numbers and
        /// tables that a script hands to a .NET parameter of type object arrive as int/double and as a wrapped table.
        /// </summary>
        internal static void Configure()
        {
            lock (Sync)
            {
                if (_configured)
                {
                    return;
                }

                UserData.RegistrationPolicy = new IndexerFallbackRegistrationPolicy();

                var converters = Script.GlobalOptions.CustomConverters;
                converters.SetScriptToClrCustomConversion(DataType.Number, typeof(object), v => NumberToClr(v.Number));
                converters.SetScriptToClrCustomConversion(DataType.Table, typeof(object), v => new WrappedTable(v.Table));
                converters.SetClrToScriptCustomConversion<WrappedTable>((script, w) => DynValue.NewTable(w.Table));
                converters.SetClrToScriptCustomConversion<ScriptTable>((script, t) => t.Value);
                _configured = true;
            }
        }

        /// <summary>
        /// A whole number that fits in an int becomes an int, any other number a double.
        /// </summary>
        internal static object NumberToClr(double number)
        {
            return number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue
                       ? (object)(int)number
                       : number;
        }

        /// <summary>
        /// A script value as .NET: nil is null, tables are wrapped, functions are script values to invoke, and
        /// userdata is the .NET object it carries.
        /// </summary>
        internal static object ToClr(Script script, DynValue value)
        {
            if (value == null)
            {
                return null;
            }

            switch (value.Type)
            {
                case DataType.Nil:
                case DataType.Void:
                    return null;
                case DataType.Boolean:
                    return value.Boolean;
                case DataType.Number:
                    return NumberToClr(value.Number);
                case DataType.String:
                    return value.String;
                case DataType.Table:
                    return new WrappedTable(value.Table);
                case DataType.Function:
                case DataType.ClrFunction:
                    return new ScriptTable(script, value);
                case DataType.UserData:
                    return value.UserData.Object;
                case DataType.Tuple:
                    return ToClr(script, First(value));
                default:
                    return value.ToObject();
            }
        }

        /// <summary>
        /// A .NET value as a script value: script values and wrapped tables stand for themselves, anything else goes
        /// through the engine's conversion (numbers, strings, booleans as such, other objects as userdata).
        /// </summary>
        internal static DynValue ToScript(Script script, object value)
        {
            switch (value)
            {
                case null:
                    return DynValue.Nil;
                case DynValue dynValue:
                    return dynValue;
                case ScriptTable scriptTable:
                    return scriptTable.Value;
                case WrappedTable wrappedTable:
                    return DynValue.NewTable(wrappedTable.Table);
                default:
                    return DynValue.FromObject(script, value);
            }
        }

        /// <summary>
        /// The first value of a result list (nil when the function gave none), or the value itself.
        /// </summary>
        internal static DynValue First(DynValue value)
        {
            if (value == null)
            {
                return DynValue.Nil;
            }

            if (value.Type == DataType.Tuple)
            {
                return value.Tuple.Length > 0 ? First(value.Tuple[0]) : DynValue.Nil;
            }

            return value;
        }

        /// <summary>
        /// The members of a table with the list part (1..n) first and in order, then the others in table order.
        /// </summary>
        internal static IEnumerable<TablePair> OrderedPairs(Table table)
        {
            var sequence = Sequence(table).ToList();
            for (var i = 0; i < sequence.Count; i++)
            {
                yield return new TablePair(DynValue.NewNumber(i + 1), sequence[i]);
            }

            foreach (var pair in table.Pairs.ToList())
            {
                if (!IsSequenceKey(pair.Key, sequence.Count))
                {
                    yield return pair;
                }
            }
        }

        /// <summary>
        /// The values under 1, 2, ... up to the first nil, as ipairs walks them.
        /// </summary>
        internal static IEnumerable<DynValue> Sequence(Table table)
        {
            for (var i = 1; ; i++)
            {
                var value = table.RawGet(i);
                if (value == null || value.IsNil())
                {
                    yield break;
                }

                yield return value;
            }
        }

        /// <summary>
        /// A table key as text: numbers in invariant form ("1", "2.5"), booleans as the scripts write them.
        /// </summary>
        internal static string KeyToString(DynValue key)
        {
            switch (key.Type)
            {
                case DataType.String:
                    return key.String;
                case DataType.Number:
                    return Convert.ToString(NumberToClr(key.Number), CultureInfo.InvariantCulture);
                case DataType.Boolean:
                    return key.Boolean ? "true" : "false";
                default:
                    return key.ToPrintString();
            }
        }

        private static bool IsSequenceKey(DynValue key, int count)
        {
            return key.Type == DataType.Number && key.Number >= 1 && key.Number <= count && key.Number == Math.Floor(key.Number);
        }

        /// <summary>
        /// Lets every type be handed to the scripts, and gives types with a string (or object) indexer a
        /// descriptor that falls back on that indexer for names they have no member for.
        /// </summary>
        private sealed class IndexerFallbackRegistrationPolicy : IRegistrationPolicy
        {
            public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
            {
                if (oldDescriptor != null)
                {
                    return oldDescriptor;
                }

                if (newDescriptor is StandardUserDataDescriptor standard
                    && !(newDescriptor is IndexerFallbackUserDataDescriptor)
                    && IndexerFallbackUserDataDescriptor.HasNameIndexer(standard.Type))
                {
                    return new IndexerFallbackUserDataDescriptor(standard.Type, standard.AccessMode);
                }

                return newDescriptor;
            }

            public bool AllowTypeAutoRegistration(Type type)
            {
                return true;
            }
        }
    }
}
