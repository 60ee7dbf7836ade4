/*
 * Holds a list of patch operations for the object with ObjectId; the list is edited in place and
 * then applied to a target with ApplyTo.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    public interface IPatch
    {
        Guid ObjectId { get; }
        IReadOnlyList<PatchOperation> Operations { get; }
        void AddOperation(PatchOperation patchOperation);
        void RemoveOperation(PatchOperation patchOperation);
        void RemoveOperationAt(int index);
        void ClearOperations();
        void ApplyTo(object target);
    }
}
