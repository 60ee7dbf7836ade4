/*
 * Holds what a transfer manager needs to reach a target: its name, IP, project identity and build
 * date, brand, model, transfer medium, target OS and paths. An instance is handed to
 * ITransferManager.Connect. Every property stays settable after construction.
 */
using System;
using System.Globalization;
namespace TransferManagerInterface {
    public class ConnectionInformation {

        public string TargetName { get; set; }

        public string Ip { get; set; }

        public string ProjectID { get; set; }

        public DateTime ProjectBuildDate { get; set; }

        public string Brand { get; set; }

        public uint ModelId { get; set; }

        public TransferTypes TransferType { get; set; }

        public string BackupDestinationFile { get; set; }

        public TargetOS TargetOSId { get; set; }

        public string ProjectVersion { get; set; }

        public string BuildPath { get; set; }

        public ConnectionInformation(string targetName, string serverIp, string projectID, DateTime projectBuildDate,
            string version, string brand, uint modelId = 0, TransferTypes transferType = TransferTypes.Ethernet, string backupDestinationFile = null, TargetOS targetOSId = TargetOS.ZENZAI, string buildPath = null) {
            TargetName = targetName;
            Ip = serverIp;
            ProjectID = projectID;
            ProjectBuildDate = projectBuildDate;
            Brand = brand;
            ProjectVersion = version;
            ModelId = modelId;
            TransferType = transferType;
            BackupDestinationFile = backupDestinationFile;
            TargetOSId = targetOSId;
            BuildPath = buildPath;
        }

        /// <summary>
        /// Strings are empty and the build date is the time of construction, so a default instance
        /// looks freshly built.
        /// </summary>
        public ConnectionInformation() : this("", "", "", DateTime.Now, "", "") {

        }

        /// <summary>
        /// Fixing the culture to en-GB keeps the "/" and ":" separators stable whatever the
        /// machine's locale is, and HH gives a 24-hour clock, so 2:07:09 PM renders as 14:07:09.
        /// </summary>
        public string GetDateStringFormat() {
            return ProjectBuildDate.ToString("yyyy/MM/dd HH:mm:ss",
                new CultureInfo("en-GB"));
        }
    }
}
