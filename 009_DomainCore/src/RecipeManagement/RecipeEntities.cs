/*
 * Entity types for the recipe hierarchy: a family owns groups, and each group owns ingredients and
 * recipes. RecipeDataEntity pairs one ingredient with one recipe and holds the value for that
 * pair. Each named entity is keyed by its UniqueId Guid and also has a required numeric Id, with
 * the only exceptions shown by its own properties. Lower entities point to their parent both by
 * Guid id and by object reference. They also copy the names of their ancestors for recipe import
 * and export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Domain.Core.Common;
using Domain.Core.Internals;

namespace Domain.Core.RecipeManagement {
    // Additional properties are required for recipe IO.
    internal class FamilyEntity : INamedEntity, IIdEntity {
        public string Label { get; set; }
        public string Description { get; set; }
        [Required]
        public long Id { get; set; }
        [Key]
        public Guid UniqueId { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public long Order { get; set; }
        /// <summary>
        /// The child list is created empty and has no setter, so groups can only be added to or
        /// removed from this list, never replaced as a whole.
        /// </summary>
        public virtual IList<GroupEntity> RecipeGroups { get; } = new List<GroupEntity>();
    }

    internal class GroupEntity : INamedEntity, IIdEntity {
        [Key]
        public Guid UniqueId { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public long Order { get; set; }
        // Properties required for Control & Database IO.
        public string Label { get; set; }
        public string Description { get; set; }
        [Required]
        public long Id { get; set; }
        [Required]
        public Guid FamilyId { get; internal set; }
        // Additional properties are required for recipe IO.
        public string FamilyName { get; internal set; }
        public FamilyEntity RecipeFamily { get; set; }
        /// <summary>
        /// Each group holds two separate child lists, its ingredients and its recipes; the values
        /// that link them sit in RecipeDataEntity.
        /// </summary>
        public IList<IngredientEntity> Ingredients { get; } = new List<IngredientEntity>();
        public IList<RecipeEntity> Recipes { get; } = new List<RecipeEntity>();
    }

    internal class IngredientEntity : INamedEntity {
        // Properties required for Control & Database IO.
        public string Label { get; set; }
        public string Description { get; set; }
        [Required]
        public bool InputMode { get; set; }
        [Required]
        public bool OverwriteInputRange { get; set; }
        /// <summary>
        /// The input bounds are kept as strings, like Value, so no numeric type is forced on them
        /// here.
        /// </summary>
        public string InputMin { get; set; }
        public string InputMax { get; set; }
        [Required]
        public Guid GroupId { get; internal set; }
        public GroupEntity RecipeGroup { get; set; }
        [Key]
        public Guid UniqueId { get; set; }
        [Required]
        public string Name { get; set; }
        public long Order { get; set; }
        /// <summary>
        /// This is the ingredient's own value; the value for a given recipe is held in RecipeData.
        /// </summary>
        public string Value { get; set; }
        // Additional properties are required for recipe IO.
        public string GroupName { get; internal set; }
        /// <summary>
        /// Ingredients carry the family id and name directly, in addition to their group, so one
        /// row can name its whole ancestry.
        /// </summary>
        public Guid FamilyId { get; internal set; }
        public string FamilyName { get; internal set; }
        public IList<RecipeDataEntity> RecipeData { get; } = new List<RecipeDataEntity>();
    }

    internal class RecipeControlEntity : INamedEntity, IIdEntity {
        [Key]
        public Guid UniqueId { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public long Id { get; set; }
        public long Order { get; set; }
        /// <summary>
        /// The three target ids are typed as object, so no id type is fixed by this entity.
        /// </summary>
        public object FamilyID { get; set; }
        public object GroupID { get; set; }
        public object RecipeID { get; set; }
        [Required]
        public RecipeExportImportDataLocation ExportImportDataLocation { get; set; }
        public string ExportImportFolderName { get; set; }
        [Required]
        public RecipeDataDirection RecipeDataDirection { get; set; }
        public DataLocation DataLocation { get; set; }
        [Required]
        public bool EncryptDatabase { get; set; }
    }

    /// <summary>
    /// Marks no [Key]; each row is identified by its pair of IngredientId and RecipeId, each of
    /// which is required.
    /// </summary>
    internal class RecipeDataEntity {
        // Additional properties are required for recipe IO.
        [Required]
        public Guid IngredientId { get; set; }
        [Required]
        public Guid RecipeId { get; set; }
        /// <summary>
        /// This is the value of one ingredient within one recipe.
        /// </summary>
        public string Value { get; set; }
        public IngredientEntity Ingredient { get; set; }
        public RecipeEntity Recipe { get; set; }
    }

    internal class RecipeEntity : INamedEntity, IIdEntity {
        // Properties required for Control & Database IO.
        public string Label { get; set; }
        public string Description { get; set; }
        [Required]
        public Guid GroupId { get; internal set; }
        public GroupEntity RecipeGroup { get; set; }
        [Required]
        public long Id { get; set; }
        [Required]
        public string Name { get; set; }
        [Key]
        public Guid UniqueId { get; set; }
        [Required]
        public long Order { get; set; }
        // Additional properties are required for recipe IO.
        public string GroupName { get; internal set; }
        /// <summary>
        /// As on IngredientEntity, the family id and name are copied here next to the group so
        /// import and export do not need to walk up the tree.
        /// </summary>
        public Guid FamilyId { get; internal set; }
        public string FamilyName { get; internal set; }
        public IList<RecipeDataEntity> RecipeData { get; } = new List<RecipeDataEntity>();
    }
}
