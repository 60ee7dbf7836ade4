/*
 * Describes one variable type and its place in a hierarchy: its name, parent name, folder,
 * optional parent id and element type. Child entries are collected in Children. The full name is
 * built only on first read.
 */
using System;
using System.Collections.Generic;
using Domain.Core.VariableManagement;

namespace Domain.Core.ValidationSystem
{
    public class VariableTypeInfo
    {
        private string _fullName;

        public Guid UniqueId { get; }

        public string FullName
        {
            // Built by VariableType.GetVariableTypeFullName on first read and then cached. Its
            // inputs are get-only, so the cached value does not go stale.
            get { return _fullName ?? (_fullName = VariableType.GetVariableTypeFullName(FolderName, ParentName, Name)); }
        }

        public string Name { get; }

        public string ParentName { get; }

        public string FolderName { get; }

        public Guid? ParentId { get; }

        public string ElementTypeName { get; }

        public string Dimension { get; set; }

        public long Order { get; set; }

        public bool IsUdtArray { get; set; }

        /// <summary>
        /// True whenever a parent id is set, whatever IsUdtArray says.
        /// </summary>
        public bool IsUdtStructureElement => ParentId.HasValue;

        public IList<VariableTypeInfo> Children { get; } = new List<VariableTypeInfo>();

        public VariableTypeInfo(Guid uniqueId, string name, string parentName, string folderName, Guid? parentId,
            string elementTypeName)
        {
            UniqueId = uniqueId;
            // Name and ElementTypeName must not be null; parentName, folderName and parentId may
            // be.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ParentName = parentName;
            FolderName = folderName;
            ParentId = parentId;
            ElementTypeName = elementTypeName ?? throw new ArgumentNullException(nameof(elementTypeName));
        }
    }
}
