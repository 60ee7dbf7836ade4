using System.Collections.Generic;

namespace Bellero.ScriptServices.Interfaces
{
    /// <summary>
    /// One value of the script engine seen from .NET: mostly a table, but also a function, number, string, boolean or
    /// a .NET object handed to the scripts. Values come out of it converted to .NET: nil is null, a whole number that
    /// fits is an int (other numbers a double), a table is the wrapped table of <see cref="GetWrappedTable"/>, a
    /// function is an <see cref="IScriptTable"/> that <see cref="Invoke"/> calls, and a .NET object is itself.
    /// </summary>
    public interface IScriptTable
    {
        /// <summary>
        /// The member <paramref name="key"/> of a table, or null when it is nil or this is not a table.
        /// </summary>
        IScriptTable this[string key] { get; }

        /// <summary>
        /// Whether this is a table with a non-nil member <paramref name="key"/>.
        /// </summary>
        bool ContainsKey(string key);

        /// <summary>
        /// The script type name: "nil", "boolean", "number", "string", "table", "function" or "userdata".
        /// </summary>
        string Type();

        bool IsTable();

        /// <summary>
        /// This value converted to .NET (tables as their wrapped table).
        /// </summary>
        object ToValue();

        /// <summary>
        /// This value converted to .NET, then to <typeparamref name="T"/> (numbers and strings by
        /// <see cref="System.Convert"/>); default of T for nil.
        /// </summary>
        T ToValue<T>();

        /// <summary>
        /// This value with its tables converted all the way down: a table whose keys are 1..n becomes a
        /// List&lt;object&gt;, any other table a Dictionary&lt;string, object&gt;.
        /// </summary>
        object ToValueDeep();

        /// <summary>
        /// A table as its <see cref="Mapping"/>, any other value as <see cref="ToValue()"/>.
        /// </summary>
        object ToData();

        /// <summary>
        /// The table as a .NET object with a string indexer that reads and writes the same table (scripts handed it
        /// get the table back); any other value as <see cref="ToValue()"/>.
        /// </summary>
        object GetWrappedTable();

        /// <summary>
        /// A table as a dictionary keyed by the members' names (numbers in invariant text, "1", "2"...), the list
        /// part first in order, nested tables as nested dictionaries; null when this is not a table.
        /// </summary>
        IDictionary<string, object> Mapping();

        /// <summary>
        /// The list part (members 1..n) of a table, or the items of a .NET sequence; otherwise empty.
        /// </summary>
        IList<IScriptTable> ToList();

        /// <summary>
        /// The members of a table by name, values left unconverted; empty when this is not a table.
        /// </summary>
        IDictionary<string, IScriptTable> ToDictionary();

        /// <summary>
        /// Sets the member <paramref name="name"/> of the table; null removes it.
        /// </summary>
        void SetMemberValue(string name, object value);

        /// <summary>
        /// Copies every member of <paramref name="other"/> into this table, over the existing ones; where both
        /// hold a table under one name, the two tables are merged the same way.
        /// </summary>
        void Merge(IScriptTable other);

        /// <summary>
        /// Calls the member function <paramref name="name"/>, or this value itself when <paramref name="name"/> is
        /// null, with <paramref name="args"/>, and gives its first result (null for nil or none). A member that is
        /// not callable is given back as it is, uncalled.
        /// </summary>
        IScriptTable Invoke(string name, params object[] args);
    }
}
