namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// A Connection based on a user selected file. But the connection will NEVER
    /// be estableished with the SymbolSharingEngine. This connection must be used
    /// in a read/write mode no way be used for "UpdateLinks" (yes/no) kind of operation asked by
    /// the engine.
    /// </summary>
    /// <seealso cref="JaldeMex.SymbolSharing.SimpleFileConnection" />  
    /// <remarks>
    /// This connection kind direct user to perform a post-process operation in import only mode.
    /// by default behiavour the engine will ask user to either synchronize links and data or abort 
    /// the operation. This connection must be used when user does not want to execute any above mentionned
    /// kind of operation but want to let the file unsynchronized with the project.
    /// Generaly it is used to import a file into one project in import mode. 
    /// This class will be used for "direct connection with "technical" plugin.
    /// This kind of connection DISABLE:
    /// * File system watcher
    /// * Link creator
    /// * Execution of Update command
    /// * Concurrent Symbol modification asked by user
    /// </remarks>
    public class UnmonitoredFileConnection : SimpleFileConnection
    {
        #region Constructors

        public UnmonitoredFileConnection(SymbolsFormatAccess WithDirection)
            : base(WithDirection)
            // No Filewatcher will be created due to flag property RequireFileWatcher
        {
            // Must run after the base constructor, which switches the watcher flag on.
            _RequireFileWatcher = false;
        }

        public UnmonitoredFileConnection(string TheFileName, SymbolsFormatAccess WithDirection)
            : base(TheFileName, WithDirection)
            // No Filewatcher will be created due to flag property RequireFileWatcher
        {
            _RequireFileWatcher = false;
        }

        #endregion

    }
}
