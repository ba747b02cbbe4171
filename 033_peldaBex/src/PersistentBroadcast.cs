using System;
using xEngine.Framework;

namespace peldaBex
{
    /// <summary>
    /// Tells the listeners of this process that a reference-data cache has changed, so that
    /// screens and other caches built on it can refresh (BuildPersistent.m_ModelDict holds the
    /// reloader of each kind).
    /// </summary>
    public static class PersistentBroadcast
    {
        public static event Action<kvPersistent> Changed;

        public static void Broadcast(kvPersistent kind_)
        {
            Action<kvPersistent> handler = Changed;
            if (handler != null)
            {
                handler(kind_);
            }
        }
    }
}
