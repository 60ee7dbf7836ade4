/*
 * Holds a signature string and an unlocated-address suffix, which the constructor and Update
 * always set together; ToString returns only the signature, not the suffix.
 */
namespace JaldeMex.SymbolSharing
{
    internal class ArrayDBSignature
    {
        public string Signature;
        public string UnlocatedAddressSuffix = "";

        public ArrayDBSignature(string WithSignature, string WithSuffix)
        {
            Signature = WithSignature;
            UnlocatedAddressSuffix = WithSuffix;
        }

        public override string ToString()
        {
            return Signature;
        }
        /// <summary>
        /// Replaces both values together, so a new signature never keeps the suffix of the previous
        /// one.
        /// </summary>
        internal void Update(string WithSignature, string WithSuffix)
        {
            Signature = WithSignature;
            UnlocatedAddressSuffix = WithSuffix;
        }
    }
}
