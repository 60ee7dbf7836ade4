namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Type for <see cref="VariableManagement.EnumType"/>.
    /// </summary>
    public class EnumValuePair
    {
        /// <summary>
        /// The symbolic name of the enum member.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value is kept as a string and is interpreted through the owning EnumType's ValueType
        /// and Length.
        /// </summary>
        public string Value { get; set; }
    }
}
