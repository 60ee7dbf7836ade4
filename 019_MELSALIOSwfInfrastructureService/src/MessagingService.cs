/*
 * Declares an internal class in the services namespace that has no members.
 */
namespace MELSALIO.Swf.Infrastructure.Services
{
    class MessagingService
    {
    }
}
