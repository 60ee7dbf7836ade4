using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Generic data about Field Information
    /// </summary>
    public class FieldInfo
    {
        /// <summary>
        /// Information about the field state for the fields that are packed
        /// </summary>
        public enum FieldStateType
        {
            /// <summary>
            /// Indicates that the Field is not yet present in the existing DataType
            /// </summary>
            NewField,
            /// <summary>
            /// Indicates that the Field is already defined
            /// </summary>
            ExsistingField
        }

        /// <summary>
        /// The name of the structure field
        /// </summary>
        public string FieldName;
        /// <summary>
        /// The type name of the structure field
        /// </summary>
        public string FieldTypeName;
        /// <summary>
        /// The state of the field
        /// </summary>
        public FieldStateType FieldState;
        /// <summary>
        /// Indicates the bit Index along the field in a packed structure
        /// </summary>
        [CLSCompliant(false)]
        public UInt32 FieldOrder;
        /// <summary>
        /// Multilanguage comment relative to the field
        /// </summary>
        public MultiLanguageString FieldDesciption;
        /// <summary>
        /// Access permission relative to the field: Read Write or None.
        /// </summary>
        public AccessMode FieldAccessMode;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name">The name of the field</param>
        /// <param name="Type">The type name of the field</param>
        public FieldInfo(string Name, string Type)
        {
            FieldName = Name;
            FieldTypeName = Type;
            // Each field starts with its own empty description object, so FieldDesciption is never
            // null after construction.
            FieldDesciption = new MultiLanguageString(1);
            // Fields start as NewField; callers change this once the field is found in an existing
            // data type.
            FieldState = FieldStateType.NewField;
            // ReadWrite is only a starting value; it applies to the output only when the source
            // actually carries an access setting.
            FieldAccessMode = AccessMode.ReadWrite; // default access only to be used if access exists
        }
    }
}
