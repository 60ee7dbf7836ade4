/*
 * Extends the simple file connection with a display name taken from the identifier's file name.
 */
using JaldeMex.SymbolSharing;
using System;

namespace JaldeMex.SymbolSharing.EVBERENPacDrive
{
    public class EVBERENPacDriveFileConnection : SimpleFileConnection
    {
        public EVBERENPacDriveFileConnection(SymbolsFormatAccess WhishedAccess) : base(WhishedAccess)
        {

        }

        /// <summary>
        /// For example, "dir/Line1.plc" yields "Line1", while a null or empty identifier yields
        /// "Unknown".
        /// </summary>
        public string ConnectionLinkName => String.IsNullOrEmpty(IdentifierName) ? "Unknown" : System.IO.Path.GetFileNameWithoutExtension(IdentifierName);
    }
}
