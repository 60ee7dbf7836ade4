/*
 * Presents a PropertyObject as a grid row whose cells read and write its properties through a
 * per-item value cache. Reads go through GetValue, which caches what GetValueOverride returns.
 * Writes update the cache and notify at once, then apply a patch through the application context,
 * dropping the cached value if the patch fails. UpdateModel swaps in a new object, drops cached
 * values that no longer match it, reevaluates the visibility and editability flags and refreshes
 * the single editor tracked for all items. Property names are mapped between view and object names
 * on the way in and out.
 */
using Bellero.UI.Shared.Helpers;
using Bellero.Core.PropertyInspector;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Domain.Core.ValidationSystem;
using Domain.Core;
using Domain.Core.Extensions;


namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// Base class for items being shown in a grid which is implemented using a model with properties.
    /// </summary>
    public abstract class PropertyObjectGridViewItem : GridViewItem, IPropertyEditorItemOwner
    {
        private PropertyObject _propertyObject;
        /// <summary>
        /// Static, so one weakly held editor is shared by every instance of every subclass; the
        /// weak reference does not keep the editor alive.
        /// </summary>
        private static WeakReference<PropertyEditorItem> _currentEditorRef;
        private GridViewItemFlags<bool> _isVisible;
        private GridViewItemFlags<bool> _isEditable;
        /// <summary>
        /// Keyed by object-side property names; holds the values shown to the view, including
        /// written values whose patch has not yet completed.
        /// </summary>
        private readonly Dictionary<string, object> _cachedValues = new Dictionary<string, object>();

        protected PropertyObjectGridViewItem(PropertyObject propertyObject)
        {
            _propertyObject = propertyObject;
        }

        public PropertyObject PropertyObject
        {
            get => _propertyObject;
            private set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                SetProperty(ref _propertyObject, value);
            }
        }

        public sealed override Guid UniqueId => PropertyObject.UniqueId;

        public virtual string Name
        {
            // CallerMemberName passes "Name", which GetValueOverride reads from the object's Name
            // rather than from its property values.
            get => this.GetValueOrDefault<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Created on first access; each key's flag comes from CanShowProperty until
        /// Reevaluate(key) caches it.
        /// </summary>
        public virtual GridViewItemFlags<bool> IsVisible => _isVisible ?? (_isVisible = new GridViewItemFlags<bool>(CanShowProperty));

        public virtual GridViewItemFlags<bool> IsEditable => _isEditable ?? (_isEditable = new GridViewItemFlags<bool>(CanEditProperty));

        public sealed override ValidationModelCollection ValidationItems
        {
            get => base.ValidationItems;
            set
            {
                base.ValidationItems = value;
                // The editor's error state is refreshed after the new validation items are stored,
                // so it reads the new set.
                RefreshCurrentEditorErrorStatus();
            }
        }

        public sealed override object GetItem() => PropertyObject;

        public override ErrorLevel GetPropertyErrorLevel(string propertyName)
        {
            // A null name counts as success; other names are mapped to object names before the
            // base looks up their errors.
            return propertyName == null
                ? ErrorLevel.Success
                : base.GetPropertyErrorLevel(MapToObjectProperty(propertyName));
        }

        protected T GetValueOrDefault<T>(T defaultValue = default(T), [CallerMemberName] string propertyFullName = null)
        {
            // A value the converter cannot turn into T yields defaultValue.
            return PrimitiveValueConverter.TryConvert(GetValue(propertyFullName), out T value)
                ? value
                : defaultValue;
        }

        protected object GetValue([CallerMemberName] string propertyFullName = null)
        {
            if (propertyFullName == null)
                return null;

            propertyFullName = MapToObjectProperty(propertyFullName);

            // The lookup uses the mapped name, so view names that map to the same object name
            // share one entry.
            if (_cachedValues.TryGetValue(propertyFullName, out var value))
                return value;

            value = GetValueOverride(propertyFullName);
            // Null results are cached too, so a property read as null is not fetched again until
            // its entry is removed.
            _cachedValues[propertyFullName] = value;
            return value;
        }

        protected virtual object GetValueOverride(string propertyFullName)
        {
            return propertyFullName == nameof(Name) ? _propertyObject.Name : _propertyObject.GetValue(propertyFullName);
        }

        protected void SetValue(object value, [CallerMemberName] string propertyFullName = null)
        {
            if (propertyFullName == null)
                throw new ArgumentNullException(nameof(propertyFullName));

            // Null values are ignored, so this setter never sets a property to null.
            if (value == null)
                return;

            propertyFullName = MapToObjectProperty(propertyFullName);

            // The comparison goes through GetValue, which may cache the current value before the
            // write.
            if (Equals(GetValue(propertyFullName), value))
                return;

            if (!IsValidValue(propertyFullName, value))
            {
                // A rejected value still raises a change so the bound cell reads the old value
                // again and shows it.
                OnPropertyChanged(propertyFullName);
                return;
            }

            // The cache and the notification come before the patch completes, so the view shows
            // the new value straight away.
            _cachedValues[propertyFullName] = value;
            OnPropertyChanged(propertyFullName);
            // The returned task is not awaited here; the failure handling runs inside
            // SetValueCoreAsync once the patch returns.
            SetValueCoreAsync(propertyFullName, _propertyObject, value);
        }

        protected virtual bool IsValidValue(string propertyFullName, object value)
        {
            if (propertyFullName == nameof(Name) &&
                NameValidationHelper.ValidateName(this.PropertyObject.Type, value as string).Any())
            {
                return false;
            }

            return true;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Maps the object name back to the view name before notifying; null becomes an empty
            // string, which WPF treats as a change to all properties.
            base.OnPropertyChanged(propertyName == null ? string.Empty : MapToViewProperty(propertyName));
        }

        private async Task<bool> SetValueCoreAsync(string propertyFullName, PropertyObject propertyObject, object value)
        {
            ApplyPatchParams apply = ApplyPatchParamsBase.Create(propertyObject, propertyFullName, value);
            // ConfigureAwait(true) resumes on the captured context, so the cache changes and
            // notifications after the patch run where the write started, such as the UI thread.
            var patchSuccess = await AppContextProvider.CurrentContext.ApplyPatchAsync(apply).ConfigureAwait(true);
            if (!patchSuccess)
            {
                // On failure the new value is dropped from the cache and a change is raised, so
                // the next read fetches the object's unchanged value.
                _cachedValues.Remove(propertyFullName);
                OnPropertyChanged(propertyFullName);
            }

            return patchSuccess;
        }

        protected virtual string MapToViewProperty(string propertyFullName) => propertyFullName;

        /// <summary>
        /// Identity by default; cache keys use object names and notifications use view names, so
        /// overrides of the two must map back and forth consistently.
        /// </summary>
        protected virtual string MapToObjectProperty(string propertyFullName) => propertyFullName;

        public Task SetValueAsync(PropertyEditorItem propertyItem, object value)
        {
            if (propertyItem == null)
                throw new ArgumentNullException(nameof(propertyItem));

            if (value == null)
                return Task.CompletedTask;

            if (Equals(GetValue(propertyItem.FullName), value))
                return Task.CompletedTask;

            // Records this editor as the shared current editor, so later model updates and
            // validation changes refresh it.
            SetEditorRef(propertyItem);
            _cachedValues[propertyItem.FullName] = value;
            OnPropertyChanged(propertyItem.FullName);
            return SetValueFromEditorCoreAsync(propertyItem, _propertyObject, value);
        }

        private async Task SetValueFromEditorCoreAsync(PropertyEditorItem propertyItem, PropertyObject propertyObject, object value)
        {
            // After a successful patch nothing more is needed; after a failure the cache entry is
            // dropped, the cell is notified and the editor reverts its own value.
            if (await SetValueCoreAsync(propertyItem.FullName, propertyObject, value).ConfigureAwait(true))
                return;

            _cachedValues.Remove(propertyItem.FullName);
            OnPropertyChanged(propertyItem.FullName);
            propertyItem.RevertValue();
        }

        protected virtual bool CanShowProperty(string propertyName) => true;

        protected virtual bool CanEditProperty(string propertyName) => true;

        protected abstract bool IsModelValid(PropertyObject model);

        public sealed override void UpdateItem(object item)
        {
            // Only PropertyObject instances are accepted; anything else, null included, throws
            // ArgumentException.
            if (!(item is PropertyObject propertyObject))
                throw new ArgumentException("Model not supported.", nameof(item));

            UpdateModel(propertyObject);
        }

        public void UpdateModel(PropertyObject model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            if (!IsModelValid(model))
                throw new ArgumentException("Model not supported.", nameof(model));

            // Order matters: the new object is stored first so UpdateCachedValues compares against
            // it, the subclass hook then sees it, and the flags and the editor are refreshed last
            // from the updated state.
            PropertyObject = model;
            UpdateCachedValues();
            UpdateItemOverride(model);
            UpdateFlags();
            RefreshCurrentEditor();
        }

        private void UpdateCachedValues()
        {
            if (_cachedValues.Count == 0)
                return;

            // ToList collects the stale keys first, because removing entries while enumerating the
            // dictionary would throw.
            foreach (var propertyName in _cachedValues
                .Where(kv => !Equals(this.GetValueOverride(kv.Key), kv.Value))
                .Select(kv => kv.Key)
                .ToList())
            {
                _cachedValues.Remove(propertyName);
                OnPropertyChanged(propertyName);
            }
        }

        protected virtual void UpdateItemOverride(PropertyObject model)
        {
        }

        protected void UpdateFlags()
        {
            // Clears both flag caches so the bound indexers recompute visibility and editability
            // for the new model.
            IsVisible.Reevaluate();
            IsEditable.Reevaluate();
        }

        private void RefreshCurrentEditor()
        {
            PropertyEditorItem editorItem = GetEditorItem();

            // No editor has been recorded yet, or the recorded editor has been garbage collected.
            if (editorItem == null)
                return;

            DataGridCellEditorTemplateHelper.RefreshDataGridEditorItem(editorItem, this);
        }

        private void RefreshCurrentEditorErrorStatus()
        {
            PropertyEditorItem editorItem = GetEditorItem();
            if (editorItem == null)
                return;

            // The editor reference is shared across items, so this check limits the update to the
            // item whose object is the editor's first edited object.
            if (editorItem.Context.PropertyObjects[0].UniqueId == PropertyObject.UniqueId)
            {
                // Only handle currently selected editor item
                editorItem.Context.ErrorLevel =
                    PropertyItemValidationHelper.GetErrorLevelIndicator(ValidationItems?[editorItem.FullName]);
                // Raising ErrorLevel on the editor item makes bound views read the level that was
                // just set on its context.
                editorItem.RaisePropertyChanged(nameof(editorItem.ErrorLevel));
            }
        }

        private static void SetEditorRef(PropertyEditorItem editorItem)
        {
            // The weak reference is created once, on the first non-null editor; later calls
            // retarget it, and a null argument then clears the target.
            if (_currentEditorRef == null)
            {
                if (editorItem == null)
                    return;

                _currentEditorRef = new WeakReference<PropertyEditorItem>(editorItem);
            }
            else
            {
                _currentEditorRef.SetTarget(editorItem);
            }
        }

        private static PropertyEditorItem GetEditorItem()
        {
            // Returns null when no editor was ever set or the editor has been garbage collected.
            return _currentEditorRef?.TryGetTarget(out var editorItem) != true
                ? null
                : editorItem;
        }
    }
}
