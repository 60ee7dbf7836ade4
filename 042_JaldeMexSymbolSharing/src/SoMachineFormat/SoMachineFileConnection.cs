using System.IO;

namespace JaldeMex.SymbolSharing.SoMachineFormat
{
    /// <summary>
    /// Specialize version for Simple formatted file.
    /// </summary>
    public class SoMachineFileConnection: SimpleFileConnection
    {
        /// <summary>
        /// Intializes a new instance of SoMachine files access.
        /// </summary>
        /// <param name="WhishedAccess">Parameter to know if the file should be used for import or export.</param>
        public SoMachineFileConnection(SymbolsFormatAccess WhishedAccess) : base(WhishedAccess)
        {

        }

        /// <summary>
        /// Get connection link name.
        /// </summary>
        public string ConnectionLinkName
        {
            get
            {
                // Null and empty both give "Unknown", so callers always get a non-empty label even
                // before a file is chosen.
                if(string.IsNullOrEmpty( IdentifierName))
                {
                    return "Unknown";
                }
                // Only the bare file name is kept: folder and extension are dropped, so
                // "C:\Proj\Line1.project" shows as "Line1".
                return Path.GetFileNameWithoutExtension(IdentifierName);
            }
        }
    }
}
