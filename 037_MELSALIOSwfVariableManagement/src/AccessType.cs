namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Defines whether an <see cref="Instance">instance</see> can be read only (that is Input), written only (Output)
    /// or both (InOut).
    /// </summary>
    public enum AccessType
    {
        /// <summary>
        /// The numeric values are explicit because they are stored; do not renumber them.
        /// </summary>
        ReadOnly = 0,
        WriteOnly = 1,
        ReadWrite = 2
    }
}
