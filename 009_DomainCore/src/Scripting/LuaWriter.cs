/*
 * Turns an object graph into Lua table-constructor text, by default prefixed with "return" so the
 * output is a loadable chunk. WriteValue picks a form for each value in order: nil for nulls,
 * literals for booleans and numbers, escaped quoted strings for text, dates and a few known
 * structs, then the option converters, then ILuaSerializableValue, and finally a table. That table
 * is built from key/value pairs, a dictionary, a sequence or a CLR object's public readable
 * properties. _currentLevel counts open tables and drives both indentation and, under
 * ExcludeReturn, the dropping of the outermost braces. Property metadata is cached per type in a
 * static dictionary shared by all writers.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Marks a dictionary key that is always written in the bracketed, quoted form ["..."], never
    /// as a bare field name, even when it is a valid identifier. Equality compares the wrapped
    /// strings ordinally.
    /// </summary>
    public sealed class LuaKey : IEquatable<LuaKey>
    {
        private readonly string _value;

        private LuaKey(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Converting a null string gives a LuaKey holding null, not a null reference;
        /// WriteKeyValuePairs then rejects it as an empty key.
        /// </summary>
        public static implicit operator LuaKey(string value)
        {
            return new LuaKey(value);
        }

        public static implicit operator string(LuaKey key)
        {
            // A null LuaKey converts to a null string.
            return key?._value;
        }

        public bool Equals(LuaKey other)
        {
            return other != null && other._value == _value;
        }

        public override bool Equals(object obj) => Equals(obj as LuaKey);

        /// <summary>
        /// Null-valued keys hash to 0, which matches Equals, where two null-valued keys compare
        /// equal.
        /// </summary>
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;

        public override string ToString() => _value;
    }

    public class LuaWriter : IDisposable
    {
        private const string Nil = "nil";
        /// <summary>
        /// Exact, case-sensitive matches make IsMemberName reject a key, so "end" is written as
        /// ["end"] while "End" may stay bare.
        /// </summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.Ordinal) {
            "and",
            "break",
            "cast",
            "const",
            "do",
            "else",
            "elseif",
            "end",
            "false",
            "for",
            "function",
            "goto",
            "if",
            "in",
            "local",
            "nil",
            "not",
            "or",
            "repeat",
            "return",
            "then",
            "true",
            "until",
            "while"
        };

        /// <summary>
        /// Filled once per type and shared across instances and threads; the stored
        /// LuaOutputAttribute objects are modified only while CreateLuaPropertyInfo builds them.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IList<LuaOutputAttribute>> PropertyInfoCache =
            new ConcurrentDictionary<Type, IList<LuaOutputAttribute>>();

        /// <summary>
        /// A number string containing any of these already reads as a float in Lua, so
        /// WriteFloatingPointString leaves it unchanged.
        /// </summary>
        private static readonly char[] FloatingPointIdentifiers = new[] { '.', 'e', 'E' };
        private readonly TextWriter _writer;
        private readonly LuaWriterOptions _options;
        /// <summary>
        /// Number of currently open tables: 0 before the first "{" and back to 0 after its matching
        /// "}".
        /// </summary>
        private int _currentLevel;

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None keeps others from opening
        /// it until the writer is disposed.
        /// </summary>
        public LuaWriter(string file, LuaWriterOptions options = null) : this(CreateFileStream(file), options)
        {
        }

        /// <summary>
        /// The StreamWriter created here is disposed with the writer, which also closes the stream.
        /// </summary>
        public LuaWriter(Stream stream, LuaWriterOptions options = null) : this(CreateWriter(stream), options)
        {
        }

        public LuaWriter(TextWriter writer, LuaWriterOptions options = null)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            // Options are copied, so later edits to the caller's options object, including its
            // converter list, do not reach this writer.
            _options = options == null ? new LuaWriterOptions() : new LuaWriterOptions(options);
        }

        private static TextWriter CreateWriter(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            return new StreamWriter(stream);
        }

        private static Stream CreateFileStream(string file)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            return new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        /// <summary>
        /// Dispose(false) releases nothing, so text buffered in _writer is not flushed here;
        /// Dispose must be called for that.
        /// </summary>
        ~LuaWriter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing closes _writer, including a TextWriter supplied by the caller.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _writer.Dispose();
            }
        }

        /// <summary>
        /// Null is rejected only at the top; nested nulls become nil. With default options, an
        /// object whose only property A is 1 gives "return {", a newline, a tab and "A = 1", a
        /// newline and "}". With ExcludeReturn set, the same object gives only a newline, "A = 1"
        /// and a newline, because the outer braces and one indent level are dropped. Nothing is
        /// flushed here.
        /// </summary>
        public void WriteObject(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (!_options.ExcludeReturn)
            {
                _writer.Write(_options.Indented ? "return " : "return");
            }

            WriteValue(obj);
        }

        /// <summary>
        /// Dispatches on the type code, with Nullable&lt;T&gt; treated as T; composite values
        /// recurse back here for every nested value.
        /// </summary>
        private void WriteValue(object value)
        {
            if (value == null)
            {
                _writer.Write(Nil);
                return;
            }

            var type = value.GetType();
            var typeCode = GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.DBNull:
                    _writer.Write(Nil);
                    break;
                case TypeCode.Boolean:
                    WriteBoolean((bool) value);
                    break;
                case TypeCode.String:
                    WriteStringCore((string) value);
                    break;
                // A char is written as a one-character string, so 'x' becomes "x".
                case TypeCode.Char:
                    WriteStringCore(value.ToString());
                    break;
                // No ".0" is appended, so the int 5 stays 5, while the double 5.0 becomes 5.0.
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // Integers are formatted with the invariant culture, like floating-point values.
                    _writer.Write(((IFormattable) value).ToString(null, CultureInfo.InvariantCulture));
                    break;
                case TypeCode.Single:
                    WriteSingle((float) value);
                    break;
                case TypeCode.Double:
                    WriteDouble((double) value);
                    break;
                // Decimal keeps its scale: 5m becomes 5.0 and 5.10m becomes 5.10.
                case TypeCode.Decimal:
                    WriteFloatingPointString(((decimal) value).ToString(CultureInfo.InvariantCulture));
                    break;
                case TypeCode.DateTime:
                    WriteDateTime((DateTime) value);
                    break;
                case TypeCode.Object:
                    // Order matters: Guid, TimeSpan, DateTimeOffset and LuaString are handled
                    // before any converter is consulted, and converters before
                    // ILuaSerializableValue. A converter registered for one of those known types
                    // is therefore never used.
                    if (!WriteIfKnownType(type, value) && !TryWriteUsingConverter(type, value))
                    {
                        if (value is ILuaSerializableValue luaSerializable)
                        {
                            // The serialized form is dispatched again from the top, so it may
                            // itself be a primitive, a table or another ILuaSerializableValue.
                            value = luaSerializable.Serialize();
                            WriteValue(value);
                        }
                        else
                        {
                            WriteObject(type, value);
                        }
                    }
                    break;
                case TypeCode.Empty:
                    break;
                default:
                    throw new NotSupportedException("Type not supported.");
            }
        }

        private void WriteBoolean(bool val)
        {
            _writer.Write(val ? "true" : "false");
        }

        /// <summary>
        /// Value is written with no escaping, so when WrapInQuotes is false it lands in the output
        /// as raw Lua text.
        /// </summary>
        private void WriteWrappedString(LuaString value)
        {
            if (value.WrapInQuotes)
            {
                _writer.Write("\"");
            }

            _writer.Write(value.Value);

            if (value.WrapInQuotes)
            {
                _writer.Write("\"");
            }
        }

        /// <summary>
        /// Only NUL, backslash, double quote, CR, LF and tab are escaped; every other character,
        /// including other control and non-ASCII characters, is written as is. For example, a, CR,
        /// LF, b becomes "a\nb" with a literal backslash-n.
        /// </summary>
        private void WriteStringCore(string str, bool wrapInQuotes = true)
        {
            if (wrapInQuotes)
            {
                _writer.Write("\"");
            }

            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                switch (c)
                {
                    case '\0': // Null
                        _writer.Write("\\x00");
                        continue;
                    case '\\': // Reverse Solidus
                        _writer.Write("\\\\");
                        continue;
                    case '"': // Quotation Mark
                        _writer.Write("\\\"");
                        continue;
                    case '\r': // carriage return
                        // A CRLF pair is consumed as one line break, so it yields a single \n, the
                        // same as a lone CR or LF.
                        if (i < str.Length - 1 && str[i + 1] == '\n') // CRLF
                        {
                            ++i;
                        }

                        _writer.Write("\\n");
                        continue;
                    case '\n': // line feed
                        _writer.Write("\\n");
                        continue;
                    case '\t': // character tabulation
                        _writer.Write("\\t");
                        continue;
                }

                _writer.Write(c);
            }

            if (wrapInQuotes)
            {
                _writer.Write("\"");
            }
        }

        private void WriteSingle(float value)
        {
            // NaN and the infinities have no Lua literal and are written as nil, so a field
            // holding one reads back as absent.
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                _writer.Write(Nil);
            }
            else
            {
                // The invariant culture keeps '.' as the decimal separator whatever the thread
                // culture.
                WriteFloatingPointString(value.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        private void WriteDouble(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                _writer.Write(Nil);
            }
            else
            {
                WriteFloatingPointString(value.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        /// <summary>
        /// Appends ".0" when the text has no '.', 'e' or 'E', so integral values still read as
        /// floats: 3 becomes 3.0, while 2.5 and 1E+20 pass unchanged.
        /// </summary>
        private void WriteFloatingPointString(string number)
        {
            if (number.IndexOfAny(FloatingPointIdentifiers) == -1)
            {
                _writer.Write(number);
                _writer.Write(".0");
            }
            else
            {
                _writer.Write(number);
            }
        }

        private void WriteDateTime(DateTime value)
        {
            // The "o" round-trip format gives ISO 8601 text; Lua has no date literal, so it
            // becomes a quoted string.
            WriteStringCore(value.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Matches exact types only, so a subclass of LuaString falls through to the later checks.
        /// Returns true when something was written.
        /// </summary>
        private bool WriteIfKnownType(Type type, object value)
        {
            if (type == typeof(Guid))
            {
                // The "b" format writes the hyphenated hex digits inside braces.
                WriteStringCore(((Guid) value).ToString("b"));
                return true;
            }

            // The invariant "c" format turns 1 day, 2 h, 3 min and 4 s into 1.02:03:04.
            if (type == typeof(TimeSpan))
            {
                // Lua doesn't support TimeSpan in standard library
                WriteStringCore(((TimeSpan) value).ToString("c", CultureInfo.InvariantCulture));
                return true;
            }

            if (type == typeof(DateTimeOffset))
            {
                // Lua doesn't support DateTimeOffset in standard library
                WriteStringCore(((DateTimeOffset) value).ToString("o", CultureInfo.InvariantCulture));
                return true;
            }

            if (type == typeof(LuaString))
            {
                WriteWrappedString((LuaString) value);
                return true;
            }

            return false;
        }

        private bool TryWriteUsingConverter(Type type, object value)
        {
            // The first converter in list order that accepts the type wins. Its result is escaped
            // and quoted like any string and must not be null, since WriteStringCore reads its
            // Length.
            var converter = _options.Converters.FirstOrDefault(c => c.CanConvertToString(type));
            if (converter == null)
            {
                return false;
            }

            var str = converter.ConvertToString(type, value);
            WriteStringCore(str);
            return true;
        }

        private void WriteObject(Type type, object value)
        {
            // WriteStartObject and WriteEndObject bracket every branch, so each table, even an
            // empty one, raises and lowers _currentLevel symmetrically.
            WriteStartObject();

            // Case order matters: string- and LuaKey-keyed pair sequences are caught before
            // IDictionary, and IDictionary before IEnumerable. A Dictionary<string, object>
            // therefore goes through WriteKeyValuePairs, and a Hashtable becomes a keyed table
            // instead of a list of entries.
            switch (value)
            {
                case IEnumerable<KeyValuePair<string, object>> enumerableKeyValuePairs:
                    // Keys become bare names only if TreatKeyAsMember is on and they are valid
                    // identifiers.
                    WriteKeyValuePairs(enumerableKeyValuePairs.Select(k => (key: k.Key, value: k.Value)), false, false);
                    break;
                case IEnumerable<KeyValuePair<LuaKey, object>> enumerableLuaKeyValuePairs:
                    // LuaKey keys are always bracketed; a null LuaKey becomes a null string and is
                    // rejected as empty.
                    WriteKeyValuePairs(enumerableLuaKeyValuePairs.Select(k => (key: (string) k.Key, value: k.Value)), false,
                        true);
                    break;
                case IDictionary dictionary:
                    WriteNonGenericDictionary(dictionary);
                    break;
                case IEnumerable elements:
                    WriteElements(elements);
                    break;
                default:
                    WriteClrObject(type, value);
                    break;
            }

            WriteEndObject();
        }

        /// <summary>
        /// Keys go through GetKey first. A null result, or one that PrimitiveValueConverter.IsEmpty
        /// reports as empty, throws InvalidDataException, possibly after earlier entries have been
        /// written.
        /// </summary>
        private void WriteNonGenericDictionary(IDictionary dictionary)
        {
            var enumerator = dictionary.GetEnumerator();
            // using disposes the enumerator only when it implements IDisposable; a null from the
            // as-cast is skipped by the language.
            using (enumerator as IDisposable)
            {
                var firstElement = true;
                while (enumerator.MoveNext())
                {
                    var key = GetKey(enumerator.Current);
                    if (PrimitiveValueConverter.IsEmpty(key))
                    {
                        throw new InvalidDataException("Unsupported key.");
                    }

                    if (firstElement)
                    {
                        firstElement = false;
                    }
                    else
                    {
                        // Commas go between entries only, never after the last.
                        _writer.Write(',');
                    }

                    // String keys follow the bare-name rule, LuaKey keys are always ["..."], and
                    // every other key is written as [value]: int 3 with "x" gives [3] = "x".
                    switch (key)
                    {
                        case string str:
                            WriteKeyAndValue(str, enumerator.Value);
                            break;
                        case LuaKey luaKey:
                            WriteKeyAndValue(luaKey, enumerator.Value, isLuaKey: true);
                            break;
                        default:
                            WriteNonStringKeyAndValue(key, enumerator.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes a dictionary entry's key. LuaKey, string and the listed numeric, character
        /// and time kinds are returned as they are, and SingleDecimal is returned as a string.
        /// Everything else, including a null key or a non-DictionaryEntry, gives null, which the
        /// caller rejects.
        /// </summary>
        private static object GetKey(object dictionaryEntry)
        {
            if (dictionaryEntry is DictionaryEntry de)
            {
                if (de.Key == null)
                {
                    return null;
                }

                var key = de.Key;
                switch (key)
                {
                    case LuaKey luaKey:
                        return luaKey;
                    case string str:
                        return str;
                }

                var type = PrimitiveValueConverter.ToPrimitiveType(key.GetType());
                if (type == null)
                {
                    return null;
                }

                switch (type.Value)
                {
                    case PrimitiveType.SByte:
                    case PrimitiveType.Byte:
                    case PrimitiveType.Int16:
                    case PrimitiveType.UInt16:
                    case PrimitiveType.Int32:
                    case PrimitiveType.UInt32:
                    case PrimitiveType.Int64:
                    case PrimitiveType.UInt64:
                    case PrimitiveType.UnicodeChar:
                    case PrimitiveType.SingleFloat:
                    case PrimitiveType.DoubleFloat:
                    case PrimitiveType.DoubleDecimal:
                    case PrimitiveType.Timestamp:
                    case PrimitiveType.TimeSpan:
                        return key;
                    case PrimitiveType.SingleDecimal:
                        // The result is a string, so the caller treats it as a string key (bare
                        // name or ["..."]) rather than a bracketed number.
                        return PrimitiveValueConverter.ConvertToString(key);
                    default:
                        return null;
                }
            }

            return null;
        }

        private void WriteStartObject()
        {
            // Under ExcludeReturn the outermost table has no braces, leaving only its fields. The
            // level still rises so nested tables and indentation stay consistent.
            if (!_options.ExcludeReturn || _currentLevel > 0)
            {
                _writer.Write("{");
            }

            _currentLevel++;
        }

        private void WriteEndObject()
        {
            // The level drops before indenting, so the closing brace lines up with the line
            // holding the opening brace.
            _currentLevel--;
            WriteIndent();
            if (!_options.ExcludeReturn || _currentLevel > 0)
            {
                _writer.Write("}");
            }
        }

        /// <summary>
        /// A null or empty key throws after the preceding pairs are already written. isKeyMember
        /// marks CLR property names, which are written bare without the identifier check.
        /// </summary>
        private void WriteKeyValuePairs(IEnumerable<(string key, object value)> keyValuePairs, bool isKeyMember,
            bool isLuaKey)
        {
            var firstElement = true;
            foreach (var kv in keyValuePairs)
            {
                var key = kv.key;
                var value = kv.value;
                if (string.IsNullOrEmpty(key))
                {
                    throw new InvalidDataException("Empty key is not allowed.");
                }

                if (firstElement)
                {
                    firstElement = false;
                }
                else
                {
                    _writer.Write(',');
                }

                WriteKeyAndValue(key, value, isKeyMember, isLuaKey);
            }
        }

        /// <summary>
        /// The key goes through WriteValue, so 1.5 gives [1.5] and a DateTime key gives a quoted
        /// string in brackets.
        /// </summary>
        private void WriteNonStringKeyAndValue(object key, object value)
        {
            WriteIndent();
            _writer.Write("[");
            WriteValue(key);
            _writer.Write("]");
            _writer.Write(_options.Indented ? " = " : "=");
            WriteValue(value);
        }

        private void WriteKeyAndValue(string key, object value, bool isMember = false, bool isLuaKey = false)
        {
            WriteIndent();
            // && binds before ||: the key is bare when it is not a LuaKey and either isMember is
            // set or TreatKeyAsMember holds and the key is a valid name. So "name" gives name =
            // ..., while "my key" and "end" give ["my key"] and ["end"]. Member names, including
            // OutputPropertyName, skip the check and must be valid Lua names themselves.
            if (!isLuaKey && (isMember || _options.TreatKeyAsMember && IsMemberName(key)))
            {
                _writer.Write(key);
            }
            else
            {
                WriteKey(key);
            }

            _writer.Write(_options.Indented ? " = " : "=");
            WriteValue(value);
        }

        /// <summary>
        /// Elements get no keys, so Lua numbers them from 1 in order; a null element is written as
        /// nil in its place.
        /// </summary>
        private void WriteElements(IEnumerable elements)
        {
            bool firstElement = true;
            foreach (var element in elements)
            {
                if (firstElement)
                {
                    firstElement = false;
                }
                else
                {
                    _writer.Write(',');
                }

                WriteIndent();
                WriteValue(element);
            }
        }

        private void WriteClrObject(Type type, object value)
        {
            var propertyAccessor = ClrPropertyAccessor.CreateAccessor(type);
            // A property is written when its value differs from its DefaultValue, when its
            // EmitDefaultOptions is Always, or when it is Inherit and IgnoreDefault is off;
            // otherwise it is omitted. For example, an int Count at 0 marked Inherit is dropped
            // only when IgnoreDefault is set. OutputPropertyName, when set, replaces the CLR name.
            var properties = GetPropertiesToWrite(type)
                .Select(p => (LuaPropertyInfo: p, value: propertyAccessor.GetValue(value, p.PropertyName, true)))
                .Where(p =>
                    !Equals(p.value, p.LuaPropertyInfo.DefaultValue) || p.LuaPropertyInfo.EmitDefaultOptions == EmitDefaultOptions.Always ||
                    p.LuaPropertyInfo.EmitDefaultOptions == EmitDefaultOptions.Inherit && !_options.IgnoreDefault)
                .Select(p => (propertyName: p.LuaPropertyInfo.OutputPropertyName ?? p.LuaPropertyInfo.PropertyName,
                    p.value));
            WriteKeyValuePairs(properties, true, false);
        }

        private static IEnumerable<LuaOutputAttribute> GetPropertiesToWrite(Type type)
        {
            // Readable public instance properties without [IgnoreDataMember] are collected once
            // per type; later calls return the cached list.
            return PropertyInfoCache.GetOrAdd(type, typeToFetch =>
            {
                const BindingFlags bindingFlags =
                    BindingFlags.Public | BindingFlags.Instance;
                var properties = type.GetProperties(bindingFlags);
                return properties
                    .Where(p => p.CanRead && !ShouldIgnoreDataMember(p))
                    .Select(CreateLuaPropertyInfo)
                    .ToList(properties.Length);
            });
        }

        private static LuaOutputAttribute CreateLuaPropertyInfo(PropertyInfo property)
        {
            // The property's attribute, or a new one when it has none, is given the CLR property
            // name.
            var luaOutput = property.GetCustomAttribute<LuaOutputAttribute>() ?? new LuaOutputAttribute();
            luaOutput.PropertyName = property.Name;

            if (luaOutput.DefaultValue == null)
            {
                // Without an explicit DefaultValue, non-nullable value types default to
                // default(T), such as 0 or false. Reference and Nullable<T> types keep null, so a
                // null reference counts as a default value.
                luaOutput.DefaultValue = property.PropertyType.IsValueType && !property.PropertyType.IsNullableType()
                    ? Activator.CreateInstance(property.PropertyType)
                    : null;
            }

            return luaOutput;
        }

        private void WriteIndent()
        {
            // Compact output has no line breaks or indentation at all.
            if (!_options.Indented)
            {
                return;
            }

            _writer.WriteLine();
            var level = _currentLevel;
            if (_options.ExcludeReturn)
            {
                // Under ExcludeReturn the outer braces are absent, so one level less is used and
                // top-level fields start at column 0.
                level--;
            }

            if (level > 0)
            {
                // Writes IndentCount copies of IndentChar per level, so 4 spaces at level 2 give 8
                // spaces.
                _writer.Write(new string(_options.IndentChar, _options.IndentCount * level));
            }
        }

        /// <summary>
        /// Writes ["key"], escaped like any string value.
        /// </summary>
        private void WriteKey(string key)
        {
            _writer.Write("[");
            WriteStringCore(key);
            _writer.Write("]");
        }

        /// <summary>
        /// Requires a non-empty key, as key[0] would throw. A valid name starts with an ASCII
        /// letter or underscore, continues with letters, digits or underscores, and is not a
        /// keyword: "_x1" passes, while "1x", "a-b", "café" and "while" fail.
        /// </summary>
        private static bool IsMemberName(string key)
        {
            if (!IsAlphabetsOrUnderscore(key[0]))
            {
                return false;
            }

            for (var i = 1; i < key.Length; ++i)
            {
                if (!IsAlphabetsOrUnderscore(key[i]) && !IsNumber(key[i]))
                {
                    return false;
                }
            }

            return !Keywords.Contains(key);
        }

        private static bool IsAlphabetsOrUnderscore(char c)
        {
            if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
            {
                return true;
            }

            return c == '_';
        }

        private static bool IsNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static TypeCode GetTypeCode(Type type)
        {
            // Nullable<T> is reduced to T so that T's type code is used.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GetGenericArguments()[0];
            }

            return Type.GetTypeCode(type);
        }

        /// <summary>
        /// Looks for [IgnoreDataMember], including inherited attributes; GetPropertiesToWrite uses
        /// this to skip those properties.
        /// </summary>
        internal static bool ShouldIgnoreDataMember(PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttribute<IgnoreDataMemberAttribute>(true) != null;
        }
    }
}
