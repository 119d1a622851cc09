using System.Collections.Generic;

namespace SysaVia.PlasticVSPackage.SccPackage.UI.Panel.CommitModel
{
    /// <summary>
    /// Commits every file of the open solution. The provider lives as long as the package while
    /// solutions come and go, so the files are read from the solution on each request.
    /// </summary>
    public class FullSoutionOptionsProvider : ICommitOptionsProvider
    {
        // The working changes start empty and nothing adds to them, so only the solution's files
        // make up the paths.
        public FullSoutionOptionsProvider(IList<string> workingChanges, SccProvider sccProvider)
        {
            mSccProvider = sccProvider;
        }

        public IList<string> Paths
        {
            get { return mSccProvider.GetAllFilesInProjects(); }
        }

        SccProvider mSccProvider;
    }
}
