/*
 * Tracks the current graphic object theme and announces changes to it. Valid themes are the
 * subfolder names of the Theme directory under the application base folder. Setting CurrentTheme
 * to a new, known name clears the cached script path, refreshes the property store defaults and
 * publishes ThemeChangedEventArgs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign;

internal class ThemeService : IThemeService
{
    private static readonly string GraphicObjectsThemeRootPath = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "CommonScripts", "GraphicObjects", "Theme");

    private readonly IPropertyDefinitionStore _store;
    private readonly IEventManager _eventManager;

    private string _currentGraphicObjectThemePath;
    private string _theme = "Flat";
    private IList<string> _availableThemes;

    public ThemeService(IPropertyDefinitionStore store, IEventManager eventManager)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
    }

    /// <summary>
    /// Read from disk once, on first use, and cached, so theme folders added later are not listed.
    /// A missing directory gives an empty list.
    /// </summary>
    public IList<string> AvailableThemes => _availableThemes ??= GetThemeNames();

    public string CurrentTheme
    {
        get => _theme;
        set
        {
            if (Equals(value, _theme))
            {
                return;
            }

            // Unknown names are ignored without an error. No event is raised, and the theme stays
            // the same.
            if (!AvailableThemes.Contains(value))
            {
                return;
            }

            _currentGraphicObjectThemePath = null;

            _theme = value;
            _store.RefreshDefaults();

            _eventManager.Publish(new ThemeChangedEventArgs(value));
        }
    }

    public string GetCurrentThemeScriptPath()
    {
        // Cached until the theme changes. The setter clears the cache, so the next call builds the
        // path for the new theme.
        return _currentGraphicObjectThemePath ??= Path.Combine(GraphicObjectsThemeRootPath, CurrentTheme);
    }

    private static IList<string> GetThemeNames()
    {
        var themeDirectory = new DirectoryInfo(GraphicObjectsThemeRootPath);
        if (!themeDirectory.Exists)
        {
            return Array.Empty<string>();
        }

        return themeDirectory.GetDirectories()
            .Select(d => d.Name)
            .OrderBy(d => d)
            .ToList()
            .AsReadOnly();
    }
}
