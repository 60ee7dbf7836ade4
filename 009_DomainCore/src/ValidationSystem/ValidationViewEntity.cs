using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Read model of ValidationsView. ErrorMessageKey and ObjectFullName hold formatted text here
    /// rather than the stored key and name. SourceObjectType is the display text of ObjectType.
    /// LocalizedPropertyName exists only in the view. Property names must keep matching the view's
    /// columns; this class has no [Key] attribute, so Id is found by EF Core naming convention.
    /// </summary>
    internal class ValidationViewEntity
    {
        /// <summary>
        /// Validation level
        /// </summary>
        public ErrorLevel ErrorLevel { get; set; }

        /// <summary>
        /// Localization key
        /// </summary>
        public string ErrorMessageKey { get; set; }


        /// <summary>
        /// Validation Item ID. Used as a primary key
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Meta Data (optional)
        /// </summary>
        public IDictionary<string, object> MetaData { get; set; }

        /// <summary>
        /// Full name of the object, read from attributes
        /// </summary>
        public string ObjectFullName { get; set; }
        

        /// <summary>
        /// Object type as string
        /// </summary>
        public ObjectType? ObjectType { get; set; }

        /// <summary>
        /// Source object type
        /// </summary>
        public string SourceObjectType { get; set; }

        /// <summary>
        /// Source object subtype, an additional field for a detailed information
        /// </summary>
        public string Subtype { get; set; }

        /// <summary>
        /// ObjectUniqueId EF and JS. Optional. Value from IProcessable interface of the object or one of its parents with IProcessable Interface
        /// </summary>
        public Guid? ObjectUniqueId { get; set; }

        /// <summary>
        /// Ids of the nearest parent objects with IProcessable type interface ';' is used as a separator
        /// </summary>
        public string ParentIds { get; set; }

        /// <summary>
        /// Full path of the source property, empty for source error type
        /// </summary>
        public string PropertyFullName { get; set; }

        /// <summary>
        /// Property name, localized
        /// </summary>
        public string LocalizedPropertyName { get; set; }

        /// <summary>
        /// A flag indicating that source type is inline definition
        /// </summary>
        public bool IsInlineValidation { get; set; }

        /// <summary>
        /// Script order index
        /// </summary>
        public int? ScriptIndex { get; set; }
    }
}
