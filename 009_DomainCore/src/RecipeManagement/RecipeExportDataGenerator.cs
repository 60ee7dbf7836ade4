/*
 * Builds a recipe group's export as a stream of string-array rows, each wrapped in a RawData.
 * EnumerateData loads the group. It then resolves each ingredient's bound variable, and that
 * variable's parent, through the variable service in batched queries. After that it walks
 * PrepareCsvLines, which yields fixed sections in order: group, data direction, ingredients,
 * variable roots, recipes, and finally a data matrix. The direction sets how the matrix is laid
 * out: either recipes across the columns with one row per ingredient, or variable names across the
 * columns with one row per recipe.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.RecipeManagement
{
	internal static class RecipeExportDataGenerator
	{
		private const int MinFileRows = 8;
		/// <summary>
		/// Variable names that contain this separator are passed through GetExportableString before
		/// they are written to a cell.
		/// </summary>
		private const string DotSeparator = ".";
		/// <summary>
		/// Number of leading cells in every matrix row: a type label plus a name, which come before
		/// the per-ingredient or per-recipe values.
		/// </summary>
		private const int CountTwo = 2;

		/// <summary>
		/// Yields rows lazily, one per step of the row enumerator, so the caller can stop early or
		/// cancel between rows. Each yielded RawData gets row index 0 and the default column data.
		/// </summary>
		public static async IAsyncEnumerable<RawData> EnumerateData(ExportParams exportParams, IRecipeService recipeService, ProgressReporter progressReporter,
			IVariableService variableService, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
		{
			progressReporter?.ReportProgress("TXT_IMPORT_FETCHING_EXISTING_RECORDS");

			// Only RecipeExportParams carries the ObjectId and Direction used below; any other
			// ExportParams type is rejected.
			if (exportParams is not RecipeExportParams recipeExportParams)
			{
				throw Exceptions.ArgumentInvalid(argumentName: nameof(exportParams), message: $"{nameof(ExportParams)} should be type of {nameof(RecipeExportParams)}");
			}

			var getOptions = new GetOptions
			{
				IncludeChildren = true,
				IncludeAdditionalData = true,
			};
			// A missing group becomes an ObjectNotFoundException rather than a null result.
			var recipeGroup = await recipeService.GetByIdAsync<RecipeGroup>(recipeExportParams.ObjectId, getOptions, cancellationToken).ConfigureAwait(false)                 
				?? throw new ObjectNotFoundException(recipeExportParams.ObjectId, ObjectType.RecipeGroup);

			var progressCount = 0;
			// The progress total starts at 8 and then adds ingredient and recipe counts, one of
			// them doubled depending on direction. For example, 3 ingredients and 2 recipes in
			// Recipe_Ingredient direction give 8 + 3 + 2*2 = 15.
			var progressMax = 8;
			if (recipeExportParams.Direction == RecipeDataDirection.Recipe_Ingredient)
			{
				progressMax += recipeGroup.Ingredients.Count + 2 * recipeGroup.Recipes.Count;
			}
			else
			{
				progressMax += (2 * recipeGroup.Ingredients.Count) + recipeGroup.Recipes.Count;
			}

			// Variable lookups happen once up front, so the synchronous row generation below needs
			// no further service calls.
			var ingredients = await PrepareVariableInfoAsync(recipeGroup.Ingredients, variableService, cancellationToken).ConfigureAwait(false);

			// The enumerator is driven by hand so that progress is reported and cancellation is
			// checked before each row is handed out.
			var lineEnumerator = PrepareCsvLines(recipeGroup, recipeExportParams.Direction, DotSeparator, ingredients, recipeGroup.Recipes).GetEnumerator();
			while (lineEnumerator.MoveNext())
			{
				var line = lineEnumerator.Current;
				// The counter is pre-incremented, so the first row reports 1 of progressMax.
				progressReporter?.ReportProgress(value: ++progressCount, count: progressMax, message: "TXT_IMPORT_EXPORTING");
				cancellationToken.ThrowIfCancellationRequested();
				yield return new RawData(rowIndex: 0, values: line, Domain.Core.ImportExport.ImportColumnData.Default);
			}
		}

		/// <summary>
		/// Returns one IngredientVariableInfo per ingredient, in the same order as the ingredients.
		/// Binding ingredients get their BindingText as the variable name; all others get an empty
		/// name and stay unresolved.
		/// </summary>
		private static async Task<IList<IngredientVariableInfo>> PrepareVariableInfoAsync(ICollection<Ingredient> ingredients, IVariableService variableService,
			CancellationToken cancellationToken)
		{
			var ingredientVariableInfoList = new List<IngredientVariableInfo>(ingredients.Count);
			// A set, so ingredients that share a binding produce a single name in the filter.
			var variableNames = new HashSet<string>();

			foreach (var ingredient in ingredients)
			{
				if (ingredient.Value is BindingValue bindingValue)
				{
					variableNames.Add(bindingValue.BindingText);
					ingredientVariableInfoList.Add(new IngredientVariableInfo(ingredient, bindingValue.BindingText));
					continue;
				}

				ingredientVariableInfoList.Add(new IngredientVariableInfo(ingredient, string.Empty));
			}

			// When no ingredient is bound, no query is sent and every info keeps a null Variable.
			if (!variableNames.Any())
			{
				return ingredientVariableInfoList;
			}

			// Uses one filtered query for all bound names, keyed by FullName for the lookup below.
			// Names with no matching variable are simply absent from the dictionary.
			var variableByName = await variableService.GetByFilterAsync<Variable>(x => variableNames.Contains(x.FullName), null, cancellationToken)
				.ToDictionaryAsync(keySelector: x => x.FullName, comparer: null, cancellationToken)
				.ConfigureAwait(false);

			var parentIds = new HashSet<Guid>();

			foreach (var ingredientVariableInfo in ingredientVariableInfoList)
			{
				// Unbound ingredients and bindings that matched no variable are skipped, so their
				// Variable stays null.
				if (string.IsNullOrEmpty(ingredientVariableInfo.VariableName) || !variableByName.TryGetValue(ingredientVariableInfo.VariableName, out var variable))
				{
					continue;
				}

				ingredientVariableInfo.Variable = variable;

				if (variable.ParentId.HasValue)
				{
					parentIds.Add(variable.ParentId.Value);
				}
			}

			// Parents are only fetched when at least one resolved variable has a ParentId.
			if (!parentIds.Any())
			{
				return ingredientVariableInfoList;
			}

			await PrepareVariableParentInfoAsync(variableService, parentIds, ingredientVariableInfoList, cancellationToken).ConfigureAwait(false);

			return ingredientVariableInfoList;
		}

		/// <summary>
		/// Loads all parent variables in a single query, keyed by UniqueId. It sets VariableParent
		/// only on infos whose Variable has a ParentId that was found, so a non-null VariableParent
		/// implies a non-null Variable.
		/// </summary>
		private static async Task PrepareVariableParentInfoAsync(
			IVariableService variableService,
			ICollection<Guid> parentIds,
			IEnumerable<IngredientVariableInfo> ingredientVariableInfo,
			CancellationToken cancellationToken)
		{
			var parentVariableByGuid = await variableService.GetByFilterAsync<Variable>(x => parentIds.Contains(x.UniqueId), null, cancellationToken)
				.ToDictionaryAsync(keySelector: x => x.UniqueId, comparer: null, cancellationToken)
				.ConfigureAwait(false);

			foreach (var ingredient in ingredientVariableInfo)
			{
				if (ingredient.Variable is { ParentId: not null } &&
					parentVariableByGuid.TryGetValue(ingredient.Variable.ParentId.Value, out var parentVariable))
				{
					ingredient.VariableParent = parentVariable;
				}
			}
		}

		/// <summary>
		/// The row sequence is lazy, so each section's rows are computed only when enumeration
		/// reaches it. Columns stay aligned because the same ingredient and recipe collections, in
		/// the same order, feed every section.
		/// </summary>
		private static IEnumerable<string[]> PrepareCsvLines(RecipeGroup recipeGroup, RecipeDataDirection direction,
			string separator, ICollection<IngredientVariableInfo> ingredientVariableInfos, ICollection<Recipe> recipes)
		{
			// Recipe Group
			yield return GetRecipeGroupHeaderRow();
			yield return GetRecipeGroupRow(recipeGroup);

			// Direction
			yield return GetRecipeDirectionRow(direction);

			// Ingredients
			yield return GetIngredientHeaderRow();
			// Despite its name, this call is synchronous. It returns the ingredient rows now, plus
			// the variable-name row and per-ingredient data rows for the final matrix.
			var (ingredientRows, variableNameRow, ingredientRecipeDataRows) = GetIngredientAndVariableNameAndDataRowsInfoAsync(ingredientVariableInfos, recipes, separator,
				direction);
			foreach (var ingredientRow in ingredientRows)
			{
				yield return ingredientRow;
			}

			// Variable Root
			yield return GetVariableRootRow();
			// Only ingredients whose variable has a resolved parent produce a root row, so this
			// section can be empty.
			foreach (var ingredientRoot in GetIngredientRootRows(ingredientVariableInfos))
			{
				yield return ingredientRoot;
			}

			// Recipes
			yield return GetRecipeHeaderRow();
			// The recipe-name row and per-recipe data rows are held back until after the recipe
			// rows, for the matrix section.
			var (recipeRows, recipeNameRow, recipeIngredientDataRow) = GetRecipeAndDataRowsInfo(recipes, ingredientVariableInfos, direction);
			foreach (var recipeRow in recipeRows)
			{
				yield return recipeRow;
			}

			// Exactly one of the two data lists is filled, matching the direction, so only that
			// orientation is written.
			foreach (var recipeDatum in GetRecipeDataRows(direction, recipeNameRow, ingredientRecipeDataRows, variableNameRow, recipeIngredientDataRow))
			{
				yield return recipeDatum;
			}
		}

		private static string[] GetRecipeGroupHeaderRow()
		{
			return new[] { "TypeRG", "Name", "Label", "AccessRight", "ID" };
		}

		private static string[] GetRecipeGroupRow(RecipeGroup recipeGroup)
		{
			return new[] { "RecipeGroup", recipeGroup.Name, recipeGroup.Label.GetExportableString(), string.Empty, $"{recipeGroup.Id}" };
		}

		private static string[] GetRecipeDirectionRow(RecipeDataDirection direction)
		{
			// Any direction other than Recipe_Ingredient is written as "Ingredient and Recipe".
			return new[] { "Recipe Data Direction", direction == RecipeDataDirection.Recipe_Ingredient ? "Recipe and Ingredient" : "Ingredient and Recipe" };
		}

		private static string[] GetIngredientHeaderRow()
		{
			var index = 0;
			// The nine cells are in the same order as the cells built by GetIngredientRow.
			return new[]
			{
				("TypeI", index++), ("Name", index++), ("Variable", index++), ("Data Type", index++), ("IsEditable", index++),
				("UseVariableInputRange", index++), ("Min", index++), ("Max", index++), ("Label", index++),
			}.Select(x => x.Item1).ToArray();
		}

		/// <summary>
		/// Produces three results in a single pass over the ingredients. The variable-name row has
		/// cells 0 and 1 as labels and cell 2+k for ingredient k; an unresolved ingredient leaves
		/// that cell empty.
		/// </summary>
		private static (List<string[]> IngredientRows, string[] VariableNameRow, List<string[]> IngredientRecipeDataRows) GetIngredientAndVariableNameAndDataRowsInfoAsync(
			ICollection<IngredientVariableInfo> ingredientVariableInfos, ICollection<Recipe> recipes, string separator, RecipeDataDirection direction)
		{
			var variableRow = new string[ingredientVariableInfos.Count + CountTwo];
			variableRow[0] = "TypeRI";
			variableRow[1] = "Name";

			var index = CountTwo;
			var ingredientRecipeDataRows = new List<string[]>();
			var ingredientRows = new List<string[]>(ingredientVariableInfos.Count);

			foreach (var ingredientVariableInfo in ingredientVariableInfos)
			{
				ingredientRows.Add(GetIngredientRow(ingredientVariableInfo, separator));

				var variableName = string.Empty;
				var dataType = string.Empty;

				if (ingredientVariableInfo.Variable != null)
				{
					variableName = ingredientVariableInfo.Variable.FullName;
					dataType = ingredientVariableInfo.Variable.DataType;
				}

				if (direction == RecipeDataDirection.Recipe_Ingredient)
				{
					// Every ingredient must have exactly one RecipeData per recipe. A duplicate
					// RecipeId makes ToDictionary throw, and a missing one makes the indexer throw
					// KeyNotFoundException.
					var recipeDataWithRecipeId = ingredientVariableInfo.Ingredient.RecipeData.ToDictionary(x => x.RecipeId);
					// Values are ordered by the recipes collection, so value k lines up with
					// recipe k in the recipe-name row.
					ingredientRecipeDataRows.Add(GetIngredientRecipeDataRow(variableName, dataType,
						recipes.Select(recipe => recipeDataWithRecipeId[recipe.UniqueId]).ToList(), separator));
				}

				variableRow[index] = variableName.Contains(separator) ? variableName.GetExportableString() : variableName;
				index++;
			}

			return (ingredientRows, variableRow, ingredientRecipeDataRows);
		}

		/// <summary>
		/// A variable's full name and data type are written only when it was resolved; otherwise
		/// both cells are empty.
		/// </summary>
		public static string[] GetIngredientRow(IngredientVariableInfo ingredientVariableInfo, string separator)
		{
			var ingredient = ingredientVariableInfo.Ingredient;
			var variableName = string.Empty;
			var dataType = string.Empty;
			if (ingredientVariableInfo.Variable != null)
			{
				variableName = ingredientVariableInfo.Variable.FullName;
				dataType = ingredientVariableInfo.Variable.DataType;
			}

			// InputMode and OverwriteInputRange are written as their string forms. InputMin and
			// InputMax are written unchanged.
			return new[] { "Ingredient", ingredient.Name, variableName.Contains(separator) ? variableName.GetExportableString() : variableName, dataType,
				$"{ingredient.InputMode}", $"{ingredient.OverwriteInputRange}", ingredient.InputMin, ingredient.InputMax,
				ingredient.Label.GetExportableString() };
		}

		/// <summary>
		/// Builds one matrix row: a label, the variable name, then one value per RecipeData in the
		/// given order. With no values, the row has only the two leading cells.
		/// </summary>
		private static string[] GetIngredientRecipeDataRow(string variableName, string variableType, IList<RecipeData> values,
			string separator)
		{
			var ingredientDataRow = new string[values.Count + CountTwo];
			var index = 0;
			ingredientDataRow[index] = "Ingredient Recipe";
			index++;
			ingredientDataRow[index] = variableName.Contains(separator) ? variableName.GetExportableString() : variableName;

			var textValue = false;
			// Only TEXT and VARIANT variables have their values passed through
			// GetExportableString. Other types, and unresolved ingredients with an empty type, are
			// written as stored.
			if (variableType == VariableTypes.TEXT.ToString() || variableType == VariableTypes.VARIANT.ToString())
			{
				textValue = true;
			}

			for (var i = 0; i < values.Count; i++)
			{
				ingredientDataRow[i + 2] = textValue ? values[i].Value.GetExportableString() : values[i].Value;
			}

			return ingredientDataRow;
		}

		private static string[] GetVariableRootRow()
		{
			return new[] { "TypeIR", "Root Name", "Type Name", "Folder Name" };
		}

		private static IEnumerable<string[]> GetIngredientRootRows(ICollection<IngredientVariableInfo> ingredientVariableInfos)
		{
			// The Type Name cell combines the parent's data type and dimension through
			// VariableHelper. The Folder Name comes from the ingredient's own variable, not the
			// parent, and is empty when it is null.
			return ingredientVariableInfos.Where(ingredientVariableInfo => ingredientVariableInfo.VariableParent is not null).Select(ingredientVariableInfo =>
				new[]
				{
					"Ingredient Root", ingredientVariableInfo.VariableParent.Name,
					VariableHelper.GetDataTypeName(ingredientVariableInfo.VariableParent.DataType, ingredientVariableInfo.VariableParent.Dimension),
					ingredientVariableInfo.Variable.FolderName ?? string.Empty,
				});
		}

		public static string[] GetRecipeHeaderRow()
		{
			var index = 0;
			return new[] { ("TypeR", index++), ("Name", index++), ("ID", index++), ("Label", index++) }.Select(x => x.Item1).ToArray();
		}

		/// <summary>
		/// Builds the recipe rows and the recipe-name row, with recipe k in cell 2+k. In
		/// Ingredient_Recipe direction it also builds one data row per recipe, using all
		/// ingredients' RecipeData grouped by RecipeId.
		/// </summary>
		private static (List<string[]> RecipeRows, string[] RecipeNameRow, List<string[]> RecipeIngredientDataRow)
			GetRecipeAndDataRowsInfo(ICollection<Recipe> recipes, ICollection<IngredientVariableInfo> ingredientVariableInfos, RecipeDataDirection direction)
		{
			var recipeRow = new string[recipes.Count + 2];
			recipeRow[0] = "TypeIR";
			recipeRow[1] = "Name";

			var index = 2;
			var recipeIngredientDataRow = new List<string[]>();
			var recipeRows = new List<string[]>(recipes.Count);
			var recipeDataByRecipeId = new MultiValueDictionary<Guid, RecipeData>();
			// Maps each ingredient's UniqueId to its info so a RecipeData's IngredientId can find
			// the variable type. Add throws if two ingredients share a UniqueId.
			var ingredientVariableInfoWithIngredientIdLookup = new Dictionary<Guid, IngredientVariableInfo>();

			foreach (var ingredientVariableInfo in ingredientVariableInfos)
			{
				foreach (var data in ingredientVariableInfo.Ingredient.RecipeData)
				{
					recipeDataByRecipeId.Add(data.RecipeId, data);
				}

				ingredientVariableInfoWithIngredientIdLookup.Add(ingredientVariableInfo.Ingredient.UniqueId, ingredientVariableInfo);
			}

			foreach (var recipe in recipes)
			{
				recipeRows.Add(GetRecipeRow(recipe));

				recipeRow[index] = recipe.Name;

				if (direction == RecipeDataDirection.Ingredient_Recipe)
				{
					// The row for each recipe takes whatever RecipeData was collected under that
					// recipe's UniqueId.
					recipeIngredientDataRow.Add(GetRecipeIngredientDataRow(recipe.Name, recipeDataByRecipeId[recipe.UniqueId].ToList(),
						ingredientVariableInfoWithIngredientIdLookup));
				}

				index++;
			}

			return (recipeRows, recipeRow, recipeIngredientDataRow);
		}

		private static string[] GetRecipeRow(Recipe recipe)
		{
			return new[] { "Recipe", recipe.Name, $"{recipe.Id}", recipe.Label.GetExportableString() };
		}

		private static string[] GetRecipeIngredientDataRow(string recipeName, IList<RecipeData> recipeData,
			IDictionary<Guid, IngredientVariableInfo> ingredientVariableInfosWithIngredientIdLookup)
		{
			var ingredientDataRow = new string[recipeData.Count + 2];
			ingredientDataRow[0] = "Recipe Ingredient";
			ingredientDataRow[1] = recipeName;
			for (var i = 0; i < recipeData.Count; i++)
			{
				// Every RecipeData must refer to an ingredient in the lookup, or the indexer
				// throws. An unresolved variable gives a null type, and the value is then written
				// unchanged.
				var dataType = ingredientVariableInfosWithIngredientIdLookup[recipeData[i].IngredientId].Variable?.DataType;

				var textValue = false;
				if (dataType is not null && (dataType == VariableTypes.TEXT.ToString() || dataType == VariableTypes.VARIANT.ToString()))
				{
					textValue = true;
				}

				ingredientDataRow[i + 2] = textValue ? recipeData[i].Value.GetExportableString() : recipeData[i].Value;
			}

			return ingredientDataRow;
		}

		/// <summary>
		/// Recipe_Ingredient puts the recipe-name row first, then one row per ingredient. Any other
		/// direction puts the variable-name row first, then one row per recipe.
		/// </summary>
		private static IEnumerable<string[]> GetRecipeDataRows(RecipeDataDirection direction, string[] recipeNameRow,
			IReadOnlyCollection<string[]> ingredientRecipeDataRows, string[] variableNameRow, IReadOnlyCollection<string[]> recipeIngredientDataRow)
		{
			if (direction == RecipeDataDirection.Recipe_Ingredient)
			{
				var horizontalDataRow = new List<string[]>(1 + ingredientRecipeDataRows.Count) { recipeNameRow };
				horizontalDataRow.AddRange(ingredientRecipeDataRows);
				return horizontalDataRow;
			}

			var verticalDataRow = new List<string[]>(1 + recipeIngredientDataRow.Count) { variableNameRow };
			verticalDataRow.AddRange(recipeIngredientDataRow);
			return verticalDataRow;
		}
	}
}
