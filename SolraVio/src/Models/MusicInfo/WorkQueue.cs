using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Runs queued jobs one after another on a pool thread. A failing job is logged and skipped.
    /// </summary>
    internal class WorkQueue
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly LinkedList<Action> _jobs = new LinkedList<Action>();
        private bool _working;

        /// <summary>
        /// Queues the job; at the front when urgent, so it runs next.
        /// </summary>
        public void Add(Action job, bool urgent)
        {
            lock (_jobs)
            {
                if (urgent)
                    _jobs.AddFirst(job);
                else
                    _jobs.AddLast(job);
                if (_working)
                    return;
                _working = true;
            }
            ThreadPool.QueueUserWorkItem(Work);
        }

        private void Work(object state)
        {
            while (true)
            {
                Action job;
                lock (_jobs)
                {
                    if (_jobs.Count == 0)
                    {
                        _working = false;
                        return;
                    }
                    job = _jobs.First.Value;
                    _jobs.RemoveFirst();
                }
                try
                {
                    job();
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "A music-info job failed");
                }
            }
        }
    }
}
