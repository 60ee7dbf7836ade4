using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// A <see cref="VariableType">VariableType</see> is a ProperyObject which can hold Variables.
    /// </summary>
    /// <remarks>
    /// A VariableType can contain child objects, typically a VariableType will have one or more children.
    /// In the IEC-model the types and data-types are the same.
    /// To know more about the IEC-model go to: http://www.plcopen.org/pages/tc1_standards_downloads/xml_schemes
    /// </remarks>
    public class VariableType : PropertyObject
    {
        /// <summary>
        /// Holds the names of every VariableTypes member, so it lists the primitive type names in
        /// declaration order. A read-only collection, not an array, so that Contains in the
        /// database queries is a list's Contains, which the query provider translates (on an array
        /// it binds to the span overload, which it can't).
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> PrimitiveTypeNames = Array.AsReadOnly(Enum.GetNames(typeof(VariableTypes)));

        [DataMember]
        public long Order { get; set; }
        public string ElementTypeName { get => GetPropertyValue<string>(); set => SetPropertyValue(value); }
        public int StringLength { get; set; }
        // Order of dimension is important.
        public string Dimension { get => GetPropertyValue<string>(); set => SetPropertyValue(value); }
        private Guid? _parentId;

        [DataMember]
        public Guid? ParentId
        {
            // An attached parent's id wins over the stored value, so the stored id matters only
            // while the type is detached.
            get => Parent?.UniqueId ?? _parentId;
            set => _parentId = value;
        }
        /// <summary>
        /// A UDT array is a top-level type that has a dimension. Any type with a parent is a
        /// structure element, and a top-level type without a dimension is a structure.
        /// </summary>
        public bool IsUdtArray => !ParentId.HasValue && !string.IsNullOrEmpty(Dimension);
        public bool IsUdtStructure => !IsUdtArray && !IsUdtStructureElement;
        public bool IsUdtStructureElement => ParentId.HasValue;
        private PropertyObjectCollectionWrapper<VariableType> _childrenWrapper;
        /// <summary>
        /// The wrapper is created on first access and reused after that, so every caller sees the
        /// same typed view over the base children.
        /// </summary>
        public PropertyObjectCollectionWrapper<VariableType> Children => _childrenWrapper ?? (_childrenWrapper = new PropertyObjectCollectionWrapper<VariableType>(base.Children));

        public Guid? FolderId { get; set; }

        public bool IsSymbolType { get; set; }

        public int? NoOfElements { get; internal set; }

        /// <summary>
        /// Several names share a code: USINT and BYTE, UINT and WORD, UDINT and DWORD, ULINT and
        /// LWORD. A code therefore cannot be mapped back to a single name. ARRAY and STRUCTURE set
        /// the high bit, so they become negative when cast to int.
        /// </summary>
        private static readonly Dictionary<string, uint> TypeMapper =
            new Dictionary<string, uint>
            {
                {"NONE", 0x00000000},
                {"BOOL", 0x00000001},
                {"SINT", 0x00000002},
                {"USINT", 0x00000004},
                {"BYTE", 0x00000004},
                {"INT", 0x00000008},
                {"UINT", 0x00000010},
                {"WORD", 0x00000010},
                {"DINT", 0x00000020},
                {"UDINT", 0x00000040},
                {"DWORD", 0x00000040},
                {"LINT", 0x00000080},
                {"ULINT", 0x00000100},
                {"LWORD", 0x00000100},
                {"REAL", 0x00000200},
                {"LREAL", 0x00000400},
                {"STRING", 0x00000800},
                {"WSTRING", 0x00001000},
                {"TIME", 0x00002000},
                {"DATE", 0x00004000},
                {"TIME_OF_DAY", 0x00008000},
                {"DATE_AND_TIME", 0x00010000},
                {"ARRAY", 0x80000001},
                {"STRUCTURE", 0x80000002}
            };

        [DataMember]
        public string FolderName { get; set; } = string.Empty;

        [DataMember]
        public string ParentName { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override string FullName => GetVariableTypeFullName(FolderName, ParentName, Name);

        /// <summary>
        /// Gets the variable type full name which includes (if available) the folderName, parentName and the name.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="parentName">Name of the parent.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        internal static string GetVariableTypeFullName(string folderName, string parentName, string name)
        {
            // Parts are prefixed from the inside out, and empty parts are skipped. For example,
            // folder "F", parent "P" and name "N" give "F.P.N", while an empty parent gives "F.N".
            var fullName = name;

            if (!string.IsNullOrEmpty(parentName))
            {
                fullName = parentName + "." + fullName;
            }

            if (!string.IsNullOrEmpty(folderName))
            {
                fullName = folderName + "." + fullName;
            }

            return fullName;
        }

        private IList<Guid> _folderIds = new List<Guid>();

        /// <summary>
        /// Gets a list of parents including parent id and folder id.
        /// </summary>
        /// <seealso cref="Domain.Core.PropertySystem.PropertyObject.ParentIds"/>
        /// <value>
        /// The parent ids.
        /// </value>
        public override IList<Guid> ParentIds
        {
            get
            {
                var parentIds = new List<Guid>();

                // The parent id comes first, followed by the folder ids. An explicit folder-id
                // list replaces the single FolderId; it is not added to it.
                if (ParentId.HasValue)
                {
                    parentIds.Add(ParentId.Value);
                }

                if (_folderIds.Count > 0)
                {
                    parentIds.AddRange(_folderIds);
                }
                else if (FolderId.HasValue)
                {
                    parentIds.Add(FolderId.Value);
                }

                return parentIds;
            }
        }

        internal void SetFolderIds(IList<Guid> folderIds)
        {
            // The list is copied, so later changes to the caller's list do not affect this type.
            _folderIds = folderIds.ToList();
        }

        internal IList<Guid> GetFolderIds()
        {
            return _folderIds;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableType" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public VariableType(string name) : base(ObjectType.VariableType, name: name) { }

        /// <summary>
        /// Determines whether the parameter is primitive type.
        /// </summary>
        /// <param name="dataType">Name of the data type.</param>
        /// <returns>
        ///   <c>true</c> if it is a primitive type otherwise <c>false</c>.
        /// </returns>
        public static bool IsPrimitiveType(string dataType)
        {
            // Enum.TryParse is case-sensitive and also accepts numeric strings such as "3". A name
            // can therefore pass this check and still be missing from TypeMapper.
            return Enum.TryParse(dataType, out VariableTypes _);
        }

        /// <summary>
        /// Determines whether the parameter is User defined type (UDT).
        /// </summary>
        /// <param name="dataType">Name of the data type.</param>
        /// <returns>
        ///   <c>true</c> if it is a UDT otherwise <c>false</c>.
        /// </returns>
        public static bool IsUdtType(string dataType)
        {
            // Null, empty and whitespace-only names count as neither a UDT nor a primitive type.
            return !string.IsNullOrWhiteSpace(dataType) && !IsPrimitiveType(dataType);
        }

        /// <summary>
        /// Gets the code of the type.
        /// </summary>
        /// <param name="dataType">Name of the data type.</param>
        /// <returns>The type code</returns>
        public static int GetTypeCode(string dataType)
        {
            // Returns 0 for non-primitive names, which is the same code as NONE. The indexer
            // throws KeyNotFoundException when a name is a VariableTypes member but has no entry
            // in TypeMapper.
            return IsPrimitiveType(dataType) ? (int)TypeMapper[dataType] : 0;
        }
    }
}
