/*
 * Pairs one main Value with a dictionary of extra named values, created empty for each instance.
 */
using System.Collections.Generic;

namespace Domain.Core.Common
{
    public class RadialGradientCenterPositionValue
    {
        public object Value { get; set; }

        public IDictionary<string, object> AdditionalValues { get; } = new Dictionary<string, object>();
    }
}
