/*
 * Edits an enum-like property by presenting its allowed values as EnumDisplayValue items with
 * optionally localized names. Values are stored raw. The getter maps the stored value to its
 * display item, and the setter maps a display item, a matching raw value or a matching name back
 * to the raw value. The item list comes from the context at construction and can be replaced
 * later; Value is then re-announced so the selection is matched against the new items.
 * EnumDisplayValue wraps one definition and lets its display name change when the application
 * language does.
 */
using Bellero.Core.Localization;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Bellero.Core.PropertyInspector
{
    public class EnumPropertyEditorItem : SingleValuePropertyEditorItem
    {
        #region Fields

        /// <summary>
        /// Items are compared by Name alone, so lists that differ only in values or display names
        /// count as the same.
        /// </summary>
        private static readonly IEqualityComparer<EnumDisplayValue> ValueComparer =
            new DynamicEqualityComparer<EnumDisplayValue>((a, b) => a.Name == b.Name, a => a.Name.GetHashCode());

        private readonly bool _localizeName;
        #endregion

        /// <summary>
        /// Gets the supported enums.
        /// </summary>
        /// <value>The supported enums.</value>
        public virtual IList<EnumDisplayValue> SupportedEnums { get; } = new ObservableCollection<EnumDisplayValue>();

        public EnumPropertyEditorItem(PropertyEditorItemContext editorContext, bool localizeName = true)
            : base(editorContext)
        {
            if (editorContext == null)
            {
                throw new ArgumentNullException(nameof(editorContext));
            }

            _localizeName = localizeName;
            SetSupportedEnums((editorContext as EnumPropertyEditorItemContext)?.SupportedEnums);
        }

        public override Object Value
        {
            get
            {
                // A binding passes through; otherwise the result is the matching item, or null
                // when nothing matches.
                return base.Value is BindingValue ? base.Value : GetEnumItem(base.Value);
            }
            set
            {
                SetEnumItem(value);
            }
        }

        private void SetEnumItem(object value)
        {
            // Null is ignored, so clearing the selection leaves the stored value unchanged.
            if (value == null)
            {
                return;
            }
            // A value with no matching item is stored as given, so an unknown string stays a
            // string.
            var newValue = value is EnumDisplayValue
                ? ((EnumDisplayValue)value).Value
                : GetEnumItem(value)?.Value ?? value;
            if (newValue == null)
            {
                return;
            }
            base.Value = newValue;
        }

        protected EnumDisplayValue GetEnumItem(object value)
        {
            if (SupportedEnums.Count == 0)
            {
                return null;
            }

            // Matches first by value equality, then by name ignoring case, so both "left" and an
            // enum member named Left find an item named "Left". Returns null when the list is
            // empty.
            var item = SupportedEnums.FirstOrDefault(v => object.Equals(v.Value, value));
            if (item != null)
            {
                return item;
            }
            var name = value != null && value.GetType().IsEnum
                ? value.ToString()
                : value as string;
            if (!string.IsNullOrEmpty(name))
            {
                item = SupportedEnums.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            return item;
        }

        private IList<EnumDisplayValue> ConvertToDisplayValue(IList<EnumValueDefinition> supportedEnums)
        {
            return supportedEnums?.Select(ConvertToDisplayValue).ToList();
        }

        protected EnumDisplayValue ConvertToDisplayValue(EnumValueDefinition enumValueDefinition)
        {
            return new EnumDisplayValue(enumValueDefinition, GetEnumValueDisplayName(enumValueDefinition));
        }

        private string GetEnumValueDisplayName(EnumValueDefinition enumValueDefinition)
        {
            if (!_localizeName)
            {
                return enumValueDefinition.Name;
            }
            // Uses the localization key when it is non-empty, and otherwise the definition name as
            // the key.
            string key = enumValueDefinition.LocalizationKey?.Length > 0 ? enumValueDefinition.LocalizationKey : enumValueDefinition.Name;
            return Localize(key);
        }

        private string Localize(string key)
        {
            // Without a LocalizationAssembly the built-in assembly name is used. A missing or
            // empty translation falls back to the key itself.
            string assembly = LocalizationAssembly?.Length > 0 ? LocalizationAssembly : "Bellero.PropertyInspector.Localization";
            var localizationTextProvider = Context.LocalizationProvider ?? LocalizationTextProvider.Default;
            string localizedValue = localizationTextProvider.GetLocalizedText(assembly, key);
            return localizedValue?.Length > 0 ? localizedValue : key;
        }

        public void SetSupportedEnums(IList<EnumValueDefinition> supportedEnums)
        {
            var newSupportedEnums = ConvertToDisplayValue(supportedEnums);
            SetSupportedEnums(newSupportedEnums);
        }

        public void SetSupportedEnums(IList<EnumDisplayValue> displayValues)
        {
            if (displayValues == null)
            {
                SupportedEnums.Clear();
            }
            else
            {
                // Items are replaced only when their names differ, so a list with the same names
                // keeps the existing instances and their display names.
                if (!displayValues.SequenceEqual(SupportedEnums, ValueComparer))
                {
                    SupportedEnums.Clear();
                    SupportedEnums.AddRange(displayValues);
                }
            }
            // always update value since enum items might have been changed
            OnPropertyChanged(nameof(Value));
        }

        protected override void CopyPropertiesFromOverride(PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext)
        {
            // oldContext must not be null, even though it is only passed on.
            if (oldContext == null)
            {
                throw new ArgumentNullException(nameof(oldContext));
            }
            base.CopyPropertiesFromOverride(sourcePropertyItem, oldContext);

            // The source must be an EnumPropertyEditorItem, and its items are adopted under the
            // same name comparison.
            var sourceEnumPropertyEditorItem = sourcePropertyItem.Cast<EnumPropertyEditorItem>();
            IList<EnumDisplayValue> supportedEnums = sourceEnumPropertyEditorItem.SupportedEnums;
            SetSupportedEnums(supportedEnums);
        }
        public override void ApplyApplicationLanguage()
        {
            // Display names are recomputed in place on the existing items, which raise their own
            // change notifications.
            SupportedEnums.ForEach(e => e.DisplayName = GetEnumValueDisplayName(e.EnumValueDefinition));

            base.ApplyApplicationLanguage();
        }
    }

    /// <summary>
    /// Represents an enumeration value to be used in EnumPropertyEditors.
    /// </summary>
    public class EnumDisplayValue : BindableBase
    {
        private string _displayName;

        /// <summary>
        /// Creates a new instance of EnumDisplayValue.
        /// </summary>
        /// <param name="enumValueDefinition">The enum value definition.</param>
        /// <param name="displayName">The value's display name used in the editor.</param>
        public EnumDisplayValue(EnumValueDefinition enumValueDefinition, string displayName)
        {
            // Both the definition and the display name are required.
            EnumValueDefinition = enumValueDefinition ?? throw new ArgumentNullException(nameof(enumValueDefinition));
            _displayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
        }

        public EnumValueDefinition EnumValueDefinition { get; }

        public string Name => EnumValueDefinition.Name;

        public object Value => EnumValueDefinition.Value;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                // Null display names are rejected here, as in the constructor.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                SetProperty(ref _displayName, value, nameof(DisplayName));
            }
        }
    }
}
