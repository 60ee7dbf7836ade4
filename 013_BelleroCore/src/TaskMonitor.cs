/*
 * Tracks in-flight service tasks in a lock-guarded list. WaitForAllTasks snapshots and clears the
 * list under the lock, then awaits the snapshot, so tasks added afterwards aren't awaited and
 * removing an already-snapshotted task does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bellero.Core
{
    public class TaskMonitor
    {
        private readonly List<Task> _runningTaskList = new List<Task>();

        public void AddTask(Task task)
        {
            lock (_runningTaskList)
            {
                _runningTaskList.Add(task);
            }
        }

        public async Task WaitForAllTasks()
        {
            Task[] tasks;

            lock (_runningTaskList)
            {
                tasks = _runningTaskList.ToArray();
                _runningTaskList.Clear();
            }

            if (tasks.Any())
            {
                // Task.WhenAll faults if any snapshotted task failed.
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
        }

        public void Remove(Task task)
        {
            lock (_runningTaskList)
            {
                _runningTaskList.Remove(task);
            }
        }
    }
}
