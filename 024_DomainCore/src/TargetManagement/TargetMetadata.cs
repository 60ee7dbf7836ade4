namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// Names the target's property groups, so property paths such as "Transfer.SecurityLevel" can
    /// be built from member names.
    /// </summary>
    public class TargetMetadata
    {
        /// <summary>
        /// Gets or sets the transfer settings of the target.
        /// </summary>
        public TransferOption Transfer { get; set; }
    }
}
