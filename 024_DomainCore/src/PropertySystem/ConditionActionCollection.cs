/*
 * A serializable FreezableList of ConditionAction, offering an empty constructor, one that starts
 * from a sequence and the serialization constructor. List and freeze behavior come from
 * FreezableList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class ConditionActionCollection : FreezableList<ConditionAction>
    {
        public ConditionActionCollection()
        {
        }

        [ExcludeFromCodeCoverage]
        public ConditionActionCollection(IEnumerable<ConditionAction> items)
            : base(items)
        {
        }

        [ExcludeFromCodeCoverage]
        protected ConditionActionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
