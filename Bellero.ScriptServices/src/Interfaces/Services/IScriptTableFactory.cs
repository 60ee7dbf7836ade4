namespace Bellero.ScriptServices.Interfaces.Services
{
    /// <summary>
    /// Makes script values in the engine of a script provider.
    /// </summary>
    public interface IScriptTableFactory
    {
        /// <summary>
        /// A new empty table.
        /// </summary>
        IScriptTable CreateTable();

        /// <summary>
        /// <paramref name="value"/> as a script value: a script value or wrapped table stands for itself, any other
        /// .NET object is handed to the scripts as it is.
        /// </summary>
        IScriptTable Wrap(object value);
    }
}
