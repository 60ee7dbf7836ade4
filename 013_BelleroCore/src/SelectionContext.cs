/*
 * Holds the current selection of property objects, plus hints for the property view: a property to
 * navigate to, display options and a navigation trigger. Every Select or Clear first commits
 * pending property edits if something was selected, then replaces the state. It then clears the
 * advanced-edit executor while keeping its tool name, and publishes a
 * SelectionContextChangedEventArgs. RefreshSelection republishes with forceRefresh set and changes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelleRo.ScreenDesigner.Core.Editor;

using Bellero.Core.Events;
using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core
{
    internal sealed class SelectionContext : BindableBase, ISelectionContext
    {
        private readonly IEventManager _eventManager;

        private IList<PropertyObject>? _selectedObjects;

        public IList<PropertyObject> SelectedObjects
        {
            // Never returns null: an unset field reads as an empty array.
            get => _selectedObjects ?? Array.Empty<PropertyObject>();
            private set => SetProperty(ref _selectedObjects, value);
        }

        private string? _propertyFullNameToNavigate;
        public string? PropertyFullNameToNavigate
        {
            get => _propertyFullNameToNavigate;
            private set => SetProperty(ref _propertyFullNameToNavigate, value);
        }

        private PropertyDisplayOptions? _propertyDisplayOptions;
        public PropertyDisplayOptions PropertyDisplayOptions
        {
            // Created on first read when unset, so callers always get an instance.
            get => _propertyDisplayOptions ??= new PropertyDisplayOptions();
            private set => SetProperty(ref _propertyDisplayOptions, value);
        }

        private ViewNavigationTrigger _triggerToShowProperties;
        public ViewNavigationTrigger TriggerToShowProperties
        {
            get => _triggerToShowProperties;
            private set => SetProperty(ref _triggerToShowProperties, value);
        }

        public SelectionContext(IEventManager eventManager)
        {
            _eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        public void Select(IList<PropertyObject> objects)
        {
            // Commits against the previous selection, before it is replaced.
            CommitChangesIfAny();

            // A null input becomes an empty selection. Null items are dropped and the rest are
            // copied into a read-only list, so later changes to the caller's list do not show
            // here. The navigation hints and display options keep their previous values.
            SelectedObjects = objects is null ? Array.Empty<PropertyObject>() : objects.Where(i => i != null).ToList(objects.Count).AsReadOnly();

            RaiseEvent();
        }

        private void CommitChangesIfAny()
        {
            if (this.SelectedObjects.Count > 0)
            {
                PropertyChangeCommitHelper.CommitChanges(false);
            }
        }

        /// <summary>
        /// A null argument behaves the same as Clear.
        /// </summary>
        public void Select(SelectedObjectArgs? args)
        {
            if (args is null)
            {
                Clear();
                return;
            }
            CommitChangesIfAny();

            SelectedObjects = args.SelectedObjects is null ? Array.Empty<PropertyObject>() : args.SelectedObjects.Where(i => i != null).ToList().AsReadOnly();

            PropertyFullNameToNavigate = args.PropertyFullNameToNavigate;
            PropertyDisplayOptions = args.PropertyDisplayOptions;
            TriggerToShowProperties = args.TriggerToShowProperties;

            RaiseEvent();
        }

        /// <summary>
        /// Resets the property path and display options but leaves TriggerToShowProperties as it
        /// was.
        /// </summary>
        public void Clear()
        {
            CommitChangesIfAny();
            
            SelectedObjects = Array.Empty<PropertyObject>();
            PropertyFullNameToNavigate = null;
            PropertyDisplayOptions = new PropertyDisplayOptions();

            RaiseEvent();
        }

        /// <summary>
        /// Publishes again with ForceRefresh true, without committing edits or changing any state.
        /// </summary>
        public void RefreshSelection()
        {
            RaiseEvent(forceRefresh: true);
        }

        private void RaiseEvent(bool forceRefresh = false)
        {
            ClearExecutorAndRestoreTool();
            _eventManager.Publish(new SelectionContextChangedEventArgs(forceRefresh));
        }

        private static void ClearExecutorAndRestoreTool()
        {
            var toolName = AdvancedEditManager.Instance.ToolName;
            AdvancedEditManager.Instance.ClearExecutor();
            AdvancedEditManager.Instance.ToolName = toolName;
        }
    }
}
