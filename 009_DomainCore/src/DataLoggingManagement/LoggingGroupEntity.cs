using Domain.Core.Internals;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.DataLoggingManagement
{
	/// <summary>
	/// Rows are keyed by UniqueId; the long Id is stored as ordinary data.
	/// </summary>
	[Table("LoggingGroups")]
	class LoggingGroupEntity : INamedEntity
	{
		/// <summary>
		/// UniqueId is the key for entity framework
		/// </summary>
		[Key]
		public Guid UniqueId { get; set; }

		public long Order { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Not to be used as the key. Only UniqueId is to be the ID.
		/// </summary>
		public long Id { get; set; }

		public int MaxRecord { get; set; }

		public ConditionType ConditionType { get; set; }

		public Condition Condition { get; set; }

		public int Frequency { get; set; }

		public Unit Units { get; set; }

		public bool Interlock { get; set; }

		public bool ExportDataEnabled { get; set; }

		public int WriteDataTo { get; set; }

		public bool AppendDateTime { get; set; }

		public bool DetectModification { get; set; }

		public string FolderName { get; set; }

		public string FileName { get; set; }

		public bool ExportStatusEnabled { get; set; }

		public int SaveStatus { get; set; }

		public int ErrorStatus { get; set; }

		/// <summary>
		/// This property has no setter, so records can only be added to or removed from this list.
		/// </summary>
		public IList<LoggingRecordEntity> LoggingRecords { get; } = new List<LoggingRecordEntity>();
	}
}
