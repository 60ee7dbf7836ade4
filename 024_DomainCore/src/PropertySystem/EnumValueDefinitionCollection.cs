/*
 * A serializable FreezableList of EnumValueDefinition with empty, sequence and serialization
 * constructors, and it adds no members of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class EnumValueDefinitionCollection : FreezableList<EnumValueDefinition>
    {
        public EnumValueDefinitionCollection()
        {
        }

        [ExcludeFromCodeCoverage]
        public EnumValueDefinitionCollection(IEnumerable<EnumValueDefinition> items)
            : base(items)
        {
        }

        [ExcludeFromCodeCoverage]
        protected EnumValueDefinitionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
