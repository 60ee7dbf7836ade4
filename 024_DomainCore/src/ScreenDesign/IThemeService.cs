/*
 * Lists theme names, holds the current theme and gives its script path.
 */
using System.Collections.Generic;

namespace Domain.Core.ScreenDesign
{
    public interface IThemeService
    {
        IList<string> AvailableThemes { get; }

        string CurrentTheme { get; set; }

        string GetCurrentThemeScriptPath();
    }
}
