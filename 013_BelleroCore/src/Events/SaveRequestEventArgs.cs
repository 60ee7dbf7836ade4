/*
 * Save-request payload through which a handler can return an asynchronous boolean result in
 * SaveTask.
 */
namespace Bellero.Core.Events
{
    using System.Threading.Tasks;
    using Domain.Core.Common;

    public class SaveRequestEventArgs : IEventPayload
    {
        private Task<bool> _task;

        public bool IsSaveOnTransfer
        {
            get;set;
        }

        public Task<bool> SaveTask
        {
            get
            {
                // If no task was set, readers get a completed false result instead of null.
                return _task ?? Task.FromResult(false);
            }

            set
            {
                _task = value;
            }
        }

        public SaveRequestEventArgs()
        {

        }
    }
}
