namespace MELSALIO.Swf
{
    /// <summary>
    /// Zallanex.Swf.Common - Entity public class.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public Id Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }
    }
}
