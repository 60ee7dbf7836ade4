using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Groups variables; its parents are other folders, given either as a list or as a single
    /// ParentId.
    /// </summary>
    public class VariableFolder : PropertyObject
    {
        /// <summary>
        ///     There are no explicit usage of this property in the code. But it is there for legacy reasons and it is
        ///     serialized in the tia translator. We keep it here to still be possible to deserialize old files.
        /// </summary>
        [DataMember]
        public long Order { get; set; }


        private PropertyObjectCollectionWrapper<Variable>? _childrenWrapper;

        #region Passthrough of Variable

        public long Id { get; set; }

        public bool IsSymbol { get; set; }

        public string? SymbolFilePath
        {
            get => GetPropertyValue<string?>();
            set => SetPropertyValue(value);
        }

        public string? SymbolFileFormat { get; set; }

        [DataMember]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// A non-empty folder list set through SetParentFolderIds is returned as the stored list
        /// itself; otherwise a fresh list with ParentId, or empty when ParentId is null.
        /// </summary>
        public override IList<Guid> ParentIds
        {
            get
            {
                if (_parentFolderIds.Count > 0)
                    return _parentFolderIds;

                List<Guid> parentIds = new List<Guid>(1);
                if (ParentId.HasValue)
                    parentIds.Add(ParentId.Value);
                return parentIds;
            }
        }

        public PropertyObjectCollectionWrapper<Variable> Children =>
            _childrenWrapper ?? (_childrenWrapper =
                new PropertyObjectCollectionWrapper<Variable>(base.Children));

        #endregion

        private string? _fullName;

        /// <summary>
        /// Name is used until SetFullName supplies a full path.
        /// </summary>
        public override string? FullName => _fullName ?? Name;


        /// <summary>
        ///     Use <see cref="SetParentFolderIds" /> to set this property.
        /// </summary>
        private List<Guid> _parentFolderIds = new List<Guid>();

        #region Constructors

        /// <summary>
        /// Internal, so folders can only be created within this assembly.
        /// </summary>
        internal VariableFolder(string name) : base(ObjectType.VariableFolder, null, name)
        {
        }

        #endregion

        public void SetFullName(string fullName)
        {
            _fullName = fullName;
        }

        internal void SetParentFolderIds(IList<Guid> folderIds)
        {
            // Copies the input so the caller's list stays independent of this folder.
            _parentFolderIds = folderIds.ToList();
        }
    }
}
