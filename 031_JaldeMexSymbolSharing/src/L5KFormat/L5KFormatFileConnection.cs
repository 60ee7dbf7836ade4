/*
 * Wraps a file connection for the requested access and derives a display name from its identifier:
 * the file name without extension, such as "plant" for "C:\x\plant.L5K", or "Unknown" when the
 * identifier is null or empty.
 */
using System;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.L5KFormat
{
    public class L5KFormatFileConnection : SimpleFileConnection
    {
        public L5KFormatFileConnection(SymbolsFormatAccess WhishedAccess)
            : base(WhishedAccess)
        {
        }

        public string ConnectionLinkName
        {
            get
            {
                if (String.IsNullOrEmpty(this.IdentifierName))
                    return "Unknown";
                else
                    return System.IO.Path.GetFileNameWithoutExtension(base.IdentifierName);
            }
        }
    }
}
