/*
 * Routes mouse input during the designer's advanced edit mode to one active executor at a time,
 * built by the first registered factory that accepts an element and its parameters. SetExecutor
 * stores the executor and starts the edit on its canvas. HandleMouseButtonEvent and MoveMouse pass
 * input on and then hand the executor's resulting state to Flash. Edited commits and ends the
 * edit, Canceled rolls back and ends it, and any other state leaves the executor active. ToolName
 * and the executor are shared state that ClearExecutor resets together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class AdvancedEditManager : IAdvancedEditManager
    {
        /// <summary>
        /// The constructor is private, so Instance is the only way to reach this single shared
        /// object.
        /// </summary>
        private static readonly AdvancedEditManager InstanceCore = new AdvancedEditManager();

        /// <summary>
        /// Locked both when a factory is registered and when factories are asked for an editor.
        /// </summary>
        private readonly List<IAdvancedEditorFactory> _editors = new List<IAdvancedEditorFactory>();

        private string _toolName;
        private IAdvancedEditExecutor _executor;

        private AdvancedEditManager()
        {
        }

        public static IAdvancedEditManager Instance => InstanceCore;

        public bool HasExecutor => _executor != null;

        public string ToolName
        {
            get => _toolName;
            set
            {
                // ClearExecutor sets _toolName to null, so it must run before the new name is
                // stored; in the other order the name would always end up null. Setting a name
                // also rolls back any edit in progress.
                ClearExecutor();
                _toolName = value;
            }
        }

        /// <summary>
        /// With no executor this reports Canceled, which is the state the mouse handlers pass to
        /// Flash when nothing is being edited.
        /// </summary>
        public AdvancedEditState State => HasExecutor ? _executor.State : AdvancedEditState.Canceled;

        public ScreenCanvas CurrentCanvas => _executor?.Canvas;

        public void RegisterEditorFactory(IAdvancedEditorFactory editorFactory)
        {
            if (editorFactory == null)
                throw new ArgumentNullException(nameof(editorFactory));

            lock (_editors)
            {
                _editors.Add(editorFactory);
            }
        }

        public void ClearExecutor()
        {
            _toolName = null;

            var editExecutor = _executor;

            if (editExecutor == null)
                return;

            // Only unfinished or cancelled edits are rolled back; an executor in any other state,
            // such as Edited, keeps its changes.
            if (State == AdvancedEditState.Canceled || State == AdvancedEditState.Editing)
            {
                editExecutor.Rollback();
            }

            editExecutor.Canvas.EndAdvancedEdit();
            _executor = null;
        }

        public AdvancedEditState HandleMouseButtonEvent(Point point, MouseButtonEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            // Stays Canceled when there is no executor, so Flash then calls ClearExecutor, which
            // also resets ToolName to null.
            var status = AdvancedEditState.Canceled;

            if (HasExecutor)
            {
                _executor.ClickMouseButton(point, e);
                status = _executor.State;
            }

            // The executor is passed as an argument, so Flash still holds it after ClearExecutor
            // sets the field to null.
            Flash(status, _executor);
            return status;
        }

        public void MoveMouse(Point point)
        {
            var result = AdvancedEditState.Canceled;
            if (HasExecutor)
            {
                _executor.MoveMouse(point);
                result = _executor.State;
            }
            Flash(result, _executor);
        }

        public void SetExecutor(IElement element, IDictionary<string, object> parameters)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var executor = CreateExecutor(element, parameters);

            _executor = executor;

            // The canvas is told the edit has begun only after the executor is stored, pairing
            // with the EndAdvancedEdit call in ClearExecutor.
            _executor.Canvas.BeginAdvancedEdit();
        }

        private IAdvancedEditExecutor CreateExecutor(IElement element,
            IDictionary<string, object> parameters)
        {
            lock (_editors)
            {
                // Factories are asked in registration order; the first non-null editor is used, and
                // the call throws only if none can create one.
                return _editors.Select(e => e.CreateEditor(element, parameters)).FirstOrDefault(x => x != null) ??
                       throw new NotSupportedException("Unable to create the editor from parameters.");
            }
        }

        /// <summary>
        /// Edited can only come from an existing executor, so executor is non-null in that case,
        /// but Canceled may arrive with none, hence the null check. Commit runs before
        /// ClearExecutor, which reads the executor's state again to decide whether to roll back.
        /// </summary>
        private void Flash(AdvancedEditState status, IAdvancedEditExecutor executor)
        {
            switch (status)
            {
                case AdvancedEditState.Edited:
                    executor.Commit();
                    ClearExecutor();
                    executor.Canvas.IsSecondarySelection = false;
                    break;

                case AdvancedEditState.Canceled:
                    ClearExecutor();
                    if (executor != null)
                        executor.Canvas.IsSecondarySelection = false;
                    break;
            }
        }
    }
}
