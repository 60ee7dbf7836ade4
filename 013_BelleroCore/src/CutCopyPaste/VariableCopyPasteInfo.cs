/*
 * Holds the result of the global variable paste check: new top-level variables, variables inside
 * folders, and the names to create. The full constructor copies variables and names into new
 * lists, but keeps the given folder list itself, so later changes to that list are visible here.
 */
using System;
using System.Collections.Generic;
using Bellero.Core.Annotations;
using Domain.Core.VariableManagement;

namespace Bellero.Core.CutCopyPaste
{
    public class VariableCopyPasteInfo
    {
        public VariableCopyPasteInfo()
        {
            Variables = new List<Variable>();
            VariablesWithFolder = new List<Variable>();
            Names = new List<string>();
        }

        public VariableCopyPasteInfo([NotNull] IEnumerable<Variable> variables, [NotNull] IList<Variable> variablesWithFolder,[NotNull]  IEnumerable<string> names)
        {
            Variables = new List<Variable>(variables?? throw new ArgumentNullException(nameof(variables)));
            VariablesWithFolder = variablesWithFolder?? throw new ArgumentNullException(nameof(variablesWithFolder));
            Names = new List<string>(names?? throw new ArgumentNullException(nameof(names)));
        }

        public IList<Variable> Variables { get; }
        public IList<Variable> VariablesWithFolder { get; }

        public IList<string> Names { get; }
    }
}
