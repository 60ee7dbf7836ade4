namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// The <see cref="EquipmentRenameInfo" />.
    /// </summary>
    public class EquipmentRenameInfo
    {
        /// <summary>
        /// Gets or sets the Old name.
        /// </summary>
        /// <value>
        /// The old name.
        /// </value>
        public string OldName { get; set; }

        /// <summary>
        /// Gets or sets the new name.
        /// </summary>
        /// <value>
        /// The new name.
        /// </value>
        public string NewName { get; set; }
    }
}
