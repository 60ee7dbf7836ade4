namespace MELSALIO.Swf.VariableManagement
{
    /// <summary>
    /// Root type for all types representing variables 
    /// in the VariableManagement component
    /// </summary>
    /// <remarks>
    /// <para>
    /// For an explanation of the type hierarchy refer to section 3.2 of the document VMS.pd_design.Types.
    /// </para>
    /// <para>
    /// Each object consists of an <c>Id</c> and two properties that represent its hierarchical position: The Project
    /// and an optional <c>ParentId</c>.
    /// The Id is a string value and semantically unique for the VMS domain (or name space, so to say). The true
    /// uniqueness (in the projectdomain) is enforced by the database.
    /// </para>
    /// <para>
    /// Added properties <c>Name</c>, <c>NamespacePrefix</c>, <c>Description</c> and <c>ToolInternalId</c> define this object in the various project domains and in
    /// the engineering tools.
    /// For example, the name of variable may vary for the representation of the IEC 61131 structured text (ST) and in
    /// the engineering of a connected target.
    /// The <c>ToolInternalId</c> is an id for any kind of data used in the tools (translation from and to the tool e.g.
    /// the engineering automation interface) and exists only once per project. Therefore it is 
    /// maintained and cleaned up by that translation process.
    /// </para>
    /// </remarks>
    public abstract class IdentifiedObject
    {
        /// <summary>
        /// The ID of this object
        /// </summary>
        public IdentifiedObjectId Id { get; set; }

        /// <summary>
        /// The ID of a class that contains the containing 'class members' and structures. 
        /// </summary>
        public Id ParentId { get; set; }

        public string Name { get; set; }

        public string NameSpacePrefix { get; set; }

        /// <summary>
        /// The Name prefixed with NameSpacePrefix, but only when the prefix ends in a dot. For
        /// example, "Lib." and "Motor" give "Lib.Motor", while "Lib" and "Motor" give just "Motor".
        /// </summary>
        public string FullName
        {
            get
            {
                // A null or empty prefix returns Name unchanged, and this check also keeps the
                // Substring below from running on length zero.
                if (string.IsNullOrEmpty(NameSpacePrefix))
                {
                    return Name;
                }

                var fullName = Name;
                var namespacePrefixLength = NameSpacePrefix.Length;
                // Only a trailing dot triggers concatenation; no separator is ever inserted.
                if (NameSpacePrefix.Substring(namespacePrefixLength - 1, 1)[0] == '.')
                {
                    fullName = NameSpacePrefix + Name;
                }

                return fullName;
            }
        }

        public string Description { get; set; }

        public string ToolInternalId { get; set; }
    }
}
