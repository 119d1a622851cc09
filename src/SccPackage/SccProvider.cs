/*
 * Connects the Visual Studio menu and selection system to a source control service. Initialize
 * creates an SccProviderService, publishes it through the package's service container, binds the
 * package's menu command ids to Exec_ handlers and registers the provider with the shell.
 * QueryStatus decides for each command whether it is hidden, shown disabled or enabled. It first
 * caches whether the current selection lies in bound projects, then asks helpers that inspect the
 * selection, the workspace data and file status. The Exec_ handlers read the Solution Explorer
 * selection and turn it into file paths through the hierarchy and IVsSccProject2 helpers near the
 * end of the class. They then call the service or ClassLoader views, refresh glyphs, and send
 * every exception to ExceptionHandler.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

using Task = System.Threading.Tasks.Task;

using Codice.Client.Commands;
using Codice.CM.Common;

using SysaVia.PlasticVSPackage.SccPackage.UI;
using SysaVia.PlasticVSPackage.SccPackage.UI.Panel;
using SysaVia.PlasticVSPackage.SccPackage.UI.Panel.CommitModel;


namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// </summary>
    public class SccProvider :
        System.IServiceProvider
    {
        /// <summary>
        /// </summary>
        private const string mSccProviderName = "Plastic SCM Source Control Service:{774e58ba-f1b9-40a7-b676-834fa2c220fe}";

        /// <summary>
        /// </summary>
        private SccProviderService mSccProviderService;

        /// <summary>
        /// </summary>
        private PlasticVSPackage mPackage;

        /// <summary>
        /// </summary>
        private bool mHasSccBindings = false;

        /// <summary>
        /// Cached result of SelectionIsBinded. QueryStatus writes it on every call for an active
        /// provider, before dispatching, and the check-in, checkout, undo, update, method-history
        /// and submenu helpers read it in that same call instead of recomputing it. Outside a
        /// QueryStatus call it only holds the value from the previous query.
        /// </summary>
        private bool mIsSelectionBinded;

        /// <summary>
        /// Solution folder project guid.
        /// </summary>
        private Guid guidSolutionFolderProject =
            new Guid(0x2150e333, 0x8fdc, 0x42a3, 0x94, 0x74, 0x1a, 0x39, 0x56, 0xd4, 0x6d, 0xe8);

        /// <summary>
        /// Represents the commit options the user entered when committing the complete solution
        /// </summary>
        private ICommitOptionsProvider mFullSolCommitOptionsProvider;

        /// <summary>
        ///</summary>
        public SccProvider(PlasticVSPackage package)
        {
            // Only stores the package. The service, the commands and the shell registration do not
            // exist until Initialize runs, so QueryStatus, IsOnlineStatus, Dispose and the Exec_
            // handlers all require Initialize to have been called first.
            mPackage = package;
        }

        /// <summary>
        /// </summary>
        public bool HasSccBindings
        {
            // Nothing else in this class reads or writes mHasSccBindings, so the flag only carries
            // whatever callers store through this property.
            get { return mHasSccBindings; }
            set { mHasSccBindings = value; }
        }

        /// <summary>
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void Initialize()
        {
            // The steps run in a fixed order. The service is created and added to the container
            // before any command is bound and before the shell learns of the provider, so a
            // command or shell callback that arrives afterwards finds a non-null
            // mSccProviderService.
            Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Entering Initialize() of: {0}", ToString()));

            mSccProviderService = new SccProviderService(this);

            // The full-solution commit options start from an empty working-changes list and this
            // provider. The object is kept in mFullSolCommitOptionsProvider and handed out
            // unchanged by GetFullSolCommitProvider.
            IList<string> workingChanges = new List<string>();
            mFullSolCommitOptionsProvider = new FullSoutionOptionsProvider(workingChanges, this);

            ((IServiceContainer)mPackage).AddService(
                typeof(SccProviderService),
                mSccProviderService,
                true); // promote the service to any parent service containers 

            // Commands are bound only after the service is in the container. RegisterSccCommands
            // registers nothing, and reports nothing, when the menu command service is
            // unavailable.
            RegisterSccCommands();

            //
            // Register SCC provider service
            //
            IVsRegisterScciProvider reg = (IVsRegisterScciProvider)GetService(typeof(IVsRegisterScciProvider));
            // Registration with the shell comes last and uses GuidList.guidSccProvider; the GUID
            // text inside mSccProviderName plays no part in it.
            reg.RegisterSourceControlProvider(GuidList.guidSccProvider);
        }

        /// <summary>
        /// Let our package register its Scc commands and bind them to our Scc service specific callbacks
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        private void RegisterSccCommands()
        {
            // add our command handlers for menu (commands must exist in the .ctc file)
            OleMenuCommandService mcs =
                GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without an OleMenuCommandService none of the handlers below are attached. The menu
            // items then stay without handlers, and no error is raised.
            if (mcs != null)
            {
                // Every block follows one pattern: a CommandID in the package command set keyed by
                // a PkgCmdId value, wrapped in a MenuCommand whose EventHandler is the matching
                // Exec_ method. The com and item variables are reused for each pair, and each id
                // is added once.
                CommandID com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidOpenFromPlastic);
                MenuCommand item = new MenuCommand(
                    new EventHandler(this.Exec_OpenFromPlastic), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidAddToSourceControl);
                item = new MenuCommand(
                    new EventHandler(this.Exec_AddToSourceControl), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidCheckout);
                item = new MenuCommand(
                    new EventHandler(this.Exec_Checkout), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidCheckin);
                item = new MenuCommand(
                    new EventHandler(this.Exec_Checkin), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidUndoCheckout);
                item = new MenuCommand(
                    new EventHandler(this.Exec_UndoCheckout), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidUpdate);
                item = new MenuCommand(new EventHandler(
                    this.Exec_Update), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidDiffWithPrevious);
                item = new MenuCommand(new EventHandler(
                    this.Exec_DiffWithPrevious), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidDiff);
                item = new MenuCommand(new EventHandler(
                    this.Exec_Diff), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidAnnotate);
                item = new MenuCommand(new EventHandler(
                    this.Exec_Annotate), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidHistory);
                item = new MenuCommand(new EventHandler(
                    this.Exec_History), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidHistory3D);
                item = new MenuCommand(new EventHandler(
                    this.Exec_History3D), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidRefreshStatus);
                item = new MenuCommand(new EventHandler(
                    this.Exec_RefreshStatus), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidChangeSourceControl);
                item = new MenuCommand(new EventHandler(
                    this.Exec_ChangeSourceControl), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidPermissions);
                item = new MenuCommand(new EventHandler(
                    this.Exec_Permissions), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidChangeToBinaryType);
                item = new MenuCommand(new EventHandler(
                    this.Exec_ChangeToBinaryType), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidChangeToTextType);
                item = new MenuCommand(new EventHandler(
                    this.Exec_ChangeToTextType), com);
                mcs.AddCommand(item);

                com = new CommandID(GuidList.guidPlasticVSPackageCmdSet,
                        (int)PkgCmdId.cmdidMethodHistory);
                item = new MenuCommand(new EventHandler(
                    this.Exec_MethodHistory), com);
                mcs.AddCommand(item);
            }
        }

        /// <summary>
        /// </summary>
        public void Dispose(bool disposing)
        {
            // The disposing flag is not consulted; the service is disposed on every call, which
            // needs Initialize to have created it.
            Trace.WriteLine(string.Format(CultureInfo.CurrentUICulture, "Entering Dispose() of: {0}", ToString()));

            mSccProviderService.Dispose();
        }

        /// <summary>
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
        public void OnActiveStateChange()
        {
        }

        /// <summary>
        /// </summary>
        public string ProviderName
        {
            // The returned constant is a display name followed by a GUID in braces; nothing in
            // this class parses it.
            get { return mSccProviderName; }
        }

        /// <summary>
        /// </summary>
        public int QueryStatus(
            ref Guid guidCmdGroup,
            uint cCmds,
            OLECMD[] prgCmds,
            IntPtr pCmdText)
        {
            // Only prgCmds[0] is read and written below. cCmds and pCmdText are not used, so each
            // call reports the status of a single command, and a null array is rejected before
            // anything else.
            if (prgCmds == null)
            {
                return VSConstants.E_INVALIDARG;
            }
            // Ids from other command groups are declined with OLECMDERR_E_NOTSUPPORTED, so the
            // command routing can offer them to other command targets.
            if (guidCmdGroup != GuidList.guidPlasticVSPackageCmdSet)
            {
                return VSConstants.OLECMDERR_E_NOTSUPPORTED;
            }

            // Helper results are OR-ed onto SUPPORTED, which gives three visible outcomes:
            // INVISIBLE added (hidden), SUPPORTED alone (shown greyed out) and ENABLED added
            // (usable). For example, QueryStatus_multipleSelection returns SUPPORTED for two
            // selected files, so Diff stays visible but disabled.
            OLECMDF defaultStatus = OLECMDF.OLECMDF_SUPPORTED;

            // While the provider is not active, every command in this group is hidden, ENABLED is
            // cleared, and the selection is never inspected.
            if (!mSccProviderService.Active)
            {
                defaultStatus |= OLECMDF.OLECMDF_INVISIBLE;
                defaultStatus &= ~OLECMDF.OLECMDF_ENABLED;
                prgCmds[0].cmdf = (uint)defaultStatus;

                return VSConstants.S_OK;
            }

            // This must run before the switch, because most helpers below rely on the cached value
            // rather than calling SelectionIsBinded themselves. Add to source control and change
            // source control do not consult it.
            mIsSelectionBinded = SelectionIsBinded();

            OLECMDF newStatus = defaultStatus;

            // Commands with their own rule are listed here. Every other id goes through the
            // submenu helper with its shared preconditions, including the open command, diff,
            // history, annotate, permissions, refresh and the type changes.
            switch (prgCmds[0].cmdID)
            {
                case (uint)PkgCmdId.cmdidAddToSourceControl:
                    newStatus |= QueryStatus_cmdAddToSourceControl();
                    break;
                case (uint)PkgCmdId.cmdidCheckin:
                    newStatus |= QueryStatus_cmdCheckin();
                    break;
                case (uint)PkgCmdId.cmdidCheckout:
                    newStatus |= QueryStatus_cmdCheckout();
                    break;
                case (uint)PkgCmdId.cmdidUndoCheckout:
                    newStatus |= QueryStatus_cmdUndoCheckout();
                    break;
                case (uint)PkgCmdId.cmdidUpdate:
                    newStatus |= QueryStatus_cmdUpdate();
                    break;
                case (uint)PkgCmdId.cmdidChangeSourceControl:
                    newStatus |= QueryStatus_cmdChangeSourceControl();
                    break;
                case (uint)PkgCmdId.cmdidMethodHistory:
                    newStatus |= QueryStatus_cmdMethodHistory();
                    break;
                default:
                    newStatus |= QueryStatusForPlasticSCMSubmenu(prgCmds[0].cmdID);
                    break;
            }
            // Writing cmdf is the only output. The return value stays S_OK whenever the group
            // matched and the array was present.
            prgCmds[0].cmdf = (uint)newStatus;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Shown and enabled whenever a solution is open, whatever the bindings, the online state
        /// or the selection are.
        /// </summary>
        private OLECMDF QueryStatus_cmdChangeSourceControl()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            return OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED;
        }

        /// <summary>
        /// The checks run in order. An unbound selection, no solution or offline state hides every
        /// command. Refresh is then enabled even with a project root selected. Any other command is
        /// hidden once a root node is selected, and the rest go to per-command helpers.
        /// </summary>
        private OLECMDF QueryStatusForPlasticSCMSubmenu(uint commandId)
        {
            if (!mIsSelectionBinded)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if ((!IsThereASolution()) || (!IsOnlineStatus))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (commandId == (uint)PkgCmdId.cmdidRefreshStatus)
            {
                // Returns ENABLED without SUPPORTED, but QueryStatus ORs this onto its SUPPORTED
                // default, so the final flags still include SUPPORTED.
                return OLECMDF.OLECMDF_ENABLED;
            }

            OLECMDF newStatus = OLECMDF.OLECMDF_SUPPORTED;

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            // A root node is the top of a project or of the solution. Any such node in the
            // selection hides all the remaining submenu commands, even if other plain items are
            // selected too.
            if (IsHierarchySelected(selectedNodes))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            switch (commandId)
            {
                case (uint)PkgCmdId.cmdidChangeToTextType:
                    newStatus |= QueryStatus_cmdIsTextRev();
                    break;
                case (uint)PkgCmdId.cmdidChangeToBinaryType:
                    newStatus |= QueryStatus_cmdIsBinaryRev();
                    break;
                case (uint)PkgCmdId.cmdidAnnotate:
                    newStatus |= QueryStatus_Annotate();
                    break;
                case (uint)PkgCmdId.cmdidHistory3D:
                    newStatus |= QueryStatus_cmdHistory3D();
                    break;
                // Diff, diff with previous, history and permissions share one rule: enabled when
                // at most one item is selected, shown disabled for several, and hidden without a
                // solution or with a private item.
                case (uint)PkgCmdId.cmdidDiff:
                case (uint)PkgCmdId.cmdidDiffWithPrevious:
                case (uint)PkgCmdId.cmdidHistory:
                case (uint)PkgCmdId.cmdidPermissions:
                    newStatus |= QueryStatus_multipleSelection();
                    break;
                default:
                    newStatus |= QueryStatus_cmdDefault();
                    break;
            }

            return newStatus;
        }

        /// <summary>
        /// A single selected directory is enabled at once. Any other selection falls through to
        /// QueryStatus_DirsInSelection, which hides private selections and shows the command
        /// disabled when a directory is among several items.
        /// </summary>
        private OLECMDF QueryStatus_cmdHistory3D()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (IsPrivate())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            // For example, one selected folder is enabled here, and a selection of files only is
            // enabled by the fallback. A folder plus a file reaches the fallback, which returns
            // SUPPORTED, so the command is shown disabled.
            if (selectedNodes.Count == 1)
            {
                string path = GetNodeFile(
                        selectedNodes[0].pHier as IVsProject2,
                        selectedNodes[0].itemid);
                if (IsDirectory(path))
                {
                    return OLECMDF.OLECMDF_ENABLED;
                }
            }

            return QueryStatus_DirsInSelection();
        }

        /// <summary>
        /// Enabled only for exactly one selected item that is not a directory. The selection must
        /// lie in bound projects, a solution must be open, and no item may be private. Zero items
        /// or two or more hide the command instead of disabling it.
        /// </summary>
        private OLECMDF QueryStatus_cmdMethodHistory()
        {
            if (!mIsSelectionBinded)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (IsPrivate())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            if (selectedNodes.Count == 1)
            {
                string path = GetNodeFile(
                        selectedNodes[0].pHier as IVsProject2,
                        selectedNodes[0].itemid);
                if (IsDirectory(path))
                {
                    return OLECMDF.OLECMDF_INVISIBLE;
                }

                return OLECMDF.OLECMDF_ENABLED;
            }

            return OLECMDF.OLECMDF_INVISIBLE;
        }

        /// <summary>
        /// Hidden without a solution or with any private item. A non-private selection of zero or
        /// one node is enabled and a larger one is only shown disabled. Files and directories are
        /// not told apart here.
        /// </summary>
        private OLECMDF QueryStatus_multipleSelection()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (IsPrivate())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            if (selectedNodes.Count > 1)
            {
                return OLECMDF.OLECMDF_SUPPORTED;
            }

            return OLECMDF.OLECMDF_ENABLED;
        }

        /// <summary>
        /// Annotation is shown disabled as soon as one selected file has scsCheckedOut status.
        /// Otherwise it follows QueryStatus_DirsInSelection, which also hides it for private items
        /// and disables it when a directory is selected.
        /// </summary>
        private OLECMDF QueryStatus_Annotate()
        {
            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            foreach (VSITEMSELECTION selectedNode in selectedNodes)
            {
                string path = GetNodeFile(
                        selectedNode.pHier as IVsProject2,
                        selectedNode.itemid);

                SourceControlStatus status = mSccProviderService.GetFileStatus(path);

                if (status == SourceControlStatus.scsCheckedOut)
                {
                    return OLECMDF.OLECMDF_SUPPORTED;
                }
            }

            return QueryStatus_DirsInSelection();
        }

        /// <summary>
        /// True when at least one selected node's path has no workspace node or no RevInfo, which
        /// is the per-path IsPrivate test. An empty selection counts as not private.
        /// </summary>
        private bool IsPrivate()
        {
            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            foreach (VSITEMSELECTION selectedNode in selectedNodes)
            {
                string path = GetNodeFile(
                        selectedNode.pHier as IVsProject2,
                        selectedNode.itemid);

                if (IsPrivate(path))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hidden without a solution or when any item is private. Shown disabled if any selected
        /// path is a directory, and enabled otherwise, which includes an empty selection.
        /// </summary>
        private OLECMDF QueryStatus_DirsInSelection()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (IsPrivate())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            foreach (VSITEMSELECTION selectedNode in selectedNodes)
            {
                string path = GetNodeFile(
                        selectedNode.pHier as IVsProject2,
                        selectedNode.itemid);

                if (IsDirectory(path))
                {
                    return OLECMDF.OLECMDF_SUPPORTED;
                }
            }

            return OLECMDF.OLECMDF_ENABLED;
        }

        private bool IsDirectory(string nodeName)
        {
            WorkspaceTreeNode workspaceTreeNode = mSccProviderService.GetWorkspaceTreeNode(nodeName);

            // Workspace data decides first; the file system is consulted only for paths the
            // workspace does not know or holds as private (no revision info).
            if ((workspaceTreeNode != null) && (workspaceTreeNode.RevInfo != null))
            {
                return (workspaceTreeNode.RevInfo.Type == EnumRevisionType.Directory);
            }

            // Only paths the workspace does not know, or knows without revision info, reach this
            // check. They count as directories if a directory exists on disk at that path at query
            // time.
            return Directory.Exists(nodeName);
        }

        private bool IsPrivate(string nodeName)
        {
            // A path is private when the workspace has no node for it or that node carries no
            // RevInfo. IsDirectory uses the same condition to decide when to fall back to the
            // disk.
            WorkspaceTreeNode workspaceTreeNode = mSccProviderService.GetWorkspaceTreeNode(nodeName);

            if ((workspaceTreeNode == null) ||
                (workspaceTreeNode.RevInfo == null))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A linear scan that stops at the first item whose id is VSITEMID_ROOT. The root of any
        /// hierarchy counts, whether a project's or the solution's.
        /// </summary>
        private bool IsHierarchySelected(IList<VSITEMSELECTION> selection)
        {
            bool anyHierarchySelected = false;
            foreach (VSITEMSELECTION vsItemSelection in selection)
            {
                if (vsItemSelection.itemid == VSConstants.VSITEMID_ROOT)
                {
                    anyHierarchySelected = true;
                    break;
                }
            }
            return anyHierarchySelected;
        }

        /// <summary>
        /// The binary and text type commands mirror each other. An empty or private selection hides
        /// the command, and a selection holding a directory shows it disabled. Otherwise it is
        /// enabled, with LATCHED added (the item shows as checked) when IsExclusiveBinary returns
        /// true.
        /// </summary>
        private OLECMDF QueryStatus_cmdIsBinaryRev()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<string> selectedFiles = GetSelectedFilesAndDirs();
            TextBinaryStatusSelection binState =
                new TextBinaryStatusSelection(selectedFiles, mSccProviderService);

            if (binState.IsEmpty() || binState.IsPrivate())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (binState.IsDirectory())
            {
                return OLECMDF.OLECMDF_SUPPORTED;
            }

            OLECMDF newStatus = OLECMDF.OLECMDF_ENABLED;

            if (binState.IsExclusiveBinary())
            {
                newStatus |= OLECMDF.OLECMDF_LATCHED;
            }

            return newStatus;
        }

        /// <summary>
        /// Same sequence as QueryStatus_cmdIsBinaryRev, except that IsExclusiveText decides whether
        /// the menu item shows as checked.
        /// </summary>
        private OLECMDF QueryStatus_cmdIsTextRev()
        {
            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<string> selectedFiles = GetSelectedFilesAndDirs();
            TextBinaryStatusSelection binState =
                new TextBinaryStatusSelection(selectedFiles, mSccProviderService);

            if (binState.IsEmpty() || binState.IsPrivate())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (binState.IsDirectory())
            {
                return OLECMDF.OLECMDF_SUPPORTED;
            }

            OLECMDF newStatus = OLECMDF.OLECMDF_ENABLED;

            if (binState.IsExclusiveText())
            {
                newStatus |= OLECMDF.OLECMDF_LATCHED;
            }

            return newStatus;
        }

        /// <summary>
        /// With the solution node selected, the solution itself must be controlled and bound.
        /// Otherwise each loaded project is compared with the selected files: the first selected
        /// file under a project's folder settles that project, and an unbound project makes the
        /// answer false. Projects that own no selected file are ignored, and GetSelectedHierarchies
        /// is used only for its out flag.
        /// </summary>
        private bool SelectionIsBinded()
        {
            Hashtable htHierarchies = GetLoadedProjectsEnum();
            IList<string> selectedFiles = GetSelectedFilesInControlledProjects();
            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();

            bool isSolutionSelected = false;
            GetSelectedHierarchies(selectedNodes, out isSolutionSelected);

            if (isSolutionSelected)
            {
                if (!mSccProviderService.IsProjectControlled(null) ||
                    !mSccProviderService.HasProjectSccBindings(null))
                {
                    return false;
                }
            }
            else
            {
                foreach (IVsHierarchy hierProject in htHierarchies.Keys)
                {
                    bool projectIsBinded = mSccProviderService.HasProjectSccBindings(hierProject);
                    // The key is typed as IVsHierarchy, so this calls the IVsHierarchy overload of
                    // GetProjectFileName, which can return the solution file for solution folders.
                    string hierProjectFilePath = GetProjectFileName(hierProject);

                    foreach (string file in selectedFiles)
                    {
                        if (IsUnderPath(hierProjectFilePath, file))
                        {
                            if (!projectIsBinded)
                            {
                                return false;
                            }
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Example of the prefix test below: C:\src\AppTests\x.cs is not under
        /// C:\src\App\App.csproj, because the kept prefix C:\src\App\ ends with a separator.
        /// </summary>
        private bool IsUnderPath(string container, string contained)
        {
            // Everything after the last separator (a backslash, or the platform's own) is dropped,
            // so a project file path like "C:\src\App\App.csproj" becomes "C:\src\App\" and any
            // file under that folder counts as contained.
            int index = Math.Max(container.LastIndexOf("\\"),
                container.LastIndexOf(Path.DirectorySeparatorChar)) + 1;
            container = container.Substring(0, index);

            // The prefix test is case-sensitive; if the container has no separator the prefix is
            // empty and every path matches.
            if (contained.StartsWith(container))
            {
                return true;
            }

            return false;
        }

        private OLECMDF QueryStatus_cmdAddToSourceControl()
        {
            //
            // Only offer "Add To Source Control" command if there is a solution,
            // the status is online and at least one selected project isn't scc controlled
            //

            if (!IsThereASolution() ||
                !IsOnlineStatus)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            bool isSolutionSelected = false;
            Hashtable htHierarchies = GetSelectedHierarchies(selectedNodes, out isSolutionSelected);

            // With the solution node selected, only the solution's own state is checked. If the
            // solution is controlled and bound the command is hidden, even when some projects are
            // not.
            if (isSolutionSelected)
            {
                if (!mSccProviderService.IsProjectControlled(null) ||
                    !mSccProviderService.HasProjectSccBindings(null))
                {
                    return OLECMDF.OLECMDF_ENABLED;
                }
            }
            else
            {
                // Otherwise a single selected project that is uncontrolled or has no bindings is
                // enough to enable the command. An empty set of selected projects hides it.
                foreach (IVsHierarchy hierProject in htHierarchies.Keys)
                {
                    if (!mSccProviderService.IsProjectControlled(hierProject) ||
                        !mSccProviderService.HasProjectSccBindings(hierProject))
                    {
                        return OLECMDF.OLECMDF_ENABLED;
                    }
                }
            }

            return OLECMDF.OLECMDF_INVISIBLE;
        }

        private OLECMDF QueryStatus_cmdCheckin()
        {
            if (!mIsSelectionBinded)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if ((!IsThereASolution()) || 
                (!IsOnlineStatus))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            // A selected root node enables check-in straight away, without looking at the status
            // of individual files.
            if (IsHierarchySelected(selectedNodes))
            {
                return OLECMDF.OLECMDF_ENABLED;
            }

            IList<string> selectedFiles = GetSelectedFilesInControlledProjects();

            //
            // Only enable "Check In items" command if any of the selected items is
            // checked out or uncontrolled.
            //

            foreach (string path in selectedFiles)
            {
                SourceControlStatus status = mSccProviderService.GetFileStatus(path);

                // Checked-in files and any other status besides checked out or uncontrolled are
                // skipped. When no file qualifies, including an empty file list, the command is
                // hidden.
                switch (status)
                {
                    case SourceControlStatus.scsCheckedIn:
                        continue;
                    case SourceControlStatus.scsCheckedOut:
                    case SourceControlStatus.scsUncontrolled:
                        return OLECMDF.OLECMDF_ENABLED;
                    default:
                        continue;
                }
            }

            return OLECMDF.OLECMDF_INVISIBLE;
        }

        /// <summary>
        /// Unlike check-in and undo checkout, checkout does not require online status. A selected
        /// root node hides it instead of enabling it.
        /// </summary>
        private OLECMDF QueryStatus_cmdCheckout()
        {
            if (!mIsSelectionBinded)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if (!IsThereASolution())
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            if (IsHierarchySelected(selectedNodes))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<string> selectedFiles = GetSelectedFilesInControlledProjects();

            //
            // Only offer "Check Out" command if any of the selected items is unchecked
            // in, because items added to scc may be written to e.g. by a code generator
            //

            foreach (string path in selectedFiles)
            {
                if (mSccProviderService.GetFileStatus(path) == SourceControlStatus.scsCheckedIn)
                {
                    return OLECMDF.OLECMDF_ENABLED;
                }
            }

            return OLECMDF.OLECMDF_INVISIBLE;
        }

        private OLECMDF QueryStatus_cmdUndoCheckout()
        {
            if (!mIsSelectionBinded)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if ((!IsThereASolution()) || 
                (!IsOnlineStatus))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            // A selected root enables undo checkout without checking any file, the same as
            // check-in does.
            if (IsHierarchySelected(selectedNodes))
            {
                return OLECMDF.OLECMDF_ENABLED;
            }

            IList<string> selectedFiles = GetSelectedFilesInControlledProjects();

            //
            // “Undo Check Out” is offered if the selected item was changed
            //

            foreach (string path in selectedFiles)
            {
                SourceControlStatus status = mSccProviderService.GetFileStatus(path);
                // Only a file whose status is scsCheckedOut enables the command. Uncontrolled
                // files, which enable check-in, do not count here.
                if (status != SourceControlStatus.scsCheckedIn)
                {
                    if (status == SourceControlStatus.scsCheckedOut)
                    {
                        return OLECMDF.OLECMDF_ENABLED;
                    }
                }
            }

            return OLECMDF.OLECMDF_INVISIBLE;
        }

        private OLECMDF QueryStatus_cmdUpdate()
        {
            if (!mIsSelectionBinded)
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            if ((!IsThereASolution()) || 
                (!IsOnlineStatus))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            bool isSolutionSelected = false;

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            Hashtable htHierarchies = GetSelectedHierarchies(selectedNodes, out isSolutionSelected);
            
            // A selected solution node needs the solution itself to be controlled; the solution's
            // bindings are not checked at this point.
            if (isSolutionSelected)
            {
                if (!mSccProviderService.IsProjectControlled(null))
                {
                    return OLECMDF.OLECMDF_INVISIBLE;
                }
            }

            //
            // Only offer "Get Latest Version" command if all selected projects are controlled,
            // workspace data is present for each selected project and each item in each
            // selected project is managed by SCC.
            //

            foreach (IVsHierarchy hierProject in htHierarchies.Keys)
            {
                // Then every selected project must be controlled and bound. With no selected
                // projects and no uncontrolled solution, the loop does nothing and the command is
                // enabled.
                if (!mSccProviderService.IsProjectControlled(hierProject) ||
                    !mSccProviderService.HasProjectSccBindings(hierProject))
                {
                    return OLECMDF.OLECMDF_INVISIBLE;
                }
            }

            return OLECMDF.OLECMDF_ENABLED;
        }

        private OLECMDF QueryStatus_cmdDefault()
        {
            // Reached only from the submenu helper, which has already required a solution and
            // online status, so this normally returns ENABLED.
            if ((!IsThereASolution()) || 
                (!IsOnlineStatus))
            {
                return OLECMDF.OLECMDF_INVISIBLE;
            }

            return OLECMDF.OLECMDF_ENABLED;
        }

        private void Exec_Checkin(object sender, EventArgs e)
        {
            try
            {
                // The handler runs in order: register uncontrolled selected projects, gather the
                // selected files, find or create a workspace for their common root, then check in
                // and refresh glyphs. Without a solution it does nothing.
                if (!IsThereASolution())
                {
                    return;
                }

                // Runs before the files are gathered. When the solution node is selected, file
                // gathering picks the solution's projects by IsProjectControlled.
                RegisterUncontrolledSelectedProjectsInScc();
                
                // The list created for solutionFolders is replaced by the out argument. It
                // receives the selected nodes, which DoGetSelectedFilesInProjects rewrites in
                // place into project and solution roots when the solution is selected, and those
                // nodes get fresh glyphs at the end.
                bool wasSolutionSelected = false; // it has already added to source control, 
                                                  // as we can add a checkin, just if the solution is 
                                                  // added to source control.
                IList<VSITEMSELECTION> solutionFolders = new List<VSITEMSELECTION>();
                // when all the solution has been added, the solution folders are not
                // considered in the selectedNodes collection.
                IList<string> selectedFiles = GetSelectedFilesInProjects(
                    out solutionFolders, out wasSolutionSelected, true);
                
                //
                // Get paths
                //
                string wkPath = ClassLoader.GetSccCommands().
                    GetRootFolderFromFileListOnDisk(selectedFiles as IList);

                // A file list with no common root does not stop the check-in; the workspace is
                // then looked up for the empty path.
                if (wkPath == null)
                {
                    wkPath = string.Empty;
                }

                WorkspaceInfo wkInfo = ClassLoader.GetSccCommands().
                    GetWorkspaceFromPath(wkPath);

                // When no workspace matches, one is created, named after the solution, in the
                // solution folder. If that also returns null, the check-in is abandoned without a
                // message.
                if (wkInfo == null)
                {
                    wkInfo = ClassLoader.GetSccCommands().
                        CreateWorkspace(GetSolutionName(), GetSolutionFolder());

                    if (wkInfo == null)
                    {
                        return;
                    }
                }

                // EnsureCurrentWorkspacePath receives the solution folder here, whichever
                // workspace was found or created above.
                ClassLoader.GetLibPlasticAccess().
                    EnsureCurrentWorkspacePath(GetSolutionFolder());

                // The options provider is built from the file list gathered above, not from the
                // full-solution provider created in Initialize.
                ICommitOptionsProvider options =
                    new PrecalculatedOptionsProvider(selectedFiles, this);

                mSccProviderService.CheckinFiles(options);
                RefreshNodesGlyphs(solutionFolders);
            }
            catch (Exception ex)
            {
                // Every exception from the steps above, including workspace creation and the
                // check-in itself, ends here instead of leaving the menu handler.
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void ShowNotAvailableElementsMessage()
        {
            // Owned by the window from UIServiceProvider, unlike the other message boxes in this
            // class, which are shown without an owner.
            MessageBox.Show(
                UIServiceProvider.Get().GetDialogOwner(),
                Resources.NoItemsToApplyOperation,
                "Plastic SCM",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void RegisterUncontrolledSelectedProjectsInScc()
        {
            // Collects the uncontrolled or unbound projects among the selected ones, or among all
            // loaded ones when the solution node is selected. It registers them with false for
            // both flags and never locates or creates a workspace.
            bool isSolutionSelected = false;

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            Hashtable htHierarchies = GetSelectedHierarchies(selectedNodes, out isSolutionSelected);

            IList<IVsHierarchy> selectedUncontrolledProjects = new List<IVsHierarchy>();

            //If any solution or project has been selected we need to scan the whole solution
            //to find all the project hierarchies. Solution folders are not included in
            //htHierarchies.
            if (isSolutionSelected)
            {
                htHierarchies = GetLoadedProjectsEnum();
            }

            foreach (IVsHierarchy hierProject in htHierarchies.Keys)
            {
                if (!mSccProviderService.IsProjectControlled(hierProject) ||
                    !mSccProviderService.HasProjectSccBindings(hierProject))
                {
                    selectedUncontrolledProjects.Add(hierProject);
                }
            }

            //When a project is selected, we're going to have only 1 uncontrolled project.
            //This call to AddProjectsToSourceControl registers this project in the scc.
            if (selectedUncontrolledProjects.Count > 0)
            {
                // With no such project the service is not called at all.
                mSccProviderService.AddProjectsToSourceControl(selectedUncontrolledProjects, false, false);
            }
        }

        private void Exec_UndoCheckout(object sender, EventArgs e)
        {
            try
            {
                if (!IsThereASolution())
                {
                    return;
                }

                IList<VSITEMSELECTION> selectedNodes;
                // Files come from the selected nodes in controlled projects, and the nodes
                // themselves are kept for the glyph refresh. If nothing is checked out, the
                // informational message is shown and the handler stops.
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
                IList<string> selectedFilesToUndoCheckout = new List<string>();

                // Never undocheckout items that are not checked out in the first place
                foreach (string path in selectedFiles)
                {
                    SourceControlStatus status = mSccProviderService.GetFileStatus(path);
                    if (status == SourceControlStatus.scsCheckedOut)
                    {
                        selectedFilesToUndoCheckout.Add(path);
                    }
                }

                if (selectedFilesToUndoCheckout.Count == 0)
                {
                    ShowNotAvailableElementsMessage();
                    return;
                }

                // The question defaults to Yes (Button1). Any other answer leaves every file
                // untouched.
                DialogResult dialogResult = MessageBox.Show(
                    Resources.UnCheckoutMessage,
                    "Plastic SCM",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);

                if (dialogResult != DialogResult.Yes)
                {
                    return;
                }

                mSccProviderService.UndoCheckoutFiles(selectedFilesToUndoCheckout);
                // Only the originally selected nodes get new glyphs, not the whole project.
                RefreshNodesGlyphs(selectedNodes);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_Update(object sender, EventArgs e)
        {
            try
            {
                if (!IsThereASolution())
                {
                    return;
                }

                IList<VSITEMSELECTION> selectedNodes;
                bool isSolutionSelected;

                // Also reports whether the solution node was selected. In that case the files
                // cover the solution's controlled projects and, if the solution is controlled, its
                // file.
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects(
                    out selectedNodes,
                    out isSolutionSelected);

                // Large selections collapse to one path: more than ten files, or any selection
                // including the solution, is replaced by the common root folder returned for the
                // list. For example, twelve files under one workspace become one entry for that
                // root. If no root is found the update ends silently.
                if (selectedFiles.Count > 10 || isSolutionSelected)
                {
                    string localWorkspacePath = ClassLoader.GetSccCommands().
                        GetRootFolderFromFileListOnDisk(selectedFiles as IList);

                    if (localWorkspacePath == null)
                    {
                        return;
                    }

                    selectedFiles.Clear();
                    selectedFiles.Add(localWorkspacePath);
                }

                IList<string> selectedNotUpdatedFiles = new List<string>();

                // Never update items that have not been added to scc yet
                foreach (string path in selectedFiles)
                {
                    // Status is asked for each remaining path, including a collapsed root folder,
                    // and only paths reported as scsUncontrolled are dropped.
                    if (mSccProviderService.GetFileStatus(path) != SourceControlStatus.scsUncontrolled)
                    {
                        selectedNotUpdatedFiles.Add(path);
                    }
                }

                if (selectedNotUpdatedFiles.Count == 0)
                {
                    return;
                }

                mSccProviderService.UpdateFiles(selectedNotUpdatedFiles);

                // Unlike checkout and undo, glyphs are refreshed for every controlled project
                // rather than only for the selected nodes.
                mSccProviderService.RefreshGlyphsForControlledProjects();
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_Checkout(object sender, EventArgs e)
        {
            try
            {
                if (!IsThereASolution())
                {
                    return;
                }

                IList<VSITEMSELECTION> selectedNodes;
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
                IList<string> selectedNotCheckoutedFiles = new List<string>();

                // Only offer "Check Out" command if any of the selected items is unchecked
                // in, because items added to scc may be written to e.g. by a code generator
                foreach (string path in selectedFiles)
                {
                    // Only checked-in files are passed on. An empty list is still handed to
                    // CheckoutFiles, and no message is shown for it.
                    SourceControlStatus status = mSccProviderService.GetFileStatus(path);
                    if (status == SourceControlStatus.scsCheckedIn)
                    {
                        selectedNotCheckoutedFiles.Add(path);
                    }
                }

                mSccProviderService.CheckoutFiles(selectedNotCheckoutedFiles);

                RefreshNodesGlyphs(selectedNodes);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_OpenFromPlastic(object sender, EventArgs e)
        {
            try
            {
                // The user picks a workspace. Cancelling it, or getting no project path from
                // OpenVSProject, ends the command quietly.
                WorkspaceInfo wkInfo = 
                    ClassLoader.GetSccCommands().SelectWorkspace();

                if (wkInfo == null)
                {
                    return;
                }

                string projectFilePath =
                    ClassLoader.GetSccCommands().OpenVSProject(wkInfo);

                if (string.IsNullOrEmpty(projectFilePath))
                {
                    return;
                }

                // Forward slashes become backslashes and the result is appended to ClientPath with
                // no separator inserted. Example: ClientPath C:\ws with \src\App.sln gives
                // C:\ws\src\App.sln.
                projectFilePath = projectFilePath.Replace("/", "\\");

                string fullProjectFilePath = wkInfo.ClientPath + projectFilePath;

                IList<string> wkPaths = new List<string>();
                wkPaths.Add(wkInfo.ClientPath);
                // The whole workspace is updated before anything is opened, so the solution or
                // project is read from disk after the update.
                mSccProviderService.UpdateFiles(wkPaths);

                string projExt = Path.GetExtension(fullProjectFilePath);
                bool isSolution = false;
                // Path.GetExtension on the patterns yields .sln and .dsw, and the comparison
                // ignores case. So C:\ws\App.SLN opens as a solution, and every other extension
                // goes through CreateProject.
                if (string.Equals(projExt,
                        Path.GetExtension("*.sln"), StringComparison.OrdinalIgnoreCase)
                    ||
                    string.Equals(projExt,
                        Path.GetExtension("*.dsw"), StringComparison.OrdinalIgnoreCase))
                {
                    isSolution = true;
                }

                IVsSolution vsSolution =
                    (IVsSolution)GetService(typeof(SVsSolution));

                int result;
                if (isSolution)
                {
                    result = vsSolution.OpenSolutionFile(0, fullProjectFilePath);
                }
                else
                {
                    // Empty type and interface GUIDs with CPF_OPENFILE open the existing project
                    // file. A failing HRESULT becomes an exception, which the catch below hands to
                    // ExceptionHandler.
                    Guid projectType = Guid.Empty;
                    Guid projectIid = Guid.Empty;
                    IntPtr ptr = IntPtr.Zero;
                    result = vsSolution.CreateProject(
                        ref projectType,
                        fullProjectFilePath,
                        null,
                        null,
                        (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE,
                        ref projectIid,
                        out ptr);
                    ErrorHandler.ThrowOnFailure(result);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_AddToSourceControl(object sender, EventArgs e)
        {
            try
            {
                if (!IsThereASolution())
                {
                    return;
                }

                IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();

                //
                // Construct a collection of hierarchies on which add operation should be performed.
                //
                bool isSolutionSelected = false;
                Hashtable htHierarchies = GetSelectedHierarchies(selectedNodes, out isSolutionSelected);
                // Project gathering matches RegisterUncontrolledSelectedProjectsInScc, but this
                // handler also finds or creates a workspace before registering anything.
                IList<IVsHierarchy> selectedUncontrolledProjects = new List<IVsHierarchy>();

                //
                // If any hierarchy has been selected we need to scan the whole solution
                // to find all the hierachies
                //
                if (isSolutionSelected)
                {
                    htHierarchies = GetLoadedProjectsEnum();
                }
                
                //
                // Add all uncontrolled projects to the collection.
                //
                foreach (IVsHierarchy hierProject in htHierarchies.Keys)
                {
                    if (!mSccProviderService.IsProjectControlled(hierProject) ||
                        !mSccProviderService.HasProjectSccBindings(hierProject))
                    {
                        selectedUncontrolledProjects.Add(hierProject);
                    }
                }

                //
                // Get paths
                //
                IList<VSITEMSELECTION> treeSelectedNodes;
                // Files come from the uncontrolled side. With the solution selected, only projects
                // and a solution whose IsProjectControlled is false contribute; otherwise every
                // selected node does.
                IList<string> selectedFiles = GetSelectedFilesInUncontrolledProjects(out treeSelectedNodes);

                string wkPath = ClassLoader.GetSccCommands().
                    GetRootFolderFromFileListOnDisk(selectedFiles as IList);

                if (wkPath == null)
                {
                    wkPath = string.Empty;
                }

                WorkspaceInfo wkInfo = ClassLoader.GetSccCommands().
                    GetWorkspaceFromPath(wkPath);

                // A missing workspace is created at the files' common root, or at the empty path
                // when none was found. Exec_Checkin creates it in the solution folder instead.
                if (wkInfo == null)
                {
                    wkInfo = ClassLoader.GetSccCommands().
                        CreateWorkspace(GetSolutionName(), wkPath);

                    if (wkInfo == null)
                    {
                        return;
                    }
                }

                // The current workspace path is set to the solution folder before the projects are
                // added, with the solution-selected flag and true passed as the two flags.
                ClassLoader.GetLibPlasticAccess().
                    EnsureCurrentWorkspacePath(GetSolutionFolder());

                //
                // Add all uncontrolled projects
                //
                mSccProviderService.AddProjectsToSourceControl(selectedUncontrolledProjects, 
                    isSolutionSelected, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_DiffWithPrevious(object sender, EventArgs e)
        {
            try
            {
                // Only the first selected node is used; the status logic disables this command for
                // several items. An empty selection fails at index 0 and ends in ExceptionHandler.
                IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();

                object[] args = new object[1];
                args[0] = GetNodeFile(selectedNodes[0].pHier as IVsProject2, selectedNodes[0].itemid);
                ClassLoader.GetLibPlasticAccess().
                     ShowView(ViewTypes.DiffWithPrevious, args);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_Diff(object sender, EventArgs e)
        {
            try
            {
                IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
                // Several selected items produce a warning instead of a diff. An empty selection
                // fails at selectedNodes[0] and is handled by the catch below.
                if (selectedNodes.Count > 1)
                {
                    MessageBox.Show(
                        Resources.SelectOneFileWarningMessage,
                        "Plastic SCM",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    return;
                }

                object[] args = new object[1];
                string path = GetNodeFile(selectedNodes[0].pHier as IVsProject2, selectedNodes[0].itemid);

                // The file is saved first. If SaveFile returns false, the diff view is not shown.
                if (!mSccProviderService.SaveFile(path))
                {
                    return;
                }

                args[0] = path;
                ClassLoader.GetLibPlasticAccess().
                    ShowView(ViewTypes.Diff, args);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_Annotate(object sender, EventArgs e)
        {
            try
            {
                //The correct behaviour should be annotate the selected line if only one item is selected,
                //but it's not possible to know if a lne is selected in a file and that's the reason to annotate all files.

                IList<VSITEMSELECTION> selectedNodes;
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);

                // With more than one file, the user narrows the list in a PathSelector dialog.
                // Cancelling yields an empty list, so nothing is annotated.
                if (selectedFiles.Count > 1)
                {
                    selectedFiles = FilterItems(selectedNodes, Resources.SelectItemsAnnotate);
                }

                foreach (string fileToBlame in selectedFiles)
                {
                    // A file that cannot be saved is skipped, while the remaining files are still
                    // annotated.
                    if (!mSccProviderService.SaveFile(fileToBlame))
                    {
                        continue;
                    }

                    mSccProviderService.Annotate(fileToBlame);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_Permissions(object sender, EventArgs e)
        {
            try
            {
                IList<VSITEMSELECTION> selectedNodes;
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
                // One argument array is reused for each path, and ShowView runs once for every
                // path left after filtering.
                object[] args = new object[1];

                if (selectedFiles.Count > 1)
                {
                    selectedFiles = FilterItems(selectedNodes, Resources.SelectItemsPermissions);
                }

                foreach (string path in selectedFiles)
                {
                    args[0] = path;
                    ClassLoader.GetLibPlasticAccess().
                        ShowView(ViewTypes.Permissions, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_History(object sender, EventArgs e)
        {
            try
            {
                // Like DiffWithPrevious, only the first selected node is used, and no save is
                // attempted before showing the history.
                IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();

                object[] args = new object[1];
                args[0] = GetNodeFile(selectedNodes[0].pHier as IVsProject2, selectedNodes[0].itemid);
                ClassLoader.GetLibPlasticAccess().
                    ShowView(ViewTypes.History, args);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_History3D(object sender, EventArgs e)
        {
            try
            {
                // Starts from files and directories, where directories are represented by their
                // workspace node names.
                IList<string> selectedFiles = GetSelectedFilesAndDirs();
                object[] args = new object[1];
                IList<string> selectedToHistoryFiles;

                // With several entries, the list is rebuilt from files in controlled projects and
                // filtered through the dialog. With one entry, that path, possibly a directory, is
                // used directly. An empty list fails at selectedFiles[0] and is caught below.
                if (selectedFiles.Count > 1)
                {
                    IList<VSITEMSELECTION> selectedNodes;
                    selectedToHistoryFiles = GetSelectedFilesInControlledProjects(out selectedNodes);
                    if (selectedToHistoryFiles.Count > 1)
                    {
                        selectedToHistoryFiles = FilterItems(selectedNodes, Resources.SelectItemsHistory);
                    }
                }
                else
                {
                    selectedToHistoryFiles = new List<string>();
                    selectedToHistoryFiles.Add(selectedFiles[0]);
                }

                foreach (string selectedFilePath in selectedToHistoryFiles)
                {
                    // SaveFile is called for every chosen path, directories included, and a false
                    // result skips only that entry.
                    if (!mSccProviderService.SaveFile(selectedFilePath))
                    {
                        continue;
                    }
                    args[0] = selectedFilePath;
                    ClassLoader.GetLibPlasticAccess().
                        ShowView(ViewTypes.History3D, args);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_RefreshStatus(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // EndLongOperation in the outer finally runs even if BeginLongOperation or the
                    // refresh throws. Those exceptions are already handled by the inner catch, so
                    // none escape the handler.
                    ClassLoader.GetSccCommands().BeginLongOperation();
                    mSccProviderService.RefreshGlyphsForControlledProjects();
                }
                catch (Exception ex)
                {
                    ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                    exceptionHandler.HandleException(ex);
                }
            }
            finally
            {
                ClassLoader.GetSccCommands().EndLongOperation();
            }
        }

        private void Exec_ChangeToTextType(object sender, EventArgs e)
        {
            try
            {
                // Acts on the files of the selected nodes in controlled projects, without
                // filtering by status. Exec_ChangeToBinaryType below does the same with the
                // opposite type.
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects();
                mSccProviderService.ChangeToTextType(selectedFiles);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_ChangeToBinaryType(object sender, EventArgs e)
        {
            try
            {
                IList<string> selectedFiles = GetSelectedFilesInControlledProjects();
                mSccProviderService.ChangeToBinaryType(selectedFiles);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_ChangeSourceControl(object sender, EventArgs e)
        {
            try
            {
                // Opens a modal dialog that receives this provider; the dialog result is not
                // examined.
                ChangeSourceControl changeSourceControl = new ChangeSourceControl(this);
                changeSourceControl.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        private void Exec_MethodHistory(object sender, EventArgs e)
        {
            try
            {
                IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
                // Uses the first selected node. A path that GetNodeFile rejects (null) ends the
                // command without a message.
                string path = GetNodeFile(selectedNodes[0].pHier as IVsProject2, selectedNodes[0].itemid);

                if (path == null)
                {
                    return;
                }

                // A caret position is needed, so the file must already be open in an editor;
                // otherwise nothing happens.
                IVsTextView textView = GetIVsTextView(path);

                if (textView == null)
                {
                    return;
                }

                int line;
                int column;
                textView.GetCaretPos(out line, out column);

                object[] args = new object[2];
                args[0] = path;
                // GetCaretPos reports zero-based lines, so one is added: a caret on line index 41
                // sends 42, and the first line sends 1.
                args[1] = line + 1;
                ClassLoader.GetLibPlasticAccess().
                    ShowView(ViewTypes.MethodHistory, args);
            }
            catch (Exception ex)
            {
                ExceptionHandler exceptionHandler = new ExceptionHandler(mSccProviderService);
                exceptionHandler.HandleException(ex);
            }
        }

        internal static IVsTextView GetIVsTextView(string filePath)
        {
            // Builds a Shell ServiceProvider around the DTE object, used through its OLE
            // IServiceProvider interface, because VsShellUtilities needs a service provider.
            SDTE dte = (SDTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SDTE));
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider oleServiceProvider =
                (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dte;
            Microsoft.VisualStudio.Shell.ServiceProvider serviceProvider =
                new Microsoft.VisualStudio.Shell.ServiceProvider(oleServiceProvider);

            IVsUIHierarchy uiHierarchy;
            uint itemId;
            IVsWindowFrame windowFrame;

            // Guid.Empty accepts any logical view. An open document yields the text view of its
            // window frame, and a closed one yields null.
            if (VsShellUtilities.IsDocumentOpen(
                serviceProvider, filePath, Guid.Empty,
                out uiHierarchy, out itemId, out windowFrame))
            {
                return VsShellUtilities.GetTextView(windowFrame);
            }

            return null;
        }

        private IList<string> FilterItems(IList<VSITEMSELECTION> nodes, string caption)
        {
            // The dialog is filled from the selected nodes. The caption replaces its title only
            // when non-empty, and Cancel returns an empty list rather than null, so callers' loops
            // run zero times.
            UI.PathSelector paths = new UI.PathSelector(this);
            paths.SetNodes(nodes);
            
            if (!string.IsNullOrEmpty(caption))
            {
                paths.Text = caption;
            }

            if (paths.ShowDialog() == DialogResult.Cancel)
            {
                return new List<string>();
            }
            return paths.GetFilteredPaths();
        }

        /// <summary>
        /// Creates the enumerator to enumerate all loaded projects, without considering SolutionFolders.
        /// </summary>
        /// <returns>A hashtable representing an enumerator, o projects</returns>
        public Hashtable GetLoadedProjectsEnum()
        {
            //
            // Create the ht to enumerate all loaded projects, not including SolutionFolder projects
            //
            Hashtable htHierarchies = new Hashtable();

            IVsSolution solution = (IVsSolution)GetService(typeof(SVsSolution));
            // With EPF_LOADEDINSOLUTION and no EPF_MATCHTYPE flag, the empty type GUID does not
            // restrict the enumeration.
            Guid projecttype = new Guid();

            IEnumHierarchies ppEnum = null;
            ErrorHandler.ThrowOnFailure(solution.GetProjectEnum(
                    (uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION, ref projecttype, out ppEnum));

            IVsHierarchy[] hierarchies = new IVsHierarchy[1];
            uint fetchedProjects = 0;
            // Fetches one hierarchy at a time until Next stops returning S_OK with one item. Only
            // hierarchies that implement IVsSccProject2 are kept, and the Hashtable works as a set
            // whose values are all true.
            while (ppEnum.Next(1, hierarchies, out fetchedProjects) == VSConstants.S_OK && fetchedProjects == 1)
            {
                IVsSccProject2 pscp2 = hierarchies[0] as IVsSccProject2;
                if (pscp2 != null)
                {
                    htHierarchies[hierarchies[0]] = true;
                }
            }

            return htHierarchies;
        }

        private bool IsThereASolution()
        {
            // A solution counts as present exactly when GetSolutionFileName returns non-null.
            return GetSolutionFileName() != null;
        }

        private Hashtable GetSelectedHierarchies(
            IList<VSITEMSELECTION> selection,
            out bool solutionSelected)
        {
            // Returns each selected IVsSccProject2 hierarchy once, however many of its items are
            // selected. Example: three files in project A and one in B give two keys.
            // solutionSelected turns true for any item with a null hierarchy or an IVsSolution
            // hierarchy.
            solutionSelected = false;

            Hashtable htHierarchies = new Hashtable();
            foreach (VSITEMSELECTION vsItemSelection in selection)
            {
                if (vsItemSelection.pHier == null ||
                    vsItemSelection.pHier is IVsSolution)
                {
                    solutionSelected = true;
                }

                IVsSccProject2 pscp2 = vsItemSelection.pHier as IVsSccProject2;
                if (pscp2 != null)
                {
                    htHierarchies[vsItemSelection.pHier] = true;
                }
            }

            return htHierarchies;
        }

        /// <summary>
        /// </summary>
        private IList<VSITEMSELECTION> GetSelectedNodes()
        {
            // Throws InvalidOperationException when the selection monitor service is missing,
            // rather than returning an empty list.
            IVsMonitorSelection monitorSelection =
                GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;
            if (monitorSelection == null)
            {
                throw new InvalidOperationException();
            }

            List<VSITEMSELECTION> selection = new List<VSITEMSELECTION>();

            IntPtr hierarchyPtr = IntPtr.Zero;
            IntPtr selectionContainerPtr = IntPtr.Zero;

            try
            {
                uint itemid;
                IVsMultiItemSelect mis = null;

                // GetCurrentSelection yields one of three cases. A single item comes with its
                // hierarchy pointer, VSITEMID_SELECTION comes with a multi-select object, and
                // VSITEMID_NIL leaves the list empty.
                ErrorHandler.ThrowOnFailure(monitorSelection.GetCurrentSelection(
                    out hierarchyPtr, 
                    out itemid, 
                    out mis,
                    out selectionContainerPtr));

                if (itemid != VSConstants.VSITEMID_SELECTION)
                {
                    if (itemid != VSConstants.VSITEMID_NIL)
                    {
                        // A single item without a hierarchy is stored with a null pHier, which
                        // GetSelectedHierarchies treats as the solution node.
                        if (hierarchyPtr == IntPtr.Zero)
                        {
                            //
                            // This is a non project selection
                            //
                            VSITEMSELECTION vsItemSel;
                            vsItemSel.pHier = null;
                            vsItemSel.itemid = itemid;
                            selection.Add(vsItemSel);
                        }
                        else
                        {
                            //
                            // a specific item within the hierarchy or the root node if VSITEMID_ROOT
                            //
                            IVsHierarchy selectedHierarchy =
                                (IVsHierarchy)Marshal.GetObjectForIUnknown(hierarchyPtr);
                            // GetObjectForIUnknown takes its own reference to the hierarchy, so
                            // releasing the raw pointer in the finally block keeps the reference
                            // count balanced.
                            VSITEMSELECTION vsItemSel;
                            vsItemSel.pHier = selectedHierarchy;
                            vsItemSel.itemid = itemid;
                            selection.Add(vsItemSel);
                        }
                    }
                }
                else
                {
                    if (mis != null)
                    {
                        uint selectedItemsNumber;
                        int singleHier;

                        ErrorHandler.ThrowOnFailure(mis.GetSelectionInfo(
                            out selectedItemsNumber,
                            out singleHier));
                        // A multi-selection reporting zero items also leaves the list empty.
                        // Otherwise items are copied in the order GetSelectedItems returns them.
                        if (selectedItemsNumber > 0)
                        {
                            VSITEMSELECTION[] vsItemSelections =
                                new VSITEMSELECTION[selectedItemsNumber];

                            ErrorHandler.ThrowOnFailure(mis.GetSelectedItems(
                                0, 
                                selectedItemsNumber, 
                                vsItemSelections));

                            foreach (VSITEMSELECTION vsItemSelection in vsItemSelections)
                            {
                                selection.Add(vsItemSelection);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Both out pointers hold references from GetCurrentSelection and are released on
                // every path out of the try, including after an exception.
                if (hierarchyPtr != IntPtr.Zero)
                {
                    Marshal.Release(hierarchyPtr);
                }
                if (selectionContainerPtr != IntPtr.Zero)
                {
                    Marshal.Release(selectionContainerPtr);
                }
            }

            return selection;
        }

        private IList<string> GetSelectedFilesInControlledProjects()
        {
            IList<VSITEMSELECTION> selectedNodes = null;
            // This overload and the ones below pass true (Controlled) or false (Uncontrolled) as
            // retrieveControlledFiles and all end in DoGetSelectedFilesInProjects. The flag
            // matters only when the solution node is selected; otherwise every selected node is
            // used whatever its control state.
            return GetSelectedFilesInControlledProjects(out selectedNodes);
        }

        private IList<string> GetSelectedFilesInUncontrolledProjects(
            out IList<VSITEMSELECTION> selectedNodes)
        {
            return GetSelectedFilesInProjects(out selectedNodes, false);
        }

        private IList<string> GetSelectedFilesInControlledProjects(
            out IList<VSITEMSELECTION> selectedNodes)
        {
            return GetSelectedFilesInProjects(out selectedNodes, true);
        }

        private IList<string> GetSelectedFilesInControlledProjects(
            out IList<VSITEMSELECTION> selectedNodes, out bool isSolutionNodeSelected)
        {
            return GetSelectedFilesInProjects(out selectedNodes, out isSolutionNodeSelected, true);
        }

        private IList<string> GetSelectedFilesInProjects(
            out IList<VSITEMSELECTION> selectedNodes, bool retrieveControlledFiles)
        {
            bool isSolutionSelected = false;
            return GetSelectedFilesInProjects(out selectedNodes, out isSolutionSelected, retrieveControlledFiles);
        }

        private IList<string> GetSelectedFilesInProjects(
            out IList<VSITEMSELECTION> selectedNodes, out bool isSolutionNodeSelected, bool retrieveControlledFiles)
        {
            // The list returned through selectedNodes is the same object passed on, so any
            // rewriting by DoGetSelectedFilesInProjects is visible to the caller.
            selectedNodes = GetSelectedNodes();
            isSolutionNodeSelected = false;
            GetSelectedHierarchies(selectedNodes, out isSolutionNodeSelected);

            return DoGetSelectedFilesInProjects(
                selectedNodes, isSolutionNodeSelected, retrieveControlledFiles
                );
        }

        /// <summary>
        /// Gets all the selected projects files.
        /// </summary>
        /// <returns>A collection of strings representing the files</returns>
        public IList<string> GetAllFilesInProjects()
        {
            //
            // Add solution file to the collection
            //
            List<string> selectedFiles = new List<string>();
            // The solution file comes first, followed by the files of every loaded IVsSccProject2
            // project from its root down. A null solution name is added as it is.
            selectedFiles.Add(GetSolutionFileName());

            //
            // Add selected projects files to the collection
            //
            foreach (IVsHierarchy project in GetLoadedProjectsEnum().Keys)
            {
                IVsSccProject2 pscp2 = project as IVsSccProject2;
                selectedFiles.AddRange(GetProjectFiles(pscp2));
            }
            return selectedFiles;
        }

        /// <summary>
        /// Gets the selected files in some selected projects.
        /// </summary>
        /// <returns>A collection of strings representing the selected files</returns>
        internal IList<string> DoGetSelectedFilesInProjects(
            IList<VSITEMSELECTION> selectedNodes, bool isSolutionSelected, bool retrieveControlledFiles)
        {
            //
            // Add file associted to the item with id itemid of hierarchy to the collection
            //

            IList<string> selectedFiles = new List<string>();

            //
            //Iterate all nodes. If the solution has been selected, scan the nodes
            //under itself looking for projects.
            //
            if (isSolutionSelected)
            {
                // Clears the caller's list: with the solution selected, the individual selection
                // is discarded and replaced by root nodes.
                selectedNodes.Clear();
                //When a project has just been added to source control, hierarchies with type 
                //not recognized from the scc point of view are no longer returned by this method
                Hashtable htHierarchies = GetLoadedProjectsEnum();
                
                foreach (IVsHierarchy hierProject in htHierarchies.Keys)
                {
                    // Solution folders are skipped, and only projects whose controlled state
                    // equals retrieveControlledFiles are taken. Example: with true, a controlled
                    // project A and an uncontrolled B, only A's root is added.
                    if (!IsSolutionFolderProject(hierProject) && 
                         (mSccProviderService.IsProjectControlled(hierProject) == retrieveControlledFiles))
                    {
                        VSITEMSELECTION vsItemSel;
                        vsItemSel.pHier = hierProject;
                        vsItemSel.itemid = VSConstants.VSITEMID_ROOT;
                        selectedNodes.Add(vsItemSel);
                    }
                }

                // The solution root is added on the same condition, using the object from the
                // SVsSolution service as its hierarchy.
                if (mSccProviderService.IsProjectControlled(null) == retrieveControlledFiles)
                {
                    //Solution must not be added to the selected nodes
                    //in only some selected projects case
                    IVsHierarchy hierProject =
                        (IVsHierarchy)GetService(typeof(SVsSolution));
                    VSITEMSELECTION vsItemSel;
                    vsItemSel.pHier = hierProject;
                    vsItemSel.itemid = VSConstants.VSITEMID_ROOT;
                    selectedNodes.Add(vsItemSel);
                }
            }
            
            foreach (VSITEMSELECTION vsItemSelection in selectedNodes)
            {
                // A hierarchy without IVsSccProject2, a null pHier included, contributes the
                // solution file name. Project nodes contribute the files from that item down,
                // which for a root means the whole project.
                IVsSccProject2 pscp2 = vsItemSelection.pHier as IVsSccProject2;
                if (pscp2 == null)
                {
                    // if is a non-project selection Solution hier = null
                    selectedFiles.Add(GetSolutionFileName());
                }
                else
                {
                    IList<string> projectFiles = GetProjectFiles(pscp2, vsItemSelection.itemid);
                    foreach (string path in projectFiles)
                    {
                        selectedFiles.Add(path);
                    }
                }
            }

            return selectedFiles;
        }

        /// <summary>
        /// Gets the selected files and directories.
        /// </summary>
        public IList<string> GetSelectedFilesAndDirs()
        {
            IList<string> selectedPaths = new List<string>();

            IList<VSITEMSELECTION> selectedNodes = GetSelectedNodes();
            bool unused = false;
            // The returned hierarchies and the flag are not used here.
            GetSelectedHierarchies(selectedNodes, out unused);

            foreach (VSITEMSELECTION selection in selectedNodes)
            {
                string path = GetNodeFile(selection.pHier as IVsProject2, selection.itemid);
                IVsSccProject2 pscp2 = selection.pHier as IVsSccProject2;
                // A directory is reported by the Name of its workspace node, and directories the
                // workspace does not know are dropped. Any other node contributes its project
                // files from that item down.
                if (IsDirectory(path))
                {
                    WorkspaceTreeNode workspaceInfo = 
                        mSccProviderService.GetWorkspaceTreeNode(path);

                    if (workspaceInfo != null)
                    {
                        selectedPaths.Add(workspaceInfo.Name);
                    } 
                    
                    continue;
                }

                IList<string> projectFiles = GetProjectFiles(pscp2, selection.itemid);

                foreach (string projectFile in projectFiles)
                {
                    selectedPaths.Add(projectFile);
                }
            }

            return selectedPaths;
        }

        /// <summary>
        /// Gets selected Scc files.
        /// </summary>
        /// <returns>A collection of strings representing the files</returns>
        public IList<string> GetSccFiles(IVsHierarchy hier, uint itemid)
        {
            // A hierarchy that does not implement IVsSccProject2 becomes null and yields an empty
            // list.
            IVsSccProject2 pscp2 = hier as IVsSccProject2;
            return GetSccFiles(pscp2, itemid);
        }

        /// <summary>
        /// </summary>
        private IList<string> GetSccFiles(IVsSccProject2 pscp2, uint itemid)
        {
            IList<string> selectedFiles = new List<string>();

            if (pscp2 == null)
            {
                return selectedFiles;
            }

            // The project fills counted arrays of COM-allocated string pointers and flags. Each
            // string is copied and freed, then the array block itself is freed; a non-S_OK result
            // returns an empty list.
            CALPOLESTR[] pathStr = new CALPOLESTR[1];
            CADWORD[] flags = new CADWORD[1];

            if (pscp2.GetSccFiles(itemid, pathStr, flags) != VSConstants.S_OK)
            {
                return selectedFiles;
            }

            for (int i = 0; i < pathStr[0].cElems; i++)
            {
                // Element i sits at byte offset i times the pointer size. PtrToStringAuto copies
                // it before FreeCoTaskMem releases it at the end of this iteration.
                IntPtr pathPtr = Marshal.ReadIntPtr(pathStr[0].pElems, i * IntPtr.Size);
                string path = Marshal.PtrToStringAuto(pathPtr);
                selectedFiles.Add(path);

                if ((flags.Length > 0) && (flags[0].cElems > 0))
                {
                    //Files with extensions such as .designer.cs have associated files, such as the generated cs.
                    //It will be necessary to check them in all together.
                    int flag = Marshal.ReadInt32(flags[0].pElems, i * Marshal.SizeOf(typeof(int)));
                    // A non-zero flag requests this path's special files, which are appended right
                    // after it. Each of their strings, and then their array, is freed once copied.
                    if (flag != 0)
                    {
                        CALPOLESTR[] specialFilesStr = new CALPOLESTR[1];
                        CADWORD[] specialFlags = new CADWORD[1];

                        pscp2.GetSccSpecialFiles(itemid, path, specialFilesStr, specialFlags);

                        for (int j = 0; j < specialFilesStr[0].cElems; j++)
                        {
                            IntPtr specialPathPtr = Marshal.ReadIntPtr(specialFilesStr[0].pElems, j * IntPtr.Size);
                            string specialPath = Marshal.PtrToStringAuto(specialPathPtr);

                            selectedFiles.Add(specialPath);
                            Marshal.FreeCoTaskMem(specialPathPtr);
                        }

                        if (specialFilesStr[0].cElems > 0)
                        {
                            Marshal.FreeCoTaskMem(specialFilesStr[0].pElems);
                        }
                    }
                }

                Marshal.FreeCoTaskMem(pathPtr);
            }

            // The outer array block is freed only when it holds elements.
            if (pathStr[0].cElems > 0)
            {
                Marshal.FreeCoTaskMem(pathStr[0].pElems);
            }

            return selectedFiles;
        }

        /// <summary>
        /// Refreshes glyphs in the project tree (for one item).
        /// </summary>
        /// <param name="node">Node</param>
        public void RefreshNodeGlyphs(VSITEMSELECTION node)
        {
            // Wraps the single node in a list and reuses the multi-node logic.
            IList<VSITEMSELECTION> selectedNodes = new List<VSITEMSELECTION>();
            selectedNodes.Add(node);

            RefreshNodesGlyphs(selectedNodes);
        }

        /// <summary>
        /// Refreshes glyphs in the project tree.
        /// </summary>
        public void RefreshNodesGlyphs(IList<VSITEMSELECTION> selectedNodes)
        {
            foreach (VSITEMSELECTION selectedItem in selectedNodes)
            {
                IVsSccProject2 pscp2 = selectedItem.pHier as IVsSccProject2;
                // Root nodes take one of two routes. A root without IVsSccProject2 is the
                // solution: its glyph is computed from the solution file and set as the solution
                // root's StateIconIndex. A project root calls SccGlyphChanged with a zero count
                // and null arrays, leaving the project to refresh its own glyphs.
                if (selectedItem.itemid == VSConstants.VSITEMID_ROOT)
                {
                    if (pscp2 == null)
                    {
                        //
                        // if is a non-project selection Solution hier = null
                        //
                        string[] paths = new string[1];
                        paths[0] = GetSolutionFileName();

                        VsStateIcon[] rgsiGlyphs = new VsStateIcon[1];
                        uint[] rgdwSccStatus = new uint[1];
                        mSccProviderService.GetSccGlyph(1, paths, rgsiGlyphs, rgdwSccStatus);

                        IVsHierarchy solutionHierarchy =
                            (IVsHierarchy)GetService(typeof(SVsSolution));
                        solutionHierarchy.SetProperty(
                            VSConstants.VSITEMID_ROOT,
                            (int)__VSHPROPID.VSHPROPID_StateIconIndex,
                            rgsiGlyphs[0]);
                    }
                    else
                    {
                        pscp2.SccGlyphChanged(0, null, null, null);
                    }
                }
                else
                {
                    // Other nodes collect the files at and below the item. If there are none, the
                    // item's own document is looked up among its parent's scc files.
                    IList<string> selectedFiles = GetProjectFiles(pscp2, selectedItem.itemid);

                    if (selectedFiles.Count == 0)
                    {
                        //A project node could not include files in hierarchy,
                        //so we need to check it in another way.
                        string filename;
                        if (GetSelectedItemFileName(pscp2, selectedItem, out filename))
                        {
                            selectedFiles.Add(filename);
                        }
                    }

                    if (selectedFiles.Count > 0)
                    {
                        string[] paths = new string[selectedFiles.Count];
                        for (int i = 0; i < selectedFiles.Count; i++)
                        {
                            paths[i] = selectedFiles[i];
                        }

                        VsStateIcon[] rgsiGlyphs = new VsStateIcon[selectedFiles.Count];
                        uint[] rgdwSccStatus = new uint[selectedFiles.Count];
                        // Glyphs and status codes are filled in the same order as paths.
                        mSccProviderService.GetSccGlyph(selectedFiles.Count, paths, rgsiGlyphs, rgdwSccStatus);

                        uint[] rgVSItemIds = new uint[selectedFiles.Count];

                        // Item ids are collected breadth-first from the node, folders included, so
                        // they correspond to paths only through the checks below.
                        IList<uint> itemids = GetProjectItems(selectedItem.pHier, selectedItem.itemid);

                        // Create dictionary and look up items, due to the cost of finding the item id from document
                        // For projects where this is costly, the enumeration will bail out early, as selectedFiles.Count == itemids.Count
                        if (itemids.Count != selectedFiles.Count)
                        {
                            // When the counts differ, paths are matched to ids through their
                            // document names, and unmatched paths keep item id 0. Example: two ids
                            // but three paths, one added as a special file, go through this
                            // lookup.
                            var itemidsMap = new Dictionary<string, uint>();
                            var projMgr = selectedItem.pHier as IVsProject2;
                            foreach (uint itemid in itemids)
                            {
                                string path;
                                int result = projMgr.GetMkDocument(itemid, out path);
                                if (result == VSConstants.S_OK && !string.IsNullOrEmpty(path))
                                {
                                    // Later items with the same document name overwrite earlier
                                    // ones. Lookup uses exact string equality, so case must match.
                                    itemidsMap[path] = itemid;
                                }
                            }

                            for (int i = 0; i < selectedFiles.Count; i++)
                            {
                                uint itemid;
                                if (itemidsMap.TryGetValue(selectedFiles[i], out itemid))
                                {
                                    rgVSItemIds[i] = itemid;
                                }
                            }
                        }
                        else
                        {
                            // Equal counts pair the i-th path with the i-th id by position,
                            // without comparing names.
                            for (int i = 0; i < selectedFiles.Count; i++)
                            {
                                rgVSItemIds[i] = itemids[i];
                            }
                        }

                        pscp2.SccGlyphChanged(selectedFiles.Count, rgVSItemIds, rgsiGlyphs, rgdwSccStatus);
                    }
                }
            }
        }

        private bool GetSelectedItemFileName(IVsSccProject2 pscp2, VSITEMSELECTION selectedItem, out string filename)
        {
            // Looks up the item's document name, then the scc files of its parent item, and
            // returns the one equal to the name. If the name is empty, the lookup fails or no file
            // matches, filename is null and the result is false.
            IVsProject vp = (IVsProject)pscp2;

            string selectedFileName;
            if (vp.GetMkDocument(selectedItem.itemid, out selectedFileName) == VSConstants.S_OK &&
                !string.IsNullOrEmpty(selectedFileName))
            {
                object parentItemObject;

                selectedItem.pHier.GetProperty(
                    selectedItem.itemid,
                    (int)__VSHPROPID.VSHPROPID_Parent,
                    out parentItemObject);

                // The parent id comes back boxed as an int and is converted to uint through the
                // double cast.
                uint projectItemId = (uint)(int)parentItemObject;

                IList<string> projectFiles = GetSccFiles(pscp2, projectItemId);

                if (projectFiles.Count != 0)
                {
                    foreach (string projectFile in projectFiles)
                    {
                        if (projectFile == selectedFileName)
                        {
                            filename = projectFile;
                            return true;
                        }
                    }
                }
            }

            filename = null;
            return false;
        }

        public string GetSolutionFileName()
        {
            IVsSolution solution =
                (IVsSolution)GetService(typeof(SVsSolution));

            string solDir = null;
            string solFile = null;
            string solOpts = null;

            // The file output of GetSolutionInfo is returned only on S_OK; otherwise null, which
            // IsThereASolution reads as no solution.
            if (solution.GetSolutionInfo(out solDir, out solFile, out solOpts) == VSConstants.S_OK)
            {
                return solFile;
            }

            return null;
        }

        public string GetSolutionFolder()
        {
            string sSolutionFileName = GetSolutionFileName();
            if (sSolutionFileName == null)
            {
                return null;
            }

            // Example: C:\src\App.sln gives C:\src; without a solution the result is null.
            return Path.GetDirectoryName(sSolutionFileName);
        }

        public string GetSolutionName()
        {
            IVsSolution solution =
                (IVsSolution)GetService(typeof(SVsSolution));

            string solDir = null;
            string solFile = null;
            string solOpts = null;

            if (solution.GetSolutionInfo(out solDir, out solFile, out solOpts) == VSConstants.S_OK)
            {
                // Example: C:\src\App.sln gives App.
                return Path.GetFileNameWithoutExtension(solFile);
            }

            return null;
        }

        public string GetProjectFileName(IVsSccProject2 pscp2Project)
        {
            IVsHierarchy hierProject = (IVsHierarchy)pscp2Project;
            IVsProject vsProject = (IVsProject)pscp2Project;

            // First choice is the project's first scc file at its root. When that is missing or
            // empty, the hierarchy overload below is used.
            IList<string> projFiles = GetSccFiles(pscp2Project, VSConstants.VSITEMID_ROOT);
            if ((projFiles.Count > 0) && (!string.IsNullOrEmpty(projFiles[0])))
            {
                return projFiles[0];
            }

            return GetProjectFileName(vsProject as IVsHierarchy);
        }

        public string GetProjectFileName(IVsProject project)
        {
            string filePath;
            // Tries the root document name first and falls back to the hierarchy overload.
            int result = project.GetMkDocument(VSConstants.VSITEMID_ROOT, out filePath);
            if (result == VSConstants.S_OK &&
                !string.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            return GetProjectFileName(project as IVsHierarchy);
        }

        public string GetProjectFileName(IVsHierarchy hierProject)
        {
            // Solution folders have no project file of their own, so the solution file name is
            // returned for them.
            if (IsSolutionFolderProject(hierProject))
            {
                return GetSolutionFileName();
            }

            IVsSolution solution =
                (IVsSolution)GetService(typeof(SVsSolution));

            string filePath;
            int result = solution.GetUniqueNameOfProject(hierProject, out filePath);
            if (result == VSConstants.S_OK && !String.IsNullOrEmpty(filePath))
            {
                // A unique name with ':' as its second character is used as it is. Anything else
                // is joined to the solution directory and kept only if that file exists. Example:
                // C:\src and App\App.csproj give C:\src\App\App.csproj.
                if (filePath.Length > 2 && filePath[1] == ':') //Absolute path
                {
                    return filePath;
                }
                else
                {
                    //It's a relative path. We need to convert into a complete path
                    string solutionPath;
                    string solutionFile;
                    string userOpts;

                    if (solution.GetSolutionInfo(
                        out solutionPath, out solutionFile, out userOpts) == VSConstants.S_OK)
                    {
                        if (!solutionPath.EndsWith("\\"))
                        {
                            solutionPath += "\\";
                        }
                        filePath = solutionPath + filePath;

                        if (File.Exists(filePath))
                        {
                            return filePath;
                        }
                    }
                }
            }

            string fileName;
            // Last resort: the root's canonical name, or null if that lookup fails as well.
            if (hierProject.GetCanonicalName(VSConstants.VSITEMID_ROOT, out fileName) ==
                VSConstants.S_OK)
            {
                return fileName;
            }

            return null;
        }

        private IList<uint> GetProjectItems(IVsHierarchy pHier)
        {
            return GetProjectItems(pHier, VSConstants.VSITEMID_ROOT);
        }

        public IList<uint> GetProjectItems(IVsHierarchy pHier, uint startItemid)
        {
            // Breadth-first walk. The start item is always included; expandable or container
            // children are queued and recorded when dequeued, and leaf children are recorded at
            // once. Example: a root with child Folder holding b.cs, and child a.cs, yields root,
            // a.cs, Folder, b.cs.
            List<uint> childItems = new List<uint>();
            Queue<uint> pendingItems = new Queue<uint>();

            pendingItems.Enqueue(startItemid);

            while (pendingItems.Count > 0)
            {
                uint itemToCheck = pendingItems.Dequeue();
                childItems.Add(itemToCheck);
                object childItemObject = null;

                // A failing FirstChild lookup leaves the item without children. A failing
                // NextSibling lookup ends that sibling chain early.
                if (pHier.GetProperty(
                    itemToCheck,
                    (int)__VSHPROPID.VSHPROPID_FirstChild,
                    out childItemObject) != VSConstants.S_OK)
                {
                    continue;
                }

                // Item ids arrive boxed as int. The double cast keeps the bits, so -1 becomes
                // VSITEMID_NIL and ends the sibling loop.
                uint childItemid = (uint)(int)childItemObject;

                while (childItemid != VSConstants.VSITEMID_NIL)
                {
                    if (IsExpandable(pHier, childItemid) || IsContainer(pHier, childItemid))
                    {
                        pendingItems.Enqueue(childItemid);
                    }
                    else
                    {
                        childItems.Add(childItemid);
                    }

                    if (pHier.GetProperty(
                        childItemid,
                        (int)__VSHPROPID.VSHPROPID_NextSibling,
                        out childItemObject) != VSConstants.S_OK)
                    {
                        break;
                    }

                    childItemid = (uint)(int)childItemObject;
                }
            }

            return childItems;
        }

        private bool IsExpandable(IVsHierarchy pHier, uint itemId)
        {
            object result = null;

            int hr = pHier.GetProperty(
                itemId, (int)__VSHPROPID.VSHPROPID_Expandable, out result);

            if (hr != VSConstants.S_OK)
            {
                return false;
            }

            return GetBoolValue(result);
        }

        private bool GetBoolValue(object val)
        {
            // Hierarchy properties arrive as int or bool. Non-zero ints and true count as true;
            // anything else, null included, counts as false.
            if (val is int)
            {
                return ((int)val != 0);
            }

            if (val is bool)
            {
                return (bool)val;
            }

            return false;
        }

        private bool IsContainer(IVsHierarchy pHier, uint itemId)
        {
            object result = null;

            // Same as IsExpandable, but reads VSHPROPID_Container from __VSHPROPID2.
            int hr = pHier.GetProperty(
                itemId, (int)__VSHPROPID2.VSHPROPID_Container, out result);

            if (hr != VSConstants.S_OK)
            {
                return false;
            }

            return GetBoolValue(result);
        }

        public IList<uint> GetDirectChildsNodes(IVsHierarchy pHier, uint itemId)
        {
            object childItemObject = null;
            IList<uint> childs = new List<uint>();

            // Immediate children of itemId only, in sibling order. An empty list is returned when
            // there is no first child, and the walk stops at VSITEMID_NIL or at the first failing
            // lookup.
            if (pHier.GetProperty(
                itemId,
                (int)__VSHPROPID.VSHPROPID_FirstChild,
                out childItemObject) != VSConstants.S_OK)
            {
                return childs;
            }

            uint childItemid = (uint)(int)childItemObject;

            if (childItemid == VSConstants.VSITEMID_NIL)
            {
                return childs;
            }

            childs.Add(childItemid);

            while (pHier.GetProperty(
                childItemid,
                (int)__VSHPROPID.VSHPROPID_NextSibling,
                out childItemObject) == VSConstants.S_OK)
            {
                childItemid = (uint)(int)childItemObject;

                if (childItemid == VSConstants.VSITEMID_NIL)
                {
                    return childs;
                }

                childs.Add(childItemid);
            }

            return childs;
        }

        public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project)
        {
            return GetProjectFiles(pscp2Project, VSConstants.VSITEMID_ROOT);
        }

        public IList<string> GetProjectFiles(IVsSccProject2 pscp2Project, uint startItemId)
        {
            IList<string> selectedFiles = new List<string>();
            IVsHierarchy pHier =
                (IVsHierarchy)pscp2Project;

            // Physical folder nodes are skipped. Every other item contributes its scc files,
            // including special files.
            IList<uint> itemIdList = GetProjectItems(pHier, startItemId);

            foreach (uint itemId in itemIdList)
            {
                if (IsPhysicalFolder(pHier, itemId))
                {
                    continue;
                }

                IList<string> nodeFiles = GetSccFiles(pscp2Project, itemId);

                foreach (string path in nodeFiles)
                {
                    selectedFiles.Add(path);
                }
            }
            //When projects with type non-identified by the SCC are added to an
            //existing source control source tree, the hierarchy obtained by GetProjectItems is empty.
            if (selectedFiles.Count == 0)
            {
                // With no files found, the start node's own path is used if GetNodeFile accepts
                // it.
                string nodeFileName = GetNodeFile(
                    pscp2Project as IVsProject2,
                    startItemId);
                if (nodeFileName != null)
                {
                    selectedFiles.Add(nodeFileName);
                }
            }

            return selectedFiles;
        }

        private bool IsPhysicalFolder(IVsHierarchy hierProject, uint itemid)
        {
            // A null hierarchy is never a physical folder. Otherwise the item's type GUID is
            // compared with GuidList.PhysicalFolderGuid.
            if (hierProject == null)
            {
                return false;
            }

            Guid guidValue;
            hierProject.GetGuidProperty(
                itemid,
                (int)__VSHPROPID.VSHPROPID_TypeGuid,
                out guidValue);

            return (guidValue == GuidList.PhysicalFolderGuid);
        }

        /// <summary>
        /// Returns the path of the file corresponding to the specified project node.
        /// </summary>
        /// <param name="project">Project</param>
        /// <param name="itemId">Node</param>
        /// <returns>File corresponding to the node</returns>
        public string GetNodeFile(IVsProject2 project, uint itemId)
        {
            string path = null;
            // Accepted only when GetMkDocument succeeds and IsValidPath approves the result, and a
            // trailing separator is removed. Example: C:\src\App\Folder\ becomes
            // C:\src\App\Folder.
            if (ErrorHandler.Succeeded(project.GetMkDocument(itemId, out path)) && SccProviderService.IsValidPath(path))
            {
                return RemoveLastSlash(path, Path.DirectorySeparatorChar);
            }

            return null;
        }

        /// <summary>
        /// Removes last character of the specified path if it matches the specified separator
        /// </summary>
        /// <param name="path">Path to remove last character</param>
        /// <param name="separator">Separator</param>
        /// <returns>New path</returns>
        public string RemoveLastSlash(string path, char separator)
        {
            // Removes at most one trailing separator, so a path ending in two separators keeps one
            // of them.
            if (path.EndsWith(separator.ToString()))
            {
                path = path.Substring(0, path.Length - 1);
            }
            return path;
        }

        public bool InCommandLineMode()
        {
            IVsShell shell =
                (IVsShell)GetService(typeof(SVsShell));
            object result;
            // True only when the property is available and the boxed result unboxes to true.
            if (shell.GetProperty((int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, out result) == VSConstants.S_OK)
            {
                if ((bool)result)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsSolutionFolderProject(IVsHierarchy pHier)
        {
            // Compares the class id from IPersistFileFormat with guidSolutionFolderProject.
            // Hierarchies without that interface, or whose class id cannot be read, are not
            // solution folders.
            IPersistFileFormat persistFileFormat = pHier as IPersistFileFormat;
            Guid hierGUID;
            if (persistFileFormat != null)
            {
                if ((persistFileFormat.GetClassID(out hierGUID) == VSConstants.S_OK))
                {
                    if (hierGUID.CompareTo(guidSolutionFolderProject) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the enumerator to enumerate all loaded solution folders.
        /// </summary>
        public Hashtable GetSolutionFoldersEnum()
        {
            Hashtable htHierarchies = new Hashtable();

            IVsSolution solution =
                (IVsSolution)GetService(typeof(SVsSolution));

            // The GUID is copied to a local because GetProjectEnum takes it by ref. EPF_MATCHTYPE
            // limits the enumeration to hierarchies of that type.
            Guid guidSolutionFolder = guidSolutionFolderProject;

            IEnumHierarchies enumHiearchies = null;
            ErrorHandler.ThrowOnFailure(solution.GetProjectEnum(
                (uint)(__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION | __VSENUMPROJFLAGS.EPF_MATCHTYPE),
                ref guidSolutionFolder,
                out enumHiearchies));

            IVsHierarchy[] hierList = new IVsHierarchy[1];
            uint fetchedProjects = 0;
            // The same fetch-one-at-a-time loop and Hashtable-as-set shape as
            // GetLoadedProjectsEnum, but without the IVsSccProject2 filter.
            while (enumHiearchies.Next(1, hierList, out fetchedProjects) == VSConstants.S_OK &&
                fetchedProjects == 1)
            {
                htHierarchies[hierList[0]] = true;
            }

            return htHierarchies;
        }

        public object GetService(Type serviceType)
        {
            // Every service lookup in this class goes through the package, including the shell
            // services used by QueryStatus and the Exec_ handlers.
            return mPackage.GetService(serviceType);
        }

        public void SetSolutionDirtyProps(bool value)
        {
            // Forwards the value to the package's SolutionHasDirtyProps property.
            mPackage.SolutionHasDirtyProps = value;
        }

        public bool IsOnlineStatus
        {
            get
            {
                // Reads the service's state on each access, which needs Initialize to have run
                // first.
                return mSccProviderService.IsOnlineStatus;
            }
        }
        public PlasticVSPackage Package
        {
            get
            {
                return mPackage;
            }
        }
        public SccProviderService SccProviderService
        {
            get
            {
                return mSccProviderService;
            }
        }
        internal ICommitOptionsProvider GetFullSolCommitProvider()
        {
            // Returns the same instance on every call; it is null until Initialize has run.
            return mFullSolCommitOptionsProvider;
        }
    }
}
