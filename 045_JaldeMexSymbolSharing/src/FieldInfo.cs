/*
 * Describes one field of a data type: its name, type name, order, description, access mode and
 * whether it is new or already existed.
 */
namespace JaldeMex.SymbolSharing
{
	
	/// <summary>
	/// A data type field
	/// </summary>
	public class FieldInfo
	{
		public string FieldName;  
		public string FieldTypeName;
        public FieldStateType FieldState;
        [System.CLSCompliant(false)]
        public uint FieldOrder;
        public MultiLanguageString FieldDesciption;
        public AccessMode FieldAccessMode;

		/// <summary>
		/// A new field starts as NewField with both Read and Write access and a description built
		/// by MultiLanguageString(1); FieldOrder stays zero until set.
		/// </summary>
		public FieldInfo(string Name, string Type)
		{
			FieldName = Name;
			FieldTypeName = Type;
			FieldDesciption = new MultiLanguageString(1);
			FieldState = FieldStateType.NewField;
            FieldAccessMode = AccessMode.Read | AccessMode.Write;
		} // Constructor

        public enum FieldStateType
        {
            NewField = 0,
            ExsistingField = 1
        }
    }
}
