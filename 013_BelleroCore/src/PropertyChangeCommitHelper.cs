/*
 * Pushes pending binding values from the focused control to their sources. HookGlobalMouseDown
 * registers a class handler for the preview left-button press; a click outside the focused element
 * commits the bindings on that element and its ancestors, then moves focus to the nearest
 * focusable element under the click. CommitChanges runs the commit on the dispatcher for any
 * focused element and can move focus to a focusable ancestor. A static flag stops commits from
 * re-entering.
 */
namespace Bellero.Core
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Bellero.Core.PropertyInspector;
    using Bellero.Core.TabManagement;
    using Bellero.Shared.Extensions;
    using Bellero.ThemesShared.Controls;
    using Xceed.Wpf.Toolkit.Primitives;

    public static class PropertyChangeCommitHelper
    {
        private static MouseButtonEventArgs _lastEventArgs;
        private static bool _isCommitInProgress;

        public static void HookGlobalMouseDown()
        {
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseDown));
        }

        private static void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A class handler runs once for each UIElement that the tunneling event passes, all
            // with the same args object, so only the first call for a press does the work.
            if (object.Equals(_lastEventArgs, e))
            {
                // in some cases the method is called mutiple times
                return;
            }
            _lastEventArgs = e;

            if (!(e.OriginalSource is DependencyObject oldScopeSource))
            {
                return;
            }

            var focusedElement = Keyboard.FocusedElement as FrameworkElement;
            if (focusedElement == null)
            {
                return;
            }

            // Focus on a part inside an InputBase template is mapped to the control, so clicks on
            // the control's own parts count as inside it.
            focusedElement = GetNumericUpDownIfFocusIsWithinOrDefault(focusedElement);

            FrameworkElement focusableSource = null;
            foreach (var element in oldScopeSource.EnumerateSelfAndAncestors())
            {
                // A click on the focused element or on something inside it changes neither focus
                // nor bindings.
                if (element == focusedElement)
                {
                    return;
                }

                // call from combobox arrow buton will cause error as focus changed from combobox to drop down popup
                if (string.Equals(element.GetType().FullName, "System.Windows.Controls.Primitives.PopupRoot"))
                {
                    return;
                }

                if (focusableSource == null && element is FrameworkElement frameworkElement && frameworkElement.Focusable)
                {
                    // The first focusable element found is the one nearest the click, and it
                    // receives focus after the commit.
                    focusableSource = frameworkElement;
                }
            }

            // With forceAll false, only property-editor rows, grid rows and text boxes bound to
            // Name or Description are committed; otherwise the click goes ahead without moving
            // focus.
            if (!CommitChangesCore(false))
            {
                return;
            }

            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(oldScopeSource), focusableSource);
        }

        private static FrameworkElement GetNumericUpDownIfFocusIsWithinOrDefault(FrameworkElement focusedElement)
        {
            // Looks one level and then two levels up TemplatedParent, covering a part placed
            // directly in the InputBase template and a part inside a nested template.
            focusedElement = (focusedElement.TemplatedParent as InputBase) ?? (focusedElement.TemplatedParent as FrameworkElement)?.TemplatedParent as InputBase ?? focusedElement;
            return focusedElement;
        }

        public static void CommitChanges(bool isClearFocus = false)
        {
            if (_isCommitInProgress)
            {
                return;
            }

            // Invoke runs synchronously on the UI thread and blocks the caller until the commit
            // finishes.
            Application.Current.Dispatcher.Invoke(() => CommitChangesCore(true, isClearFocus));
        }

        private static bool CommitChangesCore(bool forceAll, bool isClearFocus = false)
        {
            var focusedElement = Keyboard.FocusedElement as FrameworkElement;
            if (focusedElement == null)
            {
                return false;
            }

            if (_isCommitInProgress)
            {
                return false;
            }

            try
            {
                _isCommitInProgress = true;

                if (!forceAll && !(focusedElement.DataContext is PropertyEditorItem) && !(focusedElement.DataContext is GridViewItem) && !IsBoundToNameOrDescription(focusedElement))
                {
                    return false;
                }

                var allControls = UiExtensions.EnumerateSelfAndAncestors(focusedElement);
                foreach (DependencyObject item in allControls)
                {
                    // GetSourceUpdatingBindings returns only the bindings that have a pending
                    // update to their source, so values that are already committed are not written
                    // again.
                    ReadOnlyCollection<BindingExpressionBase> updatingBindings = BindingOperations.GetSourceUpdatingBindings(item);
                    updatingBindings.ForEach(binding => binding.UpdateSource());
                }

                if (isClearFocus)
                {
                    ClearFocus(focusedElement);
                }
            }
            finally
            {
                _isCommitInProgress = false;
            }

            return true;
        }

        private static void ClearFocus(FrameworkElement currentElement)
        {
            // Starts at the logical parent and takes the nearest focusable element from there
            // upward; if none is focusable, the parent itself, or null when there is no
            // FrameworkElement parent, becomes the focused element.
            FrameworkElement parentElement = currentElement.Parent as FrameworkElement;
            if (parentElement != null)
            {
                foreach (var ancestor in parentElement.EnumerateSelfAndAncestors())
                {
                    if (ancestor is FrameworkElement ancestorElement && ancestorElement.Focusable)
                    {
                        parentElement = ancestorElement;
                        break;
                    }
                }
            }

            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(currentElement), parentElement);
        }

        private static bool IsBoundToNameOrDescription(FrameworkElement frameworkElement)
        {
            if (!(frameworkElement is TextBox texBox))
            {
                return false;
            }

            string propertyName = texBox.GetBindingExpression(TextBox.TextProperty)?.ResolvedSourcePropertyName;
            // Only text boxes whose binding resolves to a property named exactly Name or
            // Description qualify.
            return propertyName == "Name" || propertyName == "Description";
        }
    }
}
