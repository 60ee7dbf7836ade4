/*
 * Plain data types for the agent: an action with function, action and event type, an event action
 * that adds a selected object's name and type, and a focus flag.
 */
using System;

namespace Bellero.TextScriptAgent.Common
{
    public class TextScriptAction
    {
        public string Function { get; set; }

        public string Action { get; set; }

        public string EventType { get; set; }
    }

    public class TextScriptEventAction : TextScriptAction
    {
        public string SelectedObjectName { get; set; }

        public string SelectedObjectType { get; set; }
    }

    internal class TextEditorFocus
    {
        public bool IsFocus { get; set; }
    }
}
