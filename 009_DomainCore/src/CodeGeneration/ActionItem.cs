/*
 * Pairs one trigger's action info with the action infos of the operations chained after it, kept
 * in chain order.
 */
using System.Collections.Generic;

namespace Domain.Core.CodeGeneration
{
    internal class ActionItem
    {
        public object Trigger { get; set; }
        public IList<object> Operations { get; } = new List<object>();
    }
}
