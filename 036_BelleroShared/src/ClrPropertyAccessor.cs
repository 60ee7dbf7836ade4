/*
 * Provides cached access to an object's properties by name, and a per-type cache of which public
 * properties carry DataMemberAttribute and how they serialize. The non-generic base keeps one
 * accessor per runtime type in a static ConcurrentDictionary and creates ClrPropertyAccessor<T>
 * through reflection, so all callers asking for the same type share one instance. Each
 * ClrPropertyAccessor<T> builds its table of names to accessors on the first get, set or check,
 * turning getter and setter methods into strongly typed delegates wrapped by a nested
 * PropertyAccessor. The object-typed overrides cast the instance and forward to the TType
 * overloads, which do the null checks and lookups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Bellero.Shared.Extensions;

namespace Bellero.Shared
{
    #region ClrPropertyAccessor

    public abstract class ClrPropertyAccessor
    {
        /// <summary>
        /// Open generic delegate shapes, closed per property in InitializeCache as Func&lt;TType,
        /// TValue&gt; for getters and Action&lt;TType, TValue&gt; for setters, with the instance as
        /// the first argument.
        /// </summary>
        protected static readonly Type GenericGetterType = typeof(Func<,>);
        protected static readonly Type GenericSetterType = typeof(Action<,>);

        /// <summary>
        /// Serialization metadata per type, keyed inside by serialized name; each entry is filled
        /// on first request and kept for the life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertySerializationInfo>>
            PropertySerializationInfo = new ConcurrentDictionary<Type, Dictionary<string, PropertySerializationInfo>>();

        /// <summary>
        /// One accessor per type; under contention GetOrAdd may run the factory more than once, but
        /// only one result is stored and returned to every caller.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ClrPropertyAccessor> Accessors =
            new ConcurrentDictionary<Type, ClrPropertyAccessor>();

        public abstract object GetValue(object instance, string propertyName, bool throwException = false);

        public abstract bool CanGetValue(object instance, string propertyName);

        public abstract bool CanSetValue(object instance, string propertyName);

        public abstract void SetValue(object instance, string propertyName, object value, bool throwException = false);

        public abstract void ResetToDefault(object instance, string propertyName, bool throwException = false);

        public static ClrPropertyAccessor CreateAccessor(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Builds ClrPropertyAccessor<type> through its parameterless constructor, so
            // typeof(Order) yields a ClrPropertyAccessor<Order>, which is what the cast in
            // CreateAccessor<T> relies on.
            return Accessors.GetOrAdd(type,
                  _ => (ClrPropertyAccessor)Activator.CreateInstance(typeof(ClrPropertyAccessor<>).MakeGenericType(type)));
        }

        public static ClrPropertyAccessor<T> CreateAccessor<T>()
        {
            return (ClrPropertyAccessor<T>)CreateAccessor(typeof(T));
        }

        public static ICollection<PropertySerializationInfo> GetPropertiesToSerialize(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return PropertySerializationInfo.GetOrAdd(type, _ => GetPropertiesToSerializeImpl(type)).Values;
        }

        public static PropertySerializationInfo GetPropertySerializationInfo(Type type, string propertyName)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // Matches propertyName against the serialized name, not the CLR property name, and
            // returns null when no marked property uses it.
            return !PropertySerializationInfo.GetOrAdd(type, _ => GetPropertiesToSerializeImpl(type))
                .TryGetValue(propertyName, out var info) ? null : info;
        }

        /// <summary>
        /// Keeps readable public instance properties whose DataMemberAttribute is found, inherited
        /// ones included; ToDictionary throws ArgumentException if two of them end up with the same
        /// serialized name.
        /// </summary>
        private static Dictionary<string, PropertySerializationInfo> GetPropertiesToSerializeImpl(Type type)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead)
                .Select(property => new { property, dataMember = property.GetCustomAttribute<DataMemberAttribute>(true) })
                .Where(c => c.dataMember != null)
                .Select(c => CreateSerializationInfo(c.property, c.dataMember))
                .ToDictionary(info => info.NameToSerialize);
        }

        private static PropertySerializationInfo CreateSerializationInfo(PropertyInfo property,
              DataMemberAttribute dataMember)
        {
            // A DefaultValueAttribute wins over the type default, so [DefaultValue(5)] on an int
            // property records 5 rather than what GetDefaultValue returns for int.
            var defaultValueAttribute = property.GetCustomAttribute<DefaultValueAttribute>(true);
            var defaultValue = defaultValueAttribute == null
                  ? property.PropertyType.GetDefaultValue()
                  : defaultValueAttribute.Value;

            return new PropertySerializationInfo(property.Name, dataMember.Name, dataMember.EmitDefaultValue,
                  defaultValue, property.PropertyType);
        }
    }

    #endregion

    /// <summary>
    /// Immutable description of one serializable property, as read from its DataMemberAttribute and
    /// optional DefaultValueAttribute.
    /// </summary>
    public class PropertySerializationInfo
    {
        private readonly string _nameToSerialize;

        internal PropertySerializationInfo(string propertyName, string nameToSerialize, bool emitDefault,
              object defaultValue, Type propertyType)
        {
            PropertyName = propertyName;
            _nameToSerialize = nameToSerialize;
            EmitDefault = emitDefault;
            DefaultValue = defaultValue;
            PropertyType = propertyType;
        }

        public string PropertyName { get; }

        /// <summary>
        /// Falls back to the CLR name when DataMember.Name is null or empty, so a bare [DataMember]
        /// on Title serializes as Title.
        /// </summary>
        public string NameToSerialize => string.IsNullOrEmpty(_nameToSerialize) ? PropertyName : _nameToSerialize;

        public bool EmitDefault { get; }

        public object DefaultValue { get; }

        public Type PropertyType { get; }
    }

    public class ClrPropertyAccessor<TType> : ClrPropertyAccessor
    {
        private static readonly Type GenericAccessorType = typeof(PropertyAccessor<>);

        /// <summary>
        /// Property name to accessor, built on first use; Lazy's default mode lets only one thread
        /// run InitializeCache.
        /// </summary>
        private readonly Lazy<Dictionary<string, IPropertyAccessor>> _accessorCache;

        public ClrPropertyAccessor()
        {
            _accessorCache = new Lazy<Dictionary<string, IPropertyAccessor>>(InitializeCache);
        }

        public object GetValue(TType instance, string propertyName, bool throwException = false)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            // Names are matched exactly and case-sensitively, since the cache is a Dictionary with
            // the default string comparer.
            var accessor = GetAccessor(propertyName);
            if (accessor != null && accessor.HasGetter)
                return accessor.GetValue(instance);

            // Unknown names and write-only properties both land here, giving null, or
            // MissingMethodException when throwException is set.
            if (throwException)
                throw new MissingMethodException(typeof(TType).FullName, propertyName);

            return null;
        }

        public override object GetValue(object instance, string propertyName, bool throwException = false)
        {
            // A null instance passes the cast for reference types and is then rejected by the
            // typed overload; an object of another type throws InvalidCastException here.
            return GetValue((TType)instance, propertyName, throwException);
        }

        /// <summary>
        /// Returns false for unknown or read-only properties unless throwException is set; the
        /// value must already be of the exact property type, because the accessor casts it without
        /// conversion.
        /// </summary>
        public bool SetValue(TType instance, string propertyName, object value, bool throwException = false)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            var accessor = GetAccessor(propertyName);
            if (accessor == null || !accessor.HasSetter)
            {
                if (throwException)
                    throw new MissingMethodException(typeof(TType).FullName, propertyName);

                return false;
            }

            accessor.SetValue(instance, value);
            return true;
        }

        public bool ResetToDefault(TType instance, string propertyName, bool throwException = false)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            var accessor = GetAccessor(propertyName);
            if (accessor == null || !accessor.HasSetter)
            {
                if (throwException)
                    throw new MissingMethodException(typeof(TType).FullName, propertyName);

                return false;
            }

            object defaultValue = null;

            // Non-nullable value types get their zero value, such as 0 for int or false for bool,
            // because the accessor's cast cannot unbox null into them; reference types and
            // Nullable<T> get null. DefaultValueAttribute is not consulted here.
            if (accessor.PropertyType.IsValueType && Nullable.GetUnderlyingType(accessor.PropertyType) == null)
                defaultValue = Activator.CreateInstance(accessor.PropertyType);

            accessor.SetValue(instance, defaultValue);
            return true;
        }

        public override bool CanGetValue(object instance, string propertyName)
        {
            return CanGetValue((TType)instance, propertyName);
        }

        public bool CanGetValue(TType instance, string propertyName)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            var accessor = GetAccessor(propertyName);

            return accessor != null && accessor.HasGetter;
        }

        public override bool CanSetValue(object instance, string propertyName)
        {
            return CanSetValue((TType)instance, propertyName);
        }

        public bool CanSetValue(TType instance, string propertyName)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            var accessor = GetAccessor(propertyName);

            return accessor != null && accessor.HasSetter;
        }

        public override void SetValue(object instance, string propertyName, object value, bool throwException = false)
        {
            // The bool result of the typed overload is dropped, so callers of the object API learn
            // of a failure only through throwException.
            SetValue((TType)instance, propertyName, value, throwException);
        }

        public override void ResetToDefault(object instance, string propertyName, bool throwException = false)
        {
            ResetToDefault((TType)instance, propertyName, throwException);
        }

        private IPropertyAccessor GetAccessor(string propertyName)
        {
            return !_accessorCache.Value.TryGetValue(propertyName, out var accessor) ? null : accessor;
        }

        private static Dictionary<string, IPropertyAccessor> InitializeCache()
        {
            var type = typeof(TType);

            // Public and non-public instance properties are included, so private properties can
            // also be read and written by name.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            var cache = new Dictionary<string, IPropertyAccessor>(properties.Length);

            foreach (var property in properties)
            {
                // Indexers are skipped because their accessors take index arguments that the
                // two-parameter delegate shapes cannot carry.
                if (property.GetIndexParameters().Length != 0)
                    continue;

                var getMethod = property.GetGetMethod(true);
                Delegate getter = null;
                if (getMethod != null)
                {
                    // A null target makes an open-instance delegate, so one delegate serves every
                    // TType instance; non-public getters are found because GetGetMethod is called
                    // with true.
                    getter = Delegate.CreateDelegate(GenericGetterType.MakeGenericType(type, property.PropertyType),
                          null, getMethod);
                }

                var setMethod = property.GetSetMethod(true);
                Delegate setter = null;
                if (setMethod != null)
                {
                    // A property with no set accessor leaves setter null, which HasSetter later
                    // reports as not writable.
                    setter = Delegate.CreateDelegate(GenericSetterType.MakeGenericType(type, property.PropertyType),
                          null, setMethod);
                }

                // PropertyAccessor<> is nested in a generic class, so its definition takes two
                // type arguments, TType and TValue, matching the delegate types built above.
                var accessor =
                      Activator.CreateInstance(GenericAccessorType.MakeGenericType(type, property.PropertyType),
                            getter, setter, property.PropertyType) as IPropertyAccessor;

                // Indexing rather than Add means that when two enumerated properties share a name,
                // the one enumerated last replaces the earlier entry instead of throwing.
                cache[property.Name] = accessor;
            }

            return cache;
        }

        #region PropertyAccessor

        /// <summary>
        /// Typed wrapper that lets the cache hold delegates of different TValue behind one
        /// non-generic interface; values are boxed only in GetValue and unboxed only in SetValue.
        /// </summary>
        private sealed class PropertyAccessor<TValue> : IPropertyAccessor
        {
            private readonly Func<TType, TValue> _getter;
            private readonly Action<TType, TValue> _setter;

            public bool HasGetter => _getter != null;

            public bool HasSetter => _setter != null;

            public Type PropertyType { get; }

            public PropertyAccessor(Func<TType, TValue> getter, Action<TType, TValue> setter, Type propertyType)
            {
                _getter = getter;
                _setter = setter;
                PropertyType = propertyType;
            }

            public object GetValue(TType instance)
            {
                return _getter(instance);
            }

            public void SetValue(TType instance, object value)
            {
                // Plain cast with no conversion: a boxed int sent to a long property throws
                // InvalidCastException.
                _setter(instance, (TValue)value);
            }
        }

        #endregion

        #region IPropertyAccessor

        private interface IPropertyAccessor
        {
            Type PropertyType { get; }

            bool HasGetter { get; }

            bool HasSetter { get; }

            object GetValue(TType instance);

            void SetValue(TType instance, object value);
        }

        #endregion
    }
}
