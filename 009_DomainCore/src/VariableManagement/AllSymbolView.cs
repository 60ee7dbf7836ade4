/*
 * Flat row type holding both folder columns and variable columns, keyed by UniqueId, with ParentId
 * naming another row of the same type. Parent and Children are unmapped, so stored rows link only
 * through ParentId, and any object tree must be built by code. Each row carries every column,
 * nullable where a value may be absent.
 */
using Domain.Core.Internals;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Domain.Core.VariableManagement
{
    // to get all combined tag/variable list from folder/variable tables
    internal class AllSymbolView : IHierarchicalEntity<AllSymbolView>
    {
        /// <summary>
        /// UniqueId is the only key, so a folder row and a variable row must never share a value.
        /// </summary>
        [Key]
        public Guid UniqueId { get; set; }
        public long Order { get; set; }
        public string? Name { get; set; }
        public Guid? ParentId { get; set; }
        [NotMapped]
        public AllSymbolView? Parent { get; set; }
        /// <summary>
        /// Get-only and starting empty, so code adds to this list instead of replacing it; on a
        /// fresh row it is empty, never null.
        /// </summary>
        [NotMapped]
        public IList<AllSymbolView> Children { get; } = new List<AllSymbolView>();

        public string EntityType { get; set; }
        public Guid? FolderId { get; set; }
        public Guid? RootParentId { get; set; }
        public string? FolderName { get; set; }
        //optional output: no of array elements
        public int? NoOfElements { get; set; }
        public bool Retentive { get; set; }
        public string? Source { get; set; }
        public string? ScanRate { get; set; }

        //for variable view
        public DataSharing DataSharing { get; set; } 
        public VariableStringEncode StringEncode { get; set; } 
        public string? DeviceAddress { get; set; }
        public bool BaseAddress { get; set; }
        public bool IsSymbolVariable { get; set; }
        public string? FullName { get; set; }
        public string? DataType { get; set; }
        public bool IsArray { get; set; }
        public string? Dimension { get; set; }
        public bool EnableVariableLength { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// InitialValue, Min and Max arrive as text on this type; parse them before comparing
        /// numerically.
        /// </summary>
        public String? InitialValue { get; set; }
        public bool InputRange { get; set; }
        public String? Min { get; set; }
        public String? Max { get; set; }
        public String? Comments { get; set; }
    }
}
