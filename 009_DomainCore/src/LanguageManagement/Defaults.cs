/*
 * Names for the language store: the database file, the text table and the default table. It also
 * names the older region table and its columns, and the prefix shared by old language text tables.
 */
namespace Domain.Core.LanguageManagement
{
    internal static class Defaults
    {
        public const string LanguageTextTableName = "LanguageTexts";
        public const string DefaultTableName = "default_language_region_table";
        public const string LanguageDbName = "Language.db";
        public const string OldLanguageTableName = "region_table";
        public const string OldLanguageRegionName = "regionname";
        public const string OldLanguageRegionId = "id";
        public const string OldLanguageRegionFontType = "fonttype";
        public const string OldLanguageTextTablePrefix = "language";
    }
}
