/*
 * Is the abstract base for every node in the JSON tree: it holds the node's name, its owning
 * document and its parent. ParentNode is set only by the list classes when a child is placed in
 * them, and derived WriteTo methods use it to decide whether to write a "name": prefix. Subclasses
 * supply the text through GetRepresentation and WriteTo and must define their own equality.
 */
using System;
using System.IO;

namespace JaldeMex.Json
{
    public abstract class JsonObject
    {
        #region Constructor
        protected string _Name;
        protected JsonDocument _OwnerDocument;
        private JsonObject _ParentNode;

        protected JsonObject(JsonDocument ForOwnerDocument)
        {
            _OwnerDocument = ForOwnerDocument;
        }

        protected JsonObject(JsonDocument ForOwnerDocument, string WithName)
        {
            _OwnerDocument = ForOwnerDocument;
            _Name = WithName;
        }
        #endregion

        #region Properties
        public JsonDocument OwnerDocument
        {
            get 
            {
                return _OwnerDocument;
            }
        }

        public string Name
        {
            get 
            {
                return _Name;
            }

            set
            {
                _Name = value;
            }
        }

        public JsonObject ParentNode
        {
            get
            {
                return _ParentNode;
            }

            // Only assigned by the list methods, so users cannot attach a node to a parent directly.
            internal set
            {
                _ParentNode = value;
            }
        }
        #endregion
        
        #region Object
        /// <summary>
        /// Always prefixes the quoted name, even when the name is null or the node has no parent;
        /// for example a value named a holding 5 gives "a":5.
        /// </summary>
        public override string ToString()
        {
            return "\"" + Name + "\":" + GetRepresentation();
        }
        #endregion

        /// <summary>
        /// Nodes that cannot hold children throw here; JsonObjectList overrides it to append the
        /// child.
        /// </summary>
        public virtual void Add(JsonObject TheObject)
        {
            throw new InvalidOperationException("");
        }

        public abstract override bool Equals(object obj);

        public abstract override int GetHashCode();

        #region Internal
        internal abstract void WriteTo(Stream ToStream, string WithPrefixIndentString);
        /// <summary>
        /// False by default, so children of a non-array parent write their name before their value.
        /// </summary>
        internal virtual bool WriteOnlyChildValue
        {
            get 
            {
                return false;
            }
        }
        #endregion

        #region Overridable

        /// <summary>
        /// Supplies the text that follows "name": in ToString.
        /// </summary>
        protected abstract string GetRepresentation();
        #endregion
    }
}
