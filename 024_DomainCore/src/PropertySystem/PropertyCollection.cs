using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Domain.Core.BindingSystem;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Holds the properties of one PropertyObject and looks them up by name, ignoring case. Dotted
    /// names are resolved through nested collections.
    /// </summary>
    public class PropertyCollection : IPropertyCollection
    {
        /// <summary>
        /// While no nested collection has been added, GetProperty skips parsing the path and does a
        /// single dictionary lookup.
        /// </summary>
        private bool _hasNestedProperties;
        
        public int Count
        {
            get { return Items.Count; }
        }

        protected List<IProperty> Items { get; }
        
        protected Dictionary<string, IProperty> Dictionary { get; }

        /// <summary>
        /// Gets the owner PropertyObject.
        /// </summary>
        protected PropertyObject PropertyObject { get; set; }

        public IProperty this[int index]
        {
            // An index out of range returns null instead of throwing.
            [SuppressMessage("Design", "CC0021:Use nameof (f)", Justification = "We cannot use nameof as the value should match the respective PropertyObject property regardless being not internal.")]
            get { return index >= 0 && index < Count ? Items[index] : null; }
        }

        [ExcludeFromCodeCoverage]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [SuppressMessage("Design", "CC0021:Use nameof (f)", Justification = "We cannot use nameof as the value should match the respective PropertyObject property regardless being not internal.")]
        [Obsolete("This method is kept for lua compatibility. Use GetValue for getting the property value or SetValue to set the value instead.")]
        public object this[string propertyFullName]
        {
            get
            {
                var propertyValue = GetValue(propertyFullName);
                // A non-binding value is returned as it is. A language-text binding returns its
                // text, and the TrendGraph Variable property returns the binding text. Any other
                // binding returns the resolved value, or the fallback value when that is null.
                if (!(propertyValue is BindingValue bindingValue))
                    return propertyValue;
                    
                switch (bindingValue.BindingType) 
                {
                    case BindingType.LanguageTableText:
                        return ExtractLanguageText(bindingValue);
                    case BindingType.Variable:
                        if (PropertyObject?.SubType == "TrendGraph" && propertyFullName == "Variable")
                            return bindingValue.BindingText;
                        break;
                }
                        
                return bindingValue.ResolvedValue ?? bindingValue.FallbackValue;
            }
            set
            {
                // Writes to a bound property are ignored silently, so the binding is kept.
                if (GetValue(propertyFullName) is BindingValue) 
                    return;
                 
                SetValue(propertyFullName, value);
            }
        }

        public int ListStartIndex { get; }

        public PropertyCollection(PropertyObject propertyObject, IEnumerable<IProperty> properties, int listStartIndex = 0)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            ListStartIndex = listStartIndex;
            PropertyObject = propertyObject ?? throw new ArgumentNullException(nameof(propertyObject));

            // When the count cannot be known, both stores start with a capacity of 1 and grow as
            // needed.
            var numOfItems = 1;
            if (properties is ICollection<IProperty> collection1)
            {
                numOfItems = collection1.Count;
            }
            else if (properties is IReadOnlyCollection<IProperty> collection2)
            {
                numOfItems = collection2.Count;
            }

            // Names are compared ignoring case, so names that differ only by case count as
            // duplicates and throw when added.
            Dictionary = new Dictionary<string, IProperty>(numOfItems, StringComparer.OrdinalIgnoreCase);
            Items = new List<IProperty>(numOfItems);
            AddProperties(properties);
        }

        public IEnumerator<IProperty> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void ClearProperties()
        {
            foreach (IProperty p in this)
            {
                p.IsAddedInCollection = false;
                OnPropertyRemoved(p);
            }

            Items.Clear();
            Dictionary.Clear();
            _hasNestedProperties = false;
        }

        [SuppressMessage("Design", "CC0021:Use nameof", Justification = "We cannot use nameof as the value should match the PropertyObject's property name and it is not public.")]
        protected virtual void AddProperty(IProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // The flag stops a property from being placed in two collections at once.
            if (property.IsAddedInCollection)
            {
                // 1) A property cannot belong to more than 1 objects.
                // 2) Remove the property from it's current parent before adding it to another parent.
                throw new InvalidOperationException("Property already belongs to another object.");
            }

            // Properties list has preference in case thee property is a VisualList and properties added using params name
            // i.e. Palette_0, Palette_0.Stack_0 etc. For more info see: IPropertyObject.PropertyGroups.
            var key = property.Name;

            // The dictionary is updated first, so a duplicate name throws before the list or the
            // flag changes.
            Dictionary.Add(key, property);
            Items.Add(property);

            property.IsAddedInCollection = true;
            OnPropertyAdded(property);

            // Once set, this flag only goes back to false when the collection is cleared, even if
            // nested properties are removed later.
            if (property is IPropertyCollection)
            {
                _hasNestedProperties = true;
            }
        }

        [SuppressMessage("Design", "CC0021:Use nameof", Justification = "We cannot use nameof as the value should match the PropertyObject's property name and it is not public.")]
        protected virtual IProperty RemoveProperty(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            IProperty property = this[index];

            // Properties list has preference in case thee property is a VisualList and properties added using params name
            // i.e. palette_0, palette_0.stack_0 etc. For more info see: IPropertyObject.PropertyGroups.
            var key = property.Name;

            // If the name was changed after the property was added, the dictionary lookup fails
            // and the method throws before the list is modified.
            if (!Dictionary.Remove(key))
            {
                // Using directly modified property fullname as key will cause mismatch in result.
                // Perform GetProperty() operation with the modified property name to confirm the error.
                throw new InvalidOperationException("Collection does not contains element with the key. The key may be modified after it is added to the collection.");
            }

            Items.RemoveAt(index);

            property.IsAddedInCollection = false;
            OnPropertyRemoved(property);

            return property;
        }

        private void AddProperties(IEnumerable<IProperty> properties)
        {
            foreach (IProperty p in properties)
            {
                AddProperty(p);
            }
        }

        protected virtual void OnPropertyAdded(IProperty property)
        {
        }

        protected virtual void OnPropertyRemoved(IProperty property)
        {
        }

        // For backward compatibility.
        private static LangTextValue ExtractLanguageText(BindingValue bindingValue)
        {
            if (string.IsNullOrEmpty(bindingValue.BindingText))
                return null;

            // Keeps the text after the first ':', for example "Table:Hello" gives "Hello"; text
            // without ':' is used whole.
            int index = bindingValue.BindingText.IndexOf(':');
            return index < 0 ? new LangTextValue(bindingValue.BindingText) : new LangTextValue(bindingValue.BindingText.Substring(index + 1));
        }

        /// <summary>
        /// Gets the property that has the given propertName without resolving any nested properties. i.e. Gets the property with the given name.
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        /// <returns></returns>
        protected internal IProperty GetDirectProperty(string propertyName)
        {
            return Dictionary.TryGetValue(propertyName, out IProperty property) ? property : null;
        }

        IProperty IPropertyCollection.GetDirectProperty(string propertyName) => GetDirectProperty(propertyName);

        /// <summary>
        /// Gets the underlying raw value of the given property.
        /// </summary>
        /// <param name="propertyFullName"></param>
        /// <returns></returns>
        public object GetValue(string propertyFullName)
        {
            var property = GetProperty(propertyFullName);
            return property?.GetValue();
        }

        /// <summary>
        /// Sets the value of a SingleValueProperty. This does not support set of VisualProperty and ControlPointCollectionProperty.
        /// </summary>
        /// <param name="propertyFullName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetValue(string propertyFullName, object value)
        {
            var property = GetProperty(propertyFullName);
            if (property == null)
                return false;

            if (property is ISingleValueProperty singleValueProperty)
            {
                singleValueProperty.SetValue(value);
            }
            else
            {
                // Non-single-value properties throw here, while a missing property returns false.
                throw new InvalidOperationException("Only primitive/enum values can be set via SetValue method.");
            }

            return true;
        }

        /// <summary>
        /// Resets the value of a SingleValueProperty. This does not support set of VisualProperty and ControlPointCollectionProperty.
        /// </summary>
        /// <param name="propertyFullName"></param>
        /// <returns></returns>
        public bool ResetValue(string propertyFullName)
        {
            var property = GetProperty(propertyFullName);
            if (property == null)
                return false;

            return property.ResetValue();
        }

        /// <summary>
        /// Gets the property by splitting the given property name by their path.
        /// </summary>
        /// <param name="propertyFullName">Full name of the property. It should contain the path to the property name separated using a dot (.)</param>
        /// <returns></returns>
        public IProperty GetProperty(string propertyFullName)
        {
            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            if (!_hasNestedProperties)
            {
                return GetDirectProperty(propertyFullName);
            }

            IPropertyCollection properties = this;
            IProperty foundProperty = null;
            // Each segment of the dotted path is looked up in the collection of the segment before
            // it. Reaching a property that is not a collection before the path ends gives null.
            foreach (var propertyName in PropertyExtensions.EnumeratePropertyNames(propertyFullName))
            {
                if (properties == null)
                    return null;

                foundProperty = properties.GetDirectProperty(propertyName);
                if (foundProperty == null)
                    return null;

                properties = foundProperty as IPropertyCollection;
            }

            return foundProperty;
        }
    }
}
