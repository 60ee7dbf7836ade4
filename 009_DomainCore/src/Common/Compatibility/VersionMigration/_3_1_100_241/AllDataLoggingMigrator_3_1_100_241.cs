/*
 * Copies the MaxRecord setting from the cached AllDataLogging.dat into every logging object in
 * logging.dat. Both files must exist in the project cache or nothing happens. GetMaxRecord reads
 * the value from the first object in AllDataLogging.dat. Only when it yields a value does
 * UpdateMaxRecord append a MaxRecord property to each logging object and write the whole list back
 * to logging.dat.
 */
using Domain.Core.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Constants = Domain.Core.ProjectManagement.MigrationConstants.Constants;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class AllDataLoggingMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        private readonly string _allDataLoggingDatFilePath;
        private readonly string _loggingDatFilePath;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_DATALOGGING";

        public AllDataLoggingMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
            _allDataLoggingDatFilePath = Path.Combine(migrationDependency.CurrentProjectCachePath, "AllDataLogging.dat");
            _loggingDatFilePath = Path.Combine(migrationDependency.CurrentProjectCachePath, "logging.dat");
        }

        public override ObjectType ObjectType => ObjectType.AllDataLogging;

        protected override Task MigrateAsync()
        {
            if (!File.Exists(_allDataLoggingDatFilePath) || !File.Exists(_loggingDatFilePath))
            {
                return Task.CompletedTask;
            }

            // A null here means no usable MaxRecord entry was found, and logging.dat is left
            // untouched.
            int? maxRecord = this.GetMaxRecord();
            if (maxRecord.HasValue)
            {
                this.UpdateMaxRecord(maxRecord.Value);
            }

            return Task.CompletedTask;
        }

        private void UpdateMaxRecord(int maxRecord)
        {
            List<IDictionary<string, object>>? loggingPropertyObject = Deserialize(_loggingDatFilePath);
            if (loggingPropertyObject == null)
            {
                return;
            }

            // Objects without a Properties list are written back unchanged; each one that has it
            // gets a new Int property, e.g. MaxRecord with Value 1000.
            foreach (IDictionary<string, object> list in loggingPropertyObject)
            {
                if (list.FirstOrDefault(x => x.Key == Constants.Properties).Value is IList<object> propertyList)
                {
                    propertyList.Add(new Dictionary<string, object>
                    {
                        { "Name", "MaxRecord" },
                        { "Type", "Int" },
                        { "Bindable", 2 },
                        { "Value", maxRecord }
                    });
                }
            }

            this.LegacyFileMigrator.Write(_loggingDatFilePath, loggingPropertyObject, true);
        }

        /// <summary>
        /// Normalizes the file's root into a list of dictionaries: a list keeps only its dictionary
        /// elements, a single dictionary becomes a one-element list, and any other root gives null.
        /// Because of the filtering, non-dictionary list elements are absent from what
        /// UpdateMaxRecord writes back.
        /// </summary>
        private static List<IDictionary<string, object>>? Deserialize(string filePath)
        {
            object objectToConvert = LegacyPropertyObjectDeserializer.Deserialize(filePath);

            return objectToConvert switch
            {
                IList list => list.OfType<IDictionary<string, object>>().ToList(),
                IDictionary<string, object> dic => new List<IDictionary<string, object>> { dic },
                _ => null,
            };
        }

        private int? GetMaxRecord()
        {
            List<IDictionary<string, object>>? loggingPropertyObject = Deserialize(_allDataLoggingDatFilePath);

            // Only the first object's Properties list is searched, and the first entry named
            // MaxRecord that has a Value key decides the result.
            if (loggingPropertyObject is [{ } firstObject, ..] &&
                firstObject.FirstOrDefault(x => x.Key == Constants.Properties).Value is IList<object> loggingList)
            {
                /*
                {
                  "Name": "MaxRecord",
                  "Type": "Int",
                  "Bindable": 2,
                  "Value": 1000
                }
                */
                foreach (object dictionaryObject in loggingList)
                {
                    if (dictionaryObject is IDictionary<string, object> dictionary
                        && dictionary.TryGetValue(Constants.Name, out string? name)
                        && name == "MaxRecord"
                        && dictionary.TryGetValue(Constants.Value, out object? valueObject))
                    {
                        // A present but null Value falls back to 100; otherwise the value is
                        // converted to int, so the sample's 1000 yields 1000.
                        return valueObject is not null
                            ? PrimitiveValueConverter.TryConvertToNumber<int>(valueObject)
                            : 100;
                    }
                }
            }

            return null;
        }
    }
}
