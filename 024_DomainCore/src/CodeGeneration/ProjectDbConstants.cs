/*
 * Names of the project databases for alarms, alarm definitions, data logging, operation logs and
 * recipes; each name ends in DB.
 */
namespace Domain.Core.CodeGeneration
{
    public static class ProjectDbConstants
    {
        public const string AlarmDb = "AlarmDB";
        public const string AlarmDefinitionDb = "AlarmDefinitionDB";
        public const string DataLoggingDb = "DataLoggingDB";
        public const string OperationLogDb = "OperationLogDB";
        public const string RecipeDb = "RecipeDB";
    }
}
