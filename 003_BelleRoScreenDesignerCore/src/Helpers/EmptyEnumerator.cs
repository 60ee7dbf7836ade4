/*
 * An enumerator over nothing: MoveNext always returns false, Current is null, and one shared
 * Instance serves every caller.
 */
using System.Collections;

namespace BelleRo.ScreenDesigner.Core.Helpers
{
    internal class EmptyEnumerator : IEnumerator
    {
        public static readonly IEnumerator Instance = new EmptyEnumerator();

#region IEnumerator Members

        public bool MoveNext() => false;

        public void Reset()
        {
        }

        public object Current => null;

#endregion
    }
}
