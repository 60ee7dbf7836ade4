/*
 * Fetches the condition actions for an object and store from a condition checker, then applies
 * them to property editors by changing editability, visibility, value, allowed enum values or
 * attribute values. Each public entry point checks its arguments and builds a callback that maps a
 * property full name to an editor. One entry point covers a whole editor collection. The other
 * covers a single editor and passes its name on to filter the actions. The core method awaits the
 * checker, then routes each property's actions to the editor the callback returns.
 */
using System;
using System.Threading.Tasks;
using Bellero.Core.PropertyInspector;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Bellero.Core
{
	/// <summary>
	///   Helper class to perform conditional actions.
	/// </summary>
	public static class ConditionActionExecutor
	{
		/// <summary>
		///   Executes conditional actions over all property editors.
		/// </summary>
		public static Task ApplyActionsAsync(
			ObjectInfo objectInfo,
			PropertyEditorItemCollection propertyEditors,
			StoreInfo storeInfo,
			IConditionChecker conditionChecker,
			Func<PropertyEditorItem, bool> canExecuteSetValue)
		{
			if (objectInfo == null) {
				throw new ArgumentNullException(nameof(objectInfo));
			}
			if (storeInfo == null) {
				throw new ArgumentNullException(nameof(storeInfo));
			}
			if (conditionChecker == null) {
				throw new ArgumentNullException(nameof(conditionChecker));
			}
			if (propertyEditors == null) {
				throw new ArgumentNullException(nameof(propertyEditors));
			}

			// Passing a null property name makes every entry in the returned action collection be
			// processed. Names with no editor in the collection are expected to yield null, so
			// their actions are skipped.
			return ApplyActionsCoreAsync(
				objectInfo,
				propertyFullName => {
					propertyEditors.TryGetValue(propertyFullName, out var propertyEditorItem);
					return propertyEditorItem;
				},
				null,
				storeInfo,
				conditionChecker,
				canExecuteSetValue);
		}

		/// <summary>
		///   Executes conditional action over specified <paramref name="propertyEditorItem"/>.
		/// </summary>
		public static Task ApplyActionsAsync(
			ObjectInfo objectInfo,
			PropertyEditorItem propertyEditorItem,
			StoreInfo storeInfo,
			IConditionChecker conditionChecker,
			Func<PropertyEditorItem, bool> canExecuteSetValue)
		{
			if (objectInfo == null) {
				throw new ArgumentNullException(nameof(objectInfo));
			}
			if (storeInfo == null) {
				throw new ArgumentNullException(nameof(storeInfo));
			}
			if (conditionChecker == null) {
				throw new ArgumentNullException(nameof(conditionChecker));
			}
			if (propertyEditorItem == null) {
				throw new ArgumentNullException(nameof(propertyEditorItem));
			}

			// The callback resolves only this editor's own full name, and that name also limits
			// processing to this editor's entry in the action collection.
			return ApplyActionsCoreAsync(
				objectInfo,
				propertyFullName =>
					propertyFullName == propertyEditorItem.FullName
						? propertyEditorItem
						: null,
				propertyEditorItem.FullName,
				storeInfo,
				conditionChecker,
				canExecuteSetValue);
		}

		private static async Task ApplyActionsCoreAsync(
			ObjectInfo objectInfo,
			Func<string, PropertyEditorItem> getPropertyEditorItemCallback,
			string propertyName,
			StoreInfo storeInfo,
			IConditionChecker conditionChecker,
			Func<PropertyEditorItem, bool> canExecuteSetValue)
		{
			// ConfigureAwait(true) resumes on the captured context, if there is one, so the editor
			// updates below run on the caller's context rather than on a pool thread.
			var conditionActionCollection =
				await conditionChecker.GetActionsToPerformAsync(objectInfo, storeInfo).ConfigureAwait(true);
			PerformConditionActions(
				getPropertyEditorItemCallback,
				conditionActionCollection,
				propertyName,
				canExecuteSetValue);
		}

		private static void PerformConditionActions(
			Func<string, PropertyEditorItem> getPropertyEditorItemCallback,
			PropertyConditionActionsCollection actionsCollection,
			string propertyName,
			Func<PropertyEditorItem, bool> canExecuteSetValue)
		{
			// With a name given, a property that has no entry in the collection gets no actions at
			// all.
			if (propertyName == null) {
				// non-existant propertyName parameter -> perform actions on all property editors
				actionsCollection.ForEach(actions =>
					PerformConditionActions(
						getPropertyEditorItemCallback,
						actions,
						canExecuteSetValue));
			}
			else if (actionsCollection.TryGetValue(propertyName, out var actions)) {
				// perform actions for the specific property editor
				PerformConditionActions(
					getPropertyEditorItemCallback,
					actions,
					canExecuteSetValue);
			}
		}

		private static void PerformConditionActions(
			Func<string, PropertyEditorItem> getPropertyEditorItemCallback,
			PropertyConditionActions actions,
			Func<PropertyEditorItem, bool> canExecuteSetValue)
		{
			var propertyItem = getPropertyEditorItemCallback(actions.PropertyFullName);
			// Actions for a property without a resolvable editor are dropped silently.
			if (propertyItem != null) {
				// Actions run in collection order, so for the same flag the last one wins; for
				// example, Hide followed by Show leaves the editor visible.
				actions.ForEach(conditionAction =>
					PerformAction(propertyItem, conditionAction, canExecuteSetValue));
			}
		}

		private static void PerformAction(
			PropertyEditorItem propertyItem,
			ConditionAction conditionAction,
			Func<PropertyEditorItem, bool> canExecuteSetValue)
		{
			// Action types not listed here fall through and change nothing.
			switch (conditionAction.ActionType) {
				case ConditionActionType.ReadOnly:
					// The flag lives on Context, so the change notification is raised separately
					// to make bound views re-read IsEditable.
					propertyItem.Context.IsEditable = false;
					propertyItem.RaisePropertyChanged(nameof(PropertyEditorItem.IsEditable));
					break;
				case ConditionActionType.Enable:
					propertyItem.Context.IsEditable = true;
					propertyItem.RaisePropertyChanged(nameof(PropertyEditorItem.IsEditable));
					break;
				case ConditionActionType.Show:
					propertyItem.Context.IsVisible = true;
					propertyItem.RaisePropertyChanged(nameof(PropertyEditorItem.IsVisible));
					break;
				case ConditionActionType.Hide:
					propertyItem.Context.IsVisible = false;
					propertyItem.RaisePropertyChanged(nameof(PropertyEditorItem.IsVisible));
					break;
				case ConditionActionType.SetValue: {
					// SetValue is skipped when no predicate is supplied or when the predicate
					// rejects this editor.
					if (canExecuteSetValue == null || !canExecuteSetValue(propertyItem)) {
						break;
					}
					// The cast assumes every SetValue action is a SetValueAction. RefreshValue
					// follows so that the editor reflects the new value.
					propertyItem.Value = ((SetValueAction)conditionAction).EvaluatedValue;
					propertyItem.RefreshValue();
					break;
				}
				case ConditionActionType.SetAllowedEnumValues: {
					// The action is ignored for editors that are not enum editors.
					if (propertyItem is EnumPropertyEditorItem enumEditor) {
						enumEditor.SetSupportedEnums(((SetAllowedValueAction)conditionAction).AllowedEnums);
					}
					break;
				}
				case ConditionActionType.RefreshProperty: {
					propertyItem.RefreshValue();
					break;
				}
				// Within this method it is handled exactly like Hide: the editor is hidden and the
				// change is announced.
				case ConditionActionType.HideAndAllowBinding: {
					propertyItem.Context.IsVisible = false;
					propertyItem.RaisePropertyChanged(nameof(PropertyEditorItem.IsVisible));
					break;
				}
				case ConditionActionType.SetPropertyAttributeValue: {
					var setAttributeValueAction = (SetPropertyAttributeValueAction)conditionAction;
					propertyItem.SetPropertyAttributeValue(
						setAttributeValueAction.AttributeName,
						setAttributeValueAction.AttributeValue);
					break;
				}
			}
		}
	}
}
