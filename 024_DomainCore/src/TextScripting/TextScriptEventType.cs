/*
 * String names for editor events: Blank, Up and Down moves, find and replace, and clipboard
 * actions. Find and Replace hold the same text as TextScriptFunction.Find and Replace, so a plain
 * string comparison cannot tell them apart.
 */
namespace Domain.Core.TextScripting
{
	public static class TextScriptEventType
    {
        public const string Blank = "Blank";

        public const string Up = "Up";

        public const string Down = "Down";

        ///Editor Find
        public const string Find = "Find";

        ///Editor Replace
        public const string Replace = "Replace";

        public const string Copy = "Copy";

        public const string Paste = "Paste";

        public const string Delete = "Delete";

        public const string Cut = "Cut";


    }
}
