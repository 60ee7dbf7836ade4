/*
 * Brings a legacy alarm database forward in two steps that share one database migrator, which is
 * disposed once both finish. First it inserts the default system error with id 159 into
 * syserr_definition unless a row with that msg_id is already there. Then it reads the list stored
 * in Alarm.Binding.dat and walks each alarm's properties down to the bound variable name. It
 * writes that name into the variable column of the matching alarm_definition row. The binding step
 * passes over a missing file, a missing key or an unexpected shape instead of stopping.
 */
using Domain.Core.AlarmManagement;
using Domain.Core.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Constants = Domain.Core.ProjectManagement.MigrationConstants.Constants;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class AlarmMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        public override ObjectType ObjectType => ObjectType.Alarm;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        public AlarmMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        /// <summary>
        /// Runs synchronously and hands back a completed task; both steps receive the migrator
        /// opened by the using block.
        /// </summary>
        protected override Task MigrateAsync()
        {
            using (ILegacyDbMigrator alarmDbMigrator = this.GeLegacyDbMigrator())
            {
                AddSystemError159(alarmDbMigrator);
                this.MigrateAlarmBindingFile(alarmDbMigrator);
            }

            return Task.CompletedTask;
        }

        private static void AddSystemError159(ILegacyDbMigrator alarmDbMigrator)
        {
            // Takes the fields from the built-in definition list; if Defaults holds no entry with
            // id 159, nothing is inserted.
            ValreDexError? systemError159 = SystemError.Defaults.FirstOrDefault(x => x.Id == 159);
            if (systemError159 != null)
            {
                // A nonzero COUNT means the definition is already present, so a second run does
                // not insert a duplicate row.
                bool exists = alarmDbMigrator.ExecuteScalar<int>("SELECT COUNT(*) FROM syserr_definition WHERE msg_id= " + systemError159.Id) != 0;
                if (!exists)
                {
                    // The enum values are stored as their integer codes in type_id and level_id.
                    int systemErrorType = (int) systemError159.SystemErrorType;
                    int level = (int) systemError159.Level;
                    alarmDbMigrator.ExecuteNonQuery(
                        @"INSERT INTO syserr_definition(msg_id, error_code, type_id, level_id, detail_msg, simple_msg, solution) VALUES(
                        @SystemErrorId , @SystemErrorErrorCode, @SystemErrorType, @SystemErrorLevel, @SystemErrorDetailMessage, @SystemErrorSimpleMessage, @SystemErrorSolution)",
                        new
                        {
                            SystemErrorId = systemError159.Id,
                            SystemErrorErrorCode = systemError159.ErrorCode,
                            SystemErrorType = systemErrorType,
                            SystemErrorLevel = level,
                            SystemErrorDetailMessage = systemError159.DetailMessage,
                            SystemErrorSimpleMessage = systemError159.SimpleMessage,
                            SystemErrorSolution = systemError159.Solution,
                        });
                }
            }
        }

        private void MigrateAlarmBindingFile(ILegacyDbMigrator alarmDbMigrator)
        {
            // A null result from ReadList ends this step without touching the database.
            IList<object>? fileContents = this.LegacyFileMigrator.ReadList("Alarm.Binding.dat");
            if (fileContents == null)
            {
                return;
            }

            Migrate(fileContents, alarmDbMigrator);
        }

        /// <summary>
        /// Expects a list of dictionaries, each possibly holding an Alarms list whose entries carry
        /// Id and Properties, as in the sample below. The connection is opened once here and passed
        /// down so every UpdateDb call reuses it.
        /// </summary>
        private static void Migrate(IList<object> fileContents, ILegacyDbMigrator alarmDbMigrator)
        {
            IDbConnection connection = alarmDbMigrator.GetConnection();
            connection.Open();
            foreach (object item in fileContents)
            {
                if (item is IDictionary<string, object> isd)
                {
                    if (isd.TryGetValue("Alarms", out var alarmsObject))
                    {
                        /* Exp
                         {
                          "Id": 8787,
                          "Name": "Alarm",
                          "Properties": [...]
                        }
                         */

                        if (alarmsObject is IList<object> alarmsList)
                        {
                            foreach (object alarm in alarmsList)
                            {
                                if (alarm is IDictionary<string, object> alarmDict)
                                {
                                    // An alarm is used only when its Id converts to int and it has
                                    // a Properties list; otherwise it is passed over and its row
                                    // stays as it was.
                                    if (alarmDict.TryGetValue("Id", out object? idObject)
                                        && PrimitiveValueConverter.TryConvert(idObject, out int id)
                                        && alarmDict.TryGetValue("Properties", out var propertyObject))
                                    {
                                        if (propertyObject is IList<object> properties)
                                        {
                                            UpdateProperties(properties, id, alarmDbMigrator, connection);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first property named VariableName counts: both branches break after it, so
        /// later properties, including a second VariableName entry, are never read.
        /// </summary>
        private static void UpdateProperties(IList<object> properties, int id, ILegacyDbMigrator alarmDbMigrator, IDbConnection dbConnection)
        {
            /*
            {
              "Name": "VariableName",
              "Type": "Int",
              "Bindable": 2,
              "Value": {
                "Value": {
                  "Serializer": "Json",
                  "Source": {
                    "Id": 4623,
                    "ObjectType": 136,
                    "Name": "VariableObjectName",
                    "Path": "BuiltIn.Variable.VariableObjectName",
                    "VariableName": "LTAG15437_TagDesc",
                    "VariableId": 4623
                  }
                },
                "Type": "Domain.Core.BaseValueBindable+ValueBindable"
              },
              "ValueType": "Domain.Core.BuiltIn.VariableBinding"
            },
             */
            foreach (object propertyObject in properties)
            {
                if (propertyObject is IDictionary<string, object> propertyDict)
                {
                    if (propertyDict.TryGetValue("Name", out object? nameObject) && Convert.ToString(nameObject, CultureInfo.InvariantCulture) == "VariableName")
                    {
                        // A VariableName property without a Value ends the search for this alarm
                        // with no update.
                        if (!propertyDict.TryGetValue("Value", out object? valueObject))
                        {
                            break;
                        }

                        UpdateProperty(valueObject, id, alarmDbMigrator, dbConnection);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the path Value, Value, Source, VariableName from the sample above; any missing
        /// key or non-dictionary level along the way leaves the alarm unchanged.
        /// </summary>
        private static void UpdateProperty(object valueObject, int id, ILegacyDbMigrator alarmDbMigrator, IDbConnection dbConnection)
        {
            if (valueObject is IDictionary<string, object> variableNameDict)
            {
                if (variableNameDict.TryGetValue("Value", out var valueValueObject))
                {
                    if (valueValueObject is IDictionary<string, object> valueValueDict)
                    {
                        if (valueValueDict.TryGetValue("Source", out var valueSourceObject))
                        {
                            if (valueSourceObject is IDictionary<string, object> valueSourceDict)
                            {
                                if (valueSourceDict.TryGetValue("VariableName", out var variableNameObject))
                                {
                                    UpdateDb(id, variableNameObject, alarmDbMigrator, dbConnection);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Worked example combining the samples: alarm Id 8787 whose Source holds VariableName
        /// LTAG15437_TagDesc becomes update alarm_definition set variable='LTAG15437_TagDesc' where
        /// alarm_id=8787. If no row has that alarm_id, the statement changes nothing.
        /// </summary>
        private static void UpdateDb(int id, object variableNameObject, ILegacyDbMigrator alarmDbMigrator, IDbConnection dbConnection)
        {
            string? variableName = Convert.ToString(variableNameObject, CultureInfo.InvariantCulture);
            alarmDbMigrator.ExecuteNonQuery(dbConnection, "update alarm_definition set variable=@VariableName where alarm_id=@Id", new
            {
                VariableName = variableName,
                Id = id
            });
        }
    }
}
