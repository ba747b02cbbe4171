using System;
using System.Threading;

namespace xEngine.Framework
{
    /// <summary>
    /// A value shared between threads; each get and set takes the lock.
    /// </summary>
    public class VarMutex<T>
    {
        private readonly object m_lock = new object();
        private T m_value;

        public T Value
        {
            get { lock (m_lock) return m_value; }
            set { lock (m_lock) m_value = value; }
        }
    }

    /// <summary>
    /// A worker thread running a procedure that is handed the thread's stop event: Stop sets the
    /// event, WaitForExit waits for the procedure to return.
    /// </summary>
    public class ThreadProcImpl
    {
        private readonly ManualResetEvent m_exitEvent = new ManualResetEvent(false);
        private Thread m_thread;

        public static ThreadProcImpl CreateThread(Action<ManualResetEvent> proc_)
        {
            ThreadProcImpl tp = new ThreadProcImpl();
            tp.m_thread = new Thread(() => proc_(tp.m_exitEvent)) { IsBackground = true };
            tp.m_thread.Start();
            return tp;
        }

        public void Stop()
        {
            m_exitEvent.Set();
        }

        /// <summary>
        /// True when the thread ended within the time (milliseconds; -1 waits without limit).
        /// </summary>
        public bool WaitForExit(int milliseconds_)
        {
            return m_thread.Join(milliseconds_);
        }
    }
}
