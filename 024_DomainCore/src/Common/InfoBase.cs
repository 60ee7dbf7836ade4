/*
 * Base holder for a name and an integer order value.
 */
namespace Domain.Core.Common
{
    public class InfoBase
    {
        public string Name { get; set; }

        public int Order { get; set; }
    }
}
