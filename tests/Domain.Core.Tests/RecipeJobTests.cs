/*
 * Tests the recipe service on a project set up by the base class. The round-trip test builds a
 * family, a group under it, two ingredients each bound to a variable of its own name, and a recipe
 * whose per-ingredient values are filled in. It then exports the group to CSV and imports it back,
 * and exports the family to a folder and imports it back, deleting the imported object first each
 * time. After each step it checks the same value map through RecipeValuesAsync. The other tests
 * check that one AddRangeAsync call over two groups' ingredients gives each recipe only its own
 * group's ingredient, and that adding an ingredient leaves a max-count error on its group.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.RecipeManagement;
using Domain.Core.VariableManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Recipes of a project made from the template (which carries the recipe control): a family, a group, ingredients
    /// bound to variables and a recipe with values, exported and imported as a group and as a family; ingredients of
    /// two groups added in one call get recipe values for their own group's recipes only.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class RecipeJobTests : ProjectJobTestBase
    {
        public RecipeJobTests(DomainFixture fixture) : base(fixture)
        {
        }

        private IRecipeService Recipes => Service<IRecipeService>();

        /// <summary>
        /// Reads the one recipe with the given name, with IncludeAdditionalData so RecipeData is
        /// filled, and maps each ingredient name to its value. SingleAsync throws on zero or
        /// several matches, and ToDictionary throws on a repeated ingredient name. For example,
        /// "Bread" after the setup gives {Flour: "500", Water: "300"}.
        /// </summary>
        private async Task<Dictionary<string, string>> RecipeValuesAsync(string recipeName) =>
            (await Recipes.GetByFilterAsync<Recipe>(r => r.Name == recipeName, new GetOptions { IncludeAdditionalData = true }).SingleAsync())
            .RecipeData.ToDictionary(d => d.IngredientName, d => d.Value);

        [Fact]
        public async Task ARecipeGroupsValuesRoundTripThroughGroupAndFamilyFiles()
        {
            Assert.Single(await Recipes.GetByFilterAsync<RecipeControl>().ToListAsync());
            var family = Create<RecipeFamily>(ObjectType.RecipeFamily, null, "Mix");
            await Recipes.AddAsync(family);
            var group = Create<RecipeGroup>(ObjectType.RecipeGroup, null, "Dough");
            // Each child is added after the object it points to: the group's FamilyId names the
            // family already added, and the ingredients and the recipe carry the group's id as
            // GroupId.
            group.FamilyId = family.UniqueId;
            await Recipes.AddAsync(group);
            foreach (var name in new[] { "Flour", "Water" })
            {
                var variable = Create<Variable>(ObjectType.Variable, null, name);
                // The ingredient below binds to a variable with the same name as its text, so that
                // variable is added first, typed INT.
                variable.DataType = "INT";
                await Service<IVariableService>().AddAsync(variable);
                var ingredient = Create<Ingredient>(ObjectType.Ingredient, null, name);
                ingredient.GroupId = group.UniqueId;
                ingredient.Value = new BindingValue(BindingType.Variable, name);
                await Recipes.AddAsync(ingredient);
            }
            var recipe = Create<Recipe>(ObjectType.Recipe, null, "Bread");
            recipe.GroupId = group.UniqueId;
            await Recipes.AddAsync(recipe);
            // The recipe is read back with IncludeAdditionalData so RecipeData holds its
            // ingredient rows; the expected map shows one row each for Flour and Water.
            recipe = await Recipes.GetByIdAsync<Recipe>(recipe.UniqueId, new GetOptions { IncludeAdditionalData = true });
            foreach (var data in recipe.RecipeData)
            {
                // Flour gets "500" and every other ingredient, here Water, gets "300"; the values
                // are strings.
                data.Value = data.IngredientName == "Flour" ? "500" : "300";
            }
            await Recipes.UpdateAsync(recipe);
            var expected = new Dictionary<string, string> { ["Flour"] = "500", ["Water"] = "300" };
            Assert.Equal(expected, await RecipeValuesAsync("Bread"));

            var groupFile = NewFile("group.csv");
            Assert.False((await Recipes.ExportGroupAsync(new ExportGroupInfo(groupFile, group.UniqueId, ",", Reporter()))).HasError);
            // The recipe is deleted before the AddToExisting import into the same group, so the
            // "Bread" read afterwards comes from the file, and a second copy would make
            // RecipeValuesAsync's SingleAsync fail.
            await Recipes.DeleteByIdAsync<Recipe>(recipe.UniqueId);
            Assert.True((await Recipes.ImportGroupsAsync(new ImportGroupsInfo(groupFile, ImportOption.AddToExisting, group.UniqueId, Reporter()))).Imported);
            Assert.Equal(expected, await RecipeValuesAsync("Bread"));

            // The family export writes into a folder, with ".csv" as the extension of its files,
            // so the folder is created first.
            var familyFolder = Directory.CreateDirectory(NewFile("family")).FullName;
            Assert.False((await Recipes.ExportFamilyAsync(new ExportFamilyInfo(familyFolder, ".csv", family.UniqueId, ",", Reporter()))).HasError);
            await Recipes.DeleteByIdAsync<RecipeGroup>(group.UniqueId);
            // Exporting a family of one group writes exactly one file.
            var familyFile = Assert.Single(Directory.GetFiles(familyFolder));
            Assert.True((await Recipes.ImportFamilyAsync(new ImportFamilyInfo(familyFile, ImportOption.Create, family.UniqueId, Reporter()))).Imported);
            // After the Create import exactly one group exists, with the full name family name,
            // dot, group name.
            Assert.Equal("Mix.Dough", (await Recipes.GetByFilterAsync<RecipeGroup>().SingleAsync()).FullName);
            Assert.Equal(expected, await RecipeValuesAsync("Bread"));
        }

        [Fact]
        public async Task IngredientsOfTwoGroupsAddedTogetherGetOnlyTheirGroupsRecipes()
        {
            var family = Create<RecipeFamily>(ObjectType.RecipeFamily, null, "Mix");
            await Recipes.AddAsync(family);
            // The ingredients are only collected here, not added, so both groups' ingredients
            // reach the service in the single AddRangeAsync call below, after each group's recipe
            // already exists.
            var ingredients = new List<Ingredient>();
            foreach (var name in new[] { "Dough", "Cream" })
            {
                var group = Create<RecipeGroup>(ObjectType.RecipeGroup, null, name);
                group.FamilyId = family.UniqueId;
                await Recipes.AddAsync(group);
                var recipe = Create<Recipe>(ObjectType.Recipe, null, name + "Recipe");
                recipe.GroupId = group.UniqueId;
                await Recipes.AddAsync(recipe);
                var ingredient = Create<Ingredient>(ObjectType.Ingredient, null, name + "Part");
                ingredient.GroupId = group.UniqueId;
                ingredients.Add(ingredient);
            }

            await Recipes.AddRangeAsync(ingredients);

            foreach (var name in new[] { "Dough", "Cream" })
            {
                // Each recipe's keys are exactly its own group's ingredient: DoughRecipe gives
                // [DoughPart] and CreamRecipe gives [CreamPart].
                Assert.Equal(new[] { name + "Part" }, (await RecipeValuesAsync(name + "Recipe")).Keys);
            }
        }

        [Fact]
        public async Task AnAddedIngredientHasItsGroupsIngredientCountChecked()
        {
            var family = Create<RecipeFamily>(ObjectType.RecipeFamily, null, "Mix");
            await Recipes.AddAsync(family);
            var group = Create<RecipeGroup>(ObjectType.RecipeGroup, null, "Dough");
            group.FamilyId = family.UniqueId;
            await Recipes.AddAsync(group);
            var ingredient = Create<Ingredient>(ObjectType.Ingredient, null, "Flour");
            ingredient.GroupId = group.UniqueId;

            // Flour is the group's only ingredient, yet the group's errors then include one whose
            // text starts with the max-count key and "@".
            await Recipes.AddAsync(ingredient);

            Assert.Contains(await ErrorsAsync(group.UniqueId), e => e.StartsWith("ERROR_MESSAGE_VALIDATE_MAXCOUNT_INGREDIENTS@"));
        }
    }
}
