/*
 * Defines plain records with public fields. Two wrappers pair an existing data type or symbol with
 * a HasBeenUpdated flag. One record describes a symbol by name, address, group, format, comment
 * and resolving key. A source data type element can point at a loaded type and tracks a Processed
 * flag.
 */
namespace JaldeMex.SymbolSharing
{
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    public class ExistingDataType
    {
        public bool HasBeenUpdated;
        public DataTypeBase TheDataType;

        public ExistingDataType()
        {
            // This matches the field default, so a new wrapper starts out as not updated.
            this.HasBeenUpdated = false;
        }
    }

    public class ExistingSymbol
    {
        public bool HasBeenUpdated;
        public SymbolsListItem TheSymbol;

        public ExistingSymbol()
        {
            this.HasBeenUpdated = false;
        }
    }

    public class FutureSymbol
    {
        public string Address;
        public string Comment;
        public int Format;
        public string GroupName;
        public string Name;
        public string ResolvingKey;
    }

    internal static class ModuleSign
    {
        // Placeholder for the expected signing public key.
        internal static byte[] ExpectedSignatureKey = new byte[] { 0x00 };
    }

    public class SourceDataTypeElement
    {
        public string Address;
        public string Comment;
        public DataTypeBase CorrespondingLoadedType;
        public int Format;
        public string Name;
        public int Number;
        public bool Processed;
        public string ResolvingKey;
        public int StringLength;
        public string UserDataTypeName;

        public SourceDataTypeElement()
        {
            // Like the update flags of the wrappers, a new element starts unprocessed.
            this.Processed = false;
        }
    }
}
