/*
 * Payload of a variable creation message: the name, the type, and whether the variable is local.
 */
namespace Bellero.TextScriptAgent.MessageHandlers
{
    internal class VariableCreationInfo
    {
        public string VariableName { get; set; }

        public string VariableType { get; set; }

        public bool IsLocal { get; set; }
    }
}
