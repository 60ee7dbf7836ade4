/*
 * Creates the advanced editor for an element. Both arguments are required, and only a parameters
 * entry "ExecutorName" holding the string "PipeEditExecutor" yields a PipeEditExecutor, which
 * receives the same element and parameter dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BRASANO.Core.Internals
{
    public class AdvancedEditorFactory : IAdvancedEditorFactory
    {
        public IAdvancedEditExecutor CreateEditor(IElement element, IDictionary<string, object> parameters)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            if (parameters.TryGetValue("ExecutorName", out var value) && value is string
                && (string)value == "PipeEditExecutor")
            {
                return new PipeEditExecutor(element, parameters);
            }

            // A missing or different executor name returns null instead of throwing.
            return null;
        }
    }
}
