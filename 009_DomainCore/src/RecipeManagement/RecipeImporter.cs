/*
 * Reads exported recipe files row by row and turns each tagged row into a recipe group, an
 * ingredient, a recipe, a direction marker or a raw recipe data row, then writes the gathered data
 * to the recipe service under one of five operation options. InitializeImportAsync loads the
 * target family or group and returns a RecipeImportInitializeData object, which Convert and
 * ImportOverrideAsync both cast and use as their shared state. Convert keeps per-file rules in
 * that state and clears them when the file path changes. ImportOverrideAsync groups rows per
 * recipe group, drops repeated groups, validates counts and limits, builds RecipeData entries, and
 * stores updates before additions.
 */
#region using

using Bellero.Shared;
using Bellero.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using static Domain.Core.PropertySystem.PropertyHelper;
using Domain.Core.ValidationSystem;

#endregion

namespace Domain.Core.RecipeManagement
{
    /// <summary>
    /// Encapsulates processes to Import recipes and ingredients.
    /// </summary>
    internal class RecipeImporter : ImporterBase
    {
        /// <summary>
        /// Loads the target family or group, answers whether a batch of recipe data entries still
        /// fits, and stores the prepared groups and recipes.
        /// </summary>
        readonly IRecipeService _recipeService;
        /// <summary>
        /// Source of the per-group maximums for ingredients and recipes, checked by every
        /// validation path before anything is written.
        /// </summary>
        readonly IApplicationLimits _applicationLimits;
        /// <summary>
        /// Column step used when a row skips columns; added to an index of 2 it moves to 4, and
        /// added to an index of 1 it moves to 3.
        /// </summary>
        const int CountTwo = 2;
        /// <summary>
        /// Progress value reported when a phase ends; each phase reports 0 when it starts and this
        /// value when it finishes.
        /// </summary>
        private const int ValueHundred = 100;
        /// <summary>
        /// Handed to every reader that GetReader creates.
        /// </summary>
        readonly ICsvReaderFactory _csvReaderFactory;
        /// <summary>
        /// Used only to create the shared validation context held open while the final import call
        /// runs.
        /// </summary>
        readonly IValidationContextFactory _validationContextFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipeImporter"/> class.
        /// </summary>
        /// <param name="recipeService">The recipe service.</param>
        /// <param name="applicationLimits">The application limits.</param>
        /// <param name="csvReaderFactory">The csv reader factory.</param>
        /// <param name="validationContextFactory">The validation context factory.</param>
        public RecipeImporter(IRecipeService recipeService, IApplicationLimits applicationLimits, ICsvReaderFactory csvReaderFactory, IValidationContextFactory validationContextFactory)
        {
            // Every dependency is required, and a null argument throws here, so the other methods
            // use these fields without further checks.
            _recipeService = recipeService ?? throw Exceptions.ArgumentNull(nameof(recipeService));
            _applicationLimits = applicationLimits ?? throw Exceptions.ArgumentNull(nameof(applicationLimits));
            _csvReaderFactory = csvReaderFactory ?? throw Exceptions.ArgumentNull(nameof(csvReaderFactory));
            _validationContextFactory = validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
        }

        /// <summary>
        /// Gets the reader.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        protected override IImportDataReader GetReader(ImportParams args) =>
            new RecipeCsvImportDataReader(args.FilePath, new CsvReaderParams { HasFieldsEnclosedInQuotesForOld = true }, this._csvReaderFactory);

        /// <summary>
        /// Intializes the conversion.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        protected override async Task<object> InitializeImportAsync(ImportParams args, CancellationToken cancellationToken)
        {
            // The same message key is reported at 0 here and at ValueHundred once the target is
            // loaded, so the two calls bracket the fetch.
            args.ProgressReporter.ReportProgress(0, "TXT_IMPORT_FETCHING_EXISTING_RECORDS");
            var initializeData = new RecipeImportInitializeData();
            // A direct cast, so any ImportParams that is not RecipeImportParams throws an invalid
            // cast here; ImportOverrideAsync tests the same type with a pattern instead.
            var recipeImportOperationArgs = (RecipeImportParams)args;
            // Children and additional data are requested because later steps read the family's
            // groups and each group's recipes and ingredients.
            var getOptions = new GetOptions { IncludeChildren = true, IncludeAdditionalData = true };
            // Relies on the enum's ordering: every option whose value is not greater than
            // ImportGroupsWithReplace loads a family, and any later option loads a group. Only one
            // of the two target properties is set, so the other stays null for the rest of the
            // run.
            if (recipeImportOperationArgs.RecipeImportOperationOption <= RecipeImportOperationOption.ImportGroupsWithReplace)
            {
                var targetRecipeFamily = await _recipeService.GetByIdAsync<RecipeFamily>(recipeImportOperationArgs.TargetId, getOptions, cancellationToken).ConfigureAwait(false);
                // A missing target throws ObjectNotFoundException with the requested id and the
                // object type that was expected.
                if (targetRecipeFamily == null)
                    throw new ObjectNotFoundException(recipeImportOperationArgs.TargetId, ObjectType.RecipeFamily);
                initializeData.TargetRecipeFamily = targetRecipeFamily;
            }
            else
            {
                var targetRecipeGroup = await _recipeService.GetByIdAsync<RecipeGroup>(recipeImportOperationArgs.TargetId, getOptions, cancellationToken).ConfigureAwait(false);
                if (targetRecipeGroup == null)
                    throw new ObjectNotFoundException(recipeImportOperationArgs.TargetId, ObjectType.RecipeGroup);
                initializeData.TargetRecipeGroup = targetRecipeGroup;
            }
            // Reported only after the target loads; a missing target leaves progress at 0 because
            // the exception is thrown first.
            args.ProgressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_FETCHING_EXISTING_RECORDS");
            // This object is the state that Convert and ImportOverrideAsync cast back to
            // RecipeImportInitializeData.
            return initializeData;
        }

        /// <summary>
        /// Converts the specified raw data.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="currentPath">current file path being processed</param>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        protected override ConversionResult Convert(RawData row, string currentPath, object state)
        {
            // One state object serves every row of every file in the run.
            var recipeImportInitializeData = (RecipeImportInitializeData)state;
            // A folder import delivers rows from several files. When the path changes, the current
            // group, direction, name and id sets and data row count are cleared, so each file must
            // again begin with its own group and direction rows. The loaded target family or group
            // is kept.
            if (recipeImportInitializeData.CurrentFilePath != currentPath)
            {
                recipeImportInitializeData.ResetFileSpecificData();
                recipeImportInitializeData.CurrentFilePath = currentPath;
            }
            // The first column names the row kind. "Recipe Ingredient" and "Ingredient Recipe"
            // both go to the same data row handler, whose behaviour depends on the direction row
            // read earlier and not on which of the two tags is used.
            switch (row[0])
            {
                case "RecipeGroup":
                    return ConvertGroup(row, recipeImportInitializeData);
                case "Recipe Data Direction":
                    return ConvertDirection(row, recipeImportInitializeData);
                case "Ingredient":
                    return ConvertIngredient(row, recipeImportInitializeData);
                case "Recipe":
                    return ConvertRecipe(row, recipeImportInitializeData);
                case "Recipe Ingredient":
                case "Ingredient Recipe":
                    return ConvertRecipeData(row, recipeImportInitializeData);
                case "Ingredient Root":
                    // This row identifier marks the end of an exported file and carries no data.
                    return new RecipeConversionResult(row, "Ingredient Root", null, RowItemStatus.Empty, string.Empty, RecipeImportResultStatus.Successful);
                default:
                    // An unknown tag gives a Failed result, and ImportOverrideAsync stops the
                    // whole import at the first Failed result it meets.
                    LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_RECIPE_DATA");
                    return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_RECIPE_DATA", RecipeImportResultStatus.InvalidData);
            }
        }

        /// <summary>
        /// Converts the recipe data direction row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="state">The state.</param>
        RecipeConversionResult ConvertDirection(RawData row, RecipeImportInitializeData state)
        {
            // The row needs a second column that holds the direction text.
            if (row.Count >= 2)
            {
                String recipeDataDirectionValue = row[1];
                if (!String.IsNullOrEmpty(recipeDataDirectionValue))
                {
                    // In file for recipe data as column(ingredient and recipe) then value will be "Ingredient and Recipe"
                    state.ImportDataDirection = recipeDataDirectionValue == "Ingredient and Recipe" ? RecipeDataDirection.Ingredient_Recipe : RecipeDataDirection.Recipe_Ingredient;
                    // The direction text is returned as the model with no object type.
                    // ImportOverrideAsync recognises it by its string type and then reads the
                    // parsed direction from the state. Only the exact text "Ingredient and Recipe"
                    // selects Ingredient_Recipe; any other non-empty text, such as "Recipe and
                    // Ingredient", selects Recipe_Ingredient.
                    return new RecipeConversionResult(row, recipeDataDirectionValue, null, RowItemStatus.Empty, string.Empty, RecipeImportResultStatus.Successful);
                }
            }
            // A missing or empty value fails the row and so ends the import; ingredient, recipe
            // and data rows all refuse to proceed without a direction.
            LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_DATA_DIRECTION");
            return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_DATA_DIRECTION", RecipeImportResultStatus.InvalidData);
        }

        /// <summary>
        /// Converts the group.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="state">The state.</param>
        /// <returns></returns>
        RecipeConversionResult ConvertGroup(RawData row, RecipeImportInitializeData state)
        {
            
            // A second group row in the same file is marked Ignored with a Successful status, so
            // the import goes on and every later row of this file stays attached to the first
            // group.
            if (state.CurrentRecipeGroupUniqueId != null)
            {
                // Recipe Files should contain only one group.
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Ignored, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW", RecipeImportResultStatus.Successful);
            }
            // Columns read: 1 is the name, 2 the label and 4 the id. Column 3 is not read, but
            // five columns are still required so that column 4 exists.
            if (row.Count < 5)
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW", RecipeImportResultStatus.InvalidData);
            }

            // A non-numeric id fails the row, which ends the whole import rather than skipping
            // this group.
            if (!row[4].TryParseToInt32(out var id))
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_GROUP_ID");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_GROUP_ID", RecipeImportResultStatus.InvalidRecipeGroupId);
            }

            var rowIndex = 1;
            var recipeGroup = PropertyFactory.CreatePropertyObject(ObjectType.RecipeGroup) as RecipeGroup;
            // A new unique id is made for every imported group; it becomes the state's current
            // group id and the GroupId of each ingredient and recipe converted after it in this
            // file.
            recipeGroup.UniqueId = Guid.NewGuid();
            recipeGroup.Name = row[rowIndex++];
            recipeGroup.Id = id;
            recipeGroup.Label = row[rowIndex];
            // When the target is a group rather than a family, TargetRecipeFamily is null and
            // FamilyId falls back to Guid.Empty.
            recipeGroup.FamilyId = state.TargetRecipeFamily?.UniqueId ?? Guid.Empty;

            //validations
            if (recipeGroup.Id < 1 || !NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.RecipeGroup, recipeGroup.Name))
            {
                // Ids below 1 and names that fail the shared length and separator check give
                // Failed rather than Skipped, so a bad group row ends the import.
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW", RecipeImportResultStatus.InvalidRecipeGroupId);
            }
            // Labels longer than 512 characters also fail the row; a 513-character label ends the
            // import, a 512-character one passes.
            if (recipeGroup.Label.Length > 512)
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_GROUP_ROW", RecipeImportResultStatus.InvalidRecipeGroupId);
            }

            // The group becomes current only after every check passes; until then, ingredient and
            // recipe rows in this file are rejected.
            state.CurrentRecipeGroupUniqueId = recipeGroup.UniqueId;
            return new RecipeConversionResult(row, recipeGroup, ObjectType.RecipeGroup, RowItemStatus.Empty, string.Empty, RecipeImportResultStatus.Successful);
        }

        RecipeConversionResult ConvertIngredient(RawData rawData, RecipeImportInitializeData state)
        {
            // Ingredient rows are accepted only after both a group row and a direction row have
            // been read from the same file; otherwise the row fails and the import ends.
            if (!state.CurrentRecipeGroupUniqueId.HasValue || state.ImportDataDirection == null)
            {
                LogError(rawData.RowIndex, "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND");
                return new RecipeConversionResult(rawData, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND", RecipeImportResultStatus.InvalidData);
            }

            // Columns as read below: 1 name, 2 value, 3 not read, 4 input mode, 5 overwrite flag,
            // 6 minimum, 7 maximum, 8 label. At least nine columns, indices 0 to 8, must therefore
            // exist.
            if (rawData.Count < 9)
            {
                LogError(rawData.RowIndex, "TXT_IMPORT_RECIPE_INVALID_INGREDIENT_ROW");
                return new RecipeConversionResult(rawData, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_INGREDIENT_ROW", RecipeImportResultStatus.InvalidData);
            }

            var rowIndex = 1;
            var name = rawData[rowIndex];
            // A name that fails validation or repeats an earlier ingredient of this file is
            // Skipped with a Successful status, so this row is dropped but the import continues.
            if (!NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.Ingredient, name) || state.ImportedIngredientNames.Contains(name))
            {
                LogError(rawData.RowIndex, "TXT_IMPORT_RECIPE_INGREDIENT_VALIDATION_FAILED");
                return new RecipeConversionResult(rawData, null, null, RowItemStatus.Skipped, "TXT_IMPORT_RECIPE_INGREDIENT_VALIDATION_FAILED", RecipeImportResultStatus.Successful);
            }

            // The name set blocks repeats, and its count also limits how many data rows
            // ConvertRecipeData accepts in the Recipe_Ingredient direction.
            state.ImportedIngredientNames.Add(name);
            var ingredient = PropertyFactory.CreatePropertyObject(ObjectType.Ingredient) as Ingredient;
            ingredient.UniqueId = Guid.NewGuid(); //this will be used to validate data rows later during data direction recipe.
            ingredient.Name = name;

            // An empty value column stores an empty string; any other text becomes a variable
            // binding that holds that text.
            if (string.IsNullOrEmpty(rawData[++rowIndex]))
            {
                ingredient.Value = string.Empty;
            }
            else
            {
                ingredient.Value = new BindingValue(BindingType.Variable, rawData[rowIndex]);
            }

            rowIndex += CountTwo; //skip description and DBtype 
            // An empty or unparsable flag column falls back to false instead of failing the row;
            // the overwrite flag below is handled the same way.
            if (!rawData[rowIndex++].TryParseToBoolean(out var mode))
            {
                mode = false;
            }
            if (!rawData[rowIndex++].TryParseToBoolean(out var overwrite))
            {
                overwrite = false;
            }
            ingredient.InputMode = mode;
            ingredient.OverwriteInputRange = overwrite;
            ingredient.InputMin = rawData[rowIndex++];
            ingredient.InputMax = rawData[rowIndex++];
            ingredient.Label = rawData[rowIndex];
            // The cast from the nullable id cannot throw here, because the method returned at its
            // start when no group id was set.
            ingredient.GroupId = (Guid)state.CurrentRecipeGroupUniqueId;

            //validations
            if (ingredient.Label.Length > 512)
            {
                // A label longer than 512 characters skips this row but lets the import go on,
                // unlike the same check on group rows, which ends it.
                LogError(rawData.RowIndex, "TXT_IMPORT_RECIPE_INGREDIENT_VALIDATION_FAILED");
                return new RecipeConversionResult(rawData, null, null, RowItemStatus.Skipped, "TXT_IMPORT_RECIPE_INGREDIENT_VALIDATION_FAILED", RecipeImportResultStatus.Successful);
            }
            return new RecipeConversionResult(rawData, ingredient, ObjectType.Ingredient, RowItemStatus.Empty, string.Empty, RecipeImportResultStatus.Successful);
        }

        RecipeConversionResult ConvertRecipe(RawData row, RecipeImportInitializeData state)
        {
            // Same precondition as ingredient rows: a group row and a direction row must already
            // have been read from this file.
            if (!state.CurrentRecipeGroupUniqueId.HasValue || state.ImportDataDirection == null)
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND", RecipeImportResultStatus.InvalidData);
            }

            // Columns read: 1 name, 2 id, 3 label, so at least four columns must exist.
            if (row.Count < 4)
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_RECIPE_ROW");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_RECIPE_ROW", RecipeImportResultStatus.InvalidData);
            }
            // A non-numeric id fails the row and ends the import, whereas a numeric id below 1 is
            // only skipped in the check below.
            if (!row[2].TryParseToInt32(out var id))
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_INVALID_RECIPE_ID");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Failed, "TXT_IMPORT_RECIPE_INVALID_RECIPE_ID", RecipeImportResultStatus.InvalidRecipeId);

            }
            var rowIndex = 1;
            var name = row[rowIndex];
            // Within one file, recipe names and ids must both be unique. For example, a second
            // recipe with id 5, or a second recipe named "X" under another id, is Skipped and the
            // import goes on.
            if (id < 1 || !NameValidationHelper.ValidateNameLengthAndContainsObjectSeparator(ObjectType.Recipe, name) || state.ImportedRecipeNames.Contains(name) || state.ImportedRecipeIds.Contains(id))
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_VALIDATION_FAILED");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Skipped, "TXT_IMPORT_RECIPE_VALIDATION_FAILED", RecipeImportResultStatus.Successful);
            }
            // Id and name are recorded before the label check, so they count toward the recipe
            // total that ConvertRecipeData reads.
            state.ImportedRecipeIds.Add(id);
            state.ImportedRecipeNames.Add(name);

            var recipe = PropertyFactory.CreatePropertyObject(ObjectType.Recipe) as Recipe;
            recipe.UniqueId = Guid.NewGuid(); //this will be used to validate data rows later during ingredient direction recipe.
            recipe.Name = name;
            recipe.Id = id;
            rowIndex += CountTwo; //skip description
            recipe.Label = row[rowIndex];
            // Descriptions are not read from the file; every imported recipe carries an empty
            // description, which PrepareRecipesToReplace copies onto the stored recipe.
            recipe.Description = "";
            recipe.GroupId = state.CurrentRecipeGroupUniqueId.Value;

            //validations
            if (recipe.Label.Length > 512)
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_VALIDATION_FAILED");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Skipped, "TXT_IMPORT_RECIPE_VALIDATION_FAILED", RecipeImportResultStatus.Successful);
            }
            return new RecipeConversionResult(row, recipe, ObjectType.Recipe, RowItemStatus.Empty, string.Empty, RecipeImportResultStatus.Successful);
        }

        /// <summary>
        /// Converts the recipe.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="state">The state.</param>
        Domain.Core.ImportExport.ConversionResult ConvertRecipeData(RawData row, RecipeImportInitializeData state)
        {
            // Both counts come from sets, so they equal the number of distinct ingredient names
            // and recipe ids recorded in this file.
            var ingredientsInStateCount = state.ImportedIngredientNames.Count;
            var recipesInStateCount = state.ImportedRecipeIds.Count;

            // A data row needs at least one ingredient, one recipe and a direction. In
            // Recipe_Ingredient direction, rows are accepted only while fewer rows than
            // ingredients have been taken; in Ingredient_Recipe direction, only while fewer rows
            // than recipes. Example: with three ingredients in Recipe_Ingredient direction, the
            // fourth row finds a count of 3, 3 <= 3 holds, and the row is Skipped.
            if (ingredientsInStateCount == 0 ||
                recipesInStateCount == 0 ||
                state.ImportDataDirection == null ||
                (state.ImportDataDirection == RecipeDataDirection.Recipe_Ingredient && ingredientsInStateCount <= state.RecipeDataRowsCount) ||
                (state.ImportDataDirection == RecipeDataDirection.Ingredient_Recipe && recipesInStateCount <= state.RecipeDataRowsCount))
            {
                LogError(row.RowIndex, "TXT_IMPORT_RECIPE_VALIDATION_FAILED");
                return new RecipeConversionResult(row, null, null, RowItemStatus.Skipped, "TXT_IMPORT_RECIPE_VALIDATION_FAILED", RecipeImportResultStatus.Successful);
            }
            // The counter caps later rows and is also read by ImportOverrideAsync when it hands
            // this row to AddRecipeData.
            state.RecipeDataRowsCount++;
            // The raw row itself is the model and the type is null, so ImportOverrideAsync routes
            // it by its RawData runtime type.
            return new RecipeConversionResult(row, row, null, RowItemStatus.Empty, string.Empty, RecipeImportResultStatus.Successful);
        }

        /// <summary>
        /// Import the data.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="data">The data.</param>
        /// <param name="state">The state.</param>
        /// <param name="cancellationToken">Token used to cancel the operations.</param>
        /// <returns></returns>
        protected override async Task<ImportResult> ImportOverrideAsync(ImportParams args, IAsyncEnumerable<ConversionResult> data, object state, CancellationToken cancellationToken = default)
        {

            // Unlike the cast in InitializeImportAsync, a wrong argument type here raises an
            // invalid-argument exception with a message.
            if (!(args is RecipeImportParams recipeImportArgs))
            {
                throw Exceptions.ArgumentInvalid(nameof(args), "Argument type should be RecipeImportParams");
            }

            // Returns FileNotFound with the error flag set when the path names neither a file nor
            // a folder, or names a folder with no .txt or .csv file.
            if (!CheckIfAnyFileExistForImport(recipeImportArgs.FilePath))
            {
                LogError(-1, "TXT_IMPORT_RECIPE_NO_FILE_FOUND");
                return new ImportResult(this.ImportSummary, (int)RecipeImportResultStatus.FileNotFound, false, true, false, string.Empty, "TXT_IMPORT_RECIPE_NO_FILE_FOUND");
            }

            // Holds the target family or group from InitializeImportAsync, plus whatever per-file
            // data the last converted row left behind.
            var existingData = (RecipeImportInitializeData)state;
            // One entry per accepted group row, in the order read; currentRecipeImportData always
            // points at the most recent one.
            IList<RecipeImportData> recipeImportDataCollection = new List<RecipeImportData>();
            RecipeImportData currentRecipeImportData = null;
            await foreach (var item in data.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Results that are not RecipeConversionResult do not come from this class's
                // Convert; a Failed one ends the import as InvalidFile with its own message and
                // parameters, and any other one is ignored.
                if (!(item is RecipeConversionResult conversionResult))
                {
                    if (item.Status == RowItemStatus.Failed)
                    {
                        return new ImportResult(this.ImportSummary, (int)RecipeImportResultStatus.InvalidFile, false,
                            this.HasErrors, this.HasWarnings, null, item.Message, item.MessageParams);
                    }

                    continue;
                }

                // Any Failed row ends the import with that row's status and message. Skipped and
                // Ignored rows fall through and are handled below as untyped results.
                if (conversionResult.Status == RowItemStatus.Failed)
                {
                    return new ImportResult(this.ImportSummary, (int)conversionResult.RecipeImportResultStatus, false, true, false, "", conversionResult.Message);
                }
                // Typed results carry models: a group starts a new RecipeImportData, while
                // ingredients and recipes are attached to the most recent group.
                switch (conversionResult.Type)
                {
                    case ObjectType.RecipeGroup:
                        args.ProgressReporter.ReportProgress("TXT_IMPORT_READING_FILE");
                        currentRecipeImportData = new RecipeImportData((RecipeGroup)conversionResult.Model);
                        recipeImportDataCollection.Add(currentRecipeImportData);
                        break;
                    case ObjectType.Ingredient:
                        if (currentRecipeImportData == null)
                            throw Exceptions.InvalidOperation("Before importing ingredient row ,Importing of recipe group should be done");
                        currentRecipeImportData.RecipeGroup.Ingredients.Add((Ingredient)conversionResult.Model);
                        break;
                    case ObjectType.Recipe:
                        if (currentRecipeImportData == null)
                            throw Exceptions.InvalidOperation("Before importing Recipe row ,Importing of recipe group should be done");

                        currentRecipeImportData.AddRecipe((Recipe)conversionResult.Model);
                        break;

                }

                // Typed results are finished here. The rest are direction strings, the end marker,
                // raw data rows, or skipped and ignored rows whose model is null.
                if (conversionResult.Type != null) continue;
                // Any untyped row before the first group row ends the import, which is why a
                // file's direction row must come after its group row.
                if (currentRecipeImportData == null)
                {
                    return new ImportResult(ImportSummary, (int)RecipeImportResultStatus.InvalidData, false, true, false, "", "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND");
                }
                switch (conversionResult.Model)
                {
                    // The end marker is matched before the general string case so that it is never
                    // taken for a direction value.
                    case string model when model == "Ingredient Root":
                        // This row identifier marks the end of an exported file and carries no data.
                        break;
                    case string dataDirection:
                        // The direction comes from the state, where ConvertDirection stored the
                        // parsed value, and not from the text in the model.
                        currentRecipeImportData.DataDirection = existingData.ImportDataDirection;
                        break;
                    case RawData rawData:
                        // A null model, from a skipped or ignored row, matches no case and is
                        // dropped.
                        currentRecipeImportData.AddRecipeData(rawData, existingData.RecipeDataRowsCount);
                        break;
                }

            }

            // A run in which no group row was accepted in any file ends with an error result
            // before any validation.
            if (currentRecipeImportData == null || recipeImportDataCollection.Count == 0)
            {
                return new ImportResult(ImportSummary, (int)RecipeImportResultStatus.InvalidData, false, true, false, "", "TXT_IMPORT_RECIPE_GROUP_DATA_NOT_FOUND");
            }
            // Reading file completed
            args.ProgressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_READING_FILE");

            // The shared context is disposed when this method returns, which happens only after
            // the awaited import has finished.
            using var validationContext = this._validationContextFactory.CreateShared(args.StoreInfo);
            // Repeated groups are removed before dispatch, so each option sees every group name
            // and every group id at most once.
            return await ImportBasedOnOptionAsync(recipeImportArgs.RecipeImportOperationOption, GetUniqueRecipeImportDataByGroupNameAndId(recipeImportDataCollection), existingData.TargetRecipeFamily, existingData.TargetRecipeGroup, args.ProgressReporter).ConfigureAwait(false);
        }

        /// <summary>
        /// Check if any files is found for Import. if the path does not exist then return false
        /// </summary>
        /// <param name="path">File or folder path.</param>
        /// <returns></returns>
        static bool CheckIfAnyFileExistForImport(string path)
        {
            // A null or empty path counts as found and returns true.
            if (!string.IsNullOrEmpty(path))
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    return false;
                }

                // An existing folder is searched only at its top level, and one file ending in
                // .txt or .csv, in any letter case, is enough. An existing path to a single file
                // returns true whatever its extension.
                var attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    var txtFilePaths = Directory.GetFiles(path);
                    return txtFilePaths.Any(x =>
                        String.Equals(Path.GetExtension(x), ".TXT", StringComparison.OrdinalIgnoreCase) ||
                        String.Equals(Path.GetExtension(x), ".CSV", StringComparison.OrdinalIgnoreCase));
                }

                return true;
            }

            return true;

        }

        /// <summary>
        /// Gets the unique recipe import data by group name and id.
        /// </summary>
        /// <param name="recipeImportDataCollection">The recipe import data collection.</param>
        /// <returns></returns>
        static IList<RecipeImportData> GetUniqueRecipeImportDataByGroupNameAndId(ICollection<RecipeImportData> recipeImportDataCollection)
        {
            // Names and ids are tracked in separate sets, so a group is dropped when either of its
            // values was already seen.
            var recipeGroupNameCollection = new HashSet<string>();
            var recipeGroupIdCollection = new HashSet<long>();
            var recipeGroupCollection = new List<RecipeImportData>(recipeImportDataCollection.Count);

            foreach (var recipeImportData in recipeImportDataCollection)
            {
                // The first occurrence wins. Example: groups (A, 1), (B, 1), (A, 2) in that order
                // give only (A, 1), since B repeats id 1 and the third repeats name A. Names
                // compare by case-sensitive ordinal equality.
                if (recipeGroupNameCollection.Contains(recipeImportData.RecipeGroup.Name) || recipeGroupIdCollection.Contains(recipeImportData.RecipeGroup.Id))
                    continue;
                recipeGroupNameCollection.Add(recipeImportData.RecipeGroup.Name);
                recipeGroupIdCollection.Add(recipeImportData.RecipeGroup.Id);
                recipeGroupCollection.Add(recipeImportData);
            }

            return recipeGroupCollection;
        }

        /// <summary>
        /// Imports the based on option asynchronous.
        /// </summary>
        /// <param name="operationOption">The operation option.</param>
        /// <param name="recipeImportDataCollection">The recipe import data collection.</param>
        /// <param name="targetFamily">The target family.</param>
        /// <param name="recipeGroup">The recipe group.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException">operationOption</exception>
        Task<ImportResult> ImportBasedOnOptionAsync(RecipeImportOperationOption operationOption, ICollection<RecipeImportData> recipeImportDataCollection, RecipeFamily targetFamily, RecipeGroup recipeGroup, ProgressReporter progressReporter)
        {
            // The recipe options use only the first group in the collection, which is never empty
            // because ImportOverrideAsync returns earlier when no group was read. The group
            // options get the whole collection. Only one target was loaded, so recipeGroup is null
            // for group options and targetFamily is null for recipe options.
            switch (operationOption)
            {
                case RecipeImportOperationOption.ImportGroupsWithCreate:
                    return this.ImportGroupsWithCreateAsync(recipeImportDataCollection, progressReporter);
                case RecipeImportOperationOption.ImportGroupsWithAdd:
                    return this.ImportGroupsWithAddAsync(recipeImportDataCollection, targetFamily, progressReporter);
                case RecipeImportOperationOption.ImportGroupsWithReplace:
                    return this.ImportGroupsWithReplaceAsync(recipeImportDataCollection, targetFamily, progressReporter);
                case RecipeImportOperationOption.ImportRecipesWithAdd:
                    return ImportRecipesWithAddAsync(recipeImportDataCollection.First(), recipeGroup, progressReporter);
                case RecipeImportOperationOption.ImportRecipesWithReplace:
                    return ImportRecipesWithReplaceAsync(recipeImportDataCollection.First(), recipeGroup, progressReporter);
                default:
                    throw new ArgumentOutOfRangeException(nameof(operationOption));
            }
        }

        /// <summary>
        /// Imports the recipes with replace asynchronous.
        /// </summary>
        /// <param name="recipeImportData">The recipe import data.</param>
        /// <param name="targetGroup">The target group.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        async Task<ImportResult> ImportRecipesWithReplaceAsync(RecipeImportData recipeImportData, RecipeGroup targetGroup, ProgressReporter progressReporter)
        {
            // The same key is reported at 0 here and at ValueHundred after validation, whatever
            // its outcome.
            progressReporter.ReportProgress(0, "TXT_IMPORT_VALIDATING_FILE_DATA");
            var validationResult = await ValidateForImportRecipesWithReplaceAsync(recipeImportData, targetGroup).ConfigureAwait(false);
            var validationStatus = validationResult.ValidationResult;
            // Validating file data completed
            progressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_VALIDATING_FILE_DATA");

            // Any status above Successful stops here, which is stricter than the group options
            // that stop only at FileNotFound or higher. Nothing has been written to the service at
            // this point.
            if (validationStatus > RecipeImportResultStatus.Successful)
                return new ImportResult(ImportSummary, (int)validationStatus, false, true, false, string.Empty, validationStatus.ToString());

            // Keyed by ingredient name; names are unique because ConvertIngredient skips repeated
            // names within a file and each file carries one group.
            var ingredients = validationResult.RecipeImportReplaceInfo.RecipeGroup.Ingredients.ToDictionary(x => x.Name);
            var recipesToReplace = PrepareRecipesToReplace(targetGroup, validationResult.RecipeImportReplaceInfo.RecipesToReplace, ingredients, progressReporter);
            var recipesToAdd = PrepareRecipesToAdd(targetGroup, validationResult.RecipeImportReplaceInfo.RecipesToAdd, ingredients, progressReporter);

            // Existing recipes are updated before new ones are added; each call is skipped when
            // its list is empty.
            if (recipesToReplace.Count > 0)
            {
                await _recipeService.UpdateRangeAsync(recipesToReplace, new AddOperationOptions { ProgressReporter = progressReporter }, default).ConfigureAwait(false);
            }
            if (recipesToAdd.Count > 0)
            {
                await _recipeService.AddRangeAsync(recipesToAdd, new AddOperationOptions(AddOperationOption.Import) { ProgressReporter = progressReporter }, default).ConfigureAwait(false);
            }
            return new ImportResult(ImportSummary, (int)validationStatus, true, false, false, string.Empty, validationStatus.ToString());
        }

        /// <summary>
        /// Imports the recipes with add asynchronous.
        /// </summary>
        /// <param name="recipeImportData">The source.</param>
        /// <param name="targetGroup">The target group.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        async Task<ImportResult> ImportRecipesWithAddAsync(RecipeImportData recipeImportData, RecipeGroup targetGroup, ProgressReporter progressReporter)
        {
            progressReporter.ReportProgress(0, "TXT_IMPORT_VALIDATING_FILE_DATA");
            var validationStatus = await ValidateForImportRecipesWithAddAsync(recipeImportData, targetGroup).ConfigureAwait(false);
            // Validating file data completed
            progressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_VALIDATING_FILE_DATA");
            // Same threshold as the replace path: any status above Successful ends the import
            // before any data is prepared.
            if (validationStatus > RecipeImportResultStatus.Successful)
                return new ImportResult(ImportSummary, (int)validationStatus, false, true, false, string.Empty, validationStatus.ToString());
            
            progressReporter.ReportProgress(0, "PREPARING_DATA");
            // Each imported recipe gets one RecipeData entry per ingredient of the target group,
            // filled from the file's ingredient with the same name.
            var recipesToAdd = PrepareRecipesToAdd(targetGroup, recipeImportData.RecipeGroup.Recipes, recipeImportData.RecipeGroup.Ingredients.ToDictionary(x => x.Name), progressReporter);
            progressReporter.ReportProgress(ValueHundred, "PREPARING_DATA");
            if (recipesToAdd.Count > 0)
            {
                await _recipeService.AddRangeAsync(recipesToAdd, new AddOperationOptions(AddOperationOption.Import) { ProgressReporter = progressReporter }, default).ConfigureAwait(false);
            }
            return new ImportResult(ImportSummary, (int)validationStatus, true, false, false, string.Empty, validationStatus.ToString());
        }

        /// <summary>
        /// Imports the groups with create.
        /// </summary>
        /// <param name="recipeImportDataCollection">The source.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        async Task<ImportResult> ImportGroupsWithCreateAsync(ICollection<RecipeImportData> recipeImportDataCollection, ProgressReporter progressReporter)
        {
            // Stays false unless validation passes; it sets both the imported flag and, inverted,
            // the error flag of the result.
            bool isDataImported = false;
            progressReporter.ReportProgress(0, "TXT_IMPORT_VALIDATING_FILE_DATA");
            var validationStatus = await ValidateForImportGroupsWithCreateAsync(recipeImportDataCollection).ConfigureAwait(false);
            // Validating file data completed
            progressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_VALIDATING_FILE_DATA");
            // Statuses below FileNotFound count as passing, which relies on the enum placing
            // non-fatal values before FileNotFound.
            if (validationStatus < RecipeImportResultStatus.FileNotFound)
            {
                //In this option we create a single group per sheet , or single sheet. For a single the Count will always be 1 , but made it to handle the data in a collection as we will
                //changing the logic according to future enhancements.
                var recipeGroupsToAdd = recipeImportDataCollection.Select(x => x.RecipeGroup).ToList();
                if (recipeGroupsToAdd.Count > 0)
                {
                    // Whole groups, with the ingredients and recipes attached while reading, are
                    // added in one call; this option prepares no RecipeData entries.
                    await _recipeService.AddRangeAsync(recipeGroupsToAdd, new AddOperationOptions(AddOperationOption.Import) { ProgressReporter = progressReporter }).ConfigureAwait(false);
                }

                isDataImported = true;
            }

            return new ImportResult(ImportSummary, (int)validationStatus, isDataImported, !isDataImported, false, string.Empty, validationStatus.ToString());
        }

        /// <summary>
        /// Imports the groups with add asynchronous.
        /// </summary>
        /// <param name="recipeImportDataCollection">The recipe import data collection.</param>
        /// <param name="targetFamily">The target family.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        async Task<ImportResult> ImportGroupsWithAddAsync(ICollection<RecipeImportData> recipeImportDataCollection, RecipeFamily targetFamily, ProgressReporter progressReporter)
        {
            // Target groups are keyed by id for validation and for the lookups below; a family
            // with two groups sharing an id would make ToDictionary throw.
            var groups = targetFamily.RecipeGroups.ToDictionary(x => x.Id);
            progressReporter.ReportProgress(0, "TXT_IMPORT_VALIDATING_FILE_DATA");
            var validationResult = await ValidateForImportGroupsWithAddAndIgnoreNotAvailableGroupAsync(recipeImportDataCollection, groups).ConfigureAwait(false);
            var validationStatus = validationResult.ValidationResult;
            // Validating file data completed
            progressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_VALIDATING_FILE_DATA");
            // Statuses at or above FileNotFound end the import; lower flags, such as those for
            // groups left out, let the matched groups go ahead.
            if (validationStatus >= RecipeImportResultStatus.FileNotFound)
                return new ImportResult(ImportSummary, (int)validationStatus, false, true, false, string.Empty, validationStatus.ToString());

            var recipesToAdd = new List<Recipe>();
            foreach (var recipeGroupInfo in validationResult.RecipeImportDataCollection)
            {
                // The lookup always finds a group, because validation returns only groups whose id
                // is a key of this dictionary.
                var targetGroup = groups[recipeGroupInfo.RecipeGroup.Id];
                // The file's ingredients are matched by name against the target group's
                // ingredients inside PrepareRecipesToAdd.
                var ingredients = recipeGroupInfo.RecipeGroup.Ingredients.ToDictionary(x => x.Name);
                recipesToAdd.AddRange(PrepareRecipesToAdd(targetGroup, recipeGroupInfo.RecipeGroup.Recipes, ingredients, progressReporter));
            }

            if (recipesToAdd.Count > 0)
            {
                await _recipeService.AddRangeAsync(recipesToAdd, new AddOperationOptions(AddOperationOption.Import) { ProgressReporter = progressReporter }, default).ConfigureAwait(false);
            }
            return new ImportResult(ImportSummary, (int)validationStatus, true, false, false, string.Empty, validationStatus.ToString());
        }

        /// <summary>
        /// Imports the groups with replace asynchronous.
        /// </summary>
        /// <param name="recipeImportDataCollection">The recipe import data collection.</param>
        /// <param name="targetFamily">The target family.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        async Task<ImportResult> ImportGroupsWithReplaceAsync(ICollection<RecipeImportData> recipeImportDataCollection, RecipeFamily targetFamily, ProgressReporter progressReporter)
        {
            var groups = targetFamily.RecipeGroups.ToDictionary(x => x.Id);
            progressReporter.ReportProgress(0, "TXT_IMPORT_VALIDATING_FILE_DATA");
            var validationResult = await ValidateForImportGroupsWithReplaceAndGetRecipesForAddAndReplaceAsync(recipeImportDataCollection, groups).ConfigureAwait(false);
            var validationStatus = validationResult.ValidationResult;
            // Validating file data completed
            progressReporter.ReportProgress(ValueHundred, "TXT_IMPORT_VALIDATING_FILE_DATA");
            // Same threshold as the add path: only statuses at or above FileNotFound end the
            // import.
            if (validationStatus >= RecipeImportResultStatus.FileNotFound)
                return new ImportResult(ImportSummary, (int)validationStatus, false, true, false, string.Empty, validationStatus.ToString());

            var finalRecipesToReplace = new List<Recipe>();
            var finalRecipesToAdd = new List<Recipe>();
            var preparedDataCount = 0;
            foreach (var recipeGroupInfo in validationResult.RecipeImportReplaceInfoCollection)
            {
                var targetGroup = groups[recipeGroupInfo.RecipeGroup.Id];
                var ingredients = recipeGroupInfo.RecipeGroup.Ingredients.ToDictionary(x => x.Name);
                finalRecipesToReplace.AddRange(PrepareRecipesToReplace(targetGroup, recipeGroupInfo.RecipesToReplace, ingredients, progressReporter));
                finalRecipesToAdd.AddRange(PrepareRecipesToAdd(targetGroup, recipeGroupInfo.RecipesToAdd, ingredients, progressReporter));
                // This progress counts groups, while the two prepare methods report their own
                // per-recipe progress under the same key.
                progressReporter.ReportProgress(++preparedDataCount, validationResult.RecipeImportReplaceInfoCollection.Count, "PREPARING_DATA");
            }

            // As in the single-group replace, updates of existing recipes go before additions of
            // new ones, and empty lists are not sent.
            if (finalRecipesToReplace.Count > 0)
            {
                await _recipeService.UpdateRangeAsync(finalRecipesToReplace, new AddOperationOptions { ProgressReporter = progressReporter }, default).ConfigureAwait(false);
            }
            if (finalRecipesToAdd.Count > 0)
            {
                await _recipeService.AddRangeAsync(finalRecipesToAdd, new AddOperationOptions(AddOperationOption.Import) { ProgressReporter = progressReporter }, default).ConfigureAwait(false);
            }
            return new ImportResult(ImportSummary, (int)validationStatus, true, false, false, string.Empty, validationStatus.ToString());
        }

        /// <summary>
        /// Prepares the recipes to add.
        /// </summary>
        /// <param name="targetGroup">The target group.</param>
        /// <param name="importRecipes">The import recipes.</param>
        /// <param name="importIngredients">The import ingredients.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        static IList<Recipe> PrepareRecipesToAdd(RecipeGroup targetGroup, ICollection<Recipe> importRecipes, IDictionary<string, Ingredient> importIngredients, ProgressReporter progressReporter)
        {
            // Returns the imported recipe objects themselves, in input order, each one changed in
            // place.
            var recipesToAdd = new List<Recipe>(importRecipes.Count);
            int progressCount = 0;
            foreach (var recipe in importRecipes)
            {
                // One entry per target-group ingredient, not per file ingredient: target
                // ingredients missing from the file get an empty value, and file ingredients
                // missing from the target are ignored. Example: target Flour and Salt, file Flour
                // with 200 for this recipe, gives Flour = 200 and Salt = "".
                foreach (var ingredient in targetGroup.Ingredients)
                {
                    var recipeData = new RecipeData
                    {
                        IngredientId = ingredient.UniqueId,
                        RecipeId = recipe.UniqueId,
                        IngredientName = ingredient.Name,
                        Id = recipe.Id,
                        Value = ""
                    };
                    if (importIngredients.TryGetValue(ingredient.Name, out var ingredientFoundToImport))
                    {
                        // The value is found by this recipe's newly made UniqueId in the matching
                        // ingredient's RecipeData list; no match leaves the empty string.
                        recipeData.Value = ingredientFoundToImport.RecipeData.FirstOrDefault(x => x.RecipeId == recipe.UniqueId)?.Value ?? "";
                    }
                    recipe.RecipeData.Add(recipeData);
                }
                // The recipe now points at the target group; validation may already have set the
                // same id.
                recipe.GroupId = targetGroup.UniqueId;
                recipesToAdd.Add(recipe);
                progressReporter.ReportProgress(++progressCount, importRecipes.Count, "PREPARING_DATA");
            }
            return recipesToAdd;
        }

        /// <summary>
        /// Prepares the recipes to replace.
        /// </summary>
        /// <param name="targetGroup">The target group.</param>
        /// <param name="recipesToReplace">The recipes to replace.</param>
        /// <param name="importIngredients">The import ingredients.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns></returns>
        static IList<Recipe> PrepareRecipesToReplace(RecipeGroup targetGroup, IReadOnlyCollection<Recipe> recipesToReplace, IDictionary<string, Ingredient> importIngredients, ProgressReporter progressReporter)
        {
            IList<Recipe> updatedRecipes = new List<Recipe>(recipesToReplace.Count);
            // Existing recipes of the target group keyed by id; validation puts into
            // recipesToReplace only recipes whose id is a key here, so the indexer finds each one.
            var importRecipesFromGroup = targetGroup.Recipes.ToDictionary(x => x.Id);
            var progressCount = 0;
            foreach (var importRecipe in recipesToReplace)
            {
                var recipeToReplace = importRecipesFromGroup[importRecipe.Id];
                // Name, label and description are copied onto the stored recipe, which keeps its
                // own unique id; the description is always empty from ConvertRecipe.
                recipeToReplace.Name = importRecipe.Name;
                recipeToReplace.Label = importRecipe.Label;
                recipeToReplace.Description = importRecipe.Description;
                foreach (var ingredient in targetGroup.Ingredients)
                {
                    // Unlike PrepareRecipesToAdd, entries are created only for target ingredients
                    // that also appear in the file; other ingredients get no new entry for this
                    // recipe.
                    if (importIngredients.TryGetValue(ingredient.Name, out var ingredientFoundFromTarget))
                    {
                        var recipeData = new RecipeData()
                        {
                            IngredientId = ingredient.UniqueId,
                            IngredientName = ingredient.Name,
                            RecipeId = recipeToReplace.UniqueId,
                            Id = recipeToReplace.Id,
                            Value = ""
                        };
                        var matchingRecipeData = ingredientFoundFromTarget.RecipeData.FirstOrDefault(x=>x.RecipeId == importRecipe.UniqueId); //take the imported value of this ingredient for the recipe, if any
                        if (matchingRecipeData != null)
                        {
                            // A file ingredient with no value for this recipe still yields an
                            // entry, holding an empty string.
                            recipeData.Value = matchingRecipeData.Value;
                        }
                        recipeToReplace.RecipeData.Add(recipeData);
                    }
                }
                updatedRecipes.Add(recipeToReplace);
                // Progress counts replaced recipes out of the total passed in.
                progressReporter.ReportProgress(++progressCount, recipesToReplace.Count, "PREPARING_DATA");
            }
            return updatedRecipes;
        }

        /// <summary>
        /// Validates for importgroupswithcreateasync.
        /// </summary>
        /// <param name="recipeImportDataCollection">The source.</param>
        /// <returns></returns>
        async Task<RecipeImportResultStatus> ValidateForImportGroupsWithCreateAsync(IEnumerable<RecipeImportData> recipeImportDataCollection)
        {
            var importResult = RecipeImportResultStatus.Successful;
            var recipeDataCount = 0;
            foreach (var recipeImportData in recipeImportDataCollection)
            {
                // Statuses combine as flags, and anything at or above FileNotFound ends validation
                // at once.
                importResult |= ValidateCounts(recipeImportData);
                if (importResult >= RecipeImportResultStatus.FileNotFound)
                    return importResult;
                // Resetting here drops non-fatal flags from each group, so the returned status is
                // Successful or a single limit flag.
                importResult = RecipeImportResultStatus.Successful;
                var ingredientCount = recipeImportData.RecipeGroup.Ingredients.Count;
                var recipeCount = recipeImportData.RecipeGroup.Recipes.Count;
                // Summed over all groups so that one capacity check covers the batch; 10
                // ingredients times 5 recipes adds 50.
                recipeDataCount += ingredientCount * recipeCount; //for supporting batch recipe data validation
                // The limits are maximums: a count equal to the limit passes, and one above it
                // fails.
                if (_applicationLimits.IngredientsPerGroup < ingredientCount)
                {
                    LogError(-1, "TXT_IMPORT_RECIPE_INGREDIENT_COUNT_REACHES_MAXLIMIT");
                    return importResult | RecipeImportResultStatus.MaxIngredientCountInAGroupReached;
                }
                if (_applicationLimits.RecipesPerGroup < recipeCount)
                {
                    LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_COUNT_REACHES_MAXLIMIT");
                    return importResult | RecipeImportResultStatus.MaxRecipeCountInAGroupReached;
                }
            }
            // One request covers every group, and it runs only after each group has passed its own
            // limits.
            var canAddRecipeData = await _recipeService.CanAddRecipeDataAsync(recipeDataCount, default).ConfigureAwait(false);
            if (!canAddRecipeData)
            {
                LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_DATA_COUNT_REACHES_MAXLIMIT");
                return importResult | RecipeImportResultStatus.MaxRecipeDataCountReached;
            }
            return importResult;
        }

        /// <summary>
        /// Validates for importgroupswithaddandignorenotavailablegroupasync.
        /// </summary>
        /// <param name="recipeImportDataCollection">The source.</param>
        /// <param name="targetGroups">The target groups.</param>
        /// <returns></returns>
        async Task<(RecipeImportResultStatus ValidationResult, ICollection<RecipeImportData> RecipeImportDataCollection)> ValidateForImportGroupsWithAddAndIgnoreNotAvailableGroupAsync(ICollection<RecipeImportData> recipeImportDataCollection, Dictionary<long, RecipeGroup> targetGroups)
        {
            var importResult = RecipeImportResultStatus.Successful;
            var availableRecipeImportDataCollection = new List<RecipeImportData>(recipeImportDataCollection.Count);
            var recipeDataCount = 0;
            foreach (var recipeImportData in recipeImportDataCollection)
            {
                // Unlike the create path, flags are never reset here, so they accumulate across
                // groups and the combined value is compared with FileNotFound after each group.
                importResult |= ValidateCounts(recipeImportData);
                if (importResult >= RecipeImportResultStatus.FileNotFound)
                    return (ValidationResult: importResult, RecipeImportDataCollection: availableRecipeImportDataCollection);

                // A file group matches a target group only when both the id and the exact,
                // case-sensitive name agree.
                if (targetGroups.TryGetValue(recipeImportData.RecipeGroup.Id, out var recipeGroupFoundFromTargetFamily) && recipeGroupFoundFromTargetFamily.Name.Equals(recipeImportData.RecipeGroup.Name, StringComparison.Ordinal))
                {
                    // Every imported recipe is added as new, so the limit counts the existing
                    // recipes plus all imported ones.
                    if (_applicationLimits.RecipesPerGroup < recipeGroupFoundFromTargetFamily.Recipes.Count + recipeImportData.RecipeGroup.Recipes.Count) //error checking max recipecount in a group reached or not
                    {
                        LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_COUNT_REACHES_MAXLIMIT");
                        return (ValidationResult: importResult | RecipeImportResultStatus.MaxRecipeCountInAGroupReached, RecipeImportDataCollection: availableRecipeImportDataCollection);
                    }
                    // Each new recipe gets one entry per target-group ingredient, matching what
                    // PrepareRecipesToAdd will create.
                    recipeDataCount += recipeGroupFoundFromTargetFamily.Ingredients.Count * recipeImportData.RecipeGroup.Recipes.Count; //for supporting batch recipe data validation

                    availableRecipeImportDataCollection.Add(recipeImportData);
                    continue;
                }
                // An unmatched group is left out of the returned collection and its flag is added
                // to the status; the caller's FileNotFound comparison decides whether the import
                // goes on.
                LogError(-1, "TXT_IMPORT_RECIPE_GROUP_NOT_EXIST_PROJECT"); //recipe group does not exist in the target family
                importResult |= RecipeImportResultStatus.GroupNotExistsInProject;
            }

            var canAddRecipeData = await _recipeService.CanAddRecipeDataAsync(recipeDataCount, default).ConfigureAwait(false);
            if (!canAddRecipeData)
            {
                LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_DATA_COUNT_REACHES_MAXLIMIT");
                return (ValidationResult: importResult | RecipeImportResultStatus.MaxRecipeDataCountReached, RecipeImportDataCollection: availableRecipeImportDataCollection);
            }
            return (ValidationResult: importResult, RecipeImportDataCollection: availableRecipeImportDataCollection);
        }

        /// <summary>
        /// Represents the validation result for saving Recipes with Replace Option.
        /// </summary>
        sealed class RecipeImportReplaceInfo
        {
            /// <summary>
            /// Stays null when ValidateForImportRecipesWithReplaceAsync rejects the group, and is
            /// set only after every check there passes.
            /// </summary>
            public RecipeGroup RecipeGroup { get; set; }
            /// <summary>
            /// Imported recipes whose id already exists in the target group.
            /// </summary>
            public List<Recipe> RecipesToReplace { get; } = new List<Recipe>();
            /// <summary>
            /// Imported recipes whose id is new to the target group.
            /// </summary>
            public List<Recipe> RecipesToAdd { get; } = new List<Recipe>();
        }

        /// <summary>
        /// Validates the importgroupswithreplaceandgetrecipesforaddandreplaceasync.
        /// </summary>
        /// <param name="recipeImportDataCollection">The recipe import data collection.</param>
        /// <param name="targetGroups">The target groups.</param>
        /// <returns></returns>
        async Task<(RecipeImportResultStatus ValidationResult, ICollection<RecipeImportReplaceInfo> RecipeImportReplaceInfoCollection)> ValidateForImportGroupsWithReplaceAndGetRecipesForAddAndReplaceAsync(ICollection<RecipeImportData> recipeImportDataCollection, IDictionary<long, RecipeGroup> targetGroups)
        {
            var importResult = RecipeImportResultStatus.Successful;
            var recipeImportReplaceInfoCollection = new List<RecipeImportReplaceInfo>(recipeImportDataCollection.Count);

            var recipeDataCount = 0;
            foreach (var recipeImportData in recipeImportDataCollection)
            {
                // Flags accumulate across groups as in the add validation, and the combined value
                // is checked against FileNotFound after each one.
                importResult |= ValidateCounts(recipeImportData);
                if (importResult >= RecipeImportResultStatus.FileNotFound)
                    return (ValidationResult: importResult, RecipeImportReplaceInfoCollection: recipeImportReplaceInfoCollection);


                if (targetGroups.TryGetValue(recipeImportData.RecipeGroup.Id, out var recipeGroupFoundFromTargetFamily) && recipeGroupFoundFromTargetFamily.Name.Equals(recipeImportData.RecipeGroup.Name, StringComparison.Ordinal))
                {
                    #region Derive Recipes to Add and Replace

                    var recipesToAdd = new List<Recipe>(recipeImportData.RecipeGroup.Recipes.Count);
                    var recipesToReplace = new List<Recipe>(recipeImportData.RecipeGroup.Recipes.Count);
                    var targetRecipeCount = 0;
                    var sourceIdNameCollection = new Dictionary<long, string>(recipeImportData.RecipeGroup.Recipes.Count);
                    var existingNameIdCollection = recipeGroupFoundFromTargetFamily.Recipes.ToDictionary(x => x.Id, x => x.Name);
                    // Each imported recipe is pointed at the target group and sorted: an id
                    // already in the target means replace, any other id means add. Matched ids are
                    // removed from the existing map, so afterwards it holds only target recipes
                    // that are not being replaced.
                    foreach (var recipe in recipeImportData.RecipeGroup.Recipes)
                    {
                        recipe.GroupId = recipeGroupFoundFromTargetFamily.UniqueId;
                        if (existingNameIdCollection.TryGetValue(recipe.Id, out var targetName))
                        {
                            sourceIdNameCollection.Add(recipe.Id, targetName); //keep the name stored in the target group for this id
                            recipesToReplace.Add(recipe);
                            existingNameIdCollection.Remove(recipe.Id);
                        }
                        else
                        {
                            recipesToAdd.Add(recipe);
                            targetRecipeCount++;
                        }

                    }

                    // recipes whose imported name is used by another existing recipe keep their stored name
                    foreach (var importRecipe in recipesToReplace.Where(x=>existingNameIdCollection.ContainsValue(x.Name)))
                    {
                        // Example: the target holds 1 = "A" and 2 = "B", and the file has id 1
                        // named "B". Id 1 is replaced, the map still holds 2 = "B", so imported
                        // recipe 1 gets back its stored name "A".
                        importRecipe.Name = sourceIdNameCollection[importRecipe.Id];
                    }

                    // Only new recipes raise the group's recipe count; replaced ones keep their
                    // existing places.
                    if (_applicationLimits.RecipesPerGroup < recipeGroupFoundFromTargetFamily.Recipes.Count + targetRecipeCount) //error checking max recipecount in a group reached or not
                    {
                        LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_COUNT_REACHES_MAXLIMIT");
                        return (ValidationResult: importResult | RecipeImportResultStatus.MaxRecipeCountInAGroupReached, RecipeImportReplaceInfoCollection: recipeImportReplaceInfoCollection);
                    }
                    // Replaced recipes add no entries to this capacity request; only new recipes
                    // times target ingredients do.
                    recipeDataCount += recipeGroupFoundFromTargetFamily.Ingredients.Count * targetRecipeCount; //for supporting batch recipe data validation
                    var recipeImportReplaceInfo = new RecipeImportReplaceInfo { RecipeGroup = recipeImportData.RecipeGroup };
                    recipeImportReplaceInfo.RecipesToAdd.AddRange(recipesToAdd);
                    recipeImportReplaceInfo.RecipesToReplace.AddRange(recipesToReplace);
                    recipeImportReplaceInfoCollection.Add(recipeImportReplaceInfo);
                    #endregion Derive Recipes to Add and Replace 
                    continue;
                }

                //source group does not exist in the target
                LogError(-1, "TXT_IMPORT_RECIPE_GROUP_NOT_EXIST_PROJECT"); //recipe group does not exist in the target family
                // As in the add validation, an unmatched group is left out and only its flag is
                // kept.
                importResult |= RecipeImportResultStatus.GroupNotExistsInProject;
            }

            //batch count check before proceeding 
            var canAddRecipeData = await _recipeService.CanAddRecipeDataAsync(recipeDataCount, default).ConfigureAwait(false);
            if (!canAddRecipeData)
            {
                LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_DATA_COUNT_REACHES_MAXLIMIT");
                return (ValidationResult: importResult | RecipeImportResultStatus.MaxRecipeDataCountReached, RecipeImportReplaceInfoCollection: recipeImportReplaceInfoCollection);
            }

            return (ValidationResult: importResult, RecipeImportReplaceInfoCollection: recipeImportReplaceInfoCollection);
        }

        /// <summary>
        /// Validates for importrecipeswithadd asynchronous.
        /// </summary>
        /// <param name="recipeImportData">The source.</param>
        /// <param name="targetGroup">The target group.</param>
        /// <returns></returns>
        async Task<RecipeImportResultStatus> ValidateForImportRecipesWithAddAsync(RecipeImportData recipeImportData, RecipeGroup targetGroup)
        {
            var importResult = RecipeImportResultStatus.Successful;
            importResult |= ValidateCounts(recipeImportData);
            // A fatal count result ends validation before the target group is compared.
            if (importResult >= RecipeImportResultStatus.FileNotFound)
                return importResult;


            //target group selected by user(any group)
            if (targetGroup.Id != recipeImportData.RecipeGroup.Id || !targetGroup.Name.Equals(recipeImportData.RecipeGroup.Name, StringComparison.Ordinal)) //targetGroup is not found based on Id or name ,Group name readonly
            {
                // The group chosen as target must match the file's group by id and exact name;
                // otherwise nothing is imported.
                LogError(-1, "TXT_IMPORT_RECIPE_GROUP_NOT_EXIST_PROJECT");
                return importResult | RecipeImportResultStatus.GroupNotExistsInProject;
            }

            // Every imported recipe is added as new, so existing plus imported recipes must stay
            // within the limit.
            if (_applicationLimits.RecipesPerGroup < targetGroup.Recipes.Count + recipeImportData.RecipeGroup.Recipes.Count) //error checking max recipecount in a group reached or not
            {
                LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_COUNT_REACHES_MAXLIMIT");
                return importResult | RecipeImportResultStatus.MaxRecipeCountInAGroupReached;
            }


            // Example: a target group with 8 ingredients and 4 imported recipes asks whether 32
            // more entries fit.
            var canAddRecipeData = await _recipeService.CanAddRecipeDataAsync(targetGroup.Ingredients.Count * recipeImportData.RecipeGroup.Recipes.Count, default).ConfigureAwait(false); //target group ingredient count times imported recipe count
            if (!canAddRecipeData)
            {
                LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_DATA_COUNT_REACHES_MAXLIMIT");
                return importResult | RecipeImportResultStatus.MaxRecipeDataCountReached;
            }

            return importResult;
        }

        /// <summary>
        /// Logs one message per empty flag set by the data's own count check; it stops nothing
        /// itself, and callers compare the result with FileNotFound.
        /// </summary>
        RecipeImportResultStatus ValidateCounts(RecipeImportData importData)
        {
            var validationResult = importData.ValidateCounts();
            if (validationResult.HasFlag(RecipeImportResultStatus.EmptyRecipe))
            {
                LogError(-1, "TXT_IMPORT_RECIPES_NOT_FOUND");
            }

            if (validationResult.HasFlag(RecipeImportResultStatus.EmptyIngredient))
            {
                LogError(-1, "TXT_IMPORT_INGREDIENT_NOT_FOUND");
            }
            return validationResult;
        }

        /// <summary>
        /// Validates for importrecipeswithreplace asynchronous.
        /// </summary>
        /// <param name="recipeImportData">The source.</param>
        /// <param name="targetGroup">The target group.</param>
        /// <returns></returns>
        async Task<(RecipeImportResultStatus ValidationResult, RecipeImportReplaceInfo RecipeImportReplaceInfo)> ValidateForImportRecipesWithReplaceAsync(RecipeImportData recipeImportData, RecipeGroup targetGroup)
        {
            // Returned with no group and empty lists whenever a check fails, so the caller must
            // read the status before using it.
            var recipeImportReplaceInfo = new RecipeImportReplaceInfo();

            var importResult = ValidateCounts(recipeImportData);
            if (importResult >= RecipeImportResultStatus.FileNotFound)
                return (ValidationResult: importResult, RecipeImportReplaceInfo: recipeImportReplaceInfo);

            // Same matching rule as the group replace path: id and ordinal name must both equal
            // the target group's.
            if (targetGroup.Id == recipeImportData.RecipeGroup.Id &&
                targetGroup.Name.Equals(recipeImportData.RecipeGroup.Name, StringComparison.Ordinal))
            {
                #region Derive Recipes to Add and Replace

                var recipesToAdd = new List<Recipe>(recipeImportData.RecipeGroup.Recipes.Count);
                var recipesToReplace = new List<Recipe>(recipeImportData.RecipeGroup.Recipes.Count);
                var targetRecipeCount = 0;
                var sourceIdNameCollection = new Dictionary<long, string>(recipeImportData.RecipeGroup.Recipes.Count);
                var existingNameIdCollection = targetGroup.Recipes.ToDictionary(x => x.Id, x => x.Name);
                // Same split as the group replace path: known ids are replaced, other ids are
                // added, and matched ids leave the existing map.
                foreach (var recipe in recipeImportData.RecipeGroup.Recipes)
                {
                    recipe.GroupId = targetGroup.UniqueId;
                    if (existingNameIdCollection.TryGetValue(recipe.Id, out var recipeNameInDataBase))
                    {
                        sourceIdNameCollection.Add(recipe.Id, recipeNameInDataBase);
                        recipesToReplace.Add(recipe);
                        existingNameIdCollection.Remove(recipe.Id);
                    }
                    else
                    {
                        recipesToAdd.Add(recipe);
                        targetRecipeCount++;
                    }
                }

                // recipes whose imported name is used by another existing recipe keep their stored name
                foreach (var importRecipe in recipesToReplace.Where(x=>existingNameIdCollection.ContainsValue(x.Name)))
                {
                    importRecipe.Name = sourceIdNameCollection[importRecipe.Id]; //need to pass original Name
                }

                // Only recipes being added raise the group's recipe count.
                if (_applicationLimits.RecipesPerGroup < targetGroup.Recipes.Count + targetRecipeCount) //error checking max recipecount in a group reached or not
                {
                    LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_COUNT_REACHES_MAXLIMIT");
                    return (ValidationResult: importResult | RecipeImportResultStatus.MaxRecipeCountInAGroupReached, RecipeImportReplaceInfo: recipeImportReplaceInfo);
                }

                // Only new recipes need new entries: 8 target ingredients and 3 new recipes ask
                // whether 24 more entries fit.
                var canAddRecipeData = await _recipeService.CanAddRecipeDataAsync(targetGroup.Ingredients.Count * targetRecipeCount, default).ConfigureAwait(false);
                if (!canAddRecipeData)
                {
                    LogError(-1, "TXT_IMPORT_RECIPE_RECIPE_DATA_COUNT_REACHES_MAXLIMIT");
                    return (ValidationResult: importResult | RecipeImportResultStatus.MaxRecipeDataCountReached, RecipeImportReplaceInfo: recipeImportReplaceInfo);
                }
                // Filled only here, after both limits pass, so a non-null group means every check
                // succeeded.
                recipeImportReplaceInfo.RecipeGroup = recipeImportData.RecipeGroup;
                recipeImportReplaceInfo.RecipesToAdd.AddRange(recipesToAdd);
                recipeImportReplaceInfo.RecipesToReplace.AddRange(recipesToReplace);
                #endregion Derive Recipes to Add and Replace 
            }
            else
            {
                LogError(-1, "TXT_IMPORT_RECIPE_GROUP_NOT_EXIST_PROJECT");
                // The info is returned empty along with the flag, and the caller stops because the
                // status is above Successful.
                importResult |= RecipeImportResultStatus.GroupNotExistsInProject;
            }
            return (ValidationResult: importResult, RecipeImportReplaceInfo: recipeImportReplaceInfo);
        }

        private sealed class RecipeConversionResult : ConversionResult
        {
            /// <summary>
            /// Status, message and import status are stored so that ImportOverrideAsync can tell
            /// Failed rows, which end the import, from Skipped, Ignored or Empty rows, which do
            /// not.
            /// </summary>
            public RecipeConversionResult(RawData rawData, object model, ObjectType? type, RowItemStatus rowItemStatus, string message, RecipeImportResultStatus recipeImportResultStatus) : base(rawData, model, type)
            {
                this.Status = rowItemStatus;
                this.Message = message;
                this.RecipeImportResultStatus = recipeImportResultStatus;
            }

            /// <summary>
            /// The result code used when this row's Failed status ends the import; accepted and
            /// skipped rows carry Successful.
            /// </summary>
            public RecipeImportResultStatus RecipeImportResultStatus { get; }
        }

        /// <summary>
        /// Represents the data in the recipe group node.
        /// These will be needed to compare against data in the collected in the recipe data rows.
        /// </summary>
        sealed class RecipeImportInitializeData
        {
            /// <summary>
            /// Data rows accepted in the current file; ConvertRecipeData compares it with the
            /// ingredient or recipe count to cap further rows.
            /// </summary>
            public int RecipeDataRowsCount;

            /// <summary>
            /// Distinct ingredient names recorded in the current file; its count is the cap for
            /// Recipe_Ingredient data rows.
            /// </summary>
            readonly public HashSet<string> ImportedIngredientNames = new HashSet<string>();

            /// <summary>
            /// Recipe names recorded in the current file, used to skip a recipe whose name repeats.
            /// </summary>
            readonly public HashSet<string> ImportedRecipeNames = new HashSet<string>();

            /// <summary>
            /// Recipe ids recorded in the current file; its count is the cap for Ingredient_Recipe
            /// data rows.
            /// </summary>
            readonly public HashSet<int> ImportedRecipeIds = new HashSet<int>();

            /// <summary>
            /// Gets or sets the target recipe family.
            /// </summary>
            /// <value>
            /// The target recipe family.
            /// </value>
            public RecipeFamily TargetRecipeFamily { get; set; }
            /// <summary>
            /// Gets or sets the target recipe group.
            /// </summary>
            /// <value>
            /// The target recipe group.
            /// </value>
            public RecipeGroup TargetRecipeGroup { get; set; }

            /// <summary>
            /// Gets or sets the import data direction.
            /// </summary>
            /// <value>
            /// The import data direction.
            /// </value>
            public RecipeDataDirection? ImportDataDirection { get; set; }

            /// <summary>
            /// Gets or sets the current recipe group.
            /// </summary>
            /// <value>
            /// The current recipe group.
            /// </value>
            public Guid? CurrentRecipeGroupUniqueId { get; set; }

            /// <summary>
            /// Gets the current file path.
            /// </summary>
            /// <value>
            /// The current file path.
            /// </value>
            public string CurrentFilePath { get; set; }

            /// <summary>
            /// Reset file specific data.
            /// </summary>
            public void ResetFileSpecificData()
            {
                // Clears everything tied to one file; the target family, target group and current
                // path are kept, and Convert sets the new path right after.
                CurrentRecipeGroupUniqueId = null;
                ImportDataDirection = null;
                ImportedIngredientNames.Clear();
                ImportedRecipeNames.Clear();
                ImportedRecipeIds.Clear();
                RecipeDataRowsCount = 0;
            }
        }

    }
}
