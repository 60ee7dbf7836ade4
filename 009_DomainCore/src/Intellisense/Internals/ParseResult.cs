/*
 * Mutable data holder with flags for showing keywords or properties, an optional ObjectType, and
 * search and property-name strings.
 */
using Domain.Core.Common;

namespace Domain.Core.Intellisense.Internals
{
    internal class ParseResult
    {
        public bool ShowKeyword { get; set; }
        public ObjectType? ObjectType { get; set; }
        public string SearchText { get; set; }
        public bool ShowProperties { get; set; }
        public string PropertyName { get; set; }
    }
}
