using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents the AlarmDefinition table in the partial DB
    /// 
    /// Each entry makes up an alarm definition. The defition can be parsed to logic that
    /// is excuted to log alarms in the RT DB. Multiple alarm definitions are grouped by group.
    /// The alarm types available are defined in the <see cref="AlarmTypeEntity"/> class.
    /// </summary>
    [Table("alarm_definition")]
    internal class AlarmDefinitionGenEntity
    {
        /// <summary>
        /// The ID of the alarm definition
        /// </summary>
        [Column("alarm_id")]
        public int AlarmId { get; set; }

        /// <summary>
        /// The group ID to which the alarm belongs to
        /// </summary>
        [Column("group_id")]
        public int GroupId { get; set; }

        /// <summary>
        /// The type ID of the alarm definition
        /// </summary>
        [Column("type_id")]
        public int TypeId { get; set; }

        /// <summary>
        /// The variable to monitor to detect alarms occuring
        /// </summary>
        [Column("variable")]
        public string Variable { get; set; }

        /// <summary>
        /// The variable ID of the monitored varibale
        /// </summary>
        [Column("variable_id")]
        public int VariableId { get; set; }

        /// <summary>
        /// The name of the equipment to which the monitored variable belongs to
        /// </summary>
        [Column("equ_name")]
        public string EquipmentName { get; set; }

        /// <summary>
        /// An alarm message of the alarm definition. Only applicable if message index is null.
        /// </summary>
        [Column("msg")]
        public string Message { get; set; }

        /// <summary>
        /// Whether or not the message is specified by specifying a message index or by a message defined directly
        /// in this column. If null, the <see cref="Message"/> column is used to specify the message. If not null, an entry
        /// is expected in the <see cref="MessageLabelEntity"/> table using the message id defined in this column.
        /// </summary>
        [Column("msg_index")]
        public int? MessageIndex { get; set; }

        /// <summary>
        /// The severity of the alarm, used to group alarms and indicate the severity of an alarm. The severity strings are
        /// defined in the <see cref="SeverityEntity"/>
        /// </summary>
        [Column("severity")]
        public int Severity { get; set; }

        /// <summary>
        /// The parameter used to group alarms. The parameter strings are defined in the
        /// <see cref="ParameterEntity"/> table
        /// </summary>
        [Column("parameter")]
        public int Parameter { get; set; }

        /// <summary>
        /// The active alarm that relates to this alarm definition. If null, this alarm definition 
        /// has not logged any alarms yet.
        /// </summary>
        public virtual AlarmActiveOrgGenEntity AlarmActiveOrg { get; set; }

        /// <summary>
        /// This is the level-specific data, keyed by the same AlarmId. It is null when the
        /// definition has no level row.
        /// </summary>
        public virtual LevelAlarmGenEntity LevelAlarmGenEntity { get; set; }

        /// <summary>
        /// This is the bool-specific data, keyed by the same AlarmId. It is null when the
        /// definition has no bool row.
        /// </summary>
        public virtual BoolAlarmGenEntity BoolAlarmGenEntity { get; set; }
    }
}
