/*
 * Owns one background thread that runs an active scheduler, and lets other threads hand it work.
 * The first access to Instance starts the thread and waits until a scheduling active object is
 * armed. Schedule queues a task and, when the queue goes from empty to one entry, completes that
 * object so the scheduler wakes. The wake handler drains the whole queue, re-arms the object and
 * runs each task on the IO thread.
 */
namespace Symbian.Net
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal sealed class IOThread
    {
        public delegate void Task();

        private static IOThread instance;

        private Thread thread;
        private CActive scheduleAO;
        private ManualResetEvent threadReady = new ManualResetEvent(false);

        private Queue<Task> tasks = new Queue<Task>();

        private IOThread()
        {
            thread = new Thread(new ThreadStart(ThreadMethod));
            thread.IsBackground = true;
            thread.Start();
            // Blocks the creating thread until ThreadMethod has armed scheduleAO, so Schedule
            // never reaches it before it exists.
            threadReady.WaitOne();
        }

        public static IOThread Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (typeof(IOThread))
                    {
                        if (instance == null)
                        {
                            instance = new IOThread();
                        }
                    }
                }
                return instance;
            }
        }

        public bool InvokeRequired
        {
            get
            {
                return Thread.CurrentThread != thread;
            }
        }

        internal void ScheduleOrRun(Task task)
        {
            if (InvokeRequired)
            {

                Schedule(task);
            }
            else
            {
                // On the IO thread the task runs inline and synchronously, before this call
                // returns.
                task();
            }
        }

        internal void Schedule(Task task)
        {
            bool sync = false;
            lock (tasks)
            {
                tasks.Enqueue(task);
                // Only the enqueue that finds the queue empty sends a signal; later ones ride on
                // that pending signal until the handler drains them.
                sync = tasks.Count == 1;
            }

            if (sync)
            {
                scheduleAO.Complete(Error.NoError);
            }
        }

        #region Thread Methods
        private void ThreadMethod()
        {
            ActiveScheduler.EnsureThreadHasScheduler();

            scheduleAO = new CActive();
            scheduleAO.ActiveObjectRan += new EventHandler(scheduleAO_ActiveObjectRan);
            scheduleAO.ActiveObjectCancelled += new EventHandler(scheduleAO_ActiveObjectCancelled);
            scheduleAO.SetPending();
            scheduleAO.SetActive();
            threadReady.Set();

            ActiveScheduler.Start();
        }

        private void scheduleAO_ActiveObjectRan(object sender, EventArgs e)
        {
            Task[] invoke;
            lock (tasks)
            {
                invoke = tasks.ToArray();
                tasks.Clear();
                // Re-arming inside the lock means a task queued after the drain sees a count of
                // one and signals the new request.
                scheduleAO.SetPending();
                scheduleAO.SetActive();
            }
            // Tasks run outside the lock, so a task may call Schedule itself without blocking on
            // the queue.
            foreach (Task t in invoke)
            {
                try
                {
                    t();
                }
                catch (Exception)
                {
                    //Ignore any errors occuring since we do not want to disrupt the IO Thread
                }
            }
        }

        private void scheduleAO_ActiveObjectCancelled(object sender, EventArgs e)
        {
            scheduleAO.Complete(Error.Cancel);
        }
        #endregion
    }
}
