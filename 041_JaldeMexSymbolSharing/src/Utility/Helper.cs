using System;
using System.IO;
using System.Text;
namespace JaldeMex.SymbolSharing.Utility
{
    /// <summary>
    /// Helper class
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Get relative path
        /// </summary>
        /// <param name="SourcePath">The source path</param>
        /// <param name="ReferencePath">The path to the makes relative to</param>
        /// <returns></returns>
        public static string MakeRelativePath(string SourcePath, string ReferencePath)
        {
            // A null reference path returns the source unchanged; a null source returns null.
            if (ReferencePath == null)
            {
                return SourcePath;
            }
            if (SourcePath == null)
            {
                return null;
            }
            string fullRef = NormalizeEndPath(ReferencePath);
            // normalized the parameter
            string full = NormalizeEndPath(SourcePath);
            // splits both strings in their different parts of path e.g C: ,dir1, subdir1....
            string[] referenceParts = fullRef.Trim(System.IO.Path.DirectorySeparatorChar).Split(System.IO.Path.DirectorySeparatorChar);
            string[] parts = full.Trim(System.IO.Path.DirectorySeparatorChar).Split(System.IO.Path.DirectorySeparatorChar);
            int index = 0;
            for (; index < referenceParts.Length && index < parts.Length; index++)
            {
                // Segments are compared without regard to case, e.g. "C:\Data" and "c:\data"
                // match.
                if (!referenceParts[index].Equals(parts[index], StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
            }
            // Nothing in common, such as another drive, so the original source is returned as
            // given.
            if (index == 0)
            {
                return SourcePath;
            }
            StringBuilder sb = new StringBuilder();
            // adds a parent directory char for the values of the splitted reference that don't match
            for (int i = index; i < referenceParts.Length; i++)
            {
                // One ".." per remaining reference segment, e.g. reference C:\a\b\c and source
                // C:\a\x\f.txt give ..\..\x\f.txt.
                sb.Append(".." + System.IO.Path.DirectorySeparatorChar);
            }
            //adds the remaining parts of the source path that didn't match
            for (int i = index; i < parts.Length; i++)
            {
                sb.Append(parts[i]);
                if (i < parts.Length - 1)
                {
                    sb.Append(System.IO.Path.DirectorySeparatorChar);
                }
            }
            return sb.ToString();
        } // MakeRelativePath

        /// <summary>
        /// Get absolute path
        /// </summary>
        /// <param name="RelativePath">The relative path part that will be used to generate the absolute path on the current host system</param>
        /// <returns>the generated absolute path</returns>
        public static string MakeAbsolutePath(string RelativePath, string NewReferencePath)
        {
            // If RelativePath is already rooted, Combine returns it unchanged and NewReferencePath
            // is ignored.
            string absolutePath = System.IO.Path.Combine(NewReferencePath, RelativePath);
            // combines paths ensuring that the various path's segments are normalized
            // make sure it's well normalized.
            absolutePath = System.IO.Path.GetFullPath(absolutePath);
            // works even if the paths terminates with '\' char
            return absolutePath;
        } // MakeAbsolutePath

        //Safely normalize the end path
        private static string NormalizeEndPath(string ThePath)
        {
            string resultPath = ThePath;
            // we avoid to get a not absolute uri exception 
            if (ThePath.EndsWith(":"))
            {
                // A bare drive like "C:" gets a trailing separator, because Uri rejects it
                // otherwise.
                ThePath = ThePath + "\\";
            }

            try
            {
                resultPath = new Uri(ThePath).LocalPath;
            }
            catch (Exception exc)
            {
                // Any parse failure is wrapped so callers see a single exception type that
                // includes the offending path.
                throw new SymbolsSharingException("Invalid source Path form : " + ThePath, exc);
            }
            return resultPath;
        }
    }
}
