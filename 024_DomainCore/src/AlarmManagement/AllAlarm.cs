/*
 * Holds the settings that apply to all alarms, under the fixed name AllAlarm.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.AlarmManagement
{
	public class AllAlarm : PropertyObject
	{
		public override string Name => nameof(AllAlarm);

		public int MaxRecord
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public HiLoStatusBehavior HiLoStatusBehavior
		{
			// Unlike the int-backed enums elsewhere, this enum is stored and read as its own type.
			get => GetPropertyValue<HiLoStatusBehavior>();
			set => SetPropertyValue(value);
		}

		internal AllAlarm() : base(ObjectType.AllAlarm)
		{
		}
	}
}
