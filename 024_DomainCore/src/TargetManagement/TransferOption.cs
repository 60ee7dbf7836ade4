namespace Domain.Core.TargetManagement
{
    /// <summary>
    /// Transfer settings of the target (the "Transfer" property group).
    /// </summary>
    public class TransferOption
    {
        /// <summary>
        /// Gets or sets the security level a user needs to download to the target.
        /// </summary>
        public long SecurityLevel { get; set; }
    }
}
