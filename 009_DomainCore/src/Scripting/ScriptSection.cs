/*
 * Keeps the ordered script blocks of one section and allows at most one block of type Trigger,
 * which is exposed through Trigger. Every insert, replace and removal also updates the owning
 * collection's block-id lookup and the block's parent-section link. A section that becomes empty
 * through removal or clearing takes itself out of its owner.
 */
using Domain.Core.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Domain.Core.Scripting
{
    public sealed class ScriptSection : Collection<ScriptBlock>, IScriptSection
    {
        [JsonIgnore]
        public int Index { get; internal set; } = -1;
        public ScriptBlock Trigger { get; private set; }

        internal ScriptSectionCollection Owner { get; set; }
        public ScriptExtraInfo ExtraInfo { get; set; }

        public Guid UniqueId { get; set; }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            Owner?.RemoveFromDictionary(item.UniqueId);
            base.RemoveItem(index);
            item.SetParentSection(null);
            CheckAndRemoveTrigger(item);

            // Removing the last block also removes the section from its owner; that removal finds
            // no blocks left to unindex.
            if (Count == 0)
            {
                Owner?.Remove(this);
            }
        }
        protected override void ClearItems()
        {
            if (Count == 0)
            {
                return;
            }
            foreach (var item in this)
            {
                Owner?.RemoveFromDictionary(item.UniqueId);
                item.SetParentSection(null);
            }
            Trigger = null;
            base.ClearItems();
            // Items are cleared before the section leaves its owner, so the owner's RemoveItem
            // finds no block ids left to drop.
            Owner?.Remove(this);
        }

        protected override void InsertItem(int index, ScriptBlock item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The owner add runs first, so a duplicate id throws before the list changes. A second
            // trigger throws after its id is released again.
            Owner?.AddToDictionary(this, item);
            try
            {
                CheckAndSetTrigger(item);
            }
            catch
            {
                Owner?.RemoveFromDictionary(item.UniqueId);
                throw;
            }
            base.InsertItem(index, item);
            item.SetParentSection(this);
        }
        private void CheckAndSetTrigger(ScriptBlock scriptBlock)
        {
            if (scriptBlock.ScriptObjectType == ScriptBlockType.Trigger)
            {
                if (Trigger != null)
                {
                    throw new InvalidOperationException("A section cannot have multiple triggers.");
                }

                Trigger = scriptBlock;
            }
        }

        private void CheckAndRemoveTrigger(ScriptBlock scriptBlock)
        {
            if (scriptBlock.ScriptObjectType == ScriptBlockType.Trigger)
            {
                Trigger = null;
            }
        }

        /// <summary>
        /// Replacing a block detaches the old one first, so swapping one trigger for another
        /// succeeds. If registering the new block or its trigger check fails, the old block is
        /// indexed, linked and set as trigger again before the exception is rethrown.
        /// </summary>
        protected override void SetItem(int index, ScriptBlock item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var existingItem = this[index];
            Owner?.RemoveFromDictionary(existingItem.UniqueId);
            existingItem.SetParentSection(null);
            CheckAndRemoveTrigger(existingItem);
            var added = false;
            try
            {
                Owner?.AddToDictionary(this, item);
                added = true;
                CheckAndSetTrigger(item);
            }
            catch
            {
                if (added)
                {
                    Owner?.RemoveFromDictionary(item.UniqueId);
                }
                Owner?.AddToDictionary(this, existingItem);
                existingItem.SetParentSection(this);
                CheckAndSetTrigger(existingItem);
                throw;
            }
            base.SetItem(index, item);
            item.SetParentSection(this);
        }
    }
}
