/*
 * Mutable bag of three integer counts, a global flag and a language string; unset values stay
 * zero, false or null.
 */
namespace Bellero.TextScriptAgent.Common
{
    internal class TextScriptConfigurations
    {
        public int ActionPerScreen { get; set; }
        public bool IsGlobal { get; set; }
        public int OperationPerSection { get; set; }
        public int ValuesPerOperation { get; set; }

        public string ApplicationLanguage { get; set; }
    }
} 
