using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Core
{
    /// <summary>
    /// Runs the queued tasks on the thread pool, no more than the given number at once, in queue order.
    /// </summary>
    public sealed class LimitedTaskScheduler : TaskScheduler
    {
        #region Fields
        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        private int _running;
        #endregion

        public LimitedTaskScheduler(int maxDegreeOfParallelism)
        {
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _maxDegreeOfParallelism; }
        }

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_running < _maxDegreeOfParallelism)
                {
                    _running++;
                    ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueued(), null);
                }
            }
        }

        private void RunQueued()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    if (_tasks.Count == 0)
                    {
                        _running--;
                        return;
                    }
                    task = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                TryExecuteTask(task);
            }
        }

        /// <summary>
        /// Tasks never run inline, so that the order of the queue holds.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                return new List<Task>(_tasks);
            }
        }
    }
}
