namespace Domain.Core.Internals
{
    /// <summary>
    /// Base contract shared by stored entities.
    /// </summary>
    public interface IEntity
    {
        Guid UniqueId { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <remarks>
        /// The value of the <see cref="Order"/> must be non-negative.
        /// It is the absolute distance from the first element in the screen or asset or recipe element or language or resource object list.
        /// amount of the object.
        /// </remarks>
        /// <value>
        /// The zero-based order.
        /// </value>
        long Order { get; set; }
    }
}
