/*
 * Represents a JSON array as a JsonObjectList whose delimiters are switched from braces to square
 * brackets in both constructors, so the inherited WriteTo emits brackets around the children.
 * Reporting WriteOnlyChildValue as true is what makes children written through WriteTo leave out
 * their "name": prefix.
 */
using System;

namespace JaldeMex.Json
{
    public class JsonArray: JsonObjectList
    {
        internal JsonArray(JsonDocument ForOwnerDocument): base(ForOwnerDocument)
        {
            _StartSequenceElement = '[';
            _EndSequenceElement = ']';
        }

        internal JsonArray(JsonDocument ForOwnerDocument, string WithName) : base(ForOwnerDocument)
        {
            _StartSequenceElement = '[';
            _EndSequenceElement = ']';
            _Name = WithName;
        }

        #region Object

        /// <summary>
        /// Unlike the base list, it never writes its own name here: the result is "[" plus each
        /// child's ToString joined by commas plus "]", so an empty array gives "[]".
        /// </summary>
        public override string ToString()
        {
            bool vAfterFirst = false;
            string vResult = _StartSequenceElement.ToString();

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

        #region Internal
        /// <summary>
        /// Children check this on their parent in WriteTo to decide whether to omit their name.
        /// </summary>
        internal override bool WriteOnlyChildValue
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Overrides
        protected override string GetRepresentation()
        {
            return ToString();
        }
        #endregion
    }
}
