/*
 * Maps each folder, keyed by UniqueId, to a nullable FullName and ParentIds string.
 */
using Domain.Core.Internals;
using System;
using System.ComponentModel.DataAnnotations;

namespace Domain.Core.VariableManagement
{
    //Dont remove class
    public class FolderFullNameView
    {
        [Key]
        public Guid UniqueId { get; set; }
        public string? FullName { get; set; }
        public string? ParentIds { get; set; }
    }
}
