/*
 * Holds the settings and counters of one alarm group as stored property values, and owns the alarm
 * objects that belong to the group. Every value property reads and writes through the inherited
 * GetPropertyValue/SetPropertyValue calls. Id, Order and Alarms are plain members instead. The
 * PropertyObjectChildren attribute and EnumerateChildren both point at Alarms, so walking the
 * group's children yields exactly the alarms in that collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.AlarmManagement
{
	[PropertyObjectChildren(nameof(Alarms))]
	public class AlarmGroup : PropertyObject
	{
		/// <summary>
		/// Internal identifier with no DataMember mark, unlike Order and Alarms.
		/// </summary>
		internal long Id { get; set; }

		public int Parameter
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public object ActiveLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object ACKLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object RTNLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object UNACKLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object HiHiLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object HiLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object LoLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public object LoLoLabel
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		public bool Enable
		{
			get => GetPropertyValue<bool>();
			set => SetPropertyValue(value);
		}

		public int CurrentActiveCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int CurrentRTNCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int CurrentACKCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int CurrentUNACKCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int CurrentLogCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int CumulativeActiveCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int AlarmBehavior
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		[DataMember]
		public long Order { get; set; }

		[DataMember]
		public ICollection<AlarmObject> Alarms { get; } = new List<AlarmObject>();

		/// <summary>
		/// Internal, so groups are built only inside this assembly. The base constructor runs
		/// before the null check, so a null name still throws, but only after base setup has run.
		/// </summary>
		internal AlarmGroup(string name) : base(ObjectType.AlarmGroup, name: name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
		}

		public override IEnumerable<PropertyObject> EnumerateChildren()
		{
			return Alarms;
		}
	}
}
