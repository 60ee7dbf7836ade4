/*
 * Shared setting names and values; DotSeparator joins the section and property parts of the dotted
 * keys in the other constant classes.
 */
namespace Domain.Core.CodeGeneration
{
    public static class ProjectCommonConstants
    {
        public const string DotSeparator = ".";
        public const string Enabled = "Enabled";
        public const string Name = "Name";
        public const string ShortName = "ShortName";
        public const string Type = "Type";
        public const string Value = "Value";
        /// <summary>
        /// True and False match the output of bool.ToString(), so bool.Parse accepts them.
        /// </summary>
        public const string True = "True";
        public const string False = "False";
        public const string Id = "ID";
        public const string Property = "Property";
        public const string Visible = "visible";
        public const string Hidden = "hidden";
    }
}
