using Bellero.Shared;
using Domain.Core.Common;
using Bellero.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Service for performing various validations on model items. The validations include bellero validations, basic validations, detailed validations. 
    /// The validations dependend on validators defined by <see cref="IValidatorFactory"/>. The outcomes are the validations results are written to the validations repositories
    /// defined by <see cref="IValidationRepositoryFactory"/>
    /// </summary>
    /// 
    /// <remarks>
    /// All validation performed bythis service are mostly data driven. The data for performing the validation is obtained from the validation context <see cref="IValidationContext"/>.
    /// </remarks>
    internal class ValidationService : IValidationService
    {
        private readonly IValidatorFactory _validatorFactory;
        private readonly IValidationRepositoryFactory _repositoryFactory;
        private readonly IValidationContext _validationContext;
        private readonly IValidationDataChangeTracker _validationDataChangeTracker;

        /// <summary>
        /// Initializes the <see cref="ValidationService"/> with factories that create the validation repositories, validators, including the validation context.
        /// </summary>
        /// 
        /// <param name="validatorFactory">
        /// A factory to create all kinds of validators.  <see cref="ValidatorFactory"/>.
        /// </param>
        /// 
        /// <param name="repositoryFactory">
        /// A factory to create validation repositories.  <see cref="IValidationRepositoryFactory"/>.
        /// </param>
        /// 
        /// <param name="validationContext">
        /// The current validation context.  <see cref="IValidationContext"/>.
        /// </param>
        /// 
        public ValidationService(
            IValidatorFactory validatorFactory, IValidationRepositoryFactory repositoryFactory, IValidationContext validationContext,
            IValidationDataChangeTracker validationDataChangeTracker)
        {
            _validatorFactory = validatorFactory ?? throw Exceptions.ArgumentNull(nameof(validatorFactory));
            _repositoryFactory = repositoryFactory ?? throw Exceptions.ArgumentNull(nameof(repositoryFactory));
            _validationContext = validationContext ?? throw Exceptions.ArgumentNull(nameof(validationContext));
            _validationDataChangeTracker = validationDataChangeTracker ?? throw Exceptions.ArgumentNull(nameof(validationDataChangeTracker));
        }

        #region Non-Inline Validation

        /// <summary>
        /// Perform none-inline validation such as bellero validation.
        /// </summary>
        /// 
        /// <param name="cancellationToken">
        /// The cancellation token of the task.
        /// </param>
        /// 
        public async Task PerformNonInlineValidationAsync(CancellationToken cancellationToken = default)
        {
            // The repository is created before the validator check, so it is built even when there
            // are no bellero validators and the method returns early.
            var repository = _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo);

            var validators = _validatorFactory.CreateBelleRoValidators(_validationContext);
            // With no bellero validators nothing is written and no event is published, so
            // previous non-inline results stay in the repository untouched.
            if (validators.Count == 0)
                return;

            // DeleteNonInlineValidations asks the repository to drop the earlier non-inline
            // results before writing this run's results, so each bellero run replaces the one
            // before it.
            var results = new ValidationResults
            {
                DeleteNonInlineValidations = true
            };
            // All validators write into this one shared results object, so whatever ForEachAsync
            // does in parallel must be tolerated by the collections inside ValidationResults.
            await validators.ForEachAsync(
                serviceValidator => PerformBelleRoValidationAsync(serviceValidator, results, cancellationToken), cancellationToken: cancellationToken).ConfigureAwait(false);

            // Cancellation is checked once more after every validator has finished, so a cancelled
            // run never writes partial results to the repository.
            cancellationToken.ThrowIfCancellationRequested();

            await repository.UpdateChangesAsync(results).ConfigureAwait(false);
          
            // Notify that validation errors have been changed
            PublishEvent(_validationContext.StoreInfo, isInlineValidation: false);
        }

        /// <summary>
        /// The order matters: common errors fill ValidatedProperties and ErrorKeysToRemove first,
        /// then object-specific update checks and count checks add to the same results.
        /// </summary>
        private async Task PerformBelleRoValidationAsync(IBelleRoValidator belleRoValidator, ValidationResults validationResults, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await PerformBelleRoCommonValidationsAsync(belleRoValidator, validationResults, cancellationToken).ConfigureAwait(false);

            await PerformBelleRoObjectSpecificValidationsAsync(belleRoValidator, validationResults, cancellationToken).ConfigureAwait(false);

            await PerformBelleRoCountValidationsAsync(belleRoValidator, validationResults, cancellationToken).ConfigureAwait(false);
        }

        private static async Task PerformBelleRoCommonValidationsAsync(
           IBelleRoValidator belleRoValidator, ValidationResults validationResults, CancellationToken cancellationToken)
        {
            // A null or empty list from the validator means there is nothing to record for the
            // common step.
            var errorResults = await belleRoValidator.ValidateAsync(cancellationToken).ConfigureAwait(false);
            if (errorResults == null || errorResults.Count == 0)
                return;

            foreach (var error in errorResults)
            {

                // There is no point in sending these errors to the GUI since they are not inline
                error.IsInlineValidation = false;

                // Mark that this property is already validated
                if (error != null)
                {
                    // A property is marked as validated only when the error names both the object
                    // and the property; an error that names the object alone is still recorded
                    // below.
                    if (error.ObjectUniqueId.HasValue && error.PropertyFullName != null)
                    {
                        validationResults.ValidatedProperties.Add(error.ObjectUniqueId.Value, error.PropertyFullName);
                    }
                }

                // Make sure to clear all previous errors for this key
                validationResults.ErrorKeysToRemove.Add(error);

                // NoError entries only clear old errors; they are never stored as errors.
                if (error.ErrorLevel != ErrorLevel.NoError)
                {
                    validationResults.Errors.Add(error);
                }
            }
        }

        private async Task PerformBelleRoObjectSpecificValidationsAsync(
            IBelleRoValidator belleRoValidator, ValidationResults validationResults, CancellationToken cancellationToken)
        {
            var belleRoObjectInfo = await belleRoValidator.GetObjectInfoToValidateAsync(cancellationToken).ConfigureAwait(false);
            
            if (belleRoObjectInfo == null || belleRoObjectInfo.Count == 0)
                return;

             // Only the Update changes of each screen are validated here; a missing list counts as
             // empty, and screens with no updates are skipped so no empty group is started.
             await belleRoObjectInfo
                .Select(changes => (changes.ScreenUniqueId, changes.GetChanges(ChangeType.Update) ?? System.Array.Empty<ChangeInfo>()))
                .Where(changes => changes.Item2.Count > 0)
                .ForEachAsync(changes => PerformValidationByChangeTypeAsync(changes.Item2, ChangeType.Update, changes.Item1, validationResults),
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        private async Task PerformBelleRoCountValidationsAsync(
            IBelleRoValidator belleRoValidator, ValidationResults validationResults, CancellationToken cancellationToken)
        {
            var countValidationInfos = await belleRoValidator.GetInfoForCountValidationAsync(cancellationToken).ConfigureAwait(false);
            if (countValidationInfos != null && countValidationInfos.Count > 0)
            {
                // Bellero count checks pass the default screen id, so the count validators are
                // created without a screen.
                await ValidateCountAsync(countValidationInfos, validationResults, default).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Inline validation is the default; only the bellero path passes false, so the change
        /// tracker can tell the two kinds of results apart.
        /// </summary>
        private void PublishEvent(Domain.Core.Common.StoreInfo storeInfo, bool isInlineValidation = true)
        {
            _validationDataChangeTracker.PublishAndTrackChanges(isInlineValidation, storeInfo);
        }

        #endregion Non-Inline Validation

        #region Inline Validation

        /// <summary>
        /// Perform inline validations on the changes indicated by <see cref="ChangeInfoCollection"/> parameter.
        /// </summary>
        /// 
        /// <param name="changes">
        /// The collection of changes, such as added, deleted or updated objects.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        public async Task ValidateAsync(ChangeInfoCollection changes)
        {
            // Name changes are stored on the results before any validation runs, so the repository
            // gets the renames even when no name errors are found.
            var results = new ValidationResults
                {
                    NameChanges = changes.GetChanges(ChangeType.Name)
                };

            var addedChanges = changes.GetChanges(ChangeType.Add);
            if (addedChanges?.Count > 0)
            {
                // Added objects are validated before renamed ones; ValidatedObjectIds then keeps
                // the Update pass from validating the same object's properties a second time.
                await PerformValidationByChangeTypeAsync(addedChanges, ChangeType.Add, changes.ScreenUniqueId, results).ConfigureAwait(false);
            }

            if (results.NameChanges?.Count > 0)
            {
                // In the rename pass only the name is checked, and only the Name property is
                // marked as validated; the full property check is left to the Add and Update
                // passes.
                await PerformValidationByChangeTypeAsync(results.NameChanges, ChangeType.Name, changes.ScreenUniqueId, results).ConfigureAwait(false);
            }

            var propertyChanges = changes.GetChanges(ChangeType.Update);
            if (propertyChanges?.Count > 0)
            {
                // Perform validation on actual properties. This is a different kind of validation performed than in the bellero context.
                await PerformValidationByChangeTypeAsync(propertyChanges, ChangeType.Update, changes.ScreenUniqueId, results).ConfigureAwait(false);
            }

            var deleteChanges = changes.GetChanges(ChangeType.Delete);
            if (deleteChanges?.Count > 0)
            {
                // Record the Deletes. This will be used later to delete errors associated with these deleted objectIds
                results.DeletedObjectIds.AddRange(deleteChanges.Select(e => e.ObjectId));
            }

            // Only adds and deletes change object counts, so renames and updates are left out of
            // the count check. Concatenate skips null lists; for example, 2 adds and a null delete
            // list give 2 changes.
            await ValidateCountAsync(Concatenate(addedChanges, deleteChanges), results, changes.ScreenUniqueId).ConfigureAwait(false);

            // Cross-data checks also take updates, since a changed property can affect data that
            // other objects refer to.
            await ValidateCrossDataAsync(Concatenate(addedChanges, deleteChanges, propertyChanges), results, changes.ScreenUniqueId).ConfigureAwait(false);

            var repository = _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo);
            // All inline results are written in one call, and listeners are told only after the
            // write has finished.
            await repository.UpdateChangesAsync(results).ConfigureAwait(false);
            PublishEvent(_validationContext.StoreInfo);
        }

        /// <summary>
        /// Calling this method causes the script blocks with section keys to get reordered.
        /// </summary>
        /// 
        /// <param name="options">
        /// Specifies the order of script block sections.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        public Task ReorderScriptBlockSectionsAsync(ScriptSectionReorderOptions options)
        {
            if (options == null)
            {
                throw Exceptions.ArgumentNull(nameof(options));
            }
            return ReorderScriptBlockSectionsCoreAsync(options);
        }

        private async Task ReorderScriptBlockSectionsCoreAsync(ScriptSectionReorderOptions options)
        {
            await _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo)
                .ReorderScriptBlockSectionsAsync(options)
                .ConfigureAwait(false);

            PublishEvent(_validationContext.StoreInfo);
        }

        /// <summary>
        /// When the mode is Text script, the additional task TEXT_SCRIPT_SAVE is run for the files changed. This method does what is needed to handle the progress of
        /// these tasks and its result in the case of error and cancel.
        /// </summary>
        /// 
        /// <param name="textScriptValidationInfo">
        /// Information about the text script which will be validate and removeal of existing errors .  <see cref="TextScriptValidationInfo"/>.
        /// </param>
        /// 
        /// <param name="cancellationToken">
        /// The cancellation token of the task.
        /// </param>
        /// 
        public async Task RemoveAndAddTextScriptErrorsAsync(TextScriptValidationInfo textScriptValidationInfo, CancellationToken cancellationToken = default)
        {
            // The argument is checked before the repository is created, so a null argument throws
            // ArgumentNullException and nothing is written.
            RemoveAndAddTextScriptErrorsAsyncCheck(textScriptValidationInfo);

            await _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo).RemoveAndAddTextScriptErrorsAsync(textScriptValidationInfo).ConfigureAwait(false);

            PublishEvent(_validationContext.StoreInfo);
        }

        private static void RemoveAndAddTextScriptErrorsAsyncCheck(TextScriptValidationInfo textScriptValidationInfo)
        {
            if (textScriptValidationInfo == null)
                throw new ArgumentNullException(nameof(textScriptValidationInfo));
        }

        /// <summary>
        /// Gets the errors for text script blocks from the validation store.
        /// </summary>
        /// 
        /// <param name="scriptIndices">
        /// The script indices to get errors from. If null, all errors are returned.
        /// </param>
        /// 
        /// <param name="screenId">
        /// The screen id of the text script.
        /// </param>
        /// 
        /// <param name="cancellationToken">
        /// The cancellation token of the task.
        /// </param>
        /// 
        /// <returns>
        /// Errors contained in the validation store based on the parameters.
        /// </returns>
        public Task<ICollection<ValidationModel>> GetTextScriptValidationErrorsAsync(ICollection<int> scriptIndices, Guid screenId, CancellationToken cancellationToken = default)
        {
            // The cancellation token is accepted but not passed on to the repository.
            return _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo).GetTextScriptValidationErrorsAsync(scriptIndices, screenId);
        }

        /// <summary>
        /// Removes the errors contained in the validation store based on the parameters of <paramref name="options">options</paramref>.
        /// </summary>
        /// 
        /// <param name="options">
        /// Specifies criteria to use when removing errors from the validation store.
        /// </param>
        /// 
        /// <param name="cancellationToken">
        /// The cancellation token of the task.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        public Task RemoveErrorsAsync(RemoveErrorOptions options, CancellationToken cancellationToken = default)
        {
            return _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo).RemoveErrorsAsync(options);
        }

        /// <summary>
        /// Validate definitions referenced in row definitions.
        /// </summary>
        /// 
        /// <param name="changes">
        /// Specifies which definition to validate.
        /// </param>
        /// 
        /// <param name="validationResults">
        /// Specifies which results will be saved.
        /// </param>
        /// 
        /// <param name="screenUniqueId">
        /// The screen unique id of the screen for which the validation will be performed.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        private async Task ValidateCrossDataAsync(
            IEnumerable<ChangeInfo> changes, ValidationResults validationResults, Guid? screenUniqueId)
        {
            // One cross-data validator is created for each (ObjectType, SubType) pair; pairs for
            // which the factory returns null are skipped.
            foreach (var group in changes.GroupBy(c => (c.ObjectType, c.SubType)))
            {
                var objectSpecificValidator = _validatorFactory.CreateCrossDataValidator(group.Key.Item1, group.Key.Item2, screenUniqueId, _validationContext);
                if (objectSpecificValidator != null)
                {
                    var results = await objectSpecificValidator.ValidateAsync(group).ConfigureAwait(false);

                    foreach (var result in results)
                    {
                        // As in the other passes, a NoError result clears the stored error for its
                        // key, and any other level is added as an error.
                        if (result.ErrorLevel == ErrorLevel.NoError)
                        {
                            validationResults.ErrorKeysToRemove.Add(result);
                        }
                        else
                        {
                            validationResults.Errors.Add(result.ToValidationModel());
                        }
                    }
                }
            }
        }

        private static IEnumerable<ChangeInfo> Concatenate(params IEnumerable<ChangeInfo>[] changeInfo)
        {
            // Null arguments are treated as empty, so callers can pass GetChanges results without
            // checking them first.
            return changeInfo.Where(item => item != null).SelectMany(item => item);
        }

        /// <summary>
        /// Validate the counts of various objects. Delegates this to the <see cref="IObjectCountValidator"/>.
        /// </summary>
        /// 
        /// <param name="changes">
        /// Information about the changes to the objects that were added or deleted.
        /// </param>
        /// 
        /// <param name="validationResults">
        /// The validation results.
        /// </param>
        /// 
        /// <param name="screenUniqueId">
        /// The id of the screen for which the validation is being performed.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        /// 
        private Task ValidateCountAsync(
             IEnumerable<ChangeInfo> changes, ValidationResults validationResults, Guid? screenUniqueId)
        {
            var countValidationInfos = changes.GroupBy(c => (c.ObjectType, c.SubType))
                .Select(g =>
                {
                    // Only the first parent id of each change counts. A change with no parents
                    // gives Guid.Empty, which is removed next; for example, parents [A], [], [A]
                    // give [A, A]. Duplicates are kept.
                    var parentIds = g.Select(change => change.ParentIds.FirstOrDefault()).ToList();
                    parentIds.RemoveAll(p => p == Guid.Empty);
                    return new CountValidationInfo(g.Key.ObjectType, g.Key.SubType, parentIds, screenUniqueId);
                });
            return ValidateCountAsync(countValidationInfos, validationResults, screenUniqueId);
        }

        private async Task ValidateCountAsync(
            IEnumerable<CountValidationInfo> countValidationInfos, ValidationResults validationResults, Guid? screenUniqueId)
        {
            foreach (var countValidationInfo in countValidationInfos)
            {
                var validator = _validatorFactory.CreateTypeSpecificCountValidator(
                   countValidationInfo.ObjectType, countValidationInfo.SubType, _validationContext, screenUniqueId);

                if (validator != null)
                {
                    // Every returned entry first clears its key; only entries with a real error
                    // level are added back, so a count that is now within bounds removes its old
                    // error.
                    var countValidationErrors = await validator.ValidateCountAsync(countValidationInfo.ParentIds).ConfigureAwait(false);

                    foreach (var error in countValidationErrors)
                    {
                        validationResults.ErrorKeysToRemove.Add(error);
                        if (error.ErrorLevel != ErrorLevel.NoError)
                        {
                            validationResults.Errors.Add(error.ToValidationModel());
                        }
                    }
                }
            }
        }

        private Task PerformValidationByChangeTypeAsync(
            IEnumerable<ChangeInfo> changes, ChangeType changeType, Guid? changedScreenId, ValidationResults results)
        {
            // The ForEachAsync here gets no cancellation token.
            return changes.GroupBy(c => (c.ObjectType, c.SubType)).ForEachAsync(
                change => PerformValidationByObjectTypeAsync(change.Key.ObjectType, change.Key.SubType, changedScreenId, change, changeType, results));
        }

        /// <summary>
        /// Performs both the common and object type specific property validation.
        /// In addition it performs the name validation.
        /// </summary>
        /// 
        /// <param name="type">
        /// The type of object being validated.
        /// </param>
        /// 
        /// <param name="subType">
        /// The sub-type of the object being validated.
        /// </param>
        /// 
        /// <param name="screenId">
        /// The id of the screen for which the validation is being performed.
        /// </param>
        /// 
        /// <param name="changes">
        /// The changes being validated.
        /// </param>
        /// 
        /// <param name="changeType">
        /// The type of the changeset being validated.
        /// </param>
        /// 
        /// <param name="results">
        /// The results of the validation.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        private async Task PerformValidationByObjectTypeAsync(
            ObjectType type, string subType, Guid? screenId, IEnumerable<ChangeInfo> changes, ChangeType changeType, ValidationResults results)
        {
            // In text script mode, script blocks are left out of object validation; their errors
            // come from the text script path instead.
            if (type == ObjectType.Block && ScriptModeConfiguration.IsTextScriptMode)
                return;

            Validators validators = null;

            // The filter is applied lazily, so an object marked as validated earlier in this same
            // loop is skipped as well; duplicate change entries are validated once.
            foreach (var change in changes.Where(c => !results.ValidatedObjectIds.Contains(c.ObjectId)))
            {
                var properties = await _validationContext.Cache.GetPropertiesAsync(type, change.ObjectId, screenId).ConfigureAwait(false);

                // Need the number of properties to validate.
                if (properties != null && properties.Any() && !properties.GetPropertyValueOrDefault("@IgnoreValidation", false))
                {
                    if (!properties.GetPropertyValueOrDefault("@IgnoreNameValidation", false))
                        ValidateName(change, changeType, properties, results);

                    // A rename checks only the name. The object is not added to
                    // ValidatedObjectIds, so a later Update for it still has its properties
                    // checked.
                    if (changeType != ChangeType.Name)
                    {
                        results.ValidatedObjectIds.Add(change.ObjectId);

                        // Validators are created lazily, once per type group, and only if at least
                        // one object in the group needs property validation.
                        validators ??= CreateValidators(type, subType);

                        await ValidatePropertiesAsync(screenId, change, properties, validators, results).ConfigureAwait(false);
                    }
                }
            }
        }

        private Validators CreateValidators(ObjectType type, string subType)
        {
            var genericValidator = _validatorFactory.CreateGenericPropertyValidator(type, subType, _validationContext);
            var specificValidator = _validatorFactory.CreateTypeSpecificPropertyValidator(type, subType, _validationContext);
            
            return new Validators(genericValidator, specificValidator);
        }

        /// <summary>
        /// Validates the name. It picks up the Name property of the object being validated by getting the value from the property collection.
        /// </summary>
        /// 
        /// <param name="change">
        /// The changes being validated.
        /// </param>
        /// 
        /// <param name="changeType">
        /// The type of the changeset being validated.
        /// </param>
        /// 
        /// <param name="properties">
        /// The properties of the objects which are being validated.
        /// </param>
        /// 
        /// <param name="results">
        /// The results of the validation.
        /// </param>
        private static void ValidateName(ChangeInfo change,
            ChangeType changeType,
            PropertyInfoCollection properties,
            ValidationResults results)
        {
            // An object with no Name property gets no name check.
            if (!properties.TryGetPropertyValue("Name", out string name)) return;

            results.Errors.AddRange(NameValidationHelper.ValidateName(change.ObjectType, name)
                .Select(error => ToValidationModel(error, change, true)));

            if (changeType == ChangeType.Name)
            {
                // Only a rename marks Name as validated; for an add the name errors are added
                // without marking the property.
                results.ValidatedProperties.Add(change.ObjectId, "Name");
            }
        }

        /// <summary>
        /// Validates the properties of an object. Uses both the common and object type specific validation using the passed <paramref name="validators">validators</paramref>.
        /// </summary>
        /// 
        /// <param name="screenId">
        /// The id of the screen for which the validation is being performed.
        /// </param>
        /// 
        /// <param name="change">
        /// The changes being validated.
        /// </param>
        /// 
        /// <param name="properties">
        /// The properties of the objects which are being validated.
        /// </param>
        /// 
        /// <param name="validators">
        /// The validators to validate the given properties.
        /// </param>
        /// 
        /// <param name="results">
        /// The results of the validation.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        private async Task ValidatePropertiesAsync(
            Guid? screenId,
            ChangeInfo change,
            PropertyInfoCollection properties,
            Validators validators,
            ValidationResults results)
        {
            var propertyNames = await _validationContext.Cache.GetAvailablePropertyNamesAsync(
                change.ObjectType, change.SubType, change.ObjectId, screenId).ConfigureAwait(false);

            // An empty list of available names becomes null, which the validators take as their
            // own unfiltered case, not as "validate nothing".
            var propertiesToValidate = propertyNames.Count > 0 ? ToSet(propertyNames) : null;
          
            var genericErrors = await validators.GenericValidator.ValidateAsync(propertiesToValidate, properties).ConfigureAwait(false);
            // A type may have no specific validator; the generic validator is used without a null
            // check.
            var specificErrors = validators.SpecificValidator == null
                ? null
                : await validators.SpecificValidator.ValidateAsync(propertiesToValidate, properties).ConfigureAwait(false);

            if (genericErrors != null)
            {
                foreach (var error in genericErrors)
                {
                    // A generic error clears its earlier key only when it asks for
                    // DeleteBeforeAdd; specific errors are always just added.
                    if (error.DeleteBeforeAdd)
                    {
                        results.ErrorKeysToRemove.Add(error);
                    }
                    results.Errors.Add(ToValidationModel(error, change, true, properties));
                }
            }

            if (specificErrors != null)
            {
                results.Errors.AddRange(specificErrors
                    .Select(error => ToValidationModel(error, change, true, properties)));
            }
        }

        private static ISet<string> ToSet(IEnumerable<string> collection)
        {
            // An existing ISet is reused as it is, keeping its own comparer; any other collection
            // is copied into a case-sensitive set.
            return collection as ISet<string> ?? collection.ToHashedSet(StringComparer.Ordinal);
        }

        private static ValidationModel ToValidationModel(ErrorInfo error, ChangeInfo change, bool isInline, PropertyInfoCollection properties = null)
        {
            // An error that points at a different object than the change keeps its own identity
            // through the error's own conversion, and it gets no script index.
            if (error.ObjectUniqueId.HasValue && change.ObjectId != error.ObjectUniqueId.GetValueOrDefault())
                return error.ToValidationModel();

            int? scriptIndex = null;
            // A script index is added only for script blocks whose properties hold an int
            // SectionIndex.
            if (properties != null &&
                properties.ObjectMetadata.ObjectType == ObjectType.Block &&
                properties.TryGetPropertyValue("SectionIndex", out int index))
            {
                scriptIndex = index;
            }

            return new ValidationModel(change.ObjectId, change.ObjectFullName)
            {
                ErrorLevel = error.ErrorLevel,
                ErrorMessageKey = error.ErrorMessageKey,
                Metadata = error.Metadata,
                PropertyFullName = error.PropertyFullName,
                ParentIds = change.ParentIds,
                ObjectType = change.ObjectType,
                Subtype = change.SubType,
                IsInlineValidation = isInline,
                UniqueId = Guid.NewGuid(),
                ScriptIndex = scriptIndex
            };
        }

        #endregion

        #region Save/Load Validations

        /// <summary>
        /// Performs validation on the configuration of content until the results of the validations is not empty
        /// (i.e. no errors.). After this point it stops and returns the results.
        /// </summary>
        /// 
        /// <param name="options">
        /// Specfies the options to include in the validation such as screen ids, changes, cancel tokens.
        /// </param>
        /// 
        /// <param name="cancellationToken">
        /// The cancellation token of the task.
        /// </param>
        /// 
        /// <returns>
        /// A task that represents the asynchronous operation.
        /// </returns>
        public Task ValidateAsync(ValidationOptions options, CancellationToken cancellationToken = default)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            return ValidateCoreAsync(options, cancellationToken);
        }

        private async Task ValidateCoreAsync(ValidationOptions options, CancellationToken cancellationToken)
        {
            var results = new ValidationResults();

            // Explicit changes are used when there are any; a null or empty list makes the whole
            // configuration be validated through ChangeCollectionBuilder.
            var changeCollection = options.ChangesToValidate?.Count > 0 ? options.ChangesToValidate : await
                                                 ChangeCollectionBuilder
                                                     .CreateChangeCollectionForValidationAsync(_validationContext)
                                                     .ConfigureAwait(false);

            foreach (var changes in changeCollection)
            {
               // Change sets are run one after another into the same results, so
               // ValidatedObjectIds also removes duplicates across screens.
               await ValidateAllByChangeSetAsync(changes, results).ConfigureAwait(false);
            }

            await CleanupAndWriteErrorsAsync(results).ConfigureAwait(false);

            // Text scripts are validated after the cleanup and write, so that their errors are not
            // removed by CleanupAsync.
            await ValidateTextScriptsAsync(cancellationToken).ConfigureAwait(false);

            PublishEvent(_validationContext.StoreInfo);
        }

        private async Task ValidateAllByChangeSetAsync(ChangeInfoCollection changes, ValidationResults validationResults)
        {
            // A full validation treats every object as added; the builder records every object as an
            // update, and no rename or delete sets are built here.
            var allChanges = changes.GetChanges(ChangeType.Update) ?? Array.Empty<ChangeInfo>();

            await PerformValidationByChangeTypeAsync(
                allChanges, ChangeType.Add, changes.ScreenUniqueId, validationResults).ConfigureAwait(false);

            await ValidateCountAsync(allChanges, validationResults, changes.ScreenUniqueId).ConfigureAwait(false);

            await ValidateCrossDataAsync(allChanges, validationResults, changes.ScreenUniqueId).ConfigureAwait(false);
        }

        private async Task CleanupAndWriteErrorsAsync(ValidationResults validationResults)
        {
            // Only the errors are carried over. Removal keys and validated-property marks are
            // dropped, since CleanupAsync is run just before the write.
            validationResults = new ValidationResults(validationResults.Errors);

            var repository = _repositoryFactory.CreateValidationRepository(_validationContext.StoreInfo);
           
            await repository.CleanupAsync().ConfigureAwait(false);
            
            await repository.UpdateChangesAsync(validationResults).ConfigureAwait(false);
        }

        private async Task ValidateTextScriptsAsync(CancellationToken cancellationToken)
        {
            if (!ScriptModeConfiguration.IsTextScriptMode)
                return;

            await _validationContext.ServiceFactory
                .GetService<ITextScriptValidator>()
                .ValidateAllScriptsAsync(_validationContext.StoreInfo, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Holds the generic and the specific property validator for one type group; the specific
        /// one may be null.
        /// </summary>
        private sealed class Validators
        {
            public Validators(IValidator genericValidator, IValidator specificValidator)
            {
                GenericValidator = genericValidator;
                SpecificValidator = specificValidator;
            }

            public IValidator GenericValidator { get; }

            public IValidator SpecificValidator { get; }
        }

        #endregion
    }
}
