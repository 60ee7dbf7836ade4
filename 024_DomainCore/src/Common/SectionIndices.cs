using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common
{
    /// <summary>
    /// Dictionary of dispatcher items and sections per screen id.
    /// </summary>
    public class SectionIndices : IEnumerable<(Guid screenId, ICollection<int> sectionIndices)>
    {
        /// <summary>
        /// A HashSet holds each screen's indices, so adding the same index twice for one screen
        /// keeps one copy.
        /// </summary>
        private readonly MultiValueDictionary<Guid, int> _indices = new MultiValueDictionary<Guid, int>(() => new HashSet<int>());

        /// <summary>
        /// Gets the count of items in collection.
        /// </summary>
        public int Count => _indices.Count;

        /// <summary>
        /// Adds the index of dispatcher item and sections.
        /// </summary>
        /// <param name="screenId">Unique screen identifier.</param>
        /// <param name="index">Dispatcher item or section index.</param>
        public void AddSectionIndex(Guid screenId, int index)
        {
            _indices.Add(screenId, index);
        }

        /// <summary>
        /// Adds indices of dispatcher items and sections.
        /// </summary>
        /// <param name="screenId">Unique screen identifier.</param>
        /// <param name="indices">Dispatcher item or section indices.</param>
        public void AddSectionIndices(Guid screenId, ICollection<int> indices)
        {
            _indices.AddRange(screenId, indices);
        }

        /// <summary>
        /// Gets dispatcher item or section index collection for specified screen.
        /// </summary>
        /// <param name="screenId">Unique screen identifier.</param>
        public ICollection<int> GetSectionIndices(Guid screenId)
        {
            // An unknown screen yields a shared empty array and not null; callers must not try to
            // add to it.
            return _indices.TryGetValue(screenId, out var indices) ? indices : Array.Empty<int>();
        }

        public IEnumerator<(Guid screenId, ICollection<int> sectionIndices)> GetEnumerator()
        {
            return _indices.Select(kv => (kv.Key, kv.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
