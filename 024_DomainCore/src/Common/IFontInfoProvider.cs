/*
 * Looks up font metadata and file paths by integer font id, and lists the available fonts.
 */
using System.Collections.Generic;

namespace Domain.Core.Common
{
    public interface IFontInfoProvider
    {
        FontMetadata GetFontMetadata(int fontId);
        IList<FontMetadata> GetAvailableFonts();
        string[] GetFontPaths(int fontId);
    }
}
