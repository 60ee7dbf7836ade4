/*
 * Holds the commands used by property editor items, plus the extension methods that write their
 * values. A value change goes to the item's PropertyItemOwner when there is one. Otherwise it
 * becomes a patch sent to AppContextProvider.CurrentContext.ApplyPatchAsync, and the item's
 * RevertValue is called if the patch returns false. The routed commands act only where the
 * CommandBinding objects from GetCommandBindings are registered, while the two DelegateCommands
 * carry their own handlers. InvalidateCommands makes both kinds re-query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bellero.Core.BindingManagement;
using Bellero.Core.PropertyInspector;
using Bellero.UI.Shared.Common;
using Domain.Core.PropertySystem;
using Prism.Commands;
using Bellero.Core.TabManagement;
using Bellero.ThemesShared.Controls;

namespace Bellero.Core
{
    public static class PropertyItemCommands
    {
        /// <summary>
        /// Built without a can-execute delegate, so it stays enabled and OnShowBindingSelector does
        /// its own checks before opening the dialog.
        /// </summary>
        public static DelegateCommand<BindingCommandParameter> ShowBindingSelectorCommand { get; } = new DelegateCommand<BindingCommandParameter>(OnShowBindingSelector);

        /// <summary>
        /// Has no handlers of its own; removal runs only where the binding from GetCommandBindings
        /// is added, with the item to remove as the command parameter.
        /// </summary>
        public static RoutedUICommand RemoveListItemCommand { get; } = new RoutedUICommand();

        public static DelegateCommand<ApplyPatchParamsBase> ChangeListCountCommand { get; } = new DelegateCommand<ApplyPatchParamsBase>(OnChangeOfListCount);

        public static RoutedUICommand ResetToDefaultCommand { get; } = new RoutedUICommand();

        public static RoutedUICommand ResetToConstantCommand { get; } = new RoutedUICommand();

        public static IEnumerable<CommandBinding> GetCommandBindings()
        {
            // Returns new CommandBinding objects on every call, pairing each routed command with
            // its execute and can-execute handlers; the DelegateCommands need no binding and are
            // left out.
            return new[]
            {
                new CommandBinding(RemoveListItemCommand, RemoveListItem, CanRemoveListItem),
                new CommandBinding(ResetToDefaultCommand, ResetToDefault, CanResetToDefault),
                new CommandBinding(ResetToConstantCommand, ResetToConstant, CanResetToConstant),
            };
        }

        /// <summary>
        /// Sets new value to the property item.
        /// </summary>
        /// <param name="propertyItem">The target <see cref="PropertyEditorItem"/>.</param>
        /// <param name="value">New value.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public static Task SetValueAsync(this PropertyEditorItem propertyItem, object value)
        {
            // A null full name is replaced with the item's Context.FullName in SetValueCoreAsync.
            return SetValueAsync(propertyItem, null, value);
        }

        /// <summary>
        /// Sets new value to the property item.
        /// </summary>
        /// <param name="propertyItem">The target <see cref="PropertyEditorItem"/>.</param>
        /// <param name="propertyFullName">The full name of the property.</param>
        /// <param name="value">New value.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public static Task SetValueAsync(this PropertyEditorItem propertyItem, string propertyFullName, object value)
        {
            // Checked outside the async method so a null item throws at the call instead of being
            // stored in the returned task.
            if (propertyItem == null)
            {
                throw new ArgumentNullException(nameof(propertyItem));
            }

            return SetValueCoreAsync(propertyItem, propertyFullName, value);
        }

        private static async Task SetValueCoreAsync(PropertyEditorItem propertyItem, string propertyFullName, object value)
        {
            if (propertyFullName == null)
            {
                propertyFullName = propertyItem.Context.FullName;
            }

            var targetObjects = propertyItem.Context.PropertyObjects;

            // An owned item hands the value to its owner's SetValueAsync; propertyFullName is not
            // passed on and no revert happens here.
            if (propertyItem.PropertyItemOwner != null)
            {
                // nested property value is changed
                await propertyItem.PropertyItemOwner.SetValueAsync(propertyItem, value).ConfigureAwait(true);
            }
            else
            {
                DataGridEx.EndEditCell(true);
                DataGridEx.SetMouseHoverCell(null);

                // One patch covers all of the item's PropertyObjects, so every selected object
                // receives the same value.
                var result = await AppContextProvider.CurrentContext.ApplyPatchAsync(
                    ApplyPatchParamsBase.Create(targetObjects, propertyFullName, value)).ConfigureAwait(true);

                if (!result)
                {
                    propertyItem.RevertValue();
                }
            }
        }

        /// <summary>
        /// Sets new values to the property item.
        /// </summary>
        /// <param name="propertyItem">The target <see cref="PropertyEditorItem"/>.</param>
        /// <param name="propertyFullName">The full name of the property.</param>
        /// <param name="values">The values to set.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public static Task SetValuesAsync(this PropertyEditorItem propertyItem, string propertyFullName, UndoRedoValueCollection values)
        {
            // Both checks run before the async part so null arguments throw synchronously; a null
            // propertyFullName is allowed and defaults to the item's full name.
            if (propertyItem == null)
            {
                throw new ArgumentNullException(nameof(propertyItem));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return SetValuesCoreAsync(propertyItem, propertyFullName, values);
        }

        private static async Task SetValuesCoreAsync(PropertyEditorItem propertyItem, string propertyFullName, UndoRedoValueCollection values)
        {
            // With a single object its own value is looked up by UniqueId and sent through the
            // single-value path, which also handles owned items.
            if (propertyItem.Context.PropertyObjects.Count == 1)
            {
                await SetValueCoreAsync(propertyItem, propertyFullName, values.GetValue(propertyItem.Context.PropertyObjects[0].UniqueId)).ConfigureAwait(true);
            }
            else
            {
                if (propertyFullName == null)
                {
                    propertyFullName = propertyItem.Context.FullName;
                }

                var targetObjects = propertyItem.Context.PropertyObjects;

                // Several objects can't be routed through an owner, so this case throws; inside
                // the async method the exception faults the returned task.
                if (propertyItem.PropertyItemOwner != null)
                {
                    throw new NotSupportedException("Multi value update is not supported");
                }

                // The value is null here because the collection's values are attached by SetValues
                // instead.
                var patchParams = ApplyPatchParamsBase.Create(targetObjects, propertyFullName, null);
                patchParams.SetValues(values);

                var result = await AppContextProvider.CurrentContext.ApplyPatchAsync(patchParams).ConfigureAwait(true);

                if (!result)
                {
                    propertyItem.RevertValue();
                }
            }
        }

        private static void CanRemoveListItem(object sender, CanExecuteRoutedEventArgs e)
        {
            var propertyItem = e.Parameter as PropertyEditorItem;
            if (propertyItem == null)
            {
                e.CanExecute = false;
                return;
            }

            var listItem = propertyItem.Parent as ListPropertyEditorItem;

            // Example: with Min 1, an item in a list of Count 2 can be removed but in a list of
            // Count 1 it can't; an item whose Parent isn't a list never can.
            e.CanExecute = listItem != null && listItem.Count > listItem.Min;
        }

        private static async void RemoveListItem(object sender, ExecutedRoutedEventArgs e)
        {
            var propertyItem = e.Parameter as PropertyEditorItem;
            if (propertyItem == null)
            {
                return;
            }

            var listItem = propertyItem.Parent as ListPropertyEditorItem;
            // Repeats the can-execute test so an execute call never takes the list below Min.
            if (listItem == null || listItem.Count <= listItem.Min)
            {
                return;
            }

            // The patch addresses the element by its position in Children; an item not found there
            // gives -1 and nothing is removed.
            var index = listItem.Children.IndexOf(propertyItem);
            if (index < 0)
            {
                return;
            }

            // The patch targets the list's own objects and full name with the index, not the
            // removed child's.
            await ApplyPatch(ApplyPatchParamsBase.CreateRemoveListItemParams(listItem.Context.PropertyObjects, listItem.FullName, index)).ConfigureAwait(false);
        }

        private static async void OnChangeOfListCount(ApplyPatchParamsBase arg)
        {
            if (arg == null)
            {
                return;
            }

            // The parameter is a ready-made patch built by the caller; a null one is ignored.
            await ApplyPatch(arg).ConfigureAwait(false);
        }

        private static Task ApplyPatch(ApplyPatchParamsBase applyPatchParams)
        {
            // The bool result is not checked on the list paths, so no revert follows a failed list
            // change.
            return AppContextProvider.CurrentContext.ApplyPatchAsync(applyPatchParams);
        }

        private static async void OnShowBindingSelector(BindingCommandParameter arg)
        {
            if (arg == null)
            {
                throw new System.ArgumentNullException(nameof(arg));
            }

            var currentEditor = AppContextProvider.CurrentEditor;
            // No dialog opens without a current editor or while ApplicationContext reports a
            // command executing.
            if (currentEditor == null || ApplicationContext.IsExecutingCommand)
            {
                return;
            }

            // The type comes from the first property object only, so at least one object must be
            // present; every object's id goes to the existence check.
            var type = arg.PropertyEditorItem.Context.PropertyObjects[0].Type;
            var ids = arg.PropertyEditorItem.Context.PropertyObjects.Select(o => o.UniqueId).ToList();
            // ConfigureAwait(true) resumes on the captured context, so the dialog below is shown
            // from the thread that started the command.
            var existsAll = await currentEditor.DoesObjectsExistAsync(type, ids).ConfigureAwait(true);
            if (!existsAll)
            {
                // Dialogの表示中はユーザ操作が行われないので念のため取得していたオブジェクトが存在することを確認する
                return;
            }

            var dialogManager = UIServiceProvider.Instance.Resolve<IBindingSelectorDialogManager>();
            // The current value seeds the dialog only when it is a BindingValue; otherwise
            // InitialBindingValue stays null.
            var bindingSelectorOptions = new BindingSelectorDialogOptions(arg.BindingType, arg.PropertyEditorItem.FullName)
            {
                InitialBindingValue = arg.PropertyEditorItem.ActualValue as BindingValue,
            };

            var result = dialogManager.ShowDialog(bindingSelectorOptions);

            // A null result or a false or null DialogResult leaves the item unchanged; only true
            // applies the chosen binding.
            if ((result?.DialogResult).GetValueOrDefault())
            {
                arg.PropertyEditorItem.SetBinding(result.BindingValue);
            }
        }

        public static void InvalidateCommands()
        {
            // Prism DelegateCommands don't listen to CommandManager.RequerySuggested, so they are
            // raised one by one before the routed commands are re-queried.
            ShowBindingSelectorCommand.RaiseCanExecuteChanged();
            ChangeListCountCommand.RaiseCanExecuteChanged();
            CommandManager.InvalidateRequerySuggested();
        }

        private static void CanResetToDefault(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null or non-item parameter yields null, which doesn't equal true, so the command
            // is disabled.
            e.CanExecute = (e.Parameter as PropertyEditorItem)?.CanResetToDefault() == true;
        }

        private static async void ResetToDefault(object sender, ExecutedRoutedEventArgs e)
        {
            var propertyItem = e.Parameter as PropertyEditorItem;
            if (propertyItem == null)
            {
                return;
            }

            await propertyItem.ResetToDefaultAsync().ConfigureAwait(false);
        }

        private static void CanResetToConstant(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (e.Parameter as PropertyEditorItem)?.CanResetToConstant() == true;
        }

        private static async void ResetToConstant(object sender, ExecutedRoutedEventArgs e)
        {
            var propertyItem = e.Parameter as PropertyEditorItem;
            if (propertyItem == null)
            {
                return;
            }

            await propertyItem.ResetToConstantAsync().ConfigureAwait(false);
        }
    }
}
