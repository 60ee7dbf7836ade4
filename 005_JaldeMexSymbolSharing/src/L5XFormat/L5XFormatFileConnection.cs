using System.IO;

namespace JaldeMex.SymbolSharing.L5XFormat
{
    /// <summary>
    /// L5XFormatFileConnection Class
    /// </summary>
    public class L5XFormatFileConnection : SimpleFileConnection
    {
        /// <summary>
        /// Connection Link Name
        /// The name of the current L5X File
        /// </summary>
        public string ConnectionLinkName
        {
            get
            {
                // Null and empty identifiers both give "Unknown", so a connection with no file
                // still has a printable name.
                if (string.IsNullOrEmpty(IdentifierName))
                {
                    return "Unknown";
                }
                // Directory and extension are stripped, e.g. "C:\\proj\\Line1.L5X" gives "Line1".
                return Path.GetFileNameWithoutExtension(IdentifierName);
            }
        }
        /// <summary>
        /// L5XFormatFileConnection , constructor
        /// </summary>
        /// <param name="WhishedAccess">File access mode , must be ImportFormat</param>
        public L5XFormatFileConnection(SymbolsFormatAccess WhishedAccess) : base(WhishedAccess)
        {
        }
    }       
}
