// Working replacement for the version-control client: what a workspace knows of one of its items.
namespace Codice.CM.Common
{
    /// <summary>
    /// An item as a workspace knows it: a controlled one carries the revision loaded, a private
    /// one (on disk in the workspace, never loaded from the repository) no revision info.
    /// </summary>
    public class WorkspaceTreeNode
    {
        public WorkspaceTreeNode(string name, RevInfo revInfo, RepSpec repSpec, bool checkedOut)
        {
            mName = name;
            mRevInfo = revInfo;
            mRepSpec = repSpec;
            mCheckedOut = checkedOut;
        }

        /// <summary>
        /// The item's full path on disk.
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }

        public RevInfo RevInfo
        {
            get
            {
                return mRevInfo;
            }
        }

        public RepSpec RepSpec
        {
            get
            {
                return mRepSpec;
            }
        }

        public bool CheckedOut
        {
            get
            {
                return mCheckedOut;
            }
        }

        string mName;
        RevInfo mRevInfo;
        RepSpec mRepSpec;
        bool mCheckedOut;
    }

    public class RevInfo
    {
        public RevInfo(int revision, EnumRevisionType type)
        {
            mRevision = revision;
            mType = type;
        }

        /// <summary>
        /// The number of the revision loaded in the workspace; the repository may hold newer ones.
        /// </summary>
        public int Revision
        {
            get
            {
                return mRevision;
            }
        }

        public EnumRevisionType Type
        {
            get
            {
                return mType;
            }
        }

        int mRevision;
        EnumRevisionType mType;
    }

    public class RepSpec
    {
        public RepSpec(string name, string server)
        {
            mName = name;
            mServer = server;
        }

        public string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// The store folder that holds the repository.
        /// </summary>
        public string Server
        {
            get
            {
                return mServer;
            }
        }

        string mName;
        string mServer;
    }
}
