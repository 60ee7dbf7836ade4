/*
 * Marker attribute that can be placed once on any code element, carrying an optional reason text
 * that defaults to empty.
 */
using System;

namespace Bellero.Shared.Helpers
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class CoverageExcludeAttribute : Attribute
    {
        public CoverageExcludeAttribute() : this(string.Empty)
        {
        }

        public CoverageExcludeAttribute(string reason)
        {
            Reason = reason;
        }
        
        public string Reason { get; }
    }
}
