using System;
using System.Collections.Generic;
using System.Threading;

namespace xEngine.Framework
{
    /// <summary>
    /// A list shared between threads; every member locks SyncRoot, which callers may also lock to
    /// keep several calls together. Next takes the head out, waiting a while for an Add when the
    /// list is empty.
    /// </summary>
    public class SyncList<T>
    {
        private const int NextWaitMs = 60000;
        private readonly List<T> m_list = new List<T>();
        private readonly object m_syncRoot = new object();

        public object SyncRoot
        {
            get { return m_syncRoot; }
        }

        public int Count
        {
            get { lock (m_syncRoot) { return m_list.Count; } }
        }

        public bool isEmpty
        {
            get { return Count == 0; }
        }

        public T this[int index_]
        {
            get { lock (m_syncRoot) { return m_list[index_]; } }
        }

        public void Add(T item_)
        {
            lock (m_syncRoot)
            {
                m_list.Add(item_);
                Monitor.PulseAll(m_syncRoot);
            }
        }

        public bool Remove(T item_)
        {
            lock (m_syncRoot)
            {
                return m_list.Remove(item_);
            }
        }

        public T Peek()
        {
            lock (m_syncRoot)
            {
                return m_list.Count > 0 ? m_list[0] : default(T);
            }
        }

        public T Next()
        {
            lock (m_syncRoot)
            {
                int deadline = Environment.TickCount + NextWaitMs;
                while (m_list.Count == 0)
                {
                    int wait = deadline - Environment.TickCount;
                    if (wait <= 0 || !Monitor.Wait(m_syncRoot, wait))
                        return default(T);
                }
                T item = m_list[0];
                m_list.RemoveAt(0);
                return item;
            }
        }
    }
}
