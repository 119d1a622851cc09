using System;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    public class PlasticIdleArgs : EventArgs
    {
        // The sender and the IDE's idle flags (OLEIDLEF) come from the package's FDoIdle; the
        // processors need neither.
        public PlasticIdleArgs(object sender, int flags)
        {
        }

        // True when the processor has no more work for now.
        public bool Done
        {
            get { return mDone; }
            set { mDone = value; }
        }

        bool mDone;
    }
}
