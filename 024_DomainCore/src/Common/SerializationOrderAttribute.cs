/*
 * Attribute, allowed on properties only, that carries an integer Order value for serialization.
 */
using System;

namespace Domain.Core.Common
{
		[AttributeUsage(AttributeTargets.Property)]
    public class SerializationOrderAttribute : Attribute
    {
        public int Order { get; }

        public SerializationOrderAttribute(int order)
        {
            Order = order;
        }
    }
}
