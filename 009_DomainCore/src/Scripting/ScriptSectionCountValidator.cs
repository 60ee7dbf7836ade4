/*
 * Enforces two count limits for a screen: how many script sections (actions) it holds and, for
 * each changed section, how many operations it has. Both limits come from application settings
 * read once in the constructor. ValidateAsync always adds a Normal-level entry for the screen and
 * for each distinct changed section found in the cache. It adds a WarningAsError entry with the
 * limit as its parameter only when a count is greater than that limit. Counts and section
 * properties come from the validation context's cache, scoped to the screen id given at
 * construction.
 */
using Domain.Core.Common;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// ScriptSectionCountValidator is the common validator for count validation of action and operation
    /// </summary>
    internal class ScriptSectionCountValidator: ICrossDataValidator
    {
        private readonly IValidationContext _validationContext;
        /// <summary>
        /// Highest allowed number of script sections on the screen; a count equal to it still
        /// passes.
        /// </summary>
        private readonly int _actionPerScreen;
        /// <summary>
        /// Highest allowed OperationCount for one section.
        /// </summary>
        private readonly int _operationPerSection;
        private readonly Guid _screenUniqueId;
        private static readonly string ActionPerScreen = "ActionPerScreen";
        private static readonly string OperationPerSection = "OperationPerSection";
        public const string ActionLimitErrorKey = "ERROR_SCREEN_EXCEED_LIMIT_ACTIONS";
        public const string OperationLimitErrorKey = "ERROR_SCREEN_EXCEED_LIMIT_OPERATIONS";

        /// <summary>
        /// Constructor for ScriptSectionCountValidator.
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <param name="screenUniqueId">screenUniqueId</param>
        public ScriptSectionCountValidator(IValidationContext validationContext, Guid? screenUniqueId)
        {
            _validationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            // The screen id scopes every cache lookup, so a null id is rejected here rather than
            // at validation time.
            _screenUniqueId = screenUniqueId ?? throw new ArgumentNullException(nameof(screenUniqueId));

            // A missing setting reads as null, which Convert.ToInt32 turns into 0, so every
            // non-zero count would then exceed the limit. A non-numeric value throws
            // FormatException during construction.
            _actionPerScreen = Convert.ToInt32(ConfigurationManager.AppSettings[ScriptSectionCountValidator.ActionPerScreen], CultureInfo.InvariantCulture);
            _operationPerSection = Convert.ToInt32(ConfigurationManager.AppSettings[ScriptSectionCountValidator.OperationPerSection], CultureInfo.InvariantCulture); 
        }

        /// <summary>
        /// Validates the action count of the screen and the operation count of each changed section.
        /// </summary>
        /// <param name="changes">changes</param>
        /// <returns>ErrorInfo</returns>
        public async Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes)
        {
            var errorsInfo = new List<ErrorInfo>();

            // This is the number of ScriptSection objects cached under this screen.
            var actionCount = await _validationContext.Cache.GetAllCountAsync(ObjectType.ScriptSection, _screenUniqueId).ConfigureAwait(false);
            // This Normal entry is added whatever the count, so the result always carries an entry
            // for the screen under the action limit key.
            errorsInfo.Add(new ErrorInfo 
            { 
                ErrorLevel = ErrorLevel.Normal, 
                ErrorMessageKey = ScriptSectionCountValidator.ActionLimitErrorKey,
                ObjectType = ObjectType.ScriptSection,
                ObjectUniqueId = _screenUniqueId,
                ParentIds = new [] { _screenUniqueId } 
            });

            // The comparison is strict: with a limit of 10, a count of 10 passes and a count of 11
            // adds the error.
            if (actionCount > _actionPerScreen)
            {
                errorsInfo.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.WarningAsError,
                    ObjectType = ObjectType.ScriptSection,
                    ErrorMessageKey = ScriptSectionCountValidator.ActionLimitErrorKey,
                    ObjectUniqueId = _screenUniqueId,
                    ParentIds = new [] { _screenUniqueId },
                    Metadata = new Dictionary<string, object>
                    {
                        { "Parameters", new object[] { _actionPerScreen } }
                    }
                });
            }

            // The set holds section ids, not indices. Several changes on one section produce only
            // one pair of entries for it.
            var sectionIndices = new HashSet<Guid>();
            IEnumerable<Guid> changeObjectIds = changes.Select(x => x.ObjectId);
            foreach (var changeObjectId in changeObjectIds)
            {
                if (!sectionIndices.Add(changeObjectId))
                {
                    continue;
                }

                // Properties are looked up per section within this screen, one awaited cache call
                // per distinct id.
                var sectionProperties = await _validationContext.Cache.GetPropertiesAsync(ObjectType.ScriptSection, changeObjectId, _screenUniqueId).ConfigureAwait(false);
                if (sectionProperties == null)
                {
                    // An id with no cached properties is skipped and gets no entry at all, not
                    // even the Normal one.
                    continue;
                }

                errorsInfo.Add(new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Normal,
                    ErrorMessageKey = ScriptSectionCountValidator.OperationLimitErrorKey,
                    ObjectType = ObjectType.ScriptSection,
                    ObjectUniqueId = changeObjectId,
                    ParentIds = new [] { _screenUniqueId }
                });

                // A section lacking an OperationCount value is never reported as over the limit.
                // For example, with a limit of 20, a count of 21 adds the error.
                if (sectionProperties.TryGetPropertyValue<int>("OperationCount", out int operationCount) &&
                    operationCount > _operationPerSection)
                {
                    errorsInfo.Add(new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.WarningAsError,
                        ObjectType = ObjectType.ScriptSection,
                        ErrorMessageKey = ScriptSectionCountValidator.OperationLimitErrorKey,
                        ObjectUniqueId = changeObjectId,
                        ScriptIndex = sectionProperties.GetPropertyValueOrDefault<int>("SectionIndex", 0),
                        ParentIds = new [] { _screenUniqueId },
                        Metadata = new Dictionary<string, object>
                        {
                            { "Parameters", new object[] { _operationPerSection } }
                        }
                    });
                }
            }

            // The list holds the screen's entries first, then each section's entries in the order
            // of that section's first change.
            return errorsInfo;
        }
    }
}
