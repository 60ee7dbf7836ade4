/*
 * Rewrites the Target.dat property list in one read-modify-write. The web server settings are
 * regrouped into a WebFunction struct. Security settings gain hidden PasswordComplexity and
 * EnableLockout flags and lose PasswordManagement. A DrawingMode of 3 becomes 1. All three steps
 * edit the same in-memory list, and the file is written back whenever a Properties list was found,
 * even if no step changed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_1_100_241
{
    internal class TargetMigrator_3_1_100_241 : LegacyMigrationItemBase
    {
        private const int ConstThree = 3;
        public override ObjectType ObjectType => ObjectType.Target;
        private readonly string FileName = "Target.dat";
        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_TARGET";

        public TargetMigrator_3_1_100_241(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
        }

        protected override System.Threading.Tasks.Task MigrateAsync()
        {
            MigrateTargetProperties();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void MigrateTargetProperties()
        {
            var data = LegacyFileMigrator.Read(FileName);

            // Proceeds only when the read result is a Dictionary<string, object> whose Properties
            // is a List<object>; otherwise the file is not written.
            if (!((data as Dictionary<string, object>)?["Properties"] is List<object> targetProperties))
            {
                return;
            }

            UpdateWebServerProperties(targetProperties);
            RemovePasswordManagementProperty(targetProperties);
            UpdateDrawingMode(targetProperties);

            LegacyFileMigrator.Write(FileName, data, IsLastStep);
        }

        private void UpdateDrawingMode(List<object> targetProperties)
        {
            UpdateDrawingModeProperty(targetProperties);
        }

        /// <summary>
        /// Returns the first entry whose Name equals propertyName exactly, or null. It is also used
        /// for web server and preference lookups.
        /// </summary>
        private static object FindSecurityProperty(List<object> allConfiguredPropertiesInSecuritySettings, string propertyName)
        {
            return allConfiguredPropertiesInSecuritySettings.FirstOrDefault(item => IsPropertyNameMatch(item, propertyName));
        }

        private static bool IsPropertyNameMatch(object property, string nameToMatch)
        {
            return property is IDictionary<string, object> dictionary
                && dictionary.TryGetValue("Name", out var name)
                && name.ToString().Equals(nameToMatch, StringComparison.Ordinal);
        }

        /// <summary>
        /// When the top-level WebServer property holds a list, Enable (renamed WebServerEnable) and
        /// PortNumber are moved into a new list. WebServer itself follows them, holding whatever is
        /// left. The new list becomes the Value of an appended WebFunction struct. Example:
        /// WebServer [Enable, PortNumber, X] becomes WebFunction [WebServerEnable, PortNumber,
        /// WebServer [X]]. A non-list Value changes nothing.
        /// </summary>
        private static void UpdateWebServerProperties(ICollection<object> targetProperties)
        {
            var webServerProperty = targetProperties.OfType<IDictionary<string, object>>().FirstOrDefault(property => property["Name"].ToString() == "WebServer");
            if (webServerProperty != null)
            {
                IList<object> webFunctionProperties = new List<object>();
                var webServerproperties = webServerProperty["Value"] as List<object>;

                if (webServerproperties != null)
                {
                    var webServerEnableProperty = FindSecurityProperty(webServerproperties, "Enable");
                    if (webServerEnableProperty != null)
                    {
                        ((Dictionary<string, object>)webServerEnableProperty)["Name"] = "WebServerEnable";
                        webServerproperties.Remove(webServerEnableProperty);
                        webFunctionProperties.Add(webServerEnableProperty);
                    }

                    var webPortNumber = FindSecurityProperty(webServerproperties, "PortNumber");
                    if (webPortNumber != null)
                    {
                        webServerproperties.Remove(webPortNumber);
                        webFunctionProperties.Add(webPortNumber);
                    }

                    // The original WebServer property moves from targetProperties into the struct.
                    targetProperties.Remove(webServerProperty);
                    webFunctionProperties.Add(webServerProperty);

                    var webFunctionKey = new Dictionary<string, object>
                    {
                        { "Name", "WebFunction" },
                        { "Type", "Struct" },
                        { "Hidden", false },
                        { "Value", webFunctionProperties }
                    };

                    targetProperties.Add(webFunctionKey);
                }
            }
        }

        /// <summary>
        /// Finds the first Preferences property's Value list and resets a DrawingMode of 3 to 1;
        /// any other value is left as is. The stored number is unboxed as a long, so it must be a
        /// boxed long, while the replacement is written as an int.
        /// </summary>
        private static void UpdateDrawingModeProperty(ICollection<object> targetProperties)
        {
            var targetPreferenceProperties = targetProperties.OfType<IDictionary<string, object>>().
                                                Where(property => property["Name"].ToString() == "Preferences").
                                                Select(property => property["Value"] as List<object>).FirstOrDefault();

            if (targetPreferenceProperties != null)
            {
                if (FindSecurityProperty(targetPreferenceProperties, "DrawingMode") is Dictionary<string, object> drawingModeValue
                    && drawingModeValue.TryGetValue("Value", out var value) && (long)value == 3)
                {
                    drawingModeValue["Value"] = 1;
                }
            }
        }

        /// <summary>
        /// With an existing SecuritySettings list, PasswordManagement is removed if present. Only
        /// when PasswordManagement was absent is a missing PasswordComplexity added, while a
        /// missing EnableLockout is always added. Without SecuritySettings, a new struct holding
        /// both flags is appended. A SecuritySettings whose Value is not a list is left alone.
        /// </summary>
        private static void RemovePasswordManagementProperty(ICollection<object> targetProperties)
        {
            // Get porperty of SecuritySettings
            var securitySettingProperty = targetProperties.OfType<IDictionary<string, object>>().FirstOrDefault(property => property["Name"].ToString() == "SecuritySettings");
            if (securitySettingProperty != null)
            {
                if (securitySettingProperty["Value"] is List<object> allConfiguredPropertiesInSecuritySettings)
                {
                    // Remove property of Password Management
                    var oldPasswordManagementProperty = FindSecurityProperty(allConfiguredPropertiesInSecuritySettings, "PasswordManagement");
                    var passwordComplexityProperty = FindSecurityProperty(allConfiguredPropertiesInSecuritySettings, "PasswordComplexity");

                    var lockoutProperty = FindSecurityProperty(allConfiguredPropertiesInSecuritySettings, "EnableLockout");

                    if (oldPasswordManagementProperty != null)
                    {
                        allConfiguredPropertiesInSecuritySettings.Remove(oldPasswordManagementProperty);
                    }
                    else if (passwordComplexityProperty == null)
                    {
                        allConfiguredPropertiesInSecuritySettings.Add(GetPropertyDictionary("PasswordComplexity", "Bool", true, false));
                    }

                    if (lockoutProperty == null)
                    {
                        allConfiguredPropertiesInSecuritySettings.Add(GetPropertyDictionary("EnableLockout", "Bool", true, false));
                    }
                }
            }
            else
            {
                targetProperties.Add(AddSecuritySettingToTargetProperties());
            }
        }

        /// <summary>
        /// Builds a hidden SecuritySettings struct holding PasswordComplexity and EnableLockout,
        /// both hidden with value false, the same flags the existing-list branch adds.
        /// </summary>
        private static IDictionary<string, object> AddSecuritySettingToTargetProperties()
        {
            IList<object> allChildrenOfSecuritySettings = new List<object>();
            allChildrenOfSecuritySettings.Add(GetPropertyDictionary("PasswordComplexity", "Bool", true, false));
            allChildrenOfSecuritySettings.Add(GetPropertyDictionary("EnableLockout", "Bool", true, false));

            var securitySetting = new Dictionary<string, object>
                    {
                        { "Name", "SecuritySettings" },
                        { "Type", "Struct" },
                        { "Hidden", true },
                        { "Value", allChildrenOfSecuritySettings },
                    };

            return securitySetting;
        }

        /// <summary>
        /// Builds one property entry in the Name/Type/Hidden/Value shape; every caller here passes
        /// Hidden true and Value false.
        /// </summary>
        private static IDictionary<string, object> GetPropertyDictionary(string name, string type, bool isHidden, bool value)
        {
            return new Dictionary<string, object>
            {
                { "Name", name },
                { "Type", type },
                { "Hidden", isHidden },
                { "Value", value },
            };
        }
    }
}
