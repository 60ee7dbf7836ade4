/*
 * Owns a JSON tree and writes it to a stream as UTF-8 text. The constructor sets the kind of the
 * root node, and the factory methods create nodes bound to this document but not attached
 * anywhere, so callers must add them to DocumentElement or another list themselves. Save asks the
 * root to write itself, and each node then calls back into WriteStringTo and WriteNewLineTo and
 * reads GenerateIndentedJsonText, IndentStringPattern and CarriageReturnString to lay out its
 * text. Loading always throws.
 */
using System;
using System.IO;
using System.Text;

namespace JaldeMex.Json
{
    public class JsonDocument
    {
        public enum StartElementType
        {
            SimpleValue, Object, Array
        }

        #region Constructor
        /// <summary>
        /// Wraps the single top node; its kind is fixed when the document is constructed and cannot
        /// be changed later.
        /// </summary>
        private JsonRootElement _DocumentElement;

        private bool _GenerateIndentedJsonText;

        /// <summary>
        /// Prepended once per nesting level when indenting; it stays empty while indentation is
        /// off, so nested prefixes stay empty too.
        /// </summary>
        private string _IndentStringPattern = string.Empty;

        private string _CarriageReturnString = "\r\n";

        /// <summary>
        /// Gives derived documents an unnamed root of the object kind.
        /// </summary>
        protected JsonDocument()
        {
            _DocumentElement = new JsonRootElement(this,"", StartElementType.Object);
        }

        public JsonDocument(string Name, StartElementType Contains)
        {
            _DocumentElement = new JsonRootElement(this, Name, Contains);
        }

        public void Load(string TheDocument)
        {
            throw new NotImplementedException("SUS JSON module is not intended to be subscriber");
        }

        /// <summary>
        /// Flushes after the whole tree is written, so the caller's stream holds the complete text
        /// once this returns.
        /// </summary>
        public void Save(Stream ToStream)
        {
            _DocumentElement.WriteTo(ToStream);
            ToStream.Flush();
        }
        #endregion

        #region Properties
        public bool GenerateIndentedJsonText
        {
            get
            {
                return _GenerateIndentedJsonText;
            }
            set
            {
                // Setting the flag also swaps the indent unit, so the indent unit can only be four
                // spaces or nothing.
                _GenerateIndentedJsonText = value;

                if (_GenerateIndentedJsonText)
                {
                    _IndentStringPattern = "    ";
                }
                else
                {
                    _IndentStringPattern = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the root node itself, so nodes added to it show up in the next Save.
        /// </summary>
        public JsonObject DocumentElement
        {
            get
            {
                return _DocumentElement.Content;
            }
        }
        #endregion

        #region Factory
        /// <summary>
        /// The new node has no parent until it is added to a list, and without a parent it writes
        /// no name.
        /// </summary>
        public JsonObjectList CreatesObjectList(string WithName)
        {
            return new JsonObjectList(this, WithName);
        }

        public JsonArray CreatesArray(string WithName)
        {
            return new JsonArray(this, WithName);
        }

        public JsonValue CreatesValue(string WithName)
        {
            return new JsonValue(this, WithName);
        }

        public JsonValue CreatesValue(string WithName, object WithValue)
        {
            return new JsonValue(this, WithName, WithValue);
        }
        #endregion

        #region Internal
        internal string IndentStringPattern
        {
            get
            {
                return _IndentStringPattern;
            }
        }

        internal string CarriageReturnString
        {
            get
            {
                return _CarriageReturnString;
            }
        }

        /// <summary>
        /// GetBytes adds no byte-order mark, so repeated calls append plain UTF-8 fragments to the
        /// stream in sequence.
        /// </summary>
        internal void WriteStringTo(string TheString, Stream ToStream)
        {
            UTF8Encoding vRep = new UTF8Encoding();
            byte[] vArray = vRep.GetBytes(TheString);
            ToStream.Write(vArray, 0, vArray.Length);
        }

        internal void WriteNewLineTo(Stream ToStream)
        {
            UTF8Encoding vRep = new UTF8Encoding();
            byte[] vArray = vRep.GetBytes(_CarriageReturnString);
            ToStream.Write(vArray, 0, vArray.Length);
        }
        #endregion
    }
}
