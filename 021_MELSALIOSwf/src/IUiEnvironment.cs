namespace MELSALIO.Swf
{
    /// <summary>
    /// Zallanex.Swf.Common - IUiEnvironment public interface.
    /// </summary>
    public interface IUiEnvironment
    {
        /// <summary>
        /// Gets the is zallanex style.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is zallanex style; otherwise, <c>false</c>.
        /// </value>
        bool IsZallanexStyle { get; }

        /// <summary>
        /// Sets the zallanex style.
        /// </summary>
        /// <param name="useBrandIdentity">if set to <c>true</c> [use brand identity].</param>
        void SetZallanexStyle(bool useBrandIdentity);
    }
}
