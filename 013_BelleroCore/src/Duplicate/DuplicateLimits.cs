namespace Bellero.Core.Duplicate
{
    /// <summary>
    ///     Duplicate limits.
    /// </summary>
    public class DuplicateLimits
    {
        /// <summary>
        ///     Gets or sets the number of local variables that may still be added.
        /// </summary>
        /// <value>The local variables.</value>
        public int LocalVariables { get; set; }

        /// <summary>
        ///     Gets or sets the number of variables that may still be added.
        /// </summary>
        /// <value>The variables.</value>
        public int Variables { get; set; }
    }
}
