/*
 * Picks the generator for a store type. Project stores get ProjectCodeGenerator, and any other
 * store type gets CompoundObjectCodeGenerator. Both are created through the service provider with
 * no extra arguments.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    internal class CodeGeneratorFactory : ICodeGeneratorFactory
    {
        /// <inheritdoc />
        public ICodeGenerator CreateGenerator(IDomainServiceProvider serviceProvider, StoreType storeType)
        {
            if (storeType == StoreType.Project)
            {
                return serviceProvider.CreateInstance<ProjectCodeGenerator>(Array.Empty<object>());
            }

            return serviceProvider.CreateInstance<CompoundObjectCodeGenerator>(Array.Empty<object>());
        }
    }
}
