/*
 * Describes one context menu command. The command and method names are required, and a null
 * parameter dictionary is replaced with an empty one, so Parameters is never null.
 */
using System;
using System.Collections.Generic;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class ContextMenuItem
    {
        public ContextMenuItem(string commandName, string methodName, IDictionary<string, object> parameters)
        {
            CommandName = commandName ?? throw new ArgumentNullException(nameof(commandName));
            MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
            Parameters = parameters ?? new Dictionary<string, object>();
        }

        public string CommandName { get; }
        public string MethodName { get; }
        public IDictionary<string, object> Parameters { get; }
    }
}
