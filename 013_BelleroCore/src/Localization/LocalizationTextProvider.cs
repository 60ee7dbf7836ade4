/*
 * Resolves localized text from per-module resource assemblies through WPFLocalizeExtension, using
 * the one shared instance exposed as Default. Each lookup builds a key of the form assembly +
 * ":LocalizedStrings:" + key with ComposeFullPath and asks LocExtension for the string.
 * GetLocalizedString and GetLocalizedObjectType fall back to their input when that lookup gives
 * null or empty text. The instance listens to the LocalizeDictionary singleton and re-raises its
 * notifications as a CurrentCulture change for its own listeners. A static table also maps the
 * application language to an ApplicationFontType value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Serialization;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

namespace Bellero.Core.Localization
{
    public sealed class LocalizationTextProvider : ILocalizationTextProvider, ILocalizationProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Assembly names that form the first segment of each resource key. TypesAndSourceKeys and
        /// callers of GetLocalizedString pick one per lookup, and the explicit
        /// ILocalizationProvider implementation always uses FeedbackZoneLocalizationAssembly.
        /// </summary>
        public const string AlarmLocalizationAssembly = "Bellero.Alarm.Localization";
        public const string ConverterLocalizationAssembly = "Bellero.Converters.Localization";
        public const string CrossReferenceLocalizationAssembly = "Bellero.CrossReference.Localization";
        public const string DataLoggingLocalizationAssembly = "Bellero.DataLogging.Localization";
        public const string DownloadLocalizationAssembly = "Bellero.Download.Localization";
        public const string FeedbackZoneLocalizationAssembly = "Bellero.FeedbackZone.Localization";
        public const string LanguageLocalizationAssembly = "Bellero.LanguageTable.Localization";
        public const string CommonLocalizationAssembly = "Bellero.Main.Localization";
        public const string ProjectLocalizationAssembly = "Bellero.Project.Localization";
        public const string PropertyInspectorLocalizationAssembly = "Bellero.PropertyInspector.Localization";
        public const string RecipeLocalizationAssembly = "Bellero.Recipe.Localization";
        public const string ScreenDesignLocalizationAssembly = "Bellero.ScreenDesign.Localization";
        public const string SimulationLocalizationAssembly = "Bellero.Simulation.Localization";
        public const string SystemArchitectureLocalizationAssembly = "Bellero.SystemArchitecture.Localization";
        public const string UserManagementLocalizationAssembly = "Bellero.UserManagement.Localization";
        public const string VariableLocalizationAssembly = "Bellero.Variable.Localization";
        /// <summary>
        /// WPFLocalizeExtension is dependent on [AssemblyName]:[TypeName] as part of ResourceKey format
        /// </summary>
        private const string LocalizationProviderStoreName = ":LocalizedStrings:";

        /// <summary>
        /// Keys are culture names matched exactly and case-sensitively, so "en-US" maps to
        /// BelleRoFontEn but "en-GB" or "en-us" has no entry. Values are stored as int because
        /// GetAppLanguageFontType returns int.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, int> LanguageDefaultFontMapper = new Dictionary<string, int>()
        {
            ["en-US"] = (int)ApplicationFontType.BelleRoFontEn,
            ["fr-FR"] = (int)ApplicationFontType.BelleRoFontFr,
            ["de-DE"] = (int)ApplicationFontType.BelleRoFontDe,
            ["it-IT"] = (int)ApplicationFontType.BelleRoFontIt,
            ["pt-BR"] = (int)ApplicationFontType.BelleRoFontPt,
            ["es-ES"] = (int)ApplicationFontType.BelleRoFontEs,
            ["zh-CHS"] = (int)ApplicationFontType.BelleRoFontChSimp,
            ["zh-CHT"] = (int)ApplicationFontType.BelleRoFontChTrad,
            ["ko-KR"] = (int)ApplicationFontType.BelleRoFontKor,
            ["ja-JP"] = (int)ApplicationFontType.BelleRoFontJp
        };

        /// <summary>
        /// This property is expression-bodied, so every read builds a new dictionary. Keys are
        /// object type names, matched case-sensitively. Several names share one resource: Variable
        /// and VariableType both resolve to TXT_VARIABLE_VARIABLE, and Script and ScriptSection
        /// both resolve to EDITOR.
        /// </summary>
        private static IDictionary<string, (string Assembly, string LocalizationKey)> TypesAndSourceKeys => new Dictionary<string, (string Assembly, string LocalizationKey)>
        {
            ["Target"] = (ScreenDesignLocalizationAssembly, "TARGET"),
            ["Driver"] = (ScreenDesignLocalizationAssembly, "Driver"),
            ["Equipment"] = (ScreenDesignLocalizationAssembly, "PI_EQUIPMENT"),
            ["ScanRate"] = (VariableLocalizationAssembly, "DCLM_SCAN_RATE_LABEL"),
            ["Variable"] = (VariableLocalizationAssembly, "TXT_VARIABLE_VARIABLE"),
            ["VariableType"] = (VariableLocalizationAssembly, "TXT_VARIABLE_VARIABLE"),
            ["LocalVariable"] = (ScreenDesignLocalizationAssembly, "TXT_LOCAL_VARIABLE"),
            ["GraphicObject"] = (PropertyInspectorLocalizationAssembly, "GRAPHICOBJECT"),
            ["Screen"] = (ScreenDesignLocalizationAssembly, "TBL_TOOLBAR_LABEL_SCREEN"),
            ["Content"] = (PropertyInspectorLocalizationAssembly, "CONTENT"),
            ["Folder"] = (ScreenDesignLocalizationAssembly, "FOLDER_NAME"),
            ["MasterScreen"] = (ScreenDesignLocalizationAssembly, "MASTER_SCREEN"),
            ["SystemNumericKeypad"] = (ScreenDesignLocalizationAssembly, "SYSTEM_NUMERIC_KEYPAD"),
            ["SystemStringKeypad"] = (ScreenDesignLocalizationAssembly, "SYSTEM_STRING_KEYPAD"),
            ["LanguageText"] = (PropertyInspectorLocalizationAssembly, "LanguageText"),
            ["LanguageTable"] = (LanguageLocalizationAssembly, "TAB_LANGUAGETABLE_TITLE"),
            ["Converter"] = (ConverterLocalizationAssembly, "TXT_CONVERTER"),
            ["RecipeFamily"] = (RecipeLocalizationAssembly, "RECIPE_FAMILY"),
            ["RecipeGroup"] = (RecipeLocalizationAssembly, "RECIPE_GROUP"),
            ["RecipeControl"] = (ScreenDesignLocalizationAssembly, "PI_RECIPE_CONTROL"),
            ["Recipe"] = (RecipeLocalizationAssembly, "TBL_TOOLBAR_LABEL_RECIPE"),
            ["Ingredient"] = (RecipeLocalizationAssembly, "TBL_TOOLBAR_LABEL_INGREDIENT"),
            ["UserGroup"] = (UserManagementLocalizationAssembly, "DTG_USERGROUP_LABEL"),
            ["User"] = (UserManagementLocalizationAssembly, "BTN_ADDUSER_LABEL"),
            ["AllAlarm"] = (AlarmLocalizationAssembly, "TXT_ALARM_ALLALARMS"),
            ["AlarmGroup"] = (ScreenDesignLocalizationAssembly, "PI_ALARM_GROUP"),
            ["Alarm"] = (ScreenDesignLocalizationAssembly, "Alarm"),
            ["BoolAlarm"] = (AlarmLocalizationAssembly, "TXT_BOOLALARM"),
            ["LevelAlarm"] = (AlarmLocalizationAssembly, "TXT_LEVELLALARM"),
            ["SystemErrorGroup"] = (AlarmLocalizationAssembly, "TXT_ALARM_SYSTEMERROR"),
            ["OperationLog"] = (AlarmLocalizationAssembly, "TXT_ALARM_OPERATIONLOG"),
            ["AllDataLogging"] = (ScreenDesignLocalizationAssembly, "PI_DATA_LOGGING"),
            ["LoggingGroup"] = (DataLoggingLocalizationAssembly, "BTN_ADD_LABEL"),
            ["LoggingRecord"] = (DataLoggingLocalizationAssembly, "TXT_LOGGING_RECORD"),

            ["Project"] = (ProjectLocalizationAssembly, "TITLE_PROJECT"),
            ["Accessory"] = (SystemArchitectureLocalizationAssembly, "ACCESSORY"),
            ["Block"] = (PropertyInspectorLocalizationAssembly, "PI_BLOCKLYBASED"),
            ["DeviceAddress"] = (PropertyInspectorLocalizationAssembly, "PI_DEVICEADDRESS"),
            ["SymbolLink"] = (VariableLocalizationAssembly, "SYMBOL_LINK"),
            ["ScriptSection"] = (ScreenDesignLocalizationAssembly, "EDITOR"),
            ["Script"] = (ScreenDesignLocalizationAssembly, "EDITOR")
        };

        /// <summary>
        /// Read straight from the LocalizeDictionary singleton on each access, so it follows
        /// language switches without keeping any state here.
        /// </summary>
        public CultureInfo CurrentCulture => LocalizeDictionary.Instance.Culture;

        /// <summary>
        /// The only instance, since the constructor is private. The methods below call through
        /// Default because GetLocalizedText is implemented explicitly and can only be reached
        /// through the interface.
        /// </summary>
        public static ILocalizationTextProvider Default { get; } = new LocalizationTextProvider();

        private LocalizationTextProvider()
        {
            // The subscription is made once, when Default is created. Its handler is the only
            // place this class raises PropertyChanged.
            LocalizeDictionary.Instance.PropertyChanged += OnApplicationLanguageChanged;
        }

        private void OnApplicationLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change on the dictionary, whatever its name, is forwarded as a
            // CurrentCulture change.
            OnPropertyChanged(nameof(CurrentCulture));
        }

        /// <summary>
        /// Explicit ILocalizationProvider entry point. Keys looked up this way always resolve
        /// against the feedback zone assembly.
        /// </summary>
        string ILocalizationProvider.GetLocalizedString(string key, object[]? parameters)
        {
            return GetLocalizedString(key, parameters, FeedbackZoneLocalizationAssembly);
        }

        public string GetLocalizedObjectType(string objectType)
        {
            // A null type name is returned as null instead of reaching TryGetValue, which would
            // throw ArgumentNullException for a null key.
            if (objectType == null)
            {
                return objectType;
            }

            // The translation is used only when the name is in the table, the lookup returns a
            // string, and that string is not empty. For example, "Folder" resolves
            // Bellero.ScreenDesign.Localization:LocalizedStrings:FOLDER_NAME. An unknown name such
            // as "Pump", or a mapped key with no resource, falls through and is returned
            // unchanged.
            if (TypesAndSourceKeys.TryGetValue(objectType, out (string Assembly, string LocalizationKey) tuple)
                && Default.GetLocalizedText(tuple.Assembly, tuple.LocalizationKey) is string localizedObjectType
                && !string.IsNullOrEmpty(localizedObjectType))
            {
                return localizedObjectType;
            }

            return objectType;
        }

        public string GetLocalizedString(string key, object[] parameters, string assemblyName)
        {
            // The lookup goes through the explicit interface method on Default. A null key is
            // concatenated as an empty segment, and a null or empty result is treated as missing.
            string? resourceValue = Default.GetLocalizedText(assemblyName, key!);
            if (string.IsNullOrEmpty(resourceValue))
            {
                // A missing resource returns the key itself, so the caller gets the raw key rather
                // than an empty string.
                return key;
            }

            // Without parameters the resource text is returned as is, so braces in it are never
            // interpreted as placeholders.
            if (parameters == null || parameters.Length == 0)
            {
                return resourceValue;
            }
            else
            {
                // Formatting uses the thread's CultureInfo.CurrentCulture, not this class's
                // CurrentCulture property. For example, the resource "{0} of {1}" with parameters
                // [2, 5] gives "2 of 5". A placeholder index beyond the parameter count makes
                // string.Format throw FormatException.
                return string.Format(CultureInfo.CurrentCulture, resourceValue, parameters);
            }
        }

        /// <summary>
        /// Return localized text from resources using the given assembly name and key.
        /// If resource cannot be found, an empty result is returned.
        /// </summary>
        string ILocalizationTextProvider.GetLocalizedText(string assemblyName, string localizationKey)
        {
            // Returns whatever WPFLocalizeExtension yields for the composed key.
            // GetLocalizedString and GetLocalizedObjectType treat null and empty alike as not
            // found.
            var value = LocExtension.GetLocalizedValue<string>(ComposeFullPath(assemblyName, localizationKey), null, null);
            return value;
        }

        /// <summary>
        /// Example: ("Bellero.Variable.Localization", "SYMBOL_LINK") gives
        /// "Bellero.Variable.Localization:LocalizedStrings:SYMBOL_LINK".
        /// </summary>
        public static string ComposeFullPath(string assemblyName, string localizationKey)
            => assemblyName + LocalizationProviderStoreName + localizationKey;

        #region AppLanguage

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised only from OnApplicationLanguageChanged, and only with the CurrentCulture property
        /// name.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Returns the font as an int cast from ApplicationFontType; unmapped languages get
        /// BelleRoFont.
        /// </summary>
        public static int GetAppLanguageFontType()
        {
            // Exact lookup of the current application language. "de-DE" yields the int value of
            // BelleRoFontDe, while "de-AT" misses and takes the fallback below.
            if (!LanguageDefaultFontMapper.TryGetValue(ResourceHelper.ApplicationLanguage, out int fontType))
            {
                return (int)ApplicationFontType.BelleRoFont;
            }

            return fontType;
        }
    }

}
