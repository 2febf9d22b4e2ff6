namespace Symbian
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Symbian's CActiveScheduler: each thread that has one runs its ready active objects
    /// (active and no longer pending) in the order they were added, until stopped.
    /// </summary>
    internal static class ActiveScheduler
    {
        [ThreadStatic]
        private static Loop current;

        internal static Loop Current
        {
            get
            {
                EnsureThreadHasScheduler();
                return current;
            }
        }

        public static void EnsureThreadHasScheduler()
        {
            if (current == null)
            {
                current = new Loop();
            }
        }

        public static void Start()
        {
            Loop loop = Current;
            loop.Stopped = false;
            while (!loop.Stopped)
            {
                CActive ready = loop.Objects.Find(activeObject => activeObject.IsReady);
                if (ready == null)
                {
                    // The host completes requests by writing the status word without a signal,
                    // so an idle scheduler looks again after a wake-up or a millisecond.
                    loop.Wake.WaitOne(1);
                    continue;
                }
                try
                {
                    ready.RunL();
                }
                catch (Exception)
                {
                    // A failing handler does not stop the scheduler.
                }
            }
        }

        public static void Stop()
        {
            Current.Stopped = true;
        }

        internal sealed class Loop
        {
            public readonly List<CActive> Objects = new List<CActive>();
            public readonly AutoResetEvent Wake = new AutoResetEvent(false);
            public bool Stopped;
        }
    }
}
