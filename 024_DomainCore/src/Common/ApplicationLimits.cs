namespace Domain.Core.Common
{
    /// <summary>
    /// The application limits that are used in GWEdit
    /// </summary>
    public interface IApplicationLimits
    {
        /// <summary>
        /// Gets or sets the alarm groups.
        /// </summary>
        /// <value>
        /// The alarm groups.
        /// </value>
        int AlarmGroup { get; set; }

        /// <summary>
        /// Gets or sets the alarms per group.
        /// </summary>
        /// <value>
        /// The alarms per group.
        /// </value>
        int AlarmPerGroup { get; set; }
                
        /// <summary>
        /// Gets or sets the user defined limits.
        /// </summary>
        /// <value>
        /// The user defined limits.
        /// </value>
        UserDefinedLimits UserDefinedLimits { get; set; }

        /// <summary>
        /// Gets the default limits.
        /// </summary>
        /// <value>
        /// The default limits.
        /// </value>
        UserDefinedLimits DefaultLimits { get; }

        /// <summary>
        /// Gets or sets the drivers.
        /// </summary>
        /// <value>
        /// The drivers.
        /// </value>
        int Drivers { get; set; }

        /// <summary>
        /// Gets or sets the ingredients per group.
        /// </summary>
        /// <value>
        /// The ingredients per group.
        /// </value>
        int IngredientsPerGroup { get; set; }

        /// <summary>
        /// Gets or sets the language items.
        /// </summary>
        /// <value>
        /// The language items.
        /// </value>
        int LanguageItems { get; set; }

        /// <summary>
        /// Gets or sets the language tables.
        /// </summary>
        /// <value>
        /// The language tables.
        /// </value>
        int LanguageTables { get; set; }

        /// <summary>
        /// Gets the maximum size of the Linux image.
        /// </summary>
        /// <value>
        /// The maximum size of the Linux image.
        /// </value>
        int LinuxImageLimit { get; }

        /// <summary>
        /// Gets or sets the logging groups.
        /// </summary>
        /// <value>
        /// The logging groups.
        /// </value>
        int LoggingGroup { get; set; }

        /// <summary>
        /// Gets or sets the object per screen.
        /// </summary>
        /// <value>
        /// The object per screen.
        /// </value>
        int ObjectPerScreen { get; set; }

        /// <summary>
        /// Gets or sets the popups.
        /// </summary>
        /// <value>
        /// The popups.
        /// </value>
        int Popups { get; set; }

        /// <summary>
        /// Gets the file manager limit.
        /// </summary>
        /// <value>
        /// The file manager limit.
        /// </value>
        int FileManager { get; }

        /// <summary>
        /// Gets or sets the projects limited size.
        /// </summary>
        /// <value>
        /// The project size in bytes.
        /// </value>
        double ProjectFileSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the page.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        double PageSize { get; set; }

        /// <summary>
        /// Gets or sets the range converter.
        /// </summary>
        /// <value>
        /// The range converter.
        /// </value>
        int RangeConverter { get; set; }

        /// <summary>
        /// Gets or sets the recipes.
        /// </summary>
        /// <value>
        /// The recipes.
        /// </value>
        int Recipes { get; set; }

        /// <summary>
        /// Gets or sets the recipes per group.
        /// </summary>
        /// <value>
        /// The recipes per group.
        /// </value>
        int RecipesPerGroup { get; set; }

        /// <summary>
        /// Gets or sets the screens.
        /// </summary>
        /// <value>
        /// The screens.
        /// </value>
        int Screens { get; set; }
        
        /// <summary>
        /// Gets or sets the user group.
        /// </summary>
        /// <value>
        /// The user group.
        /// </value>
        int UserGroup { get; set; }

        /// <summary>
        /// Gets or sets the user per group.
        /// </summary>
        /// <value>
        /// The user per group.
        /// </value>
        int UserPerGroup { get; set; }

        /// <summary>
        /// Gets the variable folder.
        /// </summary>
        /// <value>
        /// The variable folder.
        /// </value>
        int VariableFolder { get; }

        /// <summary>
        /// Gets the variable per logging group.
        /// </summary>
        /// <value>
        /// The variable per logging group.
        /// </value>
        int VariablePerLoggingGroup { get; }

        /// <summary>
        /// Gets or sets the variables.
        /// </summary>
        /// <value>
        /// The variables.
        /// </value>
        int Variables { get; set; }

        /// <summary>
        /// Gets the size of the Windows image.
        /// </summary>
        /// <value>
        /// The size of the Windows image.
        /// </value>
        int WindowsImageLimit { get; }

        /// <summary>
        /// Gets the local variables.
        /// </summary>
        /// <value>
        /// The local variables.
        /// </value>
        int LocalVariables { get; }

        /// <summary>
        /// Gets or sets the local variables in project minimum.
        /// </summary>
        /// <value>
        /// The local variables in project minimum.
        /// </value>
        int LocalVariablesInProjectMin { get; set; }

        /// <summary>
        /// Gets the scan rate.
        /// </summary>
        /// <value>
        /// The scan rate.
        /// </value>
        int ScanRate { get; }

        /// <summary>
        /// Gets the usb bar code reader.
        /// </summary>
        /// <value>
        /// The usb bar code reader.
        /// </value>
        int UsbBarCodeReader { get; }

        /// <summary>
        /// Gets the content folder.
        /// </summary>
        /// <value>
        /// The content folder.
        /// </value>
        int ContentFolder { get; }

        /// <summary>
        /// Gets the maximum array elements can be created.
        /// </summary>
        /// <value>
        /// The MaxArrayElements.
        /// </value>
        int MaxArrayElements { get; }

        /// <summary>
        /// Gets the deepest nesting of folders and structure types that is loaded.
        /// </summary>
        /// <value>
        /// The MaxFolderDepth.
        /// </value>
        int MaxFolderDepth { get; }

        /// <summary>
        /// Applies user defined limits to the given store.
        /// </summary>
        void UpdateLimit(UserDefinedLimits userDefinedLimits, StoreInfo storeInfo);
    }

    internal interface IApplicationLimitsInternal
    {
        /// <summary>
        /// Loads user defined limits from the file at the path.
        /// </summary>
        void LoadUserDefinedSettings(string path);
    }
}
