using System;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    public class PlasticIdleArgs : EventArgs
    {
        // The flags are the IDE's idle flags (OLEIDLEF), telling periodic from other idle time.
        public PlasticIdleArgs(object sender, int flags)
        {
            mSender = sender;
            mFlags = flags;
        }

        public object Sender
        {
            get { return mSender; }
        }

        public int Flags
        {
            get { return mFlags; }
        }

        // True when the processor has no more work for now.
        public bool Done
        {
            get { return mDone; }
            set { mDone = value; }
        }

        object mSender;
        int mFlags;
        bool mDone;
    }
}
