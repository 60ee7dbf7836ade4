namespace JaldeMex.SymbolSharing.TextEventPublisher
{
    /// <summary>
    /// A connection parameter implementation allowing to set attributes
    /// as desired.
    /// </summary>
    internal class TextEventPublisherConnectionParameter : ConnectionParameter
    {
        /// <summary>
        /// Constructor of your specific connection parameter
        /// </summary>
        /// <param name="WithName">Name of your parameter, should be unique if you can associate several parameters with a same connection</param>
        /// <param name="WithType">Type of data the parameter is representing. Only "Int32", "Boolean", "String" are supported. See DataTypeConverter</param>
        internal TextEventPublisherConnectionParameter(string WithName, string WithType)
        {
            Name = WithName;
            // The default is kept as text, matching how the "Boolean" type is given by name.
            DefaultValue = "true";
            // Optional, so a connection can be made without the user supplying this value.
            Mandatory = false;
            Type = WithType;
        }

        /// <summary>
        /// Mandatory setting is explicitly set by you
        /// </summary>
        public new bool Mandatory
        {
            // Hides the base member but only passes through to it, so both names read and write
            // the same setting.
            get => base.Mandatory;
            set => base.Mandatory = value;
        }
    }
}
