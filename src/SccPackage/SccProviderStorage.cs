using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Codice.CM.Common;

using SysaVia.PlasticVSPackage.SccPackage.UI;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// The provider service's way to the client. It answers the status of paths, keeping each
    /// answer until ClearStoredStatuses, and runs the source-control operations through the
    /// client's commands. While the service is offline a checkout is only recorded here, to be
    /// done in the repository when the service connects again.
    /// </summary>
    public class SccProviderStorage
    {
        public SccProviderStorage(SccProviderService service)
        {
            mService = service;
        }

        public WorkspaceTreeNode GetWorkspaceTreeNode(string file)
        {
            return ClassLoader.GetSccCommands().GetWorkspaceTreeNode(file);
        }

        public SourceControlStatus GetStatusFromWorkspaceTreeNode(string file, WorkspaceTreeNode node)
        {
            if (node == null || node.RevInfo == null)
                return SourceControlStatus.scsUncontrolled;

            // A file checked out offline shows as checked out, so it stays editable until the
            // repository hears of the checkout.
            if (node.CheckedOut || mOfflineCheckouts.Contains(file))
                return SourceControlStatus.scsCheckedOut;

            return SourceControlStatus.scsCheckedIn;
        }

        public SourceControlStatus GetFileStatus(string file)
        {
            SourceControlStatus status;
            if (mStatuses.TryGetValue(file, out status))
                return status;

            status = GetStatusFromWorkspaceTreeNode(file, GetWorkspaceTreeNode(file));
            mStatuses[file] = status;
            return status;
        }

        /// <summary>
        /// Forgets the stored statuses, so the next request reads the workspace again. Every
        /// operation below calls it, as an operation on a folder can change the status of any
        /// file under it.
        /// </summary>
        public void ClearStoredStatuses()
        {
            mStatuses.Clear();
        }

        public void AddFilesToStorage(IList<string> files)
        {
            try
            {
                ClassLoader.GetSccCommands().Add(files);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        public void CheckoutFiles(IList<string> files)
        {
            bool userCanceled;
            CheckoutFiles(files, out userCanceled);
        }

        /// <summary>
        /// The checkout asks nothing, so it is never cancelled: a failure throws instead.
        /// </summary>
        public void CheckoutFiles(IList<string> files, out bool userCanceled)
        {
            userCanceled = false;

            if (files.Count == 0)
                return;

            try
            {
                if (mService.IsOnlineStatus)
                {
                    ClassLoader.GetSccCommands().Checkout(files);
                    return;
                }

                foreach (string file in files)
                {
                    if (!mOfflineCheckouts.Contains(file))
                        mOfflineCheckouts.Add(file);
                }
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        /// <summary>
        /// Checks in the paths the provider gives. The check-in asks nothing, so the owner is
        /// not needed for a window of its own.
        /// </summary>
        public void CheckinFiles(ICommitOptionsProvider commitOptionsProvider, IWin32Window owner)
        {
            IList<string> paths = commitOptionsProvider.Paths;
            if (paths == null || paths.Count == 0)
                return;

            try
            {
                ClassLoader.GetSccCommands().Checkin(paths);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        public void UndoCheckoutFiles(IList<string> files)
        {
            try
            {
                // A checkout the repository never heard of is only taken off the list.
                foreach (string file in files)
                    mOfflineCheckouts.Remove(file);

                ClassLoader.GetSccCommands().UndoCheckout(files);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        public void UpdateFiles(IList<string> files)
        {
            try
            {
                ClassLoader.GetSccCommands().Update(files);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        public void ChangeToTextType(IList<string> files)
        {
            ChangeRevisionType(files, EnumRevisionType.Text);
        }

        public void ChangeToBinaryType(IList<string> files)
        {
            ChangeRevisionType(files, EnumRevisionType.Binary);
        }

        public void RemoveFileInStorage(IList<string> files)
        {
            if (files.Count == 0)
                return;

            try
            {
                foreach (string file in files)
                    mOfflineCheckouts.Remove(file);

                // Offline the repository is left as it is, as the question before the removal says.
                if (mService.IsOnlineStatus)
                    ClassLoader.GetSccCommands().Remove(files);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        public void RenameFileInStorage(string oldName, string newName)
        {
            try
            {
                // A pending offline checkout follows the file to its new name.
                if (mOfflineCheckouts.Remove(oldName))
                    mOfflineCheckouts.Add(newName);

                if (mService.IsOnlineStatus)
                    ClassLoader.GetSccCommands().Move(oldName, newName);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        public string[] GetOffLineCheckouts()
        {
            return mOfflineCheckouts.ToArray();
        }

        public void SetOffLineCheckouts(string[] files)
        {
            mOfflineCheckouts.Clear();
            if (files != null)
                mOfflineCheckouts.AddRange(files);
            ClearStoredStatuses();
        }

        public void ClearOfflineCheckouts()
        {
            mOfflineCheckouts.Clear();
            ClearStoredStatuses();
        }

        /// <summary>
        /// The GUI library may be missing, and then there is no Items view to refresh.
        /// </summary>
        public void RefreshItemsView()
        {
            ILibPlasticAccess libPlasticAccess = ClassLoader.GetLibPlasticAccess();
            if (libPlasticAccess != null)
                libPlasticAccess.RefreshItemsView();
        }

        void ChangeRevisionType(IList<string> files, EnumRevisionType type)
        {
            try
            {
                ClassLoader.GetSccCommands().ChangeRevisionType(files, type);
            }
            finally
            {
                ClearStoredStatuses();
            }
        }

        SccProviderService mService;
        Dictionary<string, SourceControlStatus> mStatuses =
            new Dictionary<string, SourceControlStatus>(StringComparer.Ordinal);
        List<string> mOfflineCheckouts = new List<string>();
    }
}
