using Domain.Core.Common;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represents a factory to create binding script generator.
    /// </summary>
    internal interface IBindingScriptGeneratorFactory
    {
        /// <summary>
        /// Gets a BindingScriptGenerator by the specified objectType.
        /// </summary>
        /// <param name="objectType">The specified object type.</param>
        /// <returns>
        /// The BindingScriptGenerator.
        /// </returns>
        BindingScriptGeneratorBase GetBindingGenerator(ObjectType objectType);
    }
}
