/*
 * A serializable FreezableList of Condition with empty, sequence and serialization constructors.
 * Storage and freezing come from FreezableList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class ConditionCollection : FreezableList<Condition>
    {
        public ConditionCollection()
        {
        }

        [ExcludeFromCodeCoverage]
        public ConditionCollection(IEnumerable<Condition> items)
            : base(items)
        {
        }

        [ExcludeFromCodeCoverage]
        protected ConditionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
