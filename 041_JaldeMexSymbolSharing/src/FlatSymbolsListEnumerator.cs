using System.Collections;
using System.Collections.Generic;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Enumerator for flat enumeration of all symbols in the list
    /// </summary>
    public class FlatSymbolsListEnumerator : IEnumerable<Symbol>, IEnumerable, IEnumerator
    {
        private SymbolsListItem _Current;
        private readonly SymbolList _OwnerList;

        /// <summary>
        /// Get current symbol of the enumerator
        /// </summary>
        public object Current
        {
            get { return _Current; }
        }

        /// <summary>
        /// Request typed symbols enumerator from the list
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator<Symbol> GetEnumerator()
        {
            // Typed enumeration is served by the link's IdGenerator; this works only when the
            // owner list is attached to a BaseSymbolsLink, otherwise the cast gives null and this
            // throws.
            return (_OwnerList.AttachedToLink as BaseSymbolsLink).IdGenerator.FlatEnumerator;
        }

        /// <summary>
        /// Request symbols list enumerator from the list
        /// </summary>
        /// <returns>Enumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path returns this object, whose MoveNext always reports false, so
            // untyped enumeration yields no items.
            return this;
        }

        internal FlatSymbolsListEnumerator(SymbolList TheList)
        {
            _OwnerList = TheList;
        }

        /// <summary>
        /// Move to next symbol (for IEnumerator implementation)
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            return false;
        }
        
        /// <summary>
        /// Reset enumeration (for IEnumerator implementation)
        /// </summary>
        public void Reset()
        {
            _Current = null;
        }
    }
}
