using System.Collections.Generic;

namespace SysaVia.PlasticVSPackage.SccPackage.UI.Panel.CommitModel
{
    /// <summary>
    /// Commits the list given at creation, as computed by the caller from the selection.
    /// </summary>
    public class PrecalculatedOptionsProvider : ICommitOptionsProvider
    {
        public PrecalculatedOptionsProvider(IList<string> paths, SccProvider sccProvider)
        {
            mPaths = paths;
        }

        public IList<string> Paths
        {
            get { return mPaths; }
        }

        IList<string> mPaths;
    }
}
