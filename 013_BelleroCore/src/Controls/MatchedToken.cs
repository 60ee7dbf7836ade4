/*
 * An immutable pair, fixed at construction, of a SimpleToken and a flag saying whether it matched
 * completely.
 */
using Domain.Core.Intellisense;

namespace Bellero.Core.Controls
{
    public class MatchedToken
    {
        public MatchedToken(bool completeMatch, SimpleToken token)
        {
            CompleteMatch = completeMatch;
            Token = token;
        }

        public bool CompleteMatch { get; }

        public SimpleToken Token { get; }
    }
}
