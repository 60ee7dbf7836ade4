using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// The table name is fixed because the raw SQL view reads FROM [Validations].
    /// </summary>
    [Table("Validations")]
    internal class ValidationEntity
    {
        /// <summary>
        /// Validation level
        /// </summary>
        [Required]
        public ErrorLevel ErrorLevel { get; set; }

        /// <summary>
        /// Localization key
        /// </summary>
        [Required]
        public string ErrorMessageKey { get; set; }


        /// <summary>
        /// Validation Item ID. Used as a primary key
        /// </summary>
        [Key]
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
        /// Source object type
        /// </summary>
        public ObjectType? ObjectType { get; set; }

        /// <summary>
        /// Source object subtype, an additional field for a detailed information
        /// </summary>
        public string Subtype { get; set; }

        /// <summary>
        /// ObjectUniqueId EF and JS. Optional. Value from IProcessable interface of the object or one of its parents with IProcessable Interface
        /// </summary>
        public Guid? ObjectUniqueId { get; set; }

        /// <summary>
        /// Ids of the nearest parent objects with IProcessable type interface. ';' is used as a separator
        /// </summary>
        public string ParentIds { get; set; }

        /// <summary>
        /// Full path of the source property, empty for source error type
        /// </summary>
        public string PropertyFullName { get; set; }


        /// <summary>
        /// Script order index
        /// </summary>
        public int? ScriptIndex { get; set; }


        /// <summary>
        /// A flag indicating that the source type is inline definition property validation. False for custom validation rules
        /// </summary>
        [Required]
        public bool IsInlineValidation { get; set; } = true;
    }
}
