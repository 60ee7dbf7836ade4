/*
 * Decides whether a file counts as white-listed: the whole string matches one of four fixed names,
 * or its extension is in a fixed list. Both checks ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Domain.Core.ProjectManagement
{
    internal static class WhiteListedFiles
    {
        private static readonly IReadOnlyCollection<string> WhiteListedFileExtensions = CreateCollection( ".dat", ".db", ".png", ".AGlink", ".cer", ".der", ".crl" );

        private static readonly IReadOnlyCollection<string> WhiteListedFileNames = CreateCollection( "SystemKeypad.inf", "scripts.inf", "hierarchy.inf", "contents.inf" );

        private static IReadOnlyCollection<string> CreateCollection( params string[] values )
        {
            return new HashSet<string>( values, StringComparer.OrdinalIgnoreCase );
        }

        public static bool IsWhiteListed( string file )
        {
            if( file == null )
            {
                return false;
            }

            // Path.GetExtension includes the dot, so "a.b.db" matches ".db". The whole string,
            // directory included, is compared against the names.
            return WhiteListedFileNames.Contains( file ) || WhiteListedFileExtensions.Contains( Path.GetExtension( file ) );
        }
    }
}
