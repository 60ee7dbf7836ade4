/*
 * Builds the document's top node from the kind asked for at construction, a value, an object or an
 * array, all under the given name. Save reaches the tree only through WriteTo here, which starts
 * the recursive write with an empty indent prefix. The root node gets no parent, so it never
 * writes its own name.
 */
using System;
using System.IO;

namespace JaldeMex.Json
{
    internal class JsonRootElement
    {
        internal JsonRootElement(JsonDocument Owner, string WithName, JsonDocument.StartElementType StartsBy)
        {
            _OwnerDocument = Owner;
            // Any other enum value matches no case and leaves _Content null; WriteTo then writes
            // nothing and Content returns null.
            switch (StartsBy)
            {
                case JsonDocument.StartElementType.SimpleValue:
                    _Content = new JsonValue(Owner, WithName);
                    break;

                case JsonDocument.StartElementType.Object:
                    _Content = new JsonObjectList(Owner, WithName);
                    break;

                case JsonDocument.StartElementType.Array:
                    _Content = new JsonArray(Owner, WithName);
                    break;
            }
        }

        private JsonObject _Content;
        private JsonDocument _OwnerDocument;
        internal void WriteTo(Stream ToStream)
        {
            if (_Content != null)
            {
                // An empty starting prefix puts the top level at column zero; each nested list
                // adds the document's indent unit to this prefix.
                _Content.WriteTo(ToStream, "");
            }
        }

        internal JsonObject Content
        {
            get
            {
                return _Content;
            }
        }
    }
}
