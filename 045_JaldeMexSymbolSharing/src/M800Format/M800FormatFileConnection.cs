/*
 * Adds to a simple file connection a display name derived from the connection's identifier.
 */
using System.IO;

namespace JaldeMex.SymbolSharing.M800Format
{
    public class M800FormatFileConnection : SimpleFileConnection
    {
        public M800FormatFileConnection(SymbolsFormatAccess WhishedAccess)
        : base(WhishedAccess)
        {
        }

        public string ConnectionLinkName
        {
            get
            {
                // Falls back to "Unknown" when IdentifierName is null or empty; otherwise folder
                // and extension are stripped, so "dir/plant.txt" gives "plant".
                string ConnectionName = "Unknown";
                if (!string.IsNullOrEmpty(IdentifierName))
                {
                    ConnectionName = Path.GetFileNameWithoutExtension(IdentifierName);
                }
                return ConnectionName;
            }
        }
    }
}
