// Working replacement for the version-control client: a workspace, a folder on disk linked to a
// repository of the store by its marker folder.
namespace Codice.CM.Common
{
    public class WorkspaceInfo
    {
        public WorkspaceInfo(string name, string clientPath, string repository)
        {
            mName = name;
            mClientPath = clientPath;
            mRepository = repository;
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// The full path of the workspace folder, without a trailing separator, so callers can
        /// append a '/'-led item path to it.
        /// </summary>
        public string ClientPath
        {
            get
            {
                return mClientPath;
            }
        }

        public string Repository
        {
            get
            {
                return mRepository;
            }
        }

        string mName;
        string mClientPath;
        string mRepository;
    }
}
