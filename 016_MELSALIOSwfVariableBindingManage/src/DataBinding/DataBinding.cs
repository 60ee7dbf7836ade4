using System.Collections.Generic;

namespace MELSALIO.Swf.DataBinding
{
    /// <summary>
    /// A link from an element of a source project to an element of the destination project, stored
    /// in the destination project under a binding strategy name. Tag carries extra key/value pairs
    /// that the creator wants to find the link by.
    /// </summary>
    public class DataBinding
    {
        public DataBindingId Id { get; set; }

        public string BindingStrategyName { get; set; }

        public ParticipantProjectId SourceProjectId { get; set; }

        public Id SourceId { get; set; }

        public ParticipantProjectId DestProjectId { get; set; }

        public Id DestId { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Tag { get; set; }
    }
}
