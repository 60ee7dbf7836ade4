using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a runtime color set when screen is rendered.
    /// </summary>
    public class ColorSet
    {
        /// <summary>
        ///     A Dictionary of Color Names to Localization Keys
        /// <remarks>
        ///     The HMIStudio build using the localization may not contain the color.
        ///     The value of Dictionary item is a localization key, not the localized value.
        /// </remarks>
        /// </summary>
        private static readonly Dictionary<string, string> LocalizationDictionary = new Dictionary<string, string>
        {
            {"Blue-Dark", "Blue-Dark" },
            {"Blue-Light", "Blue-Light" },
            {"Green-Light", "Green-Light"},
            {"Green-Simple", "Green-Simple"},
            {"Silver-Dark", "Silver-Dark"},
            {"Alarm","Alarm" },
            { "Test", "Test"},
            { "Color Weakness", "ColorWeakness" },
            { "Plasma", "Plasma"},
            { "High Contrast", "HighContrast"}
        };

        /// <summary>
        ///     Initializes a new instance of the <see cref="ColorSet"/> class.
        /// </summary>
        /// <param name="id">the id of the color set.</param>
        /// <param name="name">the name of the color set.</param>
        /// <param name="values">the color values defined in the color set.</param>
        /// <exception cref="ArgumentNullException">values is null.</exception>
        public ColorSet(int id, string name, IDictionary<int, int> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            Id = id;
            Name = name;
            // Wraps the caller's dictionary rather than copying it, so later changes made through
            // the original reference show up in Colors.
            Colors = new ReadOnlyDictionary<int, int>(values);
        }

        /// <summary>
        ///     Gets the identifier for this color set.
        /// </summary>
        public int Id { get; }

        /// <summary>
        ///     Gets the color set name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     Gets the localization key of the current color set name
        /// </summary>
        public string LocalizationKey => GetLocalizationKey();

        /// <summary>
        ///     Gets a dictionary of all the colors defined in this color set.The keys are the color ids and the values are rgba.
        /// </summary>
        public IReadOnlyDictionary<int, int> Colors { get; }

        private string GetLocalizationKey()
        {
            // Names missing from the table fall back to the name itself. A null Name would throw
            // ArgumentNullException here.
            if (!LocalizationDictionary.TryGetValue(Name, out var localizationKey))
            {
                return Name;
            }

            return localizationKey;

        }

        /// <summary>
        ///     Gets the color value for the specified color index.
        /// </summary>
        /// <param name="colorIndex">the index of the color.</param>
        /// <returns>the color value.</returns>
        public int GetColorValue(int colorIndex)
        {
            if (!Colors.TryGetValue(colorIndex, out var color))
            {
                // An index with no entry gives 0, so a missing color cannot be told apart from a
                // stored value of 0.
                return 0;
            }

            return color;
        }
    }
}
