using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domain.Core.Internals;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Shared shape of a variable row, hierarchical through Parent and Children.
    /// </summary>
    internal abstract class VariableBaseEntity<TEntity> : IHierarchicalEntity<TEntity>, INamedEntity
        where TEntity : IEntity
    {
        private string _dataType;

        /// <summary>
        /// DataType of the variable
        /// </summary>
        [Required]
        public string DataType
        {
            get => _dataType;
            // Setting DataType also recomputes Type, so Type always follows the last DataType
            // assigned.
            set
            {
                _dataType = value;
                Type = VariableType.GetTypeCode(value);
            }
        }

        /// <summary>
        /// Type of the variable. This is the positive value of the numeric equivalent of <see cref="VariableType"/>
        /// </summary>
        public int Type { get; private set; }

        /// <summary>
        /// Flag indicating whether the variable data type is array or not
        /// </summary>
        [Required]
        public bool IsArray { get; set; }

        /// <summary>
        /// Dimension of the variable is of array type
        /// </summary>
        public string Dimension { get; set; }

        /// <summary>
        /// Size of the string type variables
        /// </summary>
        public int? Size { get; set; }

        /// <summary>
        /// EnableVariableLength of a string variable
        /// </summary>
        public bool EnableVariableLength { get; set; }

        /// <summary>
        /// Value of the initialValue is assigned when variable is not given a value in the program.
        /// Displays concatenated text when variable is array type
        /// </summary>
        public string InitialValue { get; set; }

        /// <summary>
        /// Flag indicating whether the range of the value is restricted
        /// </summary>
        public bool InputRange { get; set; }

        /// <summary>
        /// Minimum value of the range
        /// </summary>
        public object Min { get; set; }

        /// <summary>
        /// Maximum value of the range
        /// </summary>
        public object Max { get; set; }

        /// <summary>
        /// Comments for the variable
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Type safe value of of the variable
        /// </summary>
        public object Value { get; set; }

        // Below members are required for EF core
        // PK. UniqueId is alias for VariableId
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid UniqueId { get; set; }

        /// <summary>
        /// This is the order in which variables are arranged in UI
        /// </summary>
        [Required]
        public long Order { get; set; }

        /// <summary>
        /// ParentId
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Parent variable
        /// </summary>
        public TEntity Parent { get; set; }

        /// <summary>
        /// Must be unique across the table, as enforced by the unique index.
        /// </summary>
        [Required]
        public string Name { get; set; }

        // Below fields are populated only in pagination view
        // and used only for display purposes

        /// <summary>
        /// Number of elements in an array
        /// </summary>
        public int? NoOfElements { get; internal set; }

        /// <summary>
        /// Created empty and never replaced, so it is non-null unless a subclass changes that.
        /// </summary>
        public IList<TEntity> Children { get; } = new List<TEntity>();
    }
}
