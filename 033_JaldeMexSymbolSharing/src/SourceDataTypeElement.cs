using System;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// One complex data type read from the source, carried through naming and import into the
    /// target project.
    /// </summary>
    internal class SourceDataTypeElement
    {
        public int Index;
        public IntPtr DataTypeNodeHandle;
        public ComplexDataTypeKind Kind;
        public string IECName;          /// <summary>Candidate name for the type, from the source, before it is accepted into the target project</summary> 
        public string ResolvingKey; ///< A key used to resolve to the same name all potential occurence of the same complex type
        public bool Processed; ///< Indicate if this DT has been really processed or not. (required by recursive call on DT containing other DT)
        public DataTypeBase CorrespondingLoadedType;  ///< Type which have been imported
        public DataTypesGroup Parent;
        public string ContainerName; ///< To hold the name of the container normalized for TIA (replacement of space, slash
        private string _TIAName;
        /// <summary>
        /// An empty or null stored name falls back to IECName, so clearing TIAName restores the
        /// source name.
        /// </summary>
        public string TIAName { get { if (String.IsNullOrEmpty(_TIAName)) return IECName; else return _TIAName; } set { _TIAName = value; } }
        /// <summary>
        /// True only once a TIAName was set and differs from IECName; an empty string set here also
        /// counts as changed.
        /// </summary>
        public bool OriginalNameChanged { get { return (this._TIAName != null && this._TIAName != IECName); } }
        public ExistingDataType GeneratedDataType; ///< Existing type detected or just generated
        public bool Renamed; ///< To tell if a renaming algorithm was applied, necessary for the release 1.2 since symbols cannot be renamed
        public JaldeMex.SymbolSharing.DataExtension.DataStateQuality DefinitionQuality;
    }
}
