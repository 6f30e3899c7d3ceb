using System;
using System.Threading;

namespace VelteRa3.Utility
{
    /// <summary>
    /// Common base of the host's WCF clients: the host address they all connect to and the
    /// context their events are raised on.
    /// </summary>
    public abstract class wcfBase : IDisposable
    {
        /// <summary>
        /// Address of the VelteRa3Host machine, set after the host search
        /// (WinChooseWorkstation, the splash); until then the local machine.
        /// </summary>
        public static string HostIP = "127.0.0.1";

        protected SynchronizationContext Context;

        protected wcfBase()
        {
            Context = SynchronizationContext.Current;
            if (Context == null)
            {
                Context = wcfDatabase.UIContext;
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
