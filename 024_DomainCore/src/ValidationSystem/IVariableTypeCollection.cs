/*
 * A collection of variable type infos that also finds entries by Guid or full name, and resolves
 * array element types and first primitive element types.
 */
using System;
using System.Collections.Generic;

using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
	public interface IVariableTypeCollection : ICollection<VariableTypeInfo>
    {
        VariableTypeInfo GetById(Guid uniqueId);
        VariableTypeInfo GetByName(string fullName);
        VariableTypes GetFirstPrimitiveElementType(string typeName);
        string GetArrayElementType(string arrayName);
    }
}
