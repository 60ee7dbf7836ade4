/*
 * Keeps PropertyInfo entries keyed by full name, ignoring case, in a dictionary that is created
 * only on the first write. Read paths check for the missing dictionary and answer as if empty, so
 * reading never allocates. Every public write first checks the read-only flag, and only the shared
 * Empty instance is read-only. Typed reads look up the raw value and then pass it to
 * PrimitiveValueConverter, and ObjectMetadata is itself read that way from a reserved entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common
{
    [Serializable]
    public class PropertyInfoCollection: IEnumerable<PropertyInfo>
    {
        /// <summary>
        /// Not serialized, so after deserialization the getter reads it again from the stored
        /// entries.
        /// </summary>
        [NonSerialized]
        private ObjectMetadata _objectMetadata;

        /// <summary>
        /// Метаданные зарегистрированного типа объекта
        /// </summary>
        public ObjectMetadata ObjectMetadata
        {
            get
            {
                // Caches only a non-null result, so while the "@ObjectMetadata" entry is missing
                // or not convertible, every call looks it up again.
                return _objectMetadata ?? (_objectMetadata =
                    GetPropertyValueOrDefault<ObjectMetadata>("@ObjectMetadata", null));
            }
        }

        protected IDictionary<string, PropertyInfo> ItemsCollection { get; private set; }

        public virtual PropertyInfo this[string key]
        {
            get
            {
                // A collection with no dictionary yet reports every key as missing, just as the
                // dictionary indexer does for an absent key.
                if (ItemsCollection == null)
                    throw new KeyNotFoundException();

                return ItemsCollection[key];
            }
            set
            {
                CheckIsReadOnly();
                // Adds or overwrites under the given key, which is not checked against
                // value.PropertyFullName.
                Items[key] = value ?? throw new ArgumentNullException("value");
            }
        }

        protected internal IDictionary<string, PropertyInfo> Items
        {
            get
            {
                // Case-insensitive keys mean "Name" and "name" are the same entry.
                return ItemsCollection ?? (ItemsCollection =
                    new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Проверяет наличие элементов в коллекции
        /// </summary>
        /// <returns>
        /// true, если в коллекции есть хотя бы один элемент; false - если коллекция пуста
        /// </returns>
        public virtual bool Any()
        {
            // Reads the backing property so that an empty collection does not create its
            // dictionary.
            IDictionary<string, PropertyInfo> items = ItemsCollection;

            return items != null && items.Count > 0;
        }

        /// <summary>
        /// Возвращает признак доступности коллекции записи
        /// </summary>
        public bool IsReadOnly
        {
            // Reference comparison, so only the shared Empty instance is read-only, even though
            // other instances may also be empty.
            get { return this == Empty; }
        }

        public PropertyInfoCollection()
        {
        }

        /// <summary>
        /// Инициализирует экземпляр <see cref="Common.PropertyInfoCollection"/>
        /// указанными свойствами
        /// </summary>
        public PropertyInfoCollection(IEnumerable<PropertyInfo> items)
        {
            if (items != null)
                AddRange(items);
        }

        /// <summary>
        /// Добавляет указанное свойство
        /// </summary>
        /// <param name="propertyInfo">Добавляемое свойство. Не может быть пустой ссылкой</param>
        /// <exception cref="ArgumentNullException">
        /// propertyInfo является null.
        /// </exception>
        public void Add(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");

            // Dictionary.Add throws ArgumentException on a duplicate key, including one that
            // differs only in case.
            CheckIsReadOnly();
            AddItem(propertyInfo);
        }

        public bool TryGetPropertyValue<T>(string propertyName, out T value)
        {
            // A value that is present but cannot be converted returns the converter's result, not
            // the lookup's.
            if (TryGetPropertyValue(propertyName, out object rawValue))
                return PrimitiveValueConverter.TryConvert(rawValue, out value);

            value = default;

            return false;
        }

        public bool TryGetPropertyValue(string propertyName, out object value)
        {
            if (TryGetValue(propertyName, out PropertyInfo propInfo))
            {
                value = propInfo.Value;

                return true;
            }

            value = null;

            return false;
        }

        public T GetPropertyValueOrDefault<T>(string propertyName, T defaultValue = default)
            => TryGetPropertyValue<T>(propertyName, out var value) ? value : defaultValue;

        protected virtual void AddItem(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");

            Items.Add(propertyInfo.PropertyFullName, propertyInfo);
        }

        public void AddRange(IEnumerable<PropertyInfo> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Checked once before the loop, and a null entry throws partway through, leaving the
            // items before it added.
            CheckIsReadOnly();

            foreach (PropertyInfo item in items)
            {
                if (item == null)
                    throw new ArgumentException("Collection contains null entries.", "items");

                AddItem(item);
            }
        }

        public void Clear()
        {
            CheckIsReadOnly();
            ClearItems();
        }

        public bool Contains(PropertyInfo propertyInfo)
            => propertyInfo != null && ContainsKey(propertyInfo.PropertyFullName);

        public virtual bool ContainsKey(string propertyFullName)
            => ItemsCollection?.ContainsKey(propertyFullName) == true;

        public virtual bool TryGetValue(string propertyFullName, out PropertyInfo propertyInfo)
        {
            if (ItemsCollection != null)
                return ItemsCollection.TryGetValue(propertyFullName, out propertyInfo);

            propertyInfo = null;

            return false;
        }

        internal virtual bool ReplaceValueInternal(string propertyFullName, object value)
        {
            if (!ItemsCollection.TryGetValue(propertyFullName, out PropertyInfo propInfo))
                return false;

            // Changes the stored PropertyInfo object itself, so any other reference to that
            // instance sees the new value.
            propInfo.SetValueInternal(value);

            return true;
        }

        /// <summary>
        /// Does nothing when no dictionary exists; values are copied in the dictionary's
        /// enumeration order.
        /// </summary>
        public void CopyTo(PropertyInfo[] array, int arrayIndex)
            => ItemsCollection?.Values.CopyTo(array, arrayIndex);

        public bool Remove(PropertyInfo propertyInfo)
        {
            // The null check runs before the read-only check, so a null argument throws
            // ArgumentNullException even on Empty.
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");

            return RemoveByKey(propertyInfo.PropertyFullName);
        }

        public bool RemoveByKey(string propertyFullName)
        {
            if (propertyFullName == null)
                throw new ArgumentNullException("propertyFullName");

            CheckIsReadOnly();

            return RemoveItem(propertyFullName);
        }

        protected virtual bool RemoveItem(string propertyFullName) =>
            ItemsCollection?.Remove(propertyFullName) == true;

        protected virtual void ClearItems()
            => ItemsCollection?.Clear();

        public virtual IEnumerator<PropertyInfo> GetEnumerator()
        {
            IEnumerable<PropertyInfo> items = ItemsCollection?.Values;

            // A collection that has never been written to yields an empty sequence.
            return (items ?? Enumerable.Empty<PropertyInfo>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void CheckIsReadOnly()
        {
            if (IsReadOnly)
                throw new InvalidOperationException("Collection is read-only.");
        }

        public void SetValue(string propertyName, object value, string type)
        {
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            // Goes through the indexer setter, so it applies the read-only check and replaces any
            // entry whose key matches regardless of case.
            this[propertyName] = new PropertyInfo(propertyName, value, type);
        }

        public void SetValue(string propertyName, object value, PrimitiveType type)
            => SetValue(propertyName, value, type.ToString());

        /// <summary>
        /// Sets the value with the primitive type taken from the value's runtime type; a null value
        /// or one with no primitive type is stored with a null type.
        /// </summary>
        public void SetValue(string propertyName, object value)
            => SetValue(propertyName, value, value?.GetType().ToPrimitiveType()?.ToString());

        /// <summary>
        /// Shared read-only instance; Add, AddRange, Clear, RemoveByKey and the indexer setter all
        /// throw InvalidOperationException on it.
        /// </summary>
        public static readonly PropertyInfoCollection Empty = new PropertyInfoCollection();
    }
}
