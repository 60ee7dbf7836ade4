/*
 * Defines MSG_-prefixed string keys, one for validation and one for each generation stage, from
 * project info through other information.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class CodeGenerationLocalizationKeys
    {
        // ReSharper disable InconsistentNaming

        internal const string Validating = "MSG_VALIDATING";

        /// <summary>
        /// The constant names drop the MSG_ prefix and change the wording, so the key text cannot
        /// be derived from the name and must be matched exactly as written.
        /// </summary>
        internal const string GeneratingProjectInfo = "MSG_GENERATE_PROJECTINFO";
        internal const string GeneratingTargets = "MSG_GENERATE_TARGETS";
        internal const string GeneratingResources = "MSG_GENERATE_RESOURCES";
        /// <summary>
        /// Only this key and GeneratingContent end in _ARG. None of the other values carry that
        /// suffix.
        /// </summary>
        internal const string GeneratingScreen = "MSG_GENERATE_SCREEN_ARG";
        internal const string GeneratingContent = "MSG_GENERATE_CONTENT_ARG";
        internal const string GeneratingVariables = "MSG_GENERATE_VARIABLES";
        internal const string GeneratingAccessories = "MSG_GENERATE_ACCESSORIES";
        internal const string GeneratingAlarms = "MSG_GENERATE_ALARMS";
        internal const string GeneratingRecipes = "MSG_GENERATE_RECIPES";
        internal const string GeneratingUsers = "MSG_GENERATE_USERS";
        internal const string GeneratingLoggingInfo = "MSG_GENERATE_LOGGING_INFO";
        internal const string GeneratingDriversInfo = "MSG_GENERATE_DRIVERINFO";
        internal const string GeneratingLanguages = "MSG_GENERATE_LANGUAGES";
        internal const string GeneratingMasterScreens = "MSG_GENERATE_MASTERSCREENS";
        internal const string GeneratingNavigationInfo = "MSG_GENERATE_NAVIGATION_INFO";
        internal const string GeneratingKeyPads = "MSG_GENERATE_KEYPADS_INFO";
        internal const string GeneratingOtherInformation = "MSG_GENERATE_OTHER_INFORMATION";

        // ReSharper restore InconsistentNaming
    }
}
