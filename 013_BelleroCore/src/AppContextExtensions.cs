/*
 * Extension methods on the application context that write a property value through the current
 * editor and record it for undo. ApplyPatchAsync and SetValueAsync check their arguments and the
 * WPF dispatcher thread. PropertyObject models then go through ApplyPropertyObjectPatchAsync and
 * any other model through SetNonPropertyObjectValueAsync. Both paths hold the command lock while
 * the editor builds a command and tell the change listener that changes begin before that command
 * is awaited. They push the resulting command onto the undo stack and send the completion notice
 * from a finally block. Name errors, and binding errors on the patch path, come back as false
 * rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Localization;
using Bellero.Core.TabManagement;
using Bellero.Core.UndoRedo;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core
{
    public static class AppContextExtensions
    {
        public static Task<bool> ApplyPatchAsync(this IApplicationContext applicationContext, ApplyPatchParamsBase patchParams)
        {
            if (applicationContext == null)
            {
                throw new ArgumentNullException(nameof(applicationContext));
            }
            if (patchParams == null)
            {
                throw new ArgumentNullException(nameof(patchParams));
            }
            // VerifyAccess throws when the caller is not on the UI dispatcher thread; the awaits
            // below use ConfigureAwait(true) so the rest of the work stays on that thread.
            Application.Current.Dispatcher.VerifyAccess();
            return ApplyPropertyObjectPatchAsync(applicationContext, patchParams);
        }

        public static Task<bool> SetValueAsync(this IApplicationContext applicationContext, object model, string propertyFullName, object value)
        {
            if (applicationContext == null)
            {
                throw new ArgumentNullException(nameof(applicationContext));
            }
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            Application.Current.Dispatcher.VerifyAccess();
            // A PropertyObject model is wrapped in a single-property patch, so it gets the same
            // checks, old-value capture and change info as ApplyPatchAsync; any other model is
            // handed to the editor's IObjectEditable.SetValue.
            if (model is PropertyObject modelObj)
            {
                var patchParams = ApplyPatchParamsBase.Create(modelObj, propertyFullName, value);
                return ApplyPropertyObjectPatchAsync(applicationContext, patchParams);
            }

            return SetNonPropertyObjectValueAsync(applicationContext, model, propertyFullName, value);
        }

        /// <summary>
        /// Gets the active (rightmost) leaf editor from the current editor.
        /// <para>If the current editor is a property editor, returned object will be the editor itself.</para>
        /// <para>Otherwise will traverse to the active leaf editor and return it.</para>
        /// </summary>
        /// <param name="applicationContext">The <see cref="IApplicationContext"/> instance that stores the states of the application for a session.</param>
        public static object GetActiveLeafEditor(this IApplicationContext applicationContext)
        {
            if (applicationContext == null)
            {
                throw new ArgumentNullException(nameof(applicationContext));
            }

            // Descends through nested containers by following each one's selected view, e.g.
            // container, then container, then property editor returns the property editor; a
            // container with no selection ends the walk with null.
            object viewModel = applicationContext.CurrentEditor;
            while (viewModel is ContainerViewModelBase container)
            {
                viewModel = container.SelectedViewInfo?.ViewModel;
            }

            return viewModel;
        }

        private static async Task<bool> ApplyPropertyObjectPatchAsync(IApplicationContext applicationContext, ApplyPatchParamsBase patchParams)
        {
            IEditable currentEditor = applicationContext.CurrentEditor;
            StoreInfo storeInfo = applicationContext.CurrentStoreInfo;
            // Without an editor or store this returns false before the try, so the listener
            // receives neither a begin nor a completion notice.
            if (currentEditor == null || storeInfo == null)
            {
                return false;
            }

            PropertyChangeInfo propertyChangeInfo = null;
            try
            {
                propertyChangeInfo = await ApplyPropertyObjectPatchCoreAsync(applicationContext, currentEditor, storeInfo, patchParams).ConfigureAwait(true);
                // A null change info (objects not found or the patch rejected by PrepareParams)
                // counts as failure.
                return propertyChangeInfo?.Success ?? false;
            }
            catch (InvalidNameException)
            {
                // Only invalid-name and binding exceptions are turned into false; any other
                // exception propagates after the finally block has run.
                return false;
            }
            catch (Domain.Core.BindingSystem.BindingException)
            {
                return false;
            }
            finally
            {
                // Runs on success, failure and exception alike; when the core method returned null
                // or threw, the shared NoChange instance is sent instead of the real change info.
                await NotifyChangesToListenerAsync(applicationContext.PropertyChangeListener, propertyChangeInfo ?? PropertyChangeInfo.NoChange).ConfigureAwait(true);
            }
        }

        private static async Task<PropertyChangeInfo> ApplyPropertyObjectPatchCoreAsync(IApplicationContext applicationContext, IEditable currentEditor,
                                                                                        StoreInfo currentStoreInfo, ApplyPatchParamsBase patchParams)
        {
            string propertyFullName = patchParams.PropertyFullName;
            // Each patched object is reduced to its type, subtype and unique id so the editor can
            // look up its live property objects.
            List<ObjectInfo> objectInfo = patchParams.Objects.Select(o => new ObjectInfo(o.Type, o.SubType, o.UniqueId)).ToList();
            // The lock covers the lookup, command creation and undo-stack push, and the using
            // block releases it on every return path.
            using (await ApplicationContext.GetCommandLock(false).ConfigureAwait(true))
            {
                var propertyObjects = await currentEditor.GetPropertyObjectsAsync(objectInfo, default).ConfigureAwait(true);
                // If the editor finds a different number of objects than were asked for, e.g. 2 of
                // 3, the whole patch is dropped and null is returned.
                if (propertyObjects.Count != objectInfo.Count)
                {
                    return null;
                }

                var preparedParams = PrepareParams(propertyObjects, patchParams);
                if (preparedParams == null)
                {
                    return null;
                }

                // The command task is obtained before the begin notice but awaited only after it,
                // so listeners hear about the change before the command finishes.
                var commandTask = currentEditor.CreatePatchCommandAsync(preparedParams);
                var propertyChangeInfo = CreateChangeInfo(propertyObjects, propertyFullName, preparedParams.PatchType, currentStoreInfo, applicationContext.CurrentScreenId);
                NotifyBeginChangesToListener(applicationContext.PropertyChangeListener, propertyChangeInfo);
                // A null task or a null undo command returns the change info with Success still
                // false.
                if (commandTask == null)
                {
                    return propertyChangeInfo;
                }

                var undoCommand = await commandTask.ConfigureAwait(true);
                if (undoCommand == null)
                {
                    return propertyChangeInfo;
                }

                // A NonUndoCommand counts as success but is kept off the undo stack.
                if (undoCommand is NonUndoCommand)
                {
                    propertyChangeInfo.Success = true;
                    return propertyChangeInfo;
                }

                string description = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "DLG_UPDATING_PROGRESS");
                // Success follows whether the undo stack accepted the command; the description is
                // the localized progress text.
                bool result = await applicationContext.AddToUndoStack(undoCommand, true, description).ConfigureAwait(true);
                propertyChangeInfo.Success = result;
                return propertyChangeInfo;
            }
        }

        /// <summary>
        /// Validates the request against the live objects and fills in the current state for each
        /// patch type, then attaches the objects to the params; a null result cancels the patch.
        /// Param types not matched by the switch pass through unchanged.
        /// </summary>
        private static ApplyPatchParamsBase PrepareParams(IList<PropertyObject> propertyObjects, ApplyPatchParamsBase patchParams)
        {
            switch (patchParams)
            {
                case ApplyListCountPatchParams listCountParams:
                    // Only the first object's list is read; its count becomes OldCount, and an
                    // unchanged count, e.g. 3 to 3, cancels the patch.
                    if (!(propertyObjects.First().GetProperty(listCountParams.PropertyFullName) is IListProperty listProperty))
                    {
                        return null;
                    }

                    listCountParams.OldCount = listProperty.Count;
                    if (listCountParams.OldCount == listCountParams.NewCount)
                    {
                        return null;
                    }

                    break;
                case RemoveListItemPatchParams removeListItemPatchParams:
                    // The index must lie inside the first object's list, e.g. index 5 with a count
                    // of 5 is rejected.
                    if (!(propertyObjects.First().GetProperty(removeListItemPatchParams.PropertyFullName) is IListProperty itemsProperty)
                        || removeListItemPatchParams.Index >= itemsProperty.Count)
                    {
                        return null;
                    }

                    break;
                case ApplyPatchParams setValueParams:
                    // Records each object's current value under its unique id before the new value
                    // is applied.
                    propertyObjects.ForEach(p => setValueParams.SetOldValue(p.UniqueId, p.GetValue(setValueParams.PropertyFullName)));
                    break;
            }

            patchParams.SetObjects(propertyObjects);
            return patchParams;
        }

        private static async Task<bool> SetNonPropertyObjectValueAsync(IApplicationContext applicationContext, object model, string propertyFullName, object value)
        {
            IEditable currentEditor = applicationContext.CurrentEditor;
            // This path needs the editor to implement IObjectEditable; otherwise it returns false
            // without notifying the listener.
            if (applicationContext.CurrentStoreInfo == null || !(currentEditor is IObjectEditable viewModel))
            {
                return false;
            }

            PropertyChangeInfo propertyChangeInfo = null;
            var changeListener = applicationContext.PropertyChangeListener;
            try
            {
                using (await ApplicationContext.GetCommandLock(false).ConfigureAwait(true))
                {
                    // This path has no per-object details, so both the begin and the completion
                    // notice carry NoChange.
                    propertyChangeInfo = PropertyChangeInfo.NoChange;
                    var commandTask = viewModel.SetValue(model, propertyFullName, value);
                    NotifyBeginChangesToListener(changeListener, propertyChangeInfo);
                    // A null task or null undo command returns false, and the finally block still
                    // sends the completion notice.
                    if (commandTask == null)
                    {
                        return false;
                    }

                    var undoCommand = await commandTask.ConfigureAwait(true);
                    if (undoCommand == null)
                    {
                        return false;
                    }

                    string description = LocalizationTextProvider.Default.GetLocalizedText("Bellero.Main.Localization", "DLG_UPDATING_PROGRESS");
                    propertyChangeInfo.Success = await applicationContext.AddToUndoStack(undoCommand, true, description).ConfigureAwait(true);
                    return propertyChangeInfo.Success;
                }
            }
            catch (InvalidNameException)
            {
                // Unlike the patch path, binding exceptions are not caught here.
                return false;
            }
            finally
            {
                await NotifyChangesToListenerAsync(changeListener, propertyChangeInfo ?? PropertyChangeInfo.NoChange).ConfigureAwait(true);
            }
        }

        private static PropertyChangeInfo CreateChangeInfo(IList<PropertyObject> propertyObjects, string propertyFullName, PropertyChangeType propertyChangeType,
                                                           StoreInfo storeInfo, Guid? screenUniqueId)
        {
            var propertyChangeInfo = new PropertyChangeInfo(propertyFullName, storeInfo, screenUniqueId, propertyChangeType);
            // Unique ids are copied in the order the editor returned the objects.
            propertyChangeInfo.ObjectUniqueIds.AddRange(propertyObjects.Select(p => p.UniqueId));
            return propertyChangeInfo;
        }

        private static void NotifyBeginChangesToListener(IPropertyChangeListener changeListener, PropertyChangeInfo propertyChangeInfo)
        {
            // A missing listener is allowed, and both notifications then do nothing.
            changeListener?.NotifyBeginChanges(propertyChangeInfo);
        }

        private static Task NotifyChangesToListenerAsync(IPropertyChangeListener changeListener, PropertyChangeInfo propertyChangeInfo)
        {
            return changeListener != null ? changeListener.NotifyCompleteChangesAsync(propertyChangeInfo) : Task.CompletedTask;
        }
    }
}
