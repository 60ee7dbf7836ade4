/*
 * Builds the change collections that validation runs over when a whole project is checked, listing
 * every cached object as an update. For a project store, it yields one collection for all
 * non-screen object types, then one per screen and per content item, then one for global scripts
 * unless text script mode is on. Each collection is filled from the validation context's cache by
 * object type, optionally narrowed to one screen id. Each entry copies the object's type, subtype,
 * id, full name and parent ids. The non-screen type list is computed once, when the class is first
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ScreenDesign;
using Domain.Core.Scripting;
using Bellero.Shared.Extensions;
#nullable enable
namespace Domain.Core.ValidationSystem
{
    internal static class ChangeCollectionBuilder
    {
        // List of object types to be removed from project specific type list
        private static readonly HashSet<ObjectType> NonProjectTypes = new HashSet<ObjectType>
        {
            ObjectType.BoolAlarm,
            ObjectType.LevelAlarm,
            ObjectType.DriverAndEquipment,
            ObjectType.DeviceAddress,
            ObjectType.VariableTypeFolder,
            ObjectType.SymbolLink,
            ObjectType.ApplicationLimits,
            ObjectType.CustomProperty,
            ObjectType.CompoundObjectFolder,
            ObjectType.CompoundObjectSettings,
            ObjectType.ApplicationSettings
        };

        // List of object types for project specific validation
        // Excludes object types for which UOFs are not accessible in the current projecte context, and screen level types
        private static readonly IList<ObjectType> ProjectSpecificAllNonScreenObjectTypes =
            Enum.GetValues(typeof(ObjectType))
                .OfType<ObjectType>()
                // The members after ApplicationSettings are the other names the code gives these
                // types; they name no objects of their own.
                .Where(t => t <= ObjectType.ApplicationSettings && IsValidProjectObjectType(t) && IsNotScreenOrScreenElementType(t))
                .ToList();

        private static bool IsValidProjectObjectType(ObjectType objectType)
        {
            // A type counts as project-valid unless it appears in NonProjectTypes; nothing else is
            // checked here.
            return !NonProjectTypes.Contains(objectType);
        }

        /// <summary>
        /// Screen and screen element types are left to the per-screen collections, so they are
        /// excluded from the single non-screen collection.
        /// </summary>
        private static bool IsNotScreenOrScreenElementType(ObjectType type)
        {
            // Check if the type is a screen type or screen element type
            return !(type.IsScreenType() || type.IsScreenElementType());
        }

        // Changes for all App backend(c#, runtime api etc) related projects
        public static async Task<IList<ChangeInfoCollection>> CreateChangeCollectionForValidationAsync(IValidationContext validationContext)
        {
            // Only project stores are handled; any other store type gets an empty list rather
            // than an error.
            if (validationContext.StoreInfo.StoreType == StoreType.Project)
            {
                // ToListAsync drains the async stream, so every collection is built one after
                // another, with sequential cache reads, before the list is returned.
                return await PrepareChangeCollectionForProjectAsync(validationContext).ToListAsync().ConfigureAwait(false);
            }

            return Array.Empty<ChangeInfoCollection>();
        }

        /// <summary>
        /// Yield order is fixed: the non-screen collection first, then screens and contents, then
        /// global scripts. For example, a project with two screens and one content item outside
        /// text script mode yields 1 + 3 + 1 = 5 collections.
        /// </summary>
        private static async IAsyncEnumerable<ChangeInfoCollection> PrepareChangeCollectionForProjectAsync(IValidationContext validationContext)
        {
            // All non screen change collection
            yield return await CreateNonScreenChangeCollectionAsync(ProjectSpecificAllNonScreenObjectTypes, validationContext).ConfigureAwait(false);

            // All screen related change collection
            var allScreenAndContents = GetAllScreensAndContents(validationContext);

            // Screens come before content items, following the order GetAllScreensAndContents
            // concatenates them in.
            foreach (var screenInfo in allScreenAndContents)
            {
                yield return await PrepareProjectSpecificScreenChangesAsync(screenInfo, validationContext).ConfigureAwait(false);
            }

            //Global scripts change collection
            if (!ScriptModeConfiguration.IsTextScriptMode)
            {
                // This uses the same flag as the block and script section step in each screen
                // collection, so in text script mode no script objects are collected anywhere.
                yield return await PrepareGlobalScriptChangeCollectionAsync(validationContext).ConfigureAwait(false);
            }
        }

        // Non-screen changes
        private static async Task<ChangeInfoCollection> CreateNonScreenChangeCollectionAsync(IEnumerable<ObjectType> objectTypes, IValidationContext validationContext)
        {
            // Null is passed where the screen and global script collections pass their owning id.
            var changes = new ChangeInfoCollection(validationContext.StoreInfo, null);
            foreach (var objectType in objectTypes)
            {
                // Fetch all object of the specific type from cache
                validationContext.Cache.RequestToCache(objectType);
                // RequestToCache runs for each type before that type is read, and no screen id is
                // passed, so the read is not narrowed to a screen.
                await changes.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, objectType)).ConfigureAwait(false);
            }
            return changes;
        }

        private static async Task<ChangeInfoCollection> PrepareProjectSpecificScreenChangesAsync(UniqueObjectInfoBase screenInfo, IValidationContext validationContext)
        {
            // The collection is keyed by the screen's or content item's unique id, and every read
            // below is narrowed to that same id.
            var screenChanges = new ChangeInfoCollection(validationContext.StoreInfo, screenInfo.UniqueId);
            // The screen or content object itself goes first, ahead of its graphic objects, local
            // variables and scripts.
            await screenChanges.AddRangeAsync(ChangeType.Update, CreateNavigationObjectChangesAsync(validationContext, screenInfo.ObjectType, screenInfo.UniqueId)).ConfigureAwait(false);
            await screenChanges.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, ObjectType.GraphicObject, screenInfo.UniqueId)).ConfigureAwait(false);
            await screenChanges.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, ObjectType.LocalVariable, screenInfo.UniqueId)).ConfigureAwait(false);
            if (!ScriptModeConfiguration.IsTextScriptMode)
            {
                // Blocks and script sections are gathered only outside text script mode, matching
                // the global script collection.
                await screenChanges.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, ObjectType.Block, screenInfo.UniqueId)).ConfigureAwait(false);
                await screenChanges.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, ObjectType.ScriptSection, screenInfo.UniqueId)).ConfigureAwait(false);
            }
            return screenChanges;
        }

        /// <summary>
        /// Each object returned by the cache for the type becomes one ChangeInfo. The screenId
        /// default of null is what the non-screen collection relies on.
        /// </summary>
        private static async IAsyncEnumerable<ChangeInfo> CreateChangeInfoAsync(IValidationContext validationContext, ObjectType type, Guid? screenId = null)
        {
            var projectCache = validationContext.Cache;
            var allObjects = await projectCache.GetAllObjectPropertiesAsync(type, screenId).ConfigureAwait(false);
            var allMetadatas = allObjects.Select(x => x.ObjectMetadata);
            foreach (var metadata in allMetadatas)
            {
                yield return new ChangeInfo(metadata.ObjectType, metadata.SubType, metadata.UniqueId, metadata.ObjectFullName).WithParents(metadata.ParentIds);
            }
        }

        private static async IAsyncEnumerable<ChangeInfo> CreateNavigationObjectChangesAsync(IValidationContext validationContext, ObjectType screenObjectType, Guid screenId)
        {
            var projectCache = validationContext.Cache;
            // The screen's id is given for both id arguments to fetch the screen or content object
            // itself. A null result adds no entry, so the collection then starts with graphic
            // objects.
            var navigationTargets = await projectCache.GetPropertiesAsync(screenObjectType, screenId, screenId).ConfigureAwait(false);

            if (navigationTargets is not null)
            {
                var metadata = navigationTargets.ObjectMetadata;
                // The entry is built the same way as in CreateChangeInfoAsync, so screen entries
                // and object entries carry the same fields and parent ids.
                yield return new ChangeInfo(metadata.ObjectType, metadata.SubType, metadata.UniqueId, metadata.ObjectFullName).WithParents(metadata.ParentIds);
            }
        }

        private static IEnumerable<UniqueObjectInfoBase> GetAllScreensAndContents(IValidationContext validationContext)
        {
            var screenDesignService = validationContext.ServiceFactory.GetService<IScreenDesignService>(validationContext.StoreInfo);
            // Screen infos are cast to UniqueObjectInfoBase so they can be concatenated with
            // content infos into one sequence.
            return screenDesignService.GetAllScreenInfo().OfType<UniqueObjectInfoBase>().Concat(screenDesignService.GetAllContentInfo());
        }

        private static async Task<ChangeInfoCollection> PrepareGlobalScriptChangeCollectionAsync(IValidationContext validationContext)
        {
            // ScriptBlockHelper.GlobalScriptId serves both as the collection's owning id and as
            // the screen filter for the two reads below.
            var globalScriptChanges = new ChangeInfoCollection(validationContext.StoreInfo, ScriptBlockHelper.GlobalScriptId);
            await globalScriptChanges.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, ObjectType.Block, ScriptBlockHelper.GlobalScriptId)).ConfigureAwait(false);
            await globalScriptChanges.AddRangeAsync(ChangeType.Update, CreateChangeInfoAsync(validationContext, ObjectType.ScriptSection, ScriptBlockHelper.GlobalScriptId)).ConfigureAwait(false);
            return globalScriptChanges;
        }

    }
}
