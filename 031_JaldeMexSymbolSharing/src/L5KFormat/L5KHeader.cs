/*
 * Picks values out of the lines that precede the first CONTROLLER line, one line per Add call. A
 * "Version" line with the ":= RSLogix" marker yields the major version, so "... v20.01" gives
 * "20". An "Owner" line yields the text after ":=". An "IE_VER" line yields that text minus its
 * last character. A later matching line overwrites an earlier value.
 */
using System;
using JaldeMex.SymbolSharing;

namespace JaldeMex.SymbolSharing.L5KFormat
{
    public class L5KHeader
    {
        internal string RSLogixVersion { get; private set; }
        internal string Owner { get; private set; }
        internal string ExportVersion { get; private set; }

        internal void Add(string TheLine)
        {
            if (TheLine.Contains("Version")) // (CONTROLLER)
            {
                int index = TheLine.IndexOf(":= RSLogix");
                if (index > -1)
                {
                    TheLine = TheLine.Substring(index + 10).Trim();
                    index = TheLine.IndexOf("v");
                    if (index > -1)
                    {
                        string rsLogixVersion = TheLine.Substring(index + 1);
                        int dotIndex = rsLogixVersion.IndexOf('.');
                        if (dotIndex > -1)
                            rsLogixVersion = rsLogixVersion.Substring(0, dotIndex);
                        this.RSLogixVersion = rsLogixVersion;
                        return;
                    }
                }
            }
            else if (TheLine.Contains("Owner"))
            {
                int index = TheLine.IndexOf(":=");
                this.Owner = TheLine.Substring(index + 2).Trim();
            }
            else if (TheLine.Contains("IE_VER"))
            {
                int index = TheLine.IndexOf(":=");
                this.ExportVersion = TheLine.Substring(index + 2).Trim();
                // Drops the final character, so "2.30;" becomes "2.30"; an empty value makes
                // Substring throw.
                this.ExportVersion = ExportVersion.Substring(0, ExportVersion.Length - 1);
            }
        }
    }
}
