/*
 * Represents a variable node that adds device, encoding, sharing and scan settings to
 * VariableBase, keeping most of them in PropertyObject values rather than fields. FolderId and
 * RootParentId are plain serialized fields. ParentIds merges the root parent, the direct parent
 * and the folder ids into a fresh list on each read. FullName reports Name until SetFullName
 * supplies another value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    public class Variable : VariableBase
    {
        private string? _fullName;
        /// <summary>
        /// Created on the first read of Children and then reused, so every read returns the same
        /// wrapper over base.Children.
        /// </summary>
        private PropertyObjectCollectionWrapper<Variable>? _childrenWrapper;

        [DataMember] public Guid? FolderId { get; set; }
        [DataMember] public Guid? RootParentId { get; set; }

        // Properties that are not supposed to be serializable
        public string? FolderName { get; internal set; }
        public int? NoOfElements { get; internal set; }

        #region Properties with setter/getter that are backed by a PropertyObject value

        public object? Source
        {
            get => GetPropertyValue<object?>();
            set => SetPropertyValue(value);
        }

        public string? DeviceAddress
        {
            get => GetPropertyValue<string?>();
            set => SetPropertyValue(value);
        }

        public VariableStringEncode StringEncode
        {
            // The value is read as an int and cast to the enum, so any stored int is returned even
            // if it matches no named member.
            get => (VariableStringEncode)GetPropertyValue<int>();
            set => SetPropertyValue(value);
        }

        public bool Retentive
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        public DataSharing DataSharing
        {
            get => (DataSharing)GetPropertyValue<int>();
            set => SetPropertyValue(value);
        }

        public bool BaseAddress
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        public int Quality
        {
            get => GetPropertyValue<int>();
            set => SetPropertyValue(value);
        }

        public object ScanRate
        {
            get => GetPropertyValue<object>();
            set => SetPropertyValue(value);
        }

        public PropertyObjectCollectionWrapper<Variable> Children => _childrenWrapper 
                                                                     ?? (_childrenWrapper = 
                                                                         new PropertyObjectCollectionWrapper<Variable>(base.Children));

        #endregion

        // This property indicates if the variable is a symbol variable of an ISymbol Provider
        [DataMember]
        public bool IsSymbolVariable { get; set; }

        /// <summary>
        ///     Use <see cref="SetFolderIds" /> and <see cref="GetFolderIds" /> for access.
        /// </summary>
        private IList<Guid> _folderIds = new List<Guid>();

        public Variable(string name) : base(ObjectType.Variable, name)
        {
        }

        public bool IsUdtArray => !VariableType.IsPrimitiveType(DataType) && IsArray;

        /// <summary>
        /// True for any non-primitive DataType that is not an array; IsUdtArray already requires a
        /// non-primitive type, so the second check reduces to !IsArray.
        /// </summary>
        public bool IsUdtStructure => !VariableType.IsPrimitiveType(DataType) && !IsUdtArray;

        public bool IsUdtType => !VariableType.IsPrimitiveType(DataType);

        public string? UdtType { get; set; }

        public bool HasExternalChildren { get; set; }

        public override string FullName => _fullName ?? Name;

        /// <summary>
        /// Builds a new list on each read, in the order root parent, parent, folders. Example:
        /// RootParentId A, ParentId B, no explicit folder ids and FolderId F give [A, B, F]; if
        /// RootParentId also equals B the result is [B, F].
        /// </summary>
        public override IList<Guid> ParentIds
        {
            get
            {
                var parentIds = new List<Guid>();

                if (RootParentId != null && RootParentId != ParentId)
                {
                    parentIds.Add(RootParentId.Value);
                }

                if(ParentId != null)
                {
                    parentIds.Add(ParentId.Value);
                }

                // A non-empty list from SetFolderIds replaces FolderId entirely; FolderId is used
                // only when that list is empty.
                if (_folderIds.Count == 0)
                {
                    if (FolderId != null)
                    {
                        parentIds.Add(FolderId.Value);
                    }
                }
                else
                    parentIds.AddRange(_folderIds);

                return parentIds;
            }
        }

        internal void SetFullName(string fullName)
        {
            _fullName = fullName;
        }

        internal void SetFolderIds(IList<Guid> folderIds)
        {
            // ToList copies the input, so later changes to the caller's list do not reach
            // ParentIds.
            _folderIds = folderIds.ToList();
        }

        internal IList<Guid> GetFolderIds()
        {
            // Returns the stored list itself, not a copy.
            return _folderIds;
        }
    }
}
