/*
 * Carries a requested grid selection: row ranges, the column to focus, whether to focus and start
 * editing, and what triggered the navigation. BaseGridView applies it to its grid when a new value
 * arrives through DataGridSelectionInfo, and clears the selection when it has no ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bellero.ThemesShared.Controls;
using Bellero.Core.Events;
using Domain.Core.Common;
using Range = Domain.Core.Common.Range;


namespace Bellero.Core.Controls
{
    public class SelectionInfo
    {
        /// <summary>
        /// The default -1 reaches DataGrid.FocusCell unchanged when no column is set.
        /// </summary>
        public int ColIndex { get; set; } = -1;
        public RangeCollection SelectedRanges { get; } = new RangeCollection();
        public bool ShouldFocus { get; set; } = true;
        public bool EditEnable { get; set; }
        public string PropertyFullName { get; set; }

        /// <summary>
        /// BaseGridView treats null as not OnLoad, so focus can still move when this is left unset.
        /// </summary>
        public ViewNavigationTrigger? ViewNavigationTrigger { get; set; }

            public SelectionInfo() { }

        public SelectionInfo(int rowIndex)
        {
            this.SelectedRanges.Add(rowIndex);
        }

        /// <summary>
        /// Each index becomes its own one-row Range, added in the order given.
        /// </summary>
        public SelectionInfo(IEnumerable<int> rowIndices)
        {
            if (rowIndices == null)
            {
                throw new ArgumentNullException(nameof(rowIndices));
            }
            this.SelectedRanges.AddRange(rowIndices.Select(i => new Range(i)));
        }

        public SelectionInfo(RangeCollection ranges)
        {
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            this.SelectedRanges.CopyFrom(ranges);
        }
    }
}
