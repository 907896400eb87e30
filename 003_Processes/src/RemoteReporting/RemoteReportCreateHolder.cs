/*
 * Holds report tasks in memory, keyed by report id, so that callers can register, look up, list
 * and unregister them under the base store's reader/writer lock. Starting the service launches a
 * background sweep that, about every ten seconds, drops tasks that finished more than 90 seconds
 * earlier. Stopping the service cancels every stored task and then asks the sweep to end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ReportHistory;

namespace RemoteReporting
{
    public class RemoteReportCreateHolder : KeyedStoreBase<Guid, ReportHistoryTask>
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed holder.
        /// </summary>
        public static RemoteReportCreateHolder Instance;

        /// <summary>
        /// Created in OnStart and used by OnStop to cancel, so OnStop expects OnStart to have run
        /// first.
        /// </summary>
        BackgroundWorker threadWorker;

        public RemoteReportCreateHolder()
        {
            SetName("RemoteReportCreateHolder");
            SetCaption("Холдер удаленных вызовов отчетов");
            Instance = this;
        }


        public void Register(ReportHistoryTask entity)
        {
            // Registration is refused with an exception unless the service state is SettingSet.
            if (State != ServiceState.SettingSet)
			{
				throw new Exception (GetName() + " отключен");
			}
			
            AcquireWriterLock();
            try
            {
                // Indexer assignment means a second task with the same ReportId replaces the first
                // instead of failing.
                innerHashtable[entity.ReportId] = entity;
            }
            finally
            {
                ReleaseWriterLock();
            }
           
        }

        public void Unregister(ReportHistoryTask entity)
        {
            AcquireWriterLock();

            try
            {
                innerHashtable.Remove(entity.ReportId);
            }
            finally
            {
                ReleaseWriterLock();
            }

        }

        public bool TryGetTask(Guid reportId, out ReportHistoryTask task)
        {
            AcquireReaderLock();
            try
            {
                return innerHashtable.TryGetValue(reportId, out task);
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        public List<ReportHistoryTask> GetTasks()
        {
            AcquireReaderLock();
            try
            {
                // ToList builds a new list while the reader lock is held, so callers can enumerate
                // it after the lock is released.
                return innerHashtable.Values.ToList();
            }
            finally
            {
                ReleaseReaderLock();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            threadWorker = new BackgroundWorker();
            threadWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.workerThreadMethod);
            threadWorker.WorkerSupportsCancellation = true;
            threadWorker.RunWorkerAsync();
        }

        private void workerThreadMethod(object sender, DoWorkEventArgs e)
        {
            // Cancellation is checked only between passes, so a stop request can wait out the
            // current ten-second sleep.
            while (!threadWorker.CancellationPending)
            {
               
                try
                {
                    AcquireWriterLock();
                    try
                    {
                        // Keys are collected first and removed in a second loop so that the table
                        // is not changed while it is being enumerated.
                        List<Guid> listForRemove = new List<Guid>();

                        foreach (var callItem in innerHashtable)
                        {
                            if (callItem.Value.FinishedAt.HasValue)
                            {

                                double elapsedSeconds = (DateTime.Now - callItem.Value.FinishedAt.Value).TotalSeconds;

                                // The comparison is strict: a task that finished 100 seconds ago
                                // is removed, but one that finished exactly 90 seconds ago is kept
                                // until a later pass.
                                if (elapsedSeconds > 90)
                                {
                                    listForRemove.Add(callItem.Key);
                                }
                            }

                        }

                        foreach (var item in listForRemove)
                        {
                            this.innerHashtable.Remove(item);
                        }
                    }
                    finally
                    {
                        ReleaseWriterLock();
                    }
                    // The sleep happens after the writer lock is released, so readers and Register
                    // are not blocked while the sweep waits.
                    Thread.Sleep(10000);
                }
                catch (Exception ex)
                {
                    ErrorLogger.Log(ex.ToString(), "RemoteReportCreateHolder Worker Thread");
                }

            }

        }

        protected override void OnStop()
        {
            // Pending tasks are cancelled before the worker is stopped, while the table still
            // holds them; the lock keeps a running sweep from changing the table meanwhile.
            AcquireReaderLock();
            try
            {
                innerHashtable.Values.AsParallel().ForAll((i) => { i.Cancel(); });
            }
            finally
            {
                ReleaseReaderLock();
            }
            // This only sets a flag; the loop sees it at its next check.
            threadWorker.CancelAsync();
            base.OnStop();
        }
    }
}
