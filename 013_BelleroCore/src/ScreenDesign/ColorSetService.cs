/*
 * Loads colour sets from Lua scripts in the shared scripts "Colors" folder and tracks which set is
 * selected. The list is read once, on first use, under a lock, and is then reused. Selection is a
 * 1-based position in that list, not the number written in the file. The name and number are kept
 * in step, and each valid change publishes a ColorSetChangedEventArgs. The selected name is filled
 * in lazily from the "DefaultColor" app setting, and GetColorValue looks up colours in the
 * currently selected set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using Bellero.ScriptServices;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;

namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    ///     Provides color set information.
    /// </summary>
    public class ColorSetService : IColorSetService
    {
        private readonly IScriptProvider _scriptService;

        private readonly IEventManager _eventManager;

        /// <summary>
        /// Guards the one-time load in GetColorSets, so concurrent first callers read the script
        /// files only once.
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// Stays 0 until a valid selection is made, either directly or through a name.
        /// </summary>
        private int _selectedColorSetNumber;

        private string _selectedColorSetName;

        /// <summary>
        /// Volatile so the unlocked null check in GetColorSets sees a list another thread has
        /// finished publishing.
        /// </summary>
        private volatile IList<ColorSet> _colorSets;
        private const string ColorsDirectory = "Colors";

        /// <summary>
        ///     Initializes an instance of the <see cref="ColorSetService"/> class.
        /// </summary>
        /// <param name="scriptProvider">Instance of <see cref="IScriptProvider"/>.</param>
        /// <param name="eventManager">The <see cref="IEventManager"/> instance.</param>
        /// <exception cref="ArgumentNullException"><paramref name="scriptProvider"/> or <paramref name="eventManager"/> is <see langword="null"/>.</exception>
        public ColorSetService(IScriptProvider scriptProvider, IEventManager eventManager)
        {
            _scriptService = scriptProvider ?? throw new ArgumentNullException(nameof(scriptProvider));
            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        #region IColorSet

        /// <inheritdoc/>
        public IList<ColorSet> ColorSets => GetColorSets();

        /// <inheritdoc/>
        public int SelectedColorSetNumber
        {
            get => _selectedColorSetNumber;
            set
            {
                var colorSets = ColorSets;
                // Valid values run from 1 to Count, so when no colour files exist every value is
                // rejected and the selection stays unchanged.
                if ((value < 1) || (value > colorSets.Count))
                {
                    return;  // Selected a wrong value
                }

                _selectedColorSetNumber = value;
                // The name is taken from the list position (value 2 gives colorSets[1]), so name
                // and number always refer to the same set.
                _selectedColorSetName = colorSets[value - 1].Name;

                // The event is published on every valid assignment, even when the value equals the
                // current selection.
                _eventManager.Publish(new ColorSetChangedEventArgs(_selectedColorSetName));
            }
        }

        /// <inheritdoc/>
        public string SelectedColorSetName
        {
            get
            {
                // If the "DefaultColor" setting is missing or names no loaded set, the name stays
                // null and this lookup runs again on the next read.
                if (_selectedColorSetName == null)
                {
                    InitializeColorSet();
                }

                return _selectedColorSetName;
            }

            set
            {
                SetColorSetByName(value);
            }
        }

        private void SetColorSetByName(string value)
        {
            var colorSets = ColorSets;

            // Names are compared with an exact, case-sensitive match, and the first match wins; an
            // unknown or null name leaves the selection unchanged.
            for (var i = 0; i < ColorSets.Count; i++)
            {
                if (colorSets[i].Name.Equals(value, StringComparison.Ordinal))
                {
                    // Goes through the number setter so that the name, the number and the change
                    // event stay consistent.
                    SelectedColorSetNumber = i + 1;
                    return;
                }
            }
        }

        private void InitializeColorSet()
        {
            SetColorSetByName(ConfigurationManager.AppSettings["DefaultColor"]);
        }

        private IList<ColorSet> GetColorSets()
        {
            if (_colorSets != null)
            {
                return _colorSets;
            }

            lock (_syncLock)
            {
                // Checked again inside the lock because another thread may have finished loading
                // while this one was waiting.
                if (_colorSets != null)
                {
                    return _colorSets;
                }

                var colorSets = ReadColorSets();
                _colorSets = new ReadOnlyCollection<ColorSet>(colorSets);
                return colorSets;
            }
        }

        private List<ColorSet> ReadColorSets()
        {
            // Each Lua file may map several set keys, and SelectMany flattens them into one list,
            // in file order and then mapping order.
            return EnumerateColorSetFiles()
                .Select(f => _scriptService.Get(f, false, true).Mapping())
                .SelectMany(d => d)
                .Select(ToColorSet)
                .ToList();
        }

        private static ColorSet ToColorSet(KeyValuePair<string, object> colorData)
        {
            // The top-level key must parse as an integer; it becomes the set's number, which is
            // separate from its list position.
            if (!int.TryParse(colorData.Key, NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out var number))
            {
                throw new FormatException("Color Set file format is invalid.");
            }

            if (!(colorData.Value is IDictionary<string, object> valueDictionary))
            {
                throw new FormatException("Color Set file format is invalid.");
            }

            // A missing, non-string or empty Name makes the whole load throw, so one bad entry
            // stops every set from loading.
            if (!valueDictionary.TryGetValue("Name", out var name) || string.IsNullOrEmpty(name as string))
            {
                throw new FormatException("Color Set file format is invalid.");
            }

            ToColorListSet(valueDictionary, out var colors);

            return new ColorSet(number, (string)name, colors);
        }

        private static void ToColorListSet(IDictionary<string, object> valueDictionary, out Dictionary<int, int> colors)
        {
            colors = null;
            if (!(valueDictionary.TryGetValue("ColorList", out var colorListValue) && colorListValue is IDictionary<string, object> colorList))
            {
                throw new FormatException("Color Set file format is invalid.");
            }

            colors = new Dictionary<int, int>(colorList.Count);
            foreach (var colorEntry in colorList)
            {
                if (!int.TryParse(colorEntry.Key, NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out var colorNumber))
                {
                    throw new FormatException("Color Set file format is invalid.");
                }

                // Values are turned into text in the invariant culture and then parsed, so both
                // numbers and numeric strings are accepted.
                if (!int.TryParse(Convert.ToString(colorEntry.Value, CultureInfo.InvariantCulture), NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out var colorValue))
                {
                    throw new FormatException("Color Set file format is invalid.");
                }

                // If two keys parse to the same colour number, the later one overwrites the
                // earlier.
                colors[colorNumber] = colorValue;
            }
        }
        #endregion IColorSet

        private static IEnumerable<string> EnumerateColorSetFiles()
        {
            var path = Path.Combine(FilePaths.CommonScriptsPath, ColorsDirectory);
            // A missing folder gives an empty sequence rather than an exception; only top-level
            // .lua files are read.
            return Directory.Exists(path) ? Directory.EnumerateFiles(path, "*.lua", SearchOption.TopDirectoryOnly) : Enumerable.Empty<string>();
        }

        /// <inheritdoc/>
        public ColorSet GetColorSetByIndex(int index)
        {
            var colorSets = GetColorSets();
            // Uses the same 1-based range as SelectedColorSetNumber, so an index of 0 throws here.
            if ((index <= 0) || (index > colorSets.Count))
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return colorSets[index - 1];
        }

        /// <inheritdoc/>
        public ColorSet GetColorSetByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Unlike the name setter, this lookup ignores case and returns null when nothing
            // matches.
            return GetColorSets().FirstOrDefault(c => string.Equals(name, c.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <inheritdoc/>
        public ICollection<string> GetColorSetNames()
        {
            return GetColorSets().Select(c => c.Name).ToList();
        }

        /// <inheritdoc/>
        public int GetColorValue(int index)
        {
            // The selected number is passed as a list index, so the lookup depends on a set having
            // been selected first.
            return GetColorSetByIndex(SelectedColorSetNumber).GetColorValue(index);
        }
    }
}
