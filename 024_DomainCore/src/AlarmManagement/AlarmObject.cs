/*
 * Describes one alarm condition on a bound variable, stored through the property system and linked
 * to its group by AlarmGroupId and AlarmGroupName. Its name is not stored but built from the bound
 * variable and the alarm type. Its full name combines that name with the group name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using static Domain.Core.Common.PropertyObjectExtensions;

namespace Domain.Core.AlarmManagement
{
	public class AlarmObject : PropertyObject
	{
		internal long Id { get; set; }

		public AlarmRecordType AlarmRecordType
		{
			// The enum is kept as its int value in the property store and cast back on read.
			get => (AlarmRecordType)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		[DataMember]
		public string AlarmGroupName { get; set; }

		public AlarmType AlarmType
		{
			get => (AlarmType)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		public BindingValue VariableName
		{
			get => GetPropertyValue<BindingValue>();
			set => SetPropertyValue(value);
		}

		public bool IsOnTrigger
		{
			get => GetPropertyValue<bool>();
			set => SetPropertyValue(value);
		}

		public int Deadband
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public string Value
		{
			get => GetPropertyValue<string>();
			set => SetPropertyValue(value);
		}

		public string VariableType
		{
			get => GetPropertyValue<string>();
			set => SetPropertyValue(value);
		}

		public int Parameter
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public string Message
		{
			get => GetPropertyValue<string>();
			set => SetPropertyValue(value);
		}

		public string MessageString { get; set; }

		public int Severity
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public override string Name
		{
			// Derived on each read: binding text "Tank1" gives "Tank1." followed by the AlarmType
			// member name. With no binding the name starts with ".", and assigning Name has no
			// effect.
			get => (VariableName?.BindingText ?? string.Empty) + "." + AlarmType.ToString();
			set { }
		}

		public override string FullName => CombineNames(AlarmGroupName, Name);

		/// <summary>
		/// A new one-element array is built on every read.
		/// </summary>
		public override IList<Guid> ParentIds => new[] { AlarmGroupId };

		[DataMember]
		public Guid AlarmGroupId { get; set; }

		[DataMember]
		public long Order { get; set; }

		public AlarmObject(string subtype) : base(ObjectType.Alarm, subtype)
		{
		}
	}
}
