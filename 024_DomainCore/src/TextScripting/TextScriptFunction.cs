/*
 * Each value is set with nameof, so renaming a constant also changes the string it holds.
 */
namespace Domain.Core.TextScripting
{
	public static  class TextScriptFunction
    {
        public const string Trigger = nameof(Trigger);

        public const string ScreenOrder = nameof(ScreenOrder);

        public const string Find = nameof(Find);

        public const string Replace = nameof(Replace);
    }
}
