using Domain.Core.Internals;

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.DataLoggingManagement
{
	[Table("LoggingRecords")]
	class LoggingRecordEntity : IImplicitlyNamedEntity
	{
		/// <summary>
		/// UniqueId is the key for entity framework
		/// </summary>
		[Key]
		public Guid UniqueId { get; set; }

		public long Order { get; set; }

		/// <summary>
		/// Not to be used as the key. Only UniqueId is to be the ID.
		/// </summary>
		[Required]
		public long Id { get; set; }

		/// <summary>
		/// Holds the UniqueId of the owning group, not its long Id.
		/// </summary>
		public Guid LoggingGroupId { get; set; }

		public string LoggingGroupName { get; set; }

		public LoggingGroupEntity LoggingGroup { get; set; }

		/// <summary>
		/// Name and VariableName share one backing value; setting either one changes both.
		/// </summary>
		public string Name { get => VariableName; set => VariableName = value; }

		public string VariableName { get; set; }

		public string Comments { get; set; }

		public string Source { get; set; }

		public string DeviceAddress { get; set; }
	}
}
