/*
 * A serializable FreezableList of MultiCondition with empty, sequence and serialization
 * constructors, and no members of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class MultiConditionCollection : FreezableList<MultiCondition>
    {
        public MultiConditionCollection()
        {
        }

        [ExcludeFromCodeCoverage]
        public MultiConditionCollection(IEnumerable<MultiCondition> items)
            : base(items)
        {
        }

        [ExcludeFromCodeCoverage]
        protected MultiConditionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
