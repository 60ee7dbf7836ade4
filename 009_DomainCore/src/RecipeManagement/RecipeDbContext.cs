/*
 * Builds the Entity Framework Core model for a recipe database of families, groups, ingredients,
 * recipes, controls and per-recipe ingredient data. It also creates three SQL views that join each
 * group, ingredient and recipe row to its group and family names. RecipeDbContext maps these
 * entities to tables, and puts the group, ingredient and recipe mappings in virtual hooks called
 * from OnModelCreating. RecipeViewDbContext overrides only those hooks to map the same entities
 * onto the views, so the name columns that the table mapping ignores can be read through it.
 */
using Domain.Core.Common;
using Domain.Core.Internals;
using EfCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Maps every recipe entity to a real table, and its OnDbCreated creates the views that the
    /// subclass's mappings read from.
    /// </summary>
    internal class RecipeDbContext : DbContextBase
    {
        public RecipeDbContext(string dbFullPath) : base(dbFullPath)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This is for getting "View" data when importing recipe data from legacy csv files.
            modelBuilder.Entity<IndexIdPair>().HasNoKey().ToView(nameof(IndexIdPair) + "s");

            // One converter instance serves all three binding-ID columns of a control, so the
            // three columns are converted the same way.
            var valueConverter = new BindingValueConverter();

            modelBuilder.Entity<RecipeControlEntity>(entity =>
            {
                // Id and Name are each unique across all controls, not merely within a family or
                // group.
                entity.HasIndex(x => x.Id)
                   .IsUnique();

                entity.Property(p => p.FamilyID)
                    // Add binding value converter
                .HasConversion(valueConverter);
                entity.Property(p => p.GroupID)
                    .HasConversion(valueConverter);
                entity.Property(p => p.RecipeID)
                    .HasConversion(valueConverter);

                entity.ToTable("controls");
                entity.HasIndex(x => x.Name)
                   .IsUnique();

            });

            modelBuilder.Entity<FamilyEntity>(entity =>
            {
                entity.HasIndex(x => x.Id)
                   .IsUnique();

                // Order is unique across all families, so no two families can hold the same
                // position.
                entity.HasIndex(x => x.Order)
                    .IsUnique();

                entity.ToTable("families");
                entity.HasIndex(x => x.Name)
                   .IsUnique();
            });

            // These three hooks are the only part of the model that the view context replaces;
            // families, controls and data stay mapped to tables in both contexts.
            OnGroupModelCreating(modelBuilder);
            OnIngredientModelCreating(modelBuilder);
            OnRecipeModelCreating(modelBuilder);

            modelBuilder.Entity<RecipeDataEntity>(entity =>
            {
                // Composite key: there is one data row per ingredient and recipe pair, so a second
                // row for the same pair is rejected.
                entity.HasKey(x =>
                    new
                    {
                        x.IngredientId,
                        x.RecipeId,
                    });

                entity.ToTable("data");

                // Deleting a recipe or an ingredient also deletes its data rows.
                entity.HasOne(e => e.Recipe)
                    .WithMany(d => d.RecipeData)
                    .HasForeignKey(e => e.RecipeId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.HasOne(e => e.Ingredient)
                    .WithMany(d => d.RecipeData)
                    .HasForeignKey(e => e.IngredientId)
                    .OnDelete(DeleteBehavior.Cascade);

            });

            base.OnModelCreating(modelBuilder);
        }

        protected virtual void OnGroupModelCreating(ModelBuilder modelBuilder)
        {
            // It is ok to use additional Entity target "View"(GroupView). 
            // The error does not occur within "Domain.Core.Database"
            modelBuilder.Entity<GroupEntity>(entity =>
            {
                // FamilyName exists only as a GroupView column, so the groups table mapping must
                // not expect it.
                entity.Ignore(g => g.FamilyName);

                entity.ToTable("groups");

                // Names are unique only within a family, so the same group name may appear under
                // another family.
                entity.HasIndex(x => new
                {
                    x.FamilyId,
                    x.Name
                })
                .IsUnique();


                entity.HasIndex(x => new
                {
                    x.FamilyId,
                    x.Id
                })
                    .IsUnique();

                // Order, unlike Name and Id, is unique across all groups of every family.
                entity.HasIndex(x => x.Order)
                    .IsUnique();


                // No OnDelete is set, so this relationship keeps EF Core's default delete
                // behavior, whereas the view context's version declares a cascade.
                entity.HasOne(e => e.RecipeFamily)
                    .WithMany(d => d.RecipeGroups)
                    .HasForeignKey(e => e.FamilyId);
            });
        }

        protected virtual void OnIngredientModelCreating(ModelBuilder modelBuilder)
        {
            // It is ok to use additional Entity target "View"(IngredientView). 
            // The error does not occur within "Domain.Core.Database"
            modelBuilder.Entity<IngredientEntity>(entity =>
            {
                entity.ToTable("ingredients");

                // Ingredient names are unique per group, while Order is unique across every
                // ingredient.
                entity.HasIndex(x => new
                {
                    x.GroupId,
                    x.Name
                })
                    .IsUnique();

                entity.HasIndex(x => x.Order)
                    .IsUnique();

                entity.HasOne(e => e.RecipeGroup)
                    .WithMany(d => d.Ingredients)
                    .HasForeignKey(e => e.GroupId);

                // Value, GroupName, FamilyName and FamilyId are produced by IngredientView and are
                // not stored in the ingredients table.
                entity.Ignore(p => p.Value);
                entity.Ignore(p => p.GroupName);
                entity.Ignore(p => p.FamilyName);
                entity.Ignore(p => p.FamilyId);
            });
        }

        protected virtual void OnRecipeModelCreating(ModelBuilder modelBuilder)
        {
            // It is ok to use additional Entity target "View"(RecipeView). 
            // The error does not occur within "Domain.Core.Database"
            modelBuilder.Entity<RecipeEntity>(entity =>
            {
                entity.ToTable("recipes");

                entity.HasIndex(x => new
                {
                    x.GroupId,
                    x.Name
                })
                    .IsUnique();



                entity.HasIndex(x => x.Order)
                    .IsUnique();

                // Id is unique only per group: two groups can each hold a recipe with Id 1, but
                // one group cannot hold two.
                entity.HasIndex(x => new
                {
                    x.GroupId,
                    x.Id
                })
                    .IsUnique();

                entity.HasOne(e => e.RecipeGroup)
                    .WithMany(d => d.Recipes)
                    .HasForeignKey(e => e.GroupId);

                // These come from RecipeView's joins, and FamilyId is reached through the recipe's
                // group because recipes store only GroupId.
                entity.Ignore(p => p.GroupName);
                entity.Ignore(p => p.FamilyName);
                entity.Ignore(p => p.FamilyId);
            });
        }

        protected override void OnDbCreated()
        {
            // Each view is dropped first, so running this again recreates it with the current
            // definition instead of failing on an existing view. The inner join also means a group
            // whose FamilyId matches no family's UniqueId is left out of GroupView.
            Database.ExecuteSqlRaw(@"DROP VIEW IF EXISTS GroupView;
CREATE VIEW GroupView  AS 
SELECT
 G.[UniqueId], G.[Label], G.[Description], G.[Name], G.[Order], G.[Id], G.[FamilyId], F.[Name] [FamilyName]
FROM groups G JOIN families F ON g.[FamilyId] = F.[UniqueId];");

            // Value is not a stored column: it is computed for each row by the SQL function
            // GetBindingSourceName, from the ingredient's UniqueId and the literals 'Value' and
            // 'Variable'. That function must be available on the connection whenever this view is
            // read.
            Database.ExecuteSqlRaw(@"DROP VIEW IF EXISTS IngredientView;
CREATE VIEW IngredientView  AS 
SELECT
 I.[UniqueId], I.[Label], I.[Description], I.[InputMode], I.[OverwriteInputRange], I.[InputMin], I.[InputMax], I.[GroupId], I.[Name], I.[Order],
 GetBindingSourceName(I.UniqueId, 'Value','Variable') [Value], G.[Name] [GroupName],F.[UniqueId] FamilyId, F.[Name] [FamilyName]
FROM ingredients I JOIN groups G ON I.[GroupId] = G.[UniqueId] 
JOIN families F ON G.[FamilyId] = F.[UniqueId];");

            // FamilyId is taken from the families table through the group, since a recipe row
            // carries only GroupId.
            Database.ExecuteSqlRaw(@"DROP VIEW IF EXISTS RecipeView;
CREATE VIEW RecipeView  AS 
SELECT
 R.[UniqueId], R.[Label], R.[Description], R.[GroupId], R.[Name], R.[Order],
 R.[Id], G.[Name] [GroupName], F.[UniqueId] FamilyId, F.[Name] [FamilyName]
FROM recipes R JOIN groups G ON R.[GroupId] = G.[UniqueId] 
JOIN families F ON G.[FamilyId] = F.[UniqueId];");

            base.OnDbCreated();
        }


    }

    /// <summary>
    /// This view-only context is using "Frontend/PartSync Only".
    /// </summary>
    internal class RecipeViewDbContext : RecipeDbContext
    {
        public RecipeViewDbContext(string dbFullPath) : base(dbFullPath)
        {

        }

        /// <summary>
        /// This context maps groups, ingredients and recipes to views, so a database it created
        /// would lack the tables the views read; a database read first through it (a new
        /// project's) is created through the table context, with its tables and views.
        /// </summary>
        protected override void InitializeDb()
        {
            using var tableContext = new RecipeDbContext(DbFullPath);
            tableContext.Database.EnsureCreated();
        }

        protected override void OnGroupModelCreating(ModelBuilder modelBuilder)
        {
            // Unlike the table mapping, FamilyName is not ignored, so it is read from GroupView's
            // joined column, and the per-family name index is not declared.
            modelBuilder.Entity<GroupEntity>(entity =>
            {
                entity.HasIndex(x => new
                {
                    x.FamilyId,
                    x.Id
                })
                    .IsUnique();

                entity.HasIndex(x => x.Order)
                    .IsUnique();

                // Cascade delete is declared on each relationship here, while the table mappings
                // of groups, ingredients and recipes leave it at the default.
                entity.HasOne(e => e.RecipeFamily)
                    .WithMany(d => d.RecipeGroups)
                    .HasForeignKey(e => e.FamilyId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Maps the entity onto the GroupView created in OnDbCreated instead of the groups
                // table.
                entity.ToView("GroupView", "GroupView");
            });
        }

        protected override void OnIngredientModelCreating(ModelBuilder modelBuilder)
        {
            // There are no Ignore calls here, so Value, GroupName, FamilyName and FamilyId map to
            // the matching IngredientView columns.
            modelBuilder.Entity<IngredientEntity>(entity =>
            {
                entity.HasIndex(x => x.Order)
                    .IsUnique();

                entity.HasOne(e => e.RecipeGroup)
                    .WithMany(d => d.Ingredients)
                    .HasForeignKey(e => e.GroupId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.ToView("IngredientView", "IngredientView");
            });

        }

        protected override void OnRecipeModelCreating(ModelBuilder modelBuilder)
        {
            // GroupName, FamilyName and FamilyId are not ignored, so they are read from
            // RecipeView's joined columns.
            modelBuilder.Entity<RecipeEntity>(entity =>
            {
                entity.HasIndex(x => x.Order)
                    .IsUnique();

                entity.HasIndex(x => new
                {
                    x.GroupId,
                    x.Id
                })
                    .IsUnique();

                entity.HasOne(e => e.RecipeGroup)
                    .WithMany(d => d.Recipes)
                    .HasForeignKey(e => e.GroupId)
                    .OnDelete(DeleteBehavior.Cascade);

                entity.ToView("RecipeView", "RecipeView");
            });
        }
    }
}
