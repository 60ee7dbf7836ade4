/*
 * Sends text script messages: PostMessageAsync reports success as a bool, while InvokeAsync
 * returns a typed reply.
 */
using System.Threading.Tasks;

namespace Domain.Core.TextScripting
{
	public interface ICommunicationManager
    {
        Task<bool> PostMessageAsync(TextScriptMessage message);
        Task<TextScriptMessage<T>> InvokeAsync<T>(TextScriptMessage message) where T : class;
    }
}
