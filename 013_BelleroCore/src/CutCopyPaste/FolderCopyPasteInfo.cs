using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;
using Domain.Core.PropertySystem;
using Bellero.Core.Annotations;


namespace Bellero.Core.CutCopyPaste
{
    public class FolderCopyPasteInfo
    {
        /// <summary>
        /// Holds collection of Folders to be created at a given paste location.
        /// </summary>
        public List<VariableFolder> NewFoldersToCreate { get; } = new List<VariableFolder>();

        /// <summary>
        /// Holds mapping of variables models whose folders exists at the paste location.
        /// Key holds the copied object's id, value houses the newly instantiated object.
        /// </summary>
        public Dictionary<Guid, VariableFolder> ExistingFolderMapping = new Dictionary<Guid, VariableFolder>();
        /// <summary>
        /// Holds a collection of Folders whose name needs to be renamed.
        /// These are pre-existing folders at the pasted location. 
        /// This will not include folders that are being newly created. 
        /// Key is the older name, and value is the new name.
        /// Will include names to rename even for nested Variable Folders.
        /// </summary>
        public Dictionary<string, string> RenamedFolderNames { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Pairs the variables placed into folders with the names still to add for them.
    /// </summary>
    public class FolderPostMappingInfo
    {
        /// <summary>
        /// Starts with empty lists; the second constructor stores its arguments as given, null
        /// included.
        /// </summary>
        public FolderPostMappingInfo()
        {
            this.FolderVariables = new List<Variable>();
            this.VariablesNamesToAdd = new List<string>();
        }

        public FolderPostMappingInfo(List<Variable> folderVariables, List<string> variablesNamesToAdd)
        {
            this.FolderVariables = folderVariables;
            this.VariablesNamesToAdd = variablesNamesToAdd;
        }

        public List<Variable> FolderVariables { get; }

        public List<string> VariablesNamesToAdd { get; }
    }
}
