using System.Threading.Tasks;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BRASANO.Core.Contracts
{
    public interface IContentElementLoader
    {
        /// <summary>
        /// Gets the content root element.
        /// </summary>
        /// <param name="contentId">The content identifier.</param>
        /// <returns>The abstract visual representation of the element with the supplied id.</returns>
        Task<IElement> GetContentRootElementAsync(int contentId);
    }
}
