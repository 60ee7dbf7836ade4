/*
 * Holds the selected color set by number and by name, lists all sets, finds one by index or name,
 * and returns an int color value for an index.
 */
using System.Collections.Generic;

namespace Domain.Core.ScreenDesign
{
    public interface IColorSetService
    {
        int SelectedColorSetNumber { get; set; }

        string SelectedColorSetName { get; set; }

        IList<ColorSet> ColorSets { get; }

        ColorSet GetColorSetByIndex(int index);

        ColorSet GetColorSetByName(string name);

        int GetColorValue(int index);
    }
}
