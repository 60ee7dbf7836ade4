using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a factory to create an ICodeGenerator.
    /// </summary>
    public interface ICodeGeneratorFactory
    {
        /// <summary>
        /// Creates an ICodeGenerator.
        /// </summary>
        /// <param name="serviceProvider">The domain service provider.</param>
        /// <param name="storeType">The store type of the generator.</param>
        /// <returns>An ICodeGenerator.</returns>
        ICodeGenerator CreateGenerator(IDomainServiceProvider serviceProvider, StoreType storeType);
    }
}
