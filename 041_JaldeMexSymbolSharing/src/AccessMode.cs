/*
 * Numbers each access kind 0 to 6 under many alias names; an alias shares its member's value, so
 * formatting a value may print any of its names.
 */
namespace JaldeMex.SymbolSharing
{
    public enum AccessMode
    {
        Unknown = 0,
        NoAccess = 1,
        Constant = 2,
        ReadOnly = 3,
        ReadWrite = 4,
        WriteOnly = 5,
        NotSet = 6,
        // Names the format modules use for these values (one value where two names mean one thing).
        Undefined = Unknown, amIO = Unknown,
        None = NoAccess, NONE = NoAccess, InAccessible = NoAccess, Hidden = NoAccess, eNONE = NoAccess,
        Read = ReadOnly, ReadOnlyFromExternal = ReadOnly, eREAD = ReadOnly,
        ReadWriteFromExternal = ReadWrite, FullAccess = ReadWrite, Cyclic = ReadWrite, eREADWRITE = ReadWrite, amOutputs = ReadWrite, amRegisters = ReadWrite,
        Write = WriteOnly, eWRITE = WriteOnly,
        NotDefined = NotSet, No = NotSet, Default = NotSet,
        DecoratedDataTree = 8,
        /// <summary>
        /// 4 | 8 gives 12; bit 8 lies above every base value, so clearing it gets back ReadWrite.
        /// </summary>
        DecoratedReadWrite = ReadWrite | DecoratedDataTree
    }
}
