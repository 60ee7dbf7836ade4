/*
 * Holds the ordered sections of a script and keeps two lookups in step with them: block id to
 * block and section across all sections, and section id to section. While a section has this
 * collection as Owner, it updates the block lookup itself through AddToDictionary and
 * RemoveFromDictionary. Each section's Index is rewritten here whenever positions shift. A section
 * may belong to only one collection at a time, and replacing a section by index is not supported.
 */
using Domain.Core.PropertySystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System.Linq;
namespace Domain.Core.Scripting
{
    public sealed class ScriptSectionCollection : Collection<ScriptSection>, IScriptSectionCollection
    {
        /// <summary>
        /// Block ids must be unique across all sections; Dictionary.Add throws on a repeat, which
        /// is how sections and InsertItem reject duplicates.
        /// </summary>
        private readonly Dictionary<Guid, (ScriptSection section, ScriptBlock block)> _dictionary
            = new Dictionary<Guid, (ScriptSection section, ScriptBlock block)>();

        private readonly Dictionary<Guid, ScriptSection> _sectionsDictionary
            = new Dictionary<Guid, ScriptSection>();

        public ICollection<Guid> BlockIds => _dictionary.Keys;
        IScriptSection IReadOnlyList<IScriptSection>.this[int index] => this[index];
        /// <summary>
        /// Throws KeyNotFoundException for an unknown id, unlike TryGetObject, which returns null.
        /// </summary>
        public ScriptBlock this[Guid objectId] => _dictionary[objectId].block;

        public ScriptBlock TryGetObject(Guid objectId)
        {
            return _dictionary.TryGetValue(objectId, out var result) ? result.block : null;
        }

        public IScriptSection TryGetSection(Guid objectId)
        {
            return _sectionsDictionary.TryGetValue(objectId, out var result) ? result : null;
        }

        public bool RemoveObject(ScriptBlock scriptBlock)
        {
            if (scriptBlock == null)
            {
                throw new ArgumentNullException(nameof(scriptBlock));
            }

            return RemoveObjectById(scriptBlock.UniqueId);
        }

        public bool RemoveObjectById(Guid objectId)
        {
            if (_dictionary.TryGetValue(objectId, out var value))
            {
                // Section.Remove already unindexes the block and, if the section empties, removes
                // the section from this collection; the two steps that follow then find nothing to
                // remove.
                value.section.Remove(value.block);
                RemoveFromDictionary(value.block.UniqueId);
                if (value.section.Count == 0)
                {
                    Remove(value.section);
                }

                return true;
            }

            return false;
        }

        internal void RemoveFromDictionary(Guid id)
        {
            _dictionary.Remove(id);
        }

        internal void AddToDictionary(ScriptSection section, ScriptBlock scriptBlock)
        {
            _dictionary.Add(scriptBlock.UniqueId, (section, scriptBlock));
        }

        protected override void ClearItems()
        {
            if (Count == 0)
            {
                return;
            }
            foreach (var item in this)
            {
                // Sections keep their blocks but lose their owner and index, so they can be added
                // to a collection again.
                item.Index = -1;
                item.Owner = null;
            }

            _sectionsDictionary.Clear();
            _dictionary.Clear();
            base.ClearItems();
        }

        protected override void InsertItem(int index, ScriptSection item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Owner is set only at the end of a successful insert, so this rejects a section
            // already in any collection, this one included.
            if (item.Owner != null)
            {
                throw new InvalidOperationException("Section is already added to same or another collection.");
            }
            try
            {
                foreach (var dependance in item)
                {
                    AddToDictionary(item, dependance);
                }

                _sectionsDictionary.Add(item.UniqueId, item);
                base.InsertItem(index, item);
                item.Index = index;
                // Later sections move up by one. Example: inserting at 0 into three sections gives
                // the new one Index 0 and renumbers the old 0, 1, 2 to 1, 2, 3.
                UpdateIndex(index + 1);
                item.Owner = this;
            }
            catch
            {
                foreach (var dependance in item)
                {
                    // Only entries pointing to this section are removed, so when an id is already
                    // owned by another section, that section's entry stays in place.
                    if (_dictionary.TryGetValue(dependance.UniqueId, out var entry) && ReferenceEquals(entry.section, item))
                    {
                        RemoveFromDictionary(dependance.UniqueId);
                    }
                }
                _sectionsDictionary.Remove(item.UniqueId);
                throw;
            }
        }

        private void UpdateIndex(int startIndex)
        {
            for (var i = startIndex; i < Count; i++)
            {
                this[i].Index = i;
            }
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];

            foreach (var dependance in item)
            {
                RemoveFromDictionary(dependance.UniqueId);
            }
            _sectionsDictionary.Remove(item.UniqueId);

            // Blocks keep their parent-section link; only the lookups, Index and Owner are
            // cleared.
            item.Index = -1;
            item.Owner = null;
            base.RemoveItem(index);
            UpdateIndex(index);
        }

        public void Move(int sourceIndex, int targetIndex)
        {
            if (sourceIndex < 0 || sourceIndex >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceIndex));
            }

            if (targetIndex < 0 || targetIndex >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(targetIndex));
            }

            // Works on the inner list and bypasses InsertItem and RemoveItem, so the lookups stay
            // as they are and only Index values change.
            var section = Items[sourceIndex];

            // System.Collections.Generic.List<T>.Insert
            // Unlike RemoveAt, Insert shifts elements towards the end of the list if necessary.
            Items.RemoveAt(sourceIndex);
            if (targetIndex > Items.Count)
            {
                Items.Insert(sourceIndex, section);
                throw new ArgumentOutOfRangeException(nameof(targetIndex));
            }
            Items.Insert(targetIndex, section);
            // Only positions between the two indexes change. Example: moving 4 to 1 shifts the
            // sections at 1 to 3 up by one, renumbering from 1 covers them, and sections after 4
            // keep their Index.
            UpdateIndex(Math.Min(sourceIndex, targetIndex));
        }

        protected override void SetItem(int index, ScriptSection item)
        {
            throw new NotSupportedException();
        }

        IEnumerator<IScriptSection> IEnumerable<IScriptSection>.GetEnumerator()
        {
            foreach (var isection in this)
            {
                yield return isection;
            }
        }

        public IEnumerable<ScriptBlock> EnumerateBlocks()
        {
            // The order follows the block lookup, not section or block order.
            return _dictionary.Values.Select((v) => v.block);
        }
    }
}
