/*
 * Wraps one MoonSharp value together with the Script it belongs to, and lets .NET code read it,
 * convert it, write into it and call it. Table reads, writes, conversions and calls take
 * ScriptValues.Sync. Reads of members or call results go through Create, which keeps only the
 * first of several returned values and turns nil into null. Conversions go through
 * ScriptValues.ToClr and ToScript, so numbers arrive as int or double and tables as WrappedTable.
 * Mapping and ToValueDeep instead copy nested tables recursively into dictionaries or lists.
 * SetMemberValue and Merge need a table value and throw otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bellero.ScriptServices.Interfaces;
using MoonSharp.Interpreter;

namespace Bellero.ScriptServices.Core
{
    /// <summary>
    /// <see cref="IScriptTable"/> over one value of the script engine. Public so that callers holding it as dynamic
    /// reach its members.
    /// </summary>
    public sealed class ScriptTable : IScriptTable
    {
        /// <summary>
        /// The engine used to convert values and to call functions; every child value read from
        /// this one shares it.
        /// </summary>
        private readonly Script _script;

        internal ScriptTable(Script script, DynValue value)
        {
            _script = script ?? throw new ArgumentNullException(nameof(script));
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// ToScript and the engine's custom conversion hand this same DynValue back to scripts, so
        /// a table passed back keeps its identity.
        /// </summary>
        internal DynValue Value { get; }

        /// <summary>
        /// Null for any value that is not a table, which is how the table-only members below tell
        /// that they cannot proceed.
        /// </summary>
        private Table Table => Value.Type == DataType.Table ? Value.Table : null;

        /// <summary>
        /// Null for nil, so a missing member reads as null.
        /// </summary>
        internal static ScriptTable Create(Script script, DynValue value)
        {
            // A call result arrives as a tuple and only its first value is kept: a call returning
            // (5, "x") yields a ScriptTable for 5.
            value = ScriptValues.First(value);
            return value.IsNil() ? null : new ScriptTable(script, value);
        }

        public IScriptTable this[string key]
        {
            get
            {
                lock (ScriptValues.Sync)
                {
                    // A value that is not a table, or a null key, gives null rather than throwing.
                    return Table == null || key == null ? null : Create(_script, Table.Get(key));
                }
            }
        }

        public bool ContainsKey(string key)
        {
            // A member set to nil reads as null, so it counts as missing.
            return this[key] != null;
        }

        public string Type()
        {
            switch (Value.Type)
            {
                case DataType.Boolean:
                    return "boolean";
                case DataType.Number:
                    return "number";
                case DataType.String:
                    return "string";
                case DataType.Table:
                    return "table";
                case DataType.Function:
                case DataType.ClrFunction:
                    return "function";
                case DataType.UserData:
                    return "userdata";
                case DataType.Thread:
                    return "thread";
                default:
                    return "nil";
            }
        }

        public bool IsTable()
        {
            return Table != null;
        }

        public object ToValue()
        {
            lock (ScriptValues.Sync)
            {
                return ScriptValues.ToClr(_script, Value);
            }
        }

        public T ToValue<T>()
        {
            var value = ToValue();
            if (value == null)
            {
                return default(T);
            }

            // A value already of type T, such as an int read as object, is returned without
            // conversion.
            if (value is T result)
            {
                return result;
            }

            // Nullable targets convert to their underlying type: ToValue<double?>() on the number
            // 3 gets int 3 from ToClr, which is not a double?, so it becomes 3.0. Text that cannot
            // be parsed makes Convert.ChangeType throw.
            var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        public object ToValueDeep()
        {
            lock (ScriptValues.Sync)
            {
                return Deep(Value);
            }
        }

        public object ToData()
        {
            // A table becomes a nested dictionary; any other value becomes its single .NET value.
            return IsTable() ? Mapping() : ToValue();
        }

        public object GetWrappedTable()
        {
            // Wraps the live table rather than copying its members.
            return IsTable() ? new WrappedTable(Table) : ToValue();
        }

        public IDictionary<string, object> Mapping()
        {
            if (!IsTable())
            {
                return null;
            }

            lock (ScriptValues.Sync)
            {
                return Map(Table);
            }
        }

        public IList<IScriptTable> ToList()
        {
            lock (ScriptValues.Sync)
            {
                if (Table != null)
                {
                    // Only the run under 1..n up to the first nil is listed, and other keys are
                    // skipped. The values in that run are never nil, so the constructor is called
                    // directly instead of Create.
                    return ScriptValues.Sequence(Table).Select(v => (IScriptTable)new ScriptTable(_script, v)).ToList();
                }

                // Userdata that carries a .NET collection is listed element by element. A string
                // is left out because it would enumerate as characters. A null element becomes a
                // null entry, because Create returns null for nil.
                if (Value.Type == DataType.UserData && Value.UserData.Object is IEnumerable items && !(items is string))
                {
                    return items.Cast<object>()
                                .Select(item => (IScriptTable)Create(_script, ScriptValues.ToScript(_script, item)))
                                .ToList();
                }

                return new List<IScriptTable>();
            }
        }

        public IDictionary<string, IScriptTable> ToDictionary()
        {
            var result = new Dictionary<string, IScriptTable>();
            if (!IsTable())
            {
                return result;
            }

            lock (ScriptValues.Sync)
            {
                foreach (var pair in ScriptValues.OrderedPairs(Table))
                {
                    // Keys become text, so the number key 1 and the string key "1" fall on the
                    // same entry, and the later one in OrderedPairs wins.
                    result[ScriptValues.KeyToString(pair.Key)] = new ScriptTable(_script, pair.Value);
                }
            }

            return result;
        }

        public void SetMemberValue(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (!IsTable())
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot set member '{name}' of a {Type()} value."));
            }

            lock (ScriptValues.Sync)
            {
                // Setting null stores nil, which removes the member from the table.
                Table.Set(name, ScriptValues.ToScript(_script, value));
            }
        }

        public void Merge(IScriptTable other)
        {
            if (!IsTable())
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot merge into a {Type()} value."));
            }

            // Only a table has members to copy.
            if (!(other is ScriptTable source) || source.Table == null)
            {
                return;
            }

            lock (ScriptValues.Sync)
            {
                MergeTables(Table, source.Table);
            }
        }

        public IScriptTable Invoke(string name, params object[] args)
        {
            lock (ScriptValues.Sync)
            {
                DynValue target;
                // With no name, the value itself is the function to call.
                if (name == null)
                {
                    target = Value;
                }
                else
                {
                    target = Table != null ? Table.Get(name) : DynValue.Nil;
                }

                // A member that is not a function is returned as it is, so Invoke("x") on a plain
                // field simply reads it.
                if (target.Type != DataType.Function && target.Type != DataType.ClrFunction)
                {
                    return Create(_script, target);
                }

                var arguments = (args ?? Array.Empty<object>()).Select(a => ScriptValues.ToScript(_script, a)).ToArray();
                // Only the first value that the function returns is kept.
                return Create(_script, _script.Call(target, arguments));
            }
        }

        public override string ToString()
        {
            lock (ScriptValues.Sync)
            {
                return Value.ToPrintString();
            }
        }

        private static void MergeTables(Table target, Table source)
        {
            // The pairs are copied first, so setting into the target cannot disturb the walk, even
            // when target and source are the same table.
            foreach (var pair in source.Pairs.ToList())
            {
                var existing = target.RawGet(pair.Key);
                // Nested tables merge key by key: target {a={x=1}} and source {a={y=2}, b=3} give
                // {a={x=1,y=2}, b=3}. In every other case the source value replaces the target's.
                if (existing != null && existing.Type == DataType.Table && pair.Value.Type == DataType.Table && existing.Table != pair.Value.Table)
                {
                    MergeTables(existing.Table, pair.Value.Table);
                }
                else
                {
                    target.Set(pair.Key, pair.Value);
                }
            }
        }

        private IDictionary<string, object> Map(Table table)
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in ScriptValues.OrderedPairs(table))
            {
                // Nested tables recurse into dictionaries, while other values go through ToClr, so
                // a function arrives as a ScriptTable to invoke.
                result[ScriptValues.KeyToString(pair.Key)] = pair.Value.Type == DataType.Table
                                                                  ? Map(pair.Value.Table)
                                                                  : ScriptValues.ToClr(_script, pair.Value);
            }

            return result;
        }

        private object Deep(DynValue value)
        {
            if (value.Type != DataType.Table)
            {
                return ScriptValues.ToClr(_script, value);
            }

            var pairs = ScriptValues.OrderedPairs(value.Table).ToList();
            var sequenceLength = ScriptValues.Sequence(value.Table).Count();
            // When every key belongs to the 1..n run, the table becomes a list: {10,20} gives
            // [10,20], but {10, n=1} gives {"1":10,"n":1}. An empty table has 0 of each, so it
            // becomes an empty list.
            if (sequenceLength == pairs.Count)
            {
                return pairs.Select(p => Deep(p.Value)).ToList();
            }

            var result = new Dictionary<string, object>();
            foreach (var pair in pairs)
            {
                result[ScriptValues.KeyToString(pair.Key)] = Deep(pair.Value);
            }

            return result;
        }
    }
}
