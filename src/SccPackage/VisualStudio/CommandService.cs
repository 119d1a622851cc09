using System;
using System.Collections.Generic;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Keeps posted work in order and runs one item per idle call, so the IDE stays responsive
    /// between items.
    /// </summary>
    public class CommandService : ICommandService, IPlasticIdleProcessor
    {
        public void Post(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // Work may be posted from any thread; it always runs on the one giving idle time.
            lock (mQueue)
            {
                mQueue.Enqueue(action);
            }
        }

        public void OnIdle(PlasticIdleArgs args)
        {
            Action action = null;
            lock (mQueue)
            {
                if (mQueue.Count > 0)
                    action = mQueue.Dequeue();
            }

            // The item runs outside the lock, so it may post more work. Done is set even when it
            // throws, so the work left behind still gets idle time.
            try
            {
                if (action != null)
                    action();
            }
            finally
            {
                lock (mQueue)
                {
                    args.Done = mQueue.Count == 0;
                }
            }
        }

        Queue<Action> mQueue = new Queue<Action>();
    }
}
