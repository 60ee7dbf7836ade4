using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents the AlarmGroup table in the partial DB
    /// 
    /// An alarm group is a logical group of alarm definitions that share similar properties.
    /// Each group includes a parameter (e.g. ITS).
    /// </summary>
    [Table("alarm_group")]
    internal class AlarmGroupGenEntity
    {
        /// <summary>
        /// The id of the alarm group
        /// </summary>
        [Column("group_id")]
        public int GroupId { get; set; }

        /// <summary>
        /// The name of the alarm group
        /// </summary>
        [Column("group_name")]
        public string GroupName { get; set; }

        /// <summary>
        /// The parameter ID of the alarm group used for filtering in the
        /// client applications.
        /// </summary>
        [Column("parameter")]
        public int Parameter { get; set; }

        /// <summary>
        /// The type attributed to this alarm group that is used for filtering in
        /// the client applications. This currently seems to be depriciated in terms
        /// of what can be set and defined.
        /// </summary>
        [Column("group_type")]
        public int GroupType { get; set; }

        /// <summary>
        /// Whether or not the alarm should be shown or blocked, Configurable and ConfigurableText
        /// defines if this can be done from the client application. The bit field should be used as:
        /// 
        /// Consider everything blocked by default and only shown the bits that are non-zero
        /// 
        /// 0 – Not visible, non-configurable alarm
        /// 1 – Visible non-configurable alarm
        /// 2 – No configurable alarm
        /// 4 – No configurable alarm text, number only
        /// </summary>
        [Column("group_alarm_behavior")]
        public int AlarmBehavior { get; set; }

        /// <summary>
        /// The state labels available for alarms, all alarms use the same state labels
        /// </summary>
        public virtual IList<StateLabelGenEntity> StateLabels { get; } = new List<StateLabelGenEntity>();

        /// <summary>
        /// The type labels available for alarms, all alarms use the same type labels
        /// </summary>
        public virtual IList<TypeLabelGenEntity> TypeLabels { get; } = new List<TypeLabelGenEntity>();

        /// <summary>
        /// The alarm definitions that are part of the alarm group
        /// </summary>
        public virtual IList<AlarmDefinitionGenEntity> AlarmDefinitions { get; } = new List<AlarmDefinitionGenEntity>();
    }
}
