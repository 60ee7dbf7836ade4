namespace JaldeMex.SymbolSharing.SUS
{
    /// <summary>
    /// Symbols container that holds the name of an internal symbols container if <see cref="SymbolsContainerIdentifier.IsInternal"/> is true
    /// </summary>
    public class InternalSymbolsContainerIdentifier : SymbolsContainerIdentifier
    {
        /// <summary>
        /// Name of the internal symbols container
        /// </summary>
        public string InternalName;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="WithName">The name of the internal symbols container to set on <see cref="InternalName"/></param>
        public InternalSymbolsContainerIdentifier(string WithName) : base(WithName)
        {
            // The same name is also passed to the base constructor; this field keeps it on the
            // internal identifier, where it is meaningful only when IsInternal is true.
            InternalName = WithName;
        }

    }
}
