/*
 * Sets up the Entity Framework model for the recipe code-generation database and maps the recipe
 * and recipe-value rows. Families own groups through FamilyId, and groups own ingredients and
 * recipes through the pair (FamilyId, GroupId). Each child table's key therefore nests inside its
 * parent's key, so ids only need to be unique within their parent.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Internals;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.CodeGeneration
{
    internal class RecipeCodeGenDbContext : DbContextBase
    {
        protected override bool Optimize => false;

        public RecipeCodeGenDbContext(string dbFullPath) : base(dbFullPath)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Group key is (FamilyId, GroupId), so the same group id may repeat under different
            // families; a separate index covers (GroupName, FamilyId).
            modelBuilder.Entity<GroupGenEntity>().HasKey(a => new { FamilyId = a.FamilyId, GroupId = a.GroupId });
            modelBuilder.Entity<GroupGenEntity>().HasIndex(a => new { GroupName = a.GroupName, FamilyId = a.FamilyId });
            // Each group row must point at an existing family, and that family's RecipeGroups
            // collection holds its groups.
            modelBuilder.Entity<GroupGenEntity>().HasOne<FamilyGenEntity>().
                WithMany(a =>  (IEnumerable<GroupGenEntity>?)a.RecipeGroups ).HasForeignKey(a => a.FamilyId);

            // Ingredient key is (IngredientName, GroupId, FamilyId), so an ingredient name can
            // appear only once per group; a second row with that name in the same group breaks the
            // key.
            modelBuilder.Entity<IngredientGenEntity>().HasKey(a => new { IngredientName = a.IngredientName, GroupId = a.GroupId, FamilyId = a.FamilyId });
            modelBuilder.Entity<IngredientGenEntity>().HasIndex(a => new { IngredientOrder = a.IngredientOrder, GroupId = a.GroupId, FamilyId = a.FamilyId });
            // The foreign key (FamilyId, GroupId) matches the group's composite key, which ties
            // each ingredient to exactly one group.
            modelBuilder.Entity<IngredientGenEntity>().HasOne<GroupGenEntity>().
                WithMany(a => (IEnumerable<IngredientGenEntity>?)a.Ingredients).HasForeignKey(a => new { FamilyId = a.FamilyId, GroupId= a.GroupId });

            // Recipes are keyed by id within their group and family, with an index on name, group
            // and family.
            modelBuilder.Entity<RecipeGenEntity>().HasKey(a => new { RecipeId = a.RecipeId, GroupId = a.GroupId, FamilyId = a.FamilyId });
            modelBuilder.Entity<RecipeGenEntity>().HasIndex(a => new { RecipeName = a.RecipeName, GroupId = a.GroupId, FamilyId = a.FamilyId });
            modelBuilder.Entity<RecipeGenEntity>().HasOne<GroupGenEntity>().
                WithMany(a => (IEnumerable<RecipeGenEntity>?)a.Recipes).HasForeignKey(a => new { FamilyId = a.FamilyId, GroupId = a.GroupId });
        }
    }

    /// <summary>
    /// Recipe row mapped to table "recipe" with snake_case columns; its key is set in
    /// OnModelCreating, not by attributes.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("recipe")]
    internal class RecipeGenEntity
    {

        [System.ComponentModel.DataAnnotations.Schema.Column("recipe_id")] 
        public int RecipeId { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("group_id")]
        public int GroupId { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("family_id")]
        public int FamilyId { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("recipe_name")]
        public string? RecipeName { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("label")]
        public string? Label { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("access_right")]
        public string? AccessRight { get; set; }
    }

    /// <summary>
    /// One ingredient/value pair of a recipe; the Key attribute on ingredient_name matches the
    /// primary key in the per-recipe tables that RecipeValueTableWriter creates.
    /// </summary>
    internal class RecipeValueGenEntity
    {
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.Column("ingredient_name")]
        public string? IngredientName { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.Column("value")]

        public string? Value { get; set; }

    }
}
