/*
 * Pairs a list of local variables with a list of names for a paste; the parameterless constructor
 * starts both lists empty.
 */
using Domain.Core.VariableManagement;
using System.Collections.Generic;
using Bellero.Core.Annotations;


namespace Bellero.Core.CutCopyPaste
{
    public class LocalVariableCopyPasteInfo
    {
        public LocalVariableCopyPasteInfo()
        {
            this.LocalVariables = new List<LocalVariable>();
            this.Names = new List<string>();
        }

        /// <summary>
        /// Null lists are rejected. The caller's lists are stored as given, so later changes to
        /// them show here.
        /// </summary>
        public LocalVariableCopyPasteInfo([NotNull]IList<LocalVariable> localVariables, [NotNull]IList<string> names)
        {
            this.LocalVariables = localVariables ?? throw new System.ArgumentNullException(nameof(localVariables));
            this.Names = names ?? throw new System.ArgumentNullException(nameof(names));
        }

        public IList<LocalVariable> LocalVariables { get; }

        public IList<string> Names { get; }
    }
}
