/*
 * Supplies three fixed lists of format strings for a date/time format editor, shared by all
 * instances through instance properties.
 */
using System.Collections.Generic;

namespace Bellero.Core.PropertyInspector
{
    public class DateTimeFormatPropertyEditorItem : SingleValuePropertyEditorItem
    {
        /// <summary>
        /// Read-only wrappers let every instance hand out the same static lists; attempts to modify
        /// them through the IList interface throw NotSupportedException.
        /// </summary>
        private static readonly IList<string> DateTimeFormatsShared = new List<string>
        {
            "mm/dd/yyyy (ddd) hh:nn:ss",
            "yy/mm/dd PP ii:nn",
            "yyyy/mm/dd",
            "yy/m/d",
            "mm/dd/yyyy",
            "mm/dd/yy",
            "dd/mm/yyyy",
            "dd/mm/yy",
            "mm/dd",
            "dd/mm",
            "hh:nn",
            "hh:nn:ss",
            "PP ii:nn",
            "pp ii:nn:ss",
            "ii:nn pp",
            "ii:nn:ss PP"
        }.AsReadOnly();

        /// <summary>
        /// Holds every DateTimeFormatsShared entry in the same order, followed by the four
        /// TimeDisplayFormatList entries.
        /// </summary>
        private static readonly IList<string> TimeFormatsShared = new List<string>
        {
            "mm/dd/yyyy (ddd) hh:nn:ss",
            "yy/mm/dd PP ii:nn",
            "yyyy/mm/dd",
            "yy/m/d",
            "mm/dd/yyyy",
            "mm/dd/yy",
            "dd/mm/yyyy",
            "dd/mm/yy",
            "mm/dd",
            "dd/mm",
            "hh:nn",
            "hh:nn:ss",
            "PP ii:nn",
            "pp ii:nn:ss",
            "ii:nn pp",
            "ii:nn:ss PP",
            "hhhh:nn:ss.fff",
            "hhhh:nn:ss.ff",
            "hhhh:nn:ss.f",
            "hhhh:nn:ss"
        }.AsReadOnly();

        private static readonly IList<string> TimeDisplayFormatList = new List<string>
        {
            "hhhh:nn:ss.fff",
            "hhhh:nn:ss.ff",
            "hhhh:nn:ss.f",
            "hhhh:nn:ss"
        }.AsReadOnly();
        
        public DateTimeFormatPropertyEditorItem(PropertyEditorItemContext editorContext)
            : base(editorContext)
        {}

        public IList<string> DateTimeFormats => DateTimeFormatsShared;
        public IList<string> TimeFormats => TimeFormatsShared;
        public IList<string> TimeDisplayFormats => TimeDisplayFormatList;
    }
}
