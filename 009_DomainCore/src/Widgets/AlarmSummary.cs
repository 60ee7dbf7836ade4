/*
 * Exposes an alarm list screen element whose settings live in the property system: three read-only
 * column lists, a general one and one each for active and historical alarms, plus a settable
 * column filter and alarm groups held as untyped objects.
 */
using Domain.Core.PropertySystem;

namespace Domain.Core.Widgets
{
    /// <summary>
    /// The alarm list; its column list depends on the alarm mode.
    /// </summary>
    public class AlarmSummary : ScreenElementBase
    {
        internal AlarmSummary(string name) : base(name, nameof(AlarmSummary))
        {
        }

        public IListProperty Columns => GetPropertyValue<IListProperty>();

        public IListProperty ColumnsActive => GetPropertyValue<IListProperty>();

        public IListProperty ColumnsHistorical => GetPropertyValue<IListProperty>();

        public object ColumnFilter
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }

        public object AlarmGroups
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }
    }
}
