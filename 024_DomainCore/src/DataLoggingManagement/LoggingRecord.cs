/*
 * Represents one logged variable inside a logging group. It is named after its bound variable and
 * linked to its group by LoggingGroupId and LoggingGroupName.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using static Domain.Core.Common.PropertyObjectExtensions;

namespace Domain.Core.DataLoggingManagement
{
	public class LoggingRecord : PropertyObject
	{
		internal long Id { get; set; }

		public override string Name
		{
			// Derived on each read from the binding text, or empty when there is no binding.
			// Assignments are ignored.
			get => VariableName?.BindingText ?? string.Empty;
			set { }
		}

		[DataMember]
		public Guid LoggingGroupId { get; set; }

		[DataMember]
		public string LoggingGroupName { get; set; }

		public BindingValue VariableName
		{
			get => GetPropertyValue<BindingValue>();
			set => SetPropertyValue(value);
		}

		public override string FullName => CombineNames(LoggingGroupName, Name);

		public override IList<Guid> ParentIds => new[] { LoggingGroupId };

		/// <summary>
		/// Source, DeviceAddress and Comments are plain properties outside the property store,
		/// settable only within this assembly.
		/// </summary>
		public string Source { get; internal set; }

		public string DeviceAddress { get; internal set; }

		public string Comments { get; internal set; }

		[DataMember]
		public long Order { get; set; }

		internal LoggingRecord() : base(ObjectType.LoggingRecord)
		{
		}
	}
}
