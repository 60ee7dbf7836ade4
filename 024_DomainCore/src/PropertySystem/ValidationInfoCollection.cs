/*
 * Serializable, freezable list of ValidationInfo entries. It offers an empty constructor, one that
 * passes initial items to the base list, and the protected serialization constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    [Serializable]
    public class ValidationInfoCollection : FreezableList<ValidationInfo>
    {
        public ValidationInfoCollection()
        {
        }

        [ExcludeFromCodeCoverage]
        public ValidationInfoCollection(IEnumerable<ValidationInfo> items) : base(items)
        {
        }

        [ExcludeFromCodeCoverage]
        protected ValidationInfoCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
