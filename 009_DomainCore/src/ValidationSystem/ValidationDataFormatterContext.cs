/*
 * Builds a process-wide formatting context that turns validation rows into readable object and
 * property names. Initialization reads every validation row, converts PropertyFullName to a Guid
 * for question-text and grid-question rows, groups those ids under the mapped metadata type, loads
 * metadata once per type, and stores the result in a static field. Current is valid only between a
 * completed InitializeCurrentContextAsync and disposal of its returned handle; since the field is
 * static, a second initialization replaces the first for every caller. The formatting methods then
 * resolve names from that metadata and from screen names fetched through the screen design
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Microsoft.EntityFrameworkCore;

namespace Domain.Core.ValidationSystem
{
    internal class ValidationDataFormatterContext
    {
        /// <summary>
        /// Localization key used for text-editor function names that split into six parts; three of
        /// those parts fill its arguments.
        /// </summary>
        private static readonly string TextEditorErrorKey = "TEXT_EDITOR_ERROR_INFO";

        /// <summary>
        /// Outer key is the mapped type (Question or Grid), inner key is the object id; filled once
        /// during initialization.
        /// </summary>
        private readonly Dictionary<ObjectType, IDictionary<Guid, ObjectMetadata>> _objectMetadata;
        private readonly IScreenDesignService                                      _screenDesignService;

        /// <summary>
        /// One-entry cache, so consecutive rows on the same screen trigger only one screen lookup.
        /// </summary>
        private Guid   _lastScreenId;
        private string _lastScreenName;

        private const int Six = 6;

        /// <summary>
        /// Maps the type stored on a validation row to the type whose metadata holds its name; the
        /// keys also filter the initialization query and decide which types GetObjectName can
        /// resolve.
        /// </summary>
        private static readonly Dictionary<ObjectType, ObjectType> ActualVsRequiredTypeMap = new()
        {
            { ObjectType.QuestionText,   ObjectType.Question },
            { ObjectType.GridQuestion,   ObjectType.Grid }
        };

        /// <summary>
        /// Throws before initialization and after the handle from InitializeCurrentContextAsync is
        /// disposed.
        /// </summary>
        public static ValidationDataFormatterContext Current => _current ?? throw Exceptions.InvalidOperation("Context not initialized.");

        private static ValidationDataFormatterContext _current;
        /// <summary>
        /// Resolved on first use by a text-editor message and then kept for all later calls.
        /// </summary>
        private static ILocalizationProvider           _localizationProvider;
        private const  string                          AllScripts = "All Scripts";

        private ValidationDataFormatterContext(Dictionary<ObjectType, IDictionary<Guid, ObjectMetadata>> objectMetadata, IScreenDesignService screenDesignService)
        {
            _objectMetadata           = objectMetadata;
            _screenDesignService = screenDesignService;
        }

        /// <summary>
        /// Arguments are checked here, outside the async method, so a null argument throws at the
        /// call instead of inside the returned task.
        /// </summary>
        public static Task<IDisposable> InitializeCurrentContextAsync(StoreInfo storeInfo, IDomainServiceProvider serviceProvider, ValidationDbContext dbContext)
        {
            if (storeInfo == null)
            {
                throw new ArgumentNullException(nameof(storeInfo));
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            if (dbContext == null)
            {
                throw new ArgumentNullException(nameof(dbContext));
            }

            return InitializeCurrentContextCoreAsync(storeInfo, serviceProvider, dbContext);
        }

        private static async Task<IDisposable> InitializeCurrentContextCoreAsync(StoreInfo storeInfo, IDomainServiceProvider serviceProvider, ValidationDbContext dbContext)
        {
            // A HashSet per type removes duplicates, so an object validated many times is
            // requested once.
            var objectIdsForMetadata = new MultiValueDictionary<ObjectType, Guid>(() => new HashSet<Guid>());

            // Keeps only rows whose type is a map key and whose converted property name is
            // non-null.
            await dbContext.Validations.AsQueryable()
                           .Select(v => new
                                        {
                                            v.ObjectType,
                                            IdFromProperty = EF.Functions.ToGuid(v.PropertyFullName)
                                        })
                           .Where(v => v.ObjectType != null &&
                                       ActualVsRequiredTypeMap.Keys.Contains(v.ObjectType.Value) &&
                                       v.IdFromProperty != null)
                           .ForEachAsync(v =>
                                         {
                                             if (v.ObjectType is null || v.IdFromProperty is null)
                                             {
                                                 return;
                                             }

                                             // Ids are stored under the mapped type, e.g. a
                                             // QuestionText row's id lands under Question.
                                             objectIdsForMetadata.Add(ToRequiredObjectType(v.ObjectType.Value), v.IdFromProperty.Value);
                                         })
                           .ConfigureAwait(false);

            var sourceInfoProviderFactory = serviceProvider.GetService<ISourceInfoProviderFactory>();
            var screenDesignService       = serviceProvider.GetService<IScreenDesignService>();

            // One metadata request per type that had at least one id.
            var objectMetadata = await ReadMetadataAsync(objectIdsForMetadata, storeInfo, sourceInfoProviderFactory).ConfigureAwait(false);

            // Overwrites any existing context.
            _current = new(objectMetadata, screenDesignService);

            // The handle holds no state; disposing it clears whatever context is current at that
            // moment.
            return new Disposable();
        }

        private static ObjectType ToRequiredObjectType(ObjectType objectType)
        {
            return ActualVsRequiredTypeMap[objectType];
        }

        private sealed class Disposable : IDisposable
        {
            /// <summary>
            /// Passes false, so finalization leaves _current as it is; only an explicit Dispose
            /// clears it.
            /// </summary>
            ~Disposable()
            {
                DisposeStatic(disposing: false);
            }

            public void Dispose()
            {
                DisposeStatic(disposing: true);
                GC.SuppressFinalize(this);
            }

            private static void DisposeStatic(bool disposing)
            {
                if (disposing)
                {
                    _current = null;
                }
            }
        }

        private static async Task<Dictionary<ObjectType, IDictionary<Guid, ObjectMetadata>>> ReadMetadataAsync(
            MultiValueDictionary<ObjectType, Guid> objectTypeAndIds, StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory)
        {
            var allMetadata = new Dictionary<ObjectType, IDictionary<Guid, ObjectMetadata>>();

            foreach (var entry in objectTypeAndIds)
            {
                var sourceInfoProvider = sourceInfoProviderFactory.GetSourceInfoProvider(entry.Key, storeInfo);
                var ids                = entry.Value ?? entry.Value.ToList();
                var metadata           = await sourceInfoProvider.GetSourceMetadataAsync(ids).ConfigureAwait(false);

                allMetadata[entry.Key] = metadata;
            }

            return allMetadata;
        }

        /// <summary>
        /// Screen element types get the screen name added when a screen id is given; a GridQuestion
        /// with an id takes its name from metadata and falls back to objectName when none is found.
        /// </summary>
        public string FormatObjectName(ObjectType objectType, string objectName, Guid? screenId, Guid? objectIdFromProperty)
        {
            if (objectType.IsScreenElementType())
            {
                return screenId is null ? objectName : FormatScreenObjectName(screenId.Value, objectName, objectType);
            }

            if (objectType == ObjectType.GridQuestion && objectIdFromProperty is not null)
            {
                return GetObjectName(objectType, objectIdFromProperty.Value)
                    ?? objectName;
            }

            return objectName;
        }

        /// <summary>
        /// For GridQuestion the given objectName wins when non-empty; for other types the given
        /// objectName is replaced by the metadata lookup, which yields null for types outside the
        /// map and so falls back to propertyName.
        /// </summary>
        public string FormatPropertyName(ObjectType objectType, string objectName, Guid objectIdFromProperty, string propertyName)
        {
            if (objectType == ObjectType.GridQuestion)
            {
                return string.IsNullOrEmpty(objectName) ? propertyName : objectName;
            }

            objectName = GetObjectName(objectType, objectIdFromProperty);

            return string.IsNullOrEmpty(objectName) ? propertyName : objectName;
        }

        /// <summary>
        /// Returns null when the type is not mapped, no metadata was loaded for its mapped type, or
        /// the id is absent.
        /// </summary>
        private string GetObjectName(ObjectType objectType, Guid objectId)
        {
            if (!ActualVsRequiredTypeMap.TryGetValue(objectType, out var requiredType))
            {
                return null;
            }

            if (!_objectMetadata.TryGetValue(requiredType, out var metadata))
            {
                return null;
            }

            if (!metadata.TryGetValue(objectId, out var objectMetadata))
            {
                return null;
            }

            return TrimName(objectMetadata.ObjectFullName);
        }

        /// <summary>
        /// Global script ids get the fixed "All Scripts" label without asking the screen service;
        /// an unknown screen leaves the name null, and then objectName is returned unchanged.
        /// </summary>
        private string FormatScreenObjectName(Guid screenId, string objectName, ObjectType objectType)
        {
            if (_lastScreenId != screenId)
            {
                _lastScreenId = screenId;
                _lastScreenName = ScriptBlockHelper.IsGlobalScript(screenId)
                                      ? AllScripts
                                      : _screenDesignService.GetNavigationObject(screenId)?.Name;
            }

            // Read on every call, so a change of script mode takes effect immediately.
            ScriptMode scriptMode = ScriptModeConfiguration.IsTextScriptMode ? ScriptMode.Text : ScriptMode.Block;

            return _lastScreenName is not null
                       ? FormatScreenObjectName(_lastScreenName, objectName, objectType, scriptMode)
                       : objectName;
        }

        private static string FormatScreenObjectName(string screenName, string objectName, ObjectType objectType,
            ScriptMode scriptMode)
        {
            switch (objectType)
            {
                // Applies only in text script mode; in block mode a TextEditorFunction falls
                // through to the default join.
                case ObjectType.TextEditorFunction when scriptMode is ScriptMode.Text:
                {
                    if (string.IsNullOrEmpty(objectName))
                    {
                        return screenName;
                    }

                    // Splits on both separators and drops empty pieces. Example: "a;b:c;d:e;f"
                    // gives six parts, and b, d and f are passed to the localized message.
                    string[] exceptionInfo = objectName.Split(new[] { ';', ':' },
                        StringSplitOptions.RemoveEmptyEntries);

                    // Any other part count shows the raw name after the screen name.
                    if (exceptionInfo.Length != Six)
                    {
                        return $"{screenName} - {objectName}";
                    }

                    _localizationProvider ??= DomainServiceProvider.Instance.GetService<ILocalizationProvider>();
                    string errorInfo = _localizationProvider.GetLocalizedString(TextEditorErrorKey,
                        exceptionInfo[1],
                        exceptionInfo[3],
                        exceptionInfo[5]);

                    // A null localized string leaves only the screen name.
                    return errorInfo is null ? screenName : $"{screenName} - {errorInfo}";
                }

                // Only the screen name is shown; the object name is ignored.
                case ObjectType.InitConditionalGroup:
                {
                    return screenName;
                }

                default:
                {
                    return string.IsNullOrEmpty(objectName) ? screenName : PropertySystem.PropertyExtensions.JoinPropertyNames(screenName, objectName);
                }
            }
        }

        /// <summary>
        /// Keeps the text after the last dot, e.g. "Survey.Block.Q1" gives "Q1"; with no dot, or
        /// only a leading dot as in ".Q1", the full name is kept.
        /// </summary>
        private static string TrimName(string fullName)
        {
            int dotPosition = fullName.LastIndexOf('.');

            return dotPosition > 0
                       ? fullName.Substring(dotPosition + 1)
                       : fullName;
        }
    }
}
