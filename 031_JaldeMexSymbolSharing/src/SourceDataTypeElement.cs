using System;
using JaldeMex.SymbolSharing.L5KFormat;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Tracks one data type or module read from a source file while it is resolved and imported.
    /// </summary>
    public class SourceDataTypeElement
    {
        /// <summary>
        /// In L5K Unic key for working dictionnary is the name of the element; 
        /// instead of Fenlevio propmpage where the unic key wass a pseudo GUID. 
        /// To build a smae agnostic lib we decide to make common behavior
        /// </summary>
        public string ResolvingKey;
        // Object that enables the source element to be tracked
        // can be an XML path, or a node
        public object SourceLocation;
        // indicates whether the type/module was processed
        public bool Done;
        // used for Add on instructions that implements both local_tags and encoded_data
        public bool IsNew;
        /// <summary>
        /// This is the handler of the objets that are internaly used to update the current project
        /// </summary>
        public DataTypeBase CorrespondingLoadedType;
        // indicates whether the datatype/module is a user or vendor defined one
        public OriginOfDataType DataTypeOrigin;
        // required to check for satus flags while importing some elements
        public L5KFile FromFile;

        /// <summary>
        /// Left unset here; L5KFile.SetSignature writes the value "V1" as an XML attribute.
        /// </summary>
        public string Signature;
    }
}
