/*
 * Wraps a repository connection string fixed at construction; SystemProjectReference compares it
 * case-insensitively.
 */
namespace MELSALIO.Swf
{
    public interface IRepository
    {
         string ConnectionInfo { get; }
    }

    public class Repository : IRepository
    {
        public Repository(string connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        public string ConnectionInfo { get; } 
    }
}
