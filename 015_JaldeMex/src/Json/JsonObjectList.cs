/*
 * Is the JSON object node and the base for arrays: it keeps children in an ordered list and writes
 * them between the delimiter characters held in two fields, braces by default. Add, Insert and the
 * indexer setter set each child's ParentNode to this list, and a child needs that parent to write
 * its name. WriteTo goes down the tree, handing each child a deeper indent prefix when the
 * document asks for indentation, and uses the owner document's string and newline writers for all
 * output. Equality is by reference only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace JaldeMex.Json
{
    public class JsonObjectList : JsonObject, IList<JsonObject>
    {
        /// <summary>
        /// Holds children in insertion order, and that order is the output order.
        /// </summary>
        protected List<JsonObject> _InternalList;

        /// <summary>
        /// Both delimiter fields are protected so JsonArray can switch them to square brackets in
        /// its constructors.
        /// </summary>
        protected char _StartSequenceElement = '{';

        protected char _EndSequenceElement = '}';

        internal JsonObjectList(JsonDocument ForOwnerDocument) : base(ForOwnerDocument)
        {
            _InternalList = new List<JsonObject>();
        }

        /// <summary>
        /// These constructors fill the list from the collection argument through Add, so each
        /// item gets this list as its parent.
        /// </summary>
        internal JsonObjectList(JsonDocument ForOwnerDocument, IEnumerable<JsonObject> collection): base(ForOwnerDocument)
        {
            _InternalList = new List<JsonObject>();
            foreach (JsonObject vItem in collection)
                Add(vItem);
        }

        internal JsonObjectList(JsonDocument ForOwnerDocument, string WithName) : base(ForOwnerDocument)
        {
            _Name = WithName;
            _InternalList = new List<JsonObject>();
        }

        internal JsonObjectList(JsonDocument ForOwnerDocument, string WithName, IEnumerable<JsonObject> collection) : base(ForOwnerDocument)
        {
            _Name = WithName;
            _InternalList = new List<JsonObject>();
            foreach (JsonObject vItem in collection)
                Add(vItem);
        }

        #region IList
        public int Count
        {
            get
            {
                return _InternalList.Count;
            }
        }

        public bool IsReadOnly
        {
            get 
            { 
                return false; 
            }
        }

        public JsonObject this[int Index]
        {
            get
            {
                return _InternalList[Index];
            }

            // Stores the new item at the position and makes this list its parent, so it writes its
            // name like an added item would.
            set
            {
                _InternalList[Index] = value;
                value.ParentNode = this;
            }
        }

        public override void Add(JsonObject TheItem)
        {
            _InternalList.Add(TheItem);
            // Setting the parent is what makes the child write its own "name": prefix; items
            // placed through Insert or the indexer get a parent as well.
            TheItem.ParentNode = this;
        }

        public void Clear()
        {
            _InternalList.Clear();
        }

        public bool Contains(JsonObject TheItem)
        {
            return _InternalList.Contains(TheItem);
        }

        public void CopyTo(JsonObject[] array, int arrayIndex)
        {
        }

        /// <summary>
        /// Uses reference equality, so an instance is equal only to itself, and list lookups by
        /// equality match the same JsonObjectList instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public IEnumerator<JsonObject> GetEnumerator()
        {
            return _InternalList.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)_InternalList.GetEnumerator();
        }

        /// <summary>
        /// Returns a constant, which stays consistent with reference equality because an instance
        /// is only ever equal to itself.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public int IndexOf(JsonObject TheItem)
        {
            return _InternalList.IndexOf(TheItem);
        }

        /// <summary>
        /// Setting the parent here means an inserted item writes its name just like an appended
        /// one.
        /// </summary>
        public void Insert(int AtIndex, JsonObject TheItem)
        {
            _InternalList.Insert(AtIndex, TheItem);
            TheItem.ParentNode = this;
        }

        public bool Remove(JsonObject TheItem)
        {
            return _InternalList.Remove(TheItem); 
        }

        public void RemoveAt(int Index)
        {
            _InternalList.RemoveAt(Index);
        }
        #endregion

        #region Object
        /// <summary>
        /// The name prefix depends only on having a parent, so the root prints as a bare {...}; for
        /// example, a child list named o holding a value b=1 gives "o":{"b":1}.
        /// </summary>
        public override string ToString()
        {
            bool vAfterFirst = false;
            string vResult = "";
            if (ParentNode != null)
            {
                vResult = "\"" + _Name + "\":";
            }
            vResult += _StartSequenceElement.ToString();

            foreach (JsonObject vJson in _InternalList)
            {
                if (vAfterFirst)
                    vResult += ",";
                vResult += vJson.ToString();

                vAfterFirst = true;
            }

            vResult += _EndSequenceElement.ToString();

            return vResult;
        }
        #endregion

        #region Overrides
        protected override string GetRepresentation()
        {
            return ToString();
        }
        #endregion
        
        #region Internal
        internal override void WriteTo(Stream ToStream, string WithPrefixIndentString)
        {
            int vWrittenCount = 0;
            string vNext = "";
            // Children get this list's prefix plus one indent unit; with indentation off, vNext
            // stays empty, so every level writes without leading spaces.
            if (_OwnerDocument.GenerateIndentedJsonText)
            {
                vNext = WithPrefixIndentString + _OwnerDocument.IndentStringPattern;
            }

            // The name is skipped for the root, which has no parent, and for children of an array,
            // whose WriteOnlyChildValue is true.
            if (ParentNode != null && ParentNode.WriteOnlyChildValue == false)
            {
                string mString = WithPrefixIndentString + "\"" + _Name + "\":";
                _OwnerDocument.WriteStringTo(mString, ToStream);
                // When indenting, the name ends its own line, so the opening delimiter goes on the
                // next line at the same prefix.
                if (_OwnerDocument.GenerateIndentedJsonText)
                {
                    _OwnerDocument.WriteNewLineTo(ToStream);
                }
            }

            _OwnerDocument.WriteStringTo(WithPrefixIndentString + _StartSequenceElement.ToString(), ToStream);
            if (_OwnerDocument.GenerateIndentedJsonText)
            {
                _OwnerDocument.WriteNewLineTo(ToStream);
            }

            // Serialize internal sequential list
            foreach (JsonObject vJson in _InternalList)
            {
                // Counting before the check writes a comma after every child except the last; with
                // three children, commas follow the first and second only.
                vWrittenCount++;
                vJson.WriteTo(ToStream, vNext);
                if (vWrittenCount < _InternalList.Count)
                {
                    _OwnerDocument.WriteStringTo(",", ToStream);
                }

                // Indenting ends each child's line, so the closing delimiter starts on a fresh
                // line; e.g. one value a=1 in the root gives {, then four spaces and "a":1, then
                // }.
                if (_OwnerDocument.GenerateIndentedJsonText)
                {
                    _OwnerDocument.WriteNewLineTo(ToStream);
                }
            }

            // Serialize ending sequence element
            _OwnerDocument.WriteStringTo(WithPrefixIndentString + _EndSequenceElement.ToString(), ToStream);
        }
        #endregion

    }
}
