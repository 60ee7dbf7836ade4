using MoonSharp.Interpreter;

namespace Bellero.ScriptServices.Core
{
    /// <summary>
    /// A script table held by .NET code: its string indexer reads and writes the table itself, values converted as
    /// by <see cref="Interfaces.IScriptTable.ToValue()"/>. Handed back to a script, it is the same table again; a
    /// table a script hands to a .NET parameter of type object arrives as one of these.
    /// </summary>
    public sealed class WrappedTable
    {
        internal WrappedTable(Table table)
        {
            Table = table;
        }

        internal Table Table { get; }

        /// <summary>
        /// The member <paramref name="key"/>, null when nil; setting null removes it.
        /// </summary>
        public object this[string key]
        {
            get
            {
                lock (ScriptValues.Sync)
                {
                    return ScriptValues.ToClr(Table.OwnerScript, Table.Get(key));
                }
            }
            set
            {
                lock (ScriptValues.Sync)
                {
                    Table.Set(key, ScriptValues.ToScript(Table.OwnerScript, value));
                }
            }
        }
    }
}
