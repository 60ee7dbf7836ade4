/*
 * Data holder pairing a node's name and unique id with its order.
 */
using System;

namespace Bellero.Core.ExplorerManagement
{
    public class NodeInfo
    {
        public string Name { get; set; }

        public Guid UniqueId { get; set; }

        public long Order { get; set; }
    }
}
