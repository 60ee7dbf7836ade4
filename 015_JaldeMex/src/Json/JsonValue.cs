/*
 * Holds a single JSON value and keeps a cached text form of it, rebuilt in
 * ConvertValueToRepresentation by every constructor and every Value assignment. The text is
 * formatted with the invariant culture when the value supports it; only strings and chars are
 * quoted and escaped. WriteTo adds the "name": prefix only when the value sits in a parent that is
 * not an array, then writes the cached text through the owner document. Two values are equal when
 * both their names and their values are equal.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;


namespace JaldeMex.Json
{
    public class JsonValue : JsonObject
    {
        #region Constructor

        private object _Value;

        /// <summary>
        /// Always matches _Value, because each path that changes _Value calls
        /// ConvertValueToRepresentation right after it.
        /// </summary>
        private string _Representation;

        public JsonValue(JsonDocument ForOwnerDocument) : base(ForOwnerDocument)
        {
            ConvertValueToRepresentation();
        }

        public JsonValue(JsonDocument ForOwnerDocument, string WithName) : base(ForOwnerDocument)
        {
            _Name = WithName;
            ConvertValueToRepresentation();
        }

        public JsonValue(JsonDocument ForOwnerDocument, string WithName, object WithValue) : base(ForOwnerDocument)
        {
            _Name = WithName;
            _Value = WithValue;
            ConvertValueToRepresentation();
        }
        #endregion
        
        #region Properties
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                ConvertValueToRepresentation();
            }
        }
        #endregion

        /// <summary>
        /// Any object that is not a JsonValue compares unequal; a JsonValue is passed to the typed
        /// overload below.
        /// </summary>
        public override bool Equals(object TheObject)
        {
            if (TheObject is JsonValue)
                return Equals(TheObject as JsonValue);
            else
                return false;
        }

        public bool Equals(JsonValue TheObject)
        {
            // The two-argument Equals here is the static object.Equals, so two null values count
            // as equal and a null and a non-null value count as unequal.
            return string.Equals(_Name, TheObject._Name) && Equals(_Value, TheObject._Value);
        }

        public override int GetHashCode()
        {
            // Adds the hashes of the name and the value, so any two values that are equal by name
            // and value get the same hash.
            return _Name.GetHashCode() + _Value.GetHashCode();
        }

        #region Internal
        internal override void WriteTo(Stream ToStream, string WithPrefixIndentString)
        {
            // With no parent, or inside an array, only the prefix and the value are written; e.g.
            // 5 in an array writes 5, but named n in an object writes "n":5.
            string vString = WithPrefixIndentString;
            if (ParentNode != null && !ParentNode.WriteOnlyChildValue)
            {
                vString = WithPrefixIndentString + "\"" + _Name + "\":" ;
            }
            vString += _Representation;
            _OwnerDocument.WriteStringTo(vString, ToStream);
        }
        #endregion

        #region Overrides
        protected override string GetRepresentation()
        {
            return _Representation;
        }
        #endregion

        private void ConvertValueToRepresentation()
        {
            if (_Value == null)
            {
                // A null value writes the bare word undefined with no quotes.
                _Representation = "undefined";
                return;
            }

            // Formattable values use the invariant culture, so numbers always use a dot as
            // decimal separator.
            _Representation = _Value is IFormattable ? ((IFormattable)_Value).ToString(null, CultureInfo.InvariantCulture) : _Value.ToString();
            // Boolean text is "True" or "False", so it is lowercased to true or false.
            if (_Value is bool)
            {
                _Representation = _Representation.ToLower();
            }
            // Other values that are neither formattable nor a string or char are written as their
            // ToString text without quotes.
            if (_Value is string || _Value is char)
            {
                // Strings and characters are quoted and their content is escaped.
                _Representation = "\"" + EscapeString(_Representation) + "\"";
            }
        }

        private static string EscapeString(string Text)
        {
            // The capacity leaves room for two escaped characters without growing; longer escapes
            // just grow the builder.
            StringBuilder vBuilder = new StringBuilder(Text.Length + 2);
            foreach (char vChar in Text)
            {
                switch (vChar)
                {
                    case '"': vBuilder.Append("\\\""); break;
                    case '\\': vBuilder.Append("\\\\"); break;
                    case '\n': vBuilder.Append("\\n"); break;
                    case '\r': vBuilder.Append("\\r"); break;
                    case '\t': vBuilder.Append("\\t"); break;
                    case '\b': vBuilder.Append("\\b"); break;
                    case '\f': vBuilder.Append("\\f"); break;
                    default:
                        if (vChar < ' ')
                            vBuilder.Append("\\u").Append(((int)vChar).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            vBuilder.Append(vChar);
                        break;
                }
            }
            return vBuilder.ToString();
        }
    }
}
