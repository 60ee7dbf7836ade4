/*
 * Immutable pairing of a token name, which must not be null, with a flag marking it local only.
 */
using Bellero.Core.Annotations;
using Bellero.Shared;

namespace Bellero.TextScriptAgent.Common
{
    internal class SupportedTokenDetails
    {
        public SupportedTokenDetails([NotNull] string name, bool localOnly)
        {
            Name = name ?? throw Exceptions.ArgumentNull(nameof(name));
            LocalOnly = localOnly;
        }

        public string Name { get; }
        public bool LocalOnly { get; }
    }
}
