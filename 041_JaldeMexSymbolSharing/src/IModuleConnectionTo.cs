namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Interface providing a way for linked element (object not within the symbol sharing engine) to attach themselves to the engine object
    /// </summary>
    public interface IModuleConnectionTo : IConnectionTo
    {
        /// <summary>
        /// When true, the connection can report AuthenticationRequiredAndPending, and the module
        /// must then answer with AuthenticationSuccess or AuthenticationFailed.
        /// </summary>
        bool ConnectionWithAuthentication { get; set; }
        /// <summary>
        /// True if this connection is attached to a link
        /// </summary>
        bool IsUsedInALink { get; }
        /// <summary>
        /// Test if the file exist
        /// </summary>
        /// <returns>True if if the file exist</returns>
        bool Exist();
        /// <summary>
        /// Report an authentication success after AuthenticationRequired 
        /// </summary>
        void AuthenticationSuccess();
        /// <summary>
        /// Report an authentication failed after AuthenticationRequired 
        /// </summary>
        void AuthenticationFailed();
    }
}
