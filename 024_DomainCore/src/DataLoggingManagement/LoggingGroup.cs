/*
 * Holds one data logging group: how often or on what condition it logs, record limits, export
 * folder and file names, and the records it owns. Value properties go through the property store,
 * with the export names under explicit "ExportData." keys. Id, Order and LoggingRecords are plain
 * members. The PropertyObjectChildren attribute and EnumerateChildren both name LoggingRecords, so
 * the group's children are exactly that list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.DataLoggingManagement
{
	[PropertyObjectChildren(nameof(LoggingRecords))]
	public class LoggingGroup : PropertyObject
	{
		internal long Id { get; set; }

		public int MaxRecord
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public int LogCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public ConditionType ConditionType
		{
			get => (ConditionType)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		public Condition Condition
		{
			get => (Condition)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		public int Frequency
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		public Unit Units
		{
			get => (Unit)GetPropertyValue<int>();
			set => SetPropertyValue((int)value);
		}

		public bool Interlock
		{
			get => GetPropertyValue<bool>();
			set => SetPropertyValue(value);
		}

		public string FolderName
		{
			// Read and write share the literal key "ExportData.FolderName", and FileName below
			// uses its sibling key.
			get => GetPropertyValue<string>("ExportData.FolderName");
			set => SetPropertyValue(value, "ExportData.FolderName");
		}

		public string FileName
		{
			get => GetPropertyValue<string>("ExportData.FileName");
			set => SetPropertyValue(value, "ExportData.FileName");
		}

		public object TriggerVariable
		{
			get => GetPropertyValue<object>();
			set => SetPropertyValue(value);
		}

		/// <summary>
		/// Number of records in the group; reported as changed whenever records are added to the
		/// group or their bindings change.
		/// </summary>
		public int LoggingRecordCount
		{
			get => GetPropertyValue<int>();
			set => SetPropertyValue(value);
		}

		[DataMember]
		public long Order { get; set; }

		[DataMember]
		public IList<LoggingRecord> LoggingRecords { get; } = new List<LoggingRecord>();

		/// <summary>
		/// Internal constructor. The null check runs only after the base constructor has already
		/// run.
		/// </summary>
		internal LoggingGroup(string name) : base(ObjectType.LoggingGroup, name: name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name));
		}

		public override IEnumerable<PropertyObject> EnumerateChildren()
		{
			return LoggingRecords;
		}
	}
}
