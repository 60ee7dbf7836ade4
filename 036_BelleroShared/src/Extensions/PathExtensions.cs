using System;
using System.Collections.Generic;

namespace Bellero.Shared.Extensions
{
    /// <summary>
    /// Helpers for dotted object paths such as "Folder.Type.Member".
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Compares two paths element by element as written: ordinal and case-sensitive, like the
        /// object names they are built from.
        /// </summary>
        public static IEqualityComparer<string> PathComparer { get; } = StringComparer.Ordinal;
    }
}
