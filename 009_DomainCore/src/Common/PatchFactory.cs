using System;

namespace Domain.Core.Common
{
    /// <summary>
    /// Creates an empty Patch for the given object id, with no operations recorded.
    /// </summary>
    internal class PatchFactory : IPatchFactory
    {
        /// <summary>
        /// Creates a patch.
        /// </summary>
        /// <returns>A patch instance</returns>
        /// <typeparam name="TModel">The type of the model</typeparam>
        /// <param name="id">The ID of the object to patch</param>
        public IPatch<TModel> CreatePatch<TModel>(Guid id)
            where TModel : class
        {
            return new Patch<TModel>(id);
        }
    }
}
