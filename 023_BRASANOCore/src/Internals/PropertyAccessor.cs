/*
 * Gives uniform, name-based read access to a value that may be a property collection, a
 * dictionary, another object with a string indexer, or a plain primitive. The indexer chooses the
 * lookup from the source's runtime type. The generic getters convert its result with TryConvert
 * and differ only in what they return when conversion fails: default(T), a caller-chosen default,
 * or null.
 */
using System;
using Domain.Core.Common;
using System.Collections.Generic;
using System.Collections;
using BelleRo.ScreenDesigner.Core.Contracts;
using Domain.Core.PropertySystem;

namespace BRASANO.Core.Internals
{
    public class PropertyAccessor
    {
        readonly dynamic _source;
        readonly TypeCode _typeCode;

        public object this[string propertyName]
        {
            get
            {
                if (_source == null)
                {
                    return null;
                }

                // Any source whose type code is not Object, such as a string or an int, is
                // returned whatever name is asked; a source of "abc" gives "abc" for every
                // property.
                if (_typeCode != TypeCode.Object)
                {
                    return _source;
                }
                if (_source is IPropertyCollection)
                {
                    return ((IPropertyCollection) _source)[propertyName];
                }
                if (_source is IDictionary)
                {
                    return ((IDictionary) _source)[propertyName];
                }
                // Resolved at run time through dynamic binding, so a source type without a string
                // indexer makes this throw.
                return _source[propertyName];
            }
        }

        public T GetValue<T>(string propertyName)
        {
            T value;
            if (!this[propertyName].TryConvert(out value))
            {
                return default(T);
            }
            return value;
        }

        public T GetValueOrDefault<T>(string propertyName, T defaultValue = default(T))
        {
            T value;
            if (!this[propertyName].TryConvert(out value))
            {
                return defaultValue;
            }

            return value;
        }

        public T? GetValueOrNull<T>(string propertyName) where T : struct
        {
            T value;
            if (!this[propertyName].TryConvert(out value))
            {
                return null;
            }

            return value;
        }

        private PropertyAccessor(object source)
        {
            _source = source;
            if (source != null)
            {
                _typeCode = Type.GetTypeCode(source.GetType());
            }
        }


        public static PropertyAccessor Create(object source)
        {
            // An existing accessor is returned as is, so wrapping a value twice changes nothing.
            var propertyAccessor = source as PropertyAccessor;

            return propertyAccessor ?? new PropertyAccessor(source);
        }
    }
}
