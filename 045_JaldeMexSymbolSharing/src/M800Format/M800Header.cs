/*
 * Collects three header values from text lines passed one at a time to Add. Each line is tested
 * for Version, then Owner, then IE_VER, and only the first keyword found is used. Lines with none
 * of these are ignored.
 */
using System;
using System.Linq;

namespace JaldeMex.SymbolSharing.M800Format
{
    public class M800Header
    {
        internal string RSLogixVersion { get; private set; }
        internal string Owner { get; private set; }
        internal string ExportVersion { get; private set; }

        internal void Add(string TheLine)
        {
            int PosToTake;
            // For a line ending in "v20.01", the last space-separated word splits on dots to
            // "v20", which loses its first character and gives "20".
            if (TheLine.Contains("Version"))
            {
                // explode on spaces
                string[] wf = TheLine.Split(' ');

                // our last item will hold our version string
                RSLogixVersion = wf[wf.Length - 1].Split('.')[0].Substring(1);
                return;
            }

            if (TheLine.Contains("Owner"))
            {
                // Keeps everything after the first ":=", trimmed.
                PosToTake = TheLine.IndexOf(":=");
                Owner = TheLine.Substring(PosToTake + 2).Trim();
                return;
            }
            if (TheLine.Contains("IE_VER"))
            {
                PosToTake = TheLine.IndexOf(":=");
                ExportVersion = TheLine.Substring(PosToTake + 2).Trim();
                // Drops the final character of the trimmed value.
                ExportVersion = ExportVersion.Substring(0, (ExportVersion.Length -1));
                return;
            }
        }
    }
}
