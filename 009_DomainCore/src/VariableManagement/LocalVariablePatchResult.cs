/*
 * Holds the outcome of patching one screen's local variable: alongside the base change result, it
 * keeps the screen id and the children to add, to update or to delete by id.
 */
#pragma warning disable CS1591
namespace Domain.Core.VariableManagement
{
    using System;
    using System.Collections.Generic;
    using Domain.Core.Common;

    internal class LocalVariablePatchResult : ChangeResult<LocalVariable>
    {
        public LocalVariablePatchResult(StoreInfo storeInfo, Guid screenUniqueId)
            : base(storeInfo, screenUniqueId)
        {
            ScreenUniqueId = screenUniqueId;
        }

        /// <summary>
        /// The patcher reads this id when it copies a value binding, so the new binding is tied to
        /// this screen.
        /// </summary>
        public Guid ScreenUniqueId { get; }

        public List<LocalVariable> ChildrenToAdd { get; } = new List<LocalVariable>();

        public List<LocalVariable> ChildrenToUpdate { get; } = new List<LocalVariable>();

        public List<Guid> ChildrenIdsToDelete { get; } = new List<Guid>();
    }
}
