/*
 * Keys, values and fixed file names that describe a project and its application. The file names
 * are constants, so a generated file such as Project1.Target1.dat has that name whatever the
 * project is called.
 */
namespace Domain.Core.CodeGeneration
{
    public static class ProjectInfoConstants
    {
        public const string Project = "Project";
        public const string BuildVersion = "BuildVersion";
        public const string VendorName = "VendorName";
        public const string VendorUrl = "VendorURL";
        public const string Brand = "Brand";
        /// <summary>
        /// Application and ApplicationFolder differ only in case, so an ordinal comparison tells
        /// them apart.
        /// </summary>
        public const string Application = "Application";
        public const string ApplicationFolder = "application";
        public const string AppName = "AppName";
        public const string Zallanex = "Zallanex";
        public const string OperatorTerminalExpert = "Operator Terminal Expert";
        public const string Blue = "BLUE";
        /// <summary>
        /// Has the same value as TargetInfoConstants.LanguageName.
        /// </summary>
        public const string LanguageName = "Language_Name";
        public const string ProjectXmlFileName = "project.xml";
        public const string ProjectTargetXmlFileName = "Project1.Target1.simxml";
        public const string ProjectTargetDatFileName = "Project1.Target1.dat";
        public const string ProjectDataLocationDatFileName = "Project1.DataLocation.dat";
        public const string SecurityLevelConfigFileName = "level.conf";
        public const string UserCssFileName = "user.css";
        public const string SimulationConf = "SimulationConf";
        public const string PlatformConf = "PlatformConf";
    }
}
