/*
 * Acts as the shell's source control provider service: the constructor subscribes to solution
 * events and project document events, and Dispose unsubscribes using the stored cookies. Two
 * Hashtables used as sets record which solution and project hierarchies are controlled: one holds
 * every registered hierarchy and the other holds those with source control bindings. They are
 * filled by RegisterSccProject, AddProjectsToSourceControl, OnAfterOpenSolution and
 * OnAfterOpenProject, and shrunk by UnregisterSccProject, SccUnbindSolution and
 * OnAfterCloseSolution. Per-file status comes from the SccProviderStorage created in the
 * constructor and drives glyphs, tooltips and the query edit and query save answers, which can
 * check files out or clear read-only attributes. Remove and rename queries consult the online flag
 * and a connection check before warning the user, and the after-events update the storage.
 * Operations that rewrite files run their storage call inside project and document reloader
 * scopes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

using Codice.CM.Common;
using Codice.Client.Commands;

using SysaVia.PlasticVSPackage.SccPackage.UI;
using SysaVia.PlasticVSPackage.SccPackage.UI.Annotate;
using SysaVia.PlasticVSPackage.SccPackage.VisualStudio;

using Constants = Microsoft.VisualStudio.VSConstants;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// One object answers the provider, glyph, tooltip, solution event, query edit/save and project
    /// document event interfaces, so all of them share the controlled-hierarchy sets, the online
    /// flag and the storage declared at the end of the class.
    /// </summary>
    [Guid("D758E9DB-FDC2-4244-912F-714EB3D694BB")]
    public class SccProviderService :
      IVsSccProvider,
      IVsSccManager2,
      IVsSccManagerTooltip,
      IVsSolutionEvents2,
      IVsQueryEditQuerySave2,
      IVsTrackProjectDocumentsEvents2,
      IVsSccGlyphs,
      IDisposable
    {
        /// <summary>
        /// Creates the storage with a reference back to this service, then advises solution events
        /// and project document tracking events. The two returned cookies are kept in fields so
        /// that Dispose can unsubscribe from exactly these registrations.
        /// </summary>
        public SccProviderService(SccProvider sccProvider)
        {
            mSccProvider = sccProvider;

            mStorage = new SccProviderStorage(this);

            IVsSolution solution =
                (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

            solution.AdviseSolutionEvents(this, out mVsSolutionEventsCookie);

            IVsTrackProjectDocuments2 tpd =
                (IVsTrackProjectDocuments2)mSccProvider.GetService(
                typeof(SVsTrackProjectDocuments));

            tpd.AdviseTrackProjectDocumentsEvents(this, out mTpdTrackProjectDocumentsCookie);
        }

        /// <summary>
        /// Unadvises each subscription whose cookie is non-zero and then zeroes that cookie, so a
        /// second Dispose call does nothing. Zero means never advised, which matches the field
        /// initialisers.
        /// </summary>
        public void Dispose()
        {
            if (mVsSolutionEventsCookie != 0)
            {
                IVsSolution solution =
                    (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

                solution.UnadviseSolutionEvents(mVsSolutionEventsCookie);

                mVsSolutionEventsCookie = 0;
            }

            if (mTpdTrackProjectDocumentsCookie != 0)
            {
                IVsTrackProjectDocuments2 tpd =
                    (IVsTrackProjectDocuments2)mSccProvider.GetService(
                    typeof(SVsTrackProjectDocuments));

                tpd.UnadviseTrackProjectDocumentsEvents(mTpdTrackProjectDocumentsCookie);

                mTpdTrackProjectDocumentsCookie = 0;
            }
        }

        #region IVsSccProvider Members

        /// <summary>
        /// Marks the provider active. In this class the flag is read only by
        /// AnyItemsUnderSourceControl and the Active property, so glyph, query-edit and event
        /// handling keep running while the provider is inactive.
        /// </summary>
        public int SetActive()
        {
            Trace.WriteLine(string.Format(
                CultureInfo.CurrentUICulture, "Provider set active"));

            mActive = true;

            return Constants.S_OK;
        }

        public int SetInactive()
        {
            Trace.WriteLine(string.Format(
                CultureInfo.CurrentUICulture, "Provider set inactive"));

            mActive = false;

            return Constants.S_OK;
        }

        /// <summary>
        /// Reports 1 only when the provider is active and at least one hierarchy, solution or
        /// project, is in mControlledProjects. Registration alone counts, even when the hierarchy
        /// has no bindings.
        /// </summary>
        public int AnyItemsUnderSourceControl(out int pfResult)
        {
            if (!mActive)
            {
                pfResult = 0;
                return Constants.S_OK;
            }
            pfResult = mControlledProjects.Count == 0 ? 0 : 1;
            return Constants.S_OK;
        }

        public int BrowseForProject(out string pbstrDirectory, out int pfOK)
        {
            // Obsolete
            pbstrDirectory = null;
            pfOK = 0;
            return Constants.E_NOTIMPL;
        }

        public int CancelAfterBrowseForProject()
        {
            return Constants.E_NOTIMPL;
        }

        /// <summary>
        /// Always reports installed, without checking anything in the environment.
        /// </summary>
        public int IsInstalled(out int pbInstalled)
        {
            pbInstalled = 1;
            return Constants.S_OK;
        }

        /// <summary>
        /// Fills one glyph, and a status when the status array is given, for each path in order. A
        /// file that is not the solution file but belongs to a controlled project whose first match
        /// has no bindings gets the custom glyph at once, with no status lookup. Otherwise the
        /// storage status decides: checked in and checked out map to the standard glyphs, and
        /// anything else gets the custom glyph when the solution is controlled, or a blank glyph
        /// when it is not.
        /// </summary>
        public int GetSccGlyph(
            [In] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszFullPaths,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VsStateIcon[]")] VsStateIcon[] rgsiGlyphs,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VsSccStatus[]")] uint[] rgdwSccStatus)
        {
            for (int f = 0; f < cFiles; ++f)
            {
                // Only the first matching hierarchy is consulted below. A file listed in several
                // controlled projects therefore takes its glyph from whichever project the
                // Hashtable enumerates first.
                IList<VSITEMSELECTION> allProjs =
                    GetControlledProjectsContainingFile(rgpszFullPaths[f]);

                // The solution file itself skips the bindings shortcut. Both names are lowercased
                // before comparing, so "A.SLN" and "a.sln" count as equal.
                if (mSccProvider.GetSolutionFileName().ToLower().CompareTo(rgpszFullPaths[f].ToLower()) != 0)
                    if (allProjs.Count > 0)
                        if (!HasProjectSccBindings(allProjs[0].pHier))
                        {
                            // The custom glyph index is the base that GetCustomGlyphList recorded.
                            // Until that method has run, the base is still zero.
                            rgsiGlyphs[f] = (VsStateIcon)mCustomSccGlyphBaseIndex;
                            if (rgdwSccStatus != null)
                                rgdwSccStatus[f] = (uint)__SccStatus.SCC_STATUS_CHECKEDOUT;
                            continue;
                        }

                SourceControlStatus scsStatus =
                    GetFileStatus(rgpszFullPaths[f]);


                switch (scsStatus)
                {
                    case SourceControlStatus.scsCheckedIn:
                        rgsiGlyphs[f] = VsStateIcon.STATEICON_CHECKEDIN;
                        if (rgdwSccStatus != null)
                            rgdwSccStatus[f] = (uint)__SccStatus.SCC_STATUS_CONTROLLED;
                        continue;
                    case SourceControlStatus.scsCheckedOut:
                        rgsiGlyphs[f] = VsStateIcon.STATEICON_CHECKEDOUT;
                        if (rgdwSccStatus != null)
                            rgdwSccStatus[f] = (uint)__SccStatus.SCC_STATUS_CHECKEDOUT;
                        continue;
                    // Passing null makes IsProjectControlled test the solution hierarchy. In a
                    // controlled solution, a file with any other status shows the custom glyph
                    // with a checked-out status; in an uncontrolled solution it is blank and
                    // reported as not controlled.
                    default:
                        /* if ProjectIsControlled : return custom glyph */
                        if (IsProjectControlled(null))
                        {
                            rgsiGlyphs[f] = (VsStateIcon)mCustomSccGlyphBaseIndex; // Controlled custom glyph
                            if (rgdwSccStatus != null)
                                rgdwSccStatus[f] = (uint)__SccStatus.SCC_STATUS_CHECKEDOUT;
                        }
                        else
                        {
                            rgsiGlyphs[f] = VsStateIcon.STATEICON_BLANK;
                            if (rgdwSccStatus != null)
                                rgdwSccStatus[f] = (uint)__SccStatus.SCC_STATUS_NOTCONTROLLED;
                        }
                        continue;
                }
            }

            return Constants.S_OK;
        }

        /// <summary>
        /// Builds the image list on the first call only and records that call's BaseIndex; later
        /// calls return the same handle and ignore their BaseIndex. The resource strip is cut into
        /// 7x16-pixel images, so a strip 28 pixels wide would yield four, and magenta pixels are
        /// drawn transparent. The list is kept in a field so its handle stays valid after the call
        /// returns.
        /// </summary>
        public int GetCustomGlyphList(
            uint BaseIndex,
            out IntPtr pdwImageListHandle)
        {
            if (mCustomSccGlyphsImageList == null)
            {
                mCustomSccGlyphBaseIndex = BaseIndex;
                mCustomSccGlyphsImageList = new ImageList();
                mCustomSccGlyphsImageList.TransparentColor = Color.FromArgb(255, 0, 255);
                mCustomSccGlyphsImageList.ImageSize = new Size(7, 16);
                Image img = Resources.CustomGlyphs;
                mCustomSccGlyphsImageList.Images.AddStrip(img);
            }
            pdwImageListHandle = mCustomSccGlyphsImageList.Handle;
            return Constants.S_OK;
        }

        /// <summary>
        /// Matches the whole status value, not single bits. A combined value, such as checked out
        /// plus another flag, falls to the default case and yields a blank glyph. Custom glyphs are
        /// never returned here.
        /// </summary>
        public int GetSccGlyphFromStatus(
            [In] uint dwSccStatus,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VsStateIcon[]")] VsStateIcon[] psiGlyph)
        {
            switch ((__SccStatus)dwSccStatus)
            {
                case __SccStatus.SCC_STATUS_CHECKEDOUT:
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDOUT;
                    break;
                case __SccStatus.SCC_STATUS_CONTROLLED:
                    psiGlyph[0] = VsStateIcon.STATEICON_CHECKEDIN;
                    break;
                default:
                    psiGlyph[0] = VsStateIcon.STATEICON_BLANK;
                    break;
            }

            return Constants.S_OK;
        }

        /// <summary>
        /// Adds a hierarchy to mControlledProjects and, when it carries bindings, to
        /// mControlledProjectsWithSccBindings. Both Hashtables act as sets keyed by hierarchy with
        /// null values, so registering the same hierarchy twice just overwrites its entry. A call
        /// that names another provider is ignored but still returns S_OK.
        /// </summary>
        public int RegisterSccProject(
            [In] IVsSccProject2 pscp2Project,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszSccProjectName,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszSccAuxPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszSccLocalPath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszProvider)
        {
            // Safety check: this notification is only for our provider
            if (pszProvider.CompareTo(mSccProvider.ProviderName) != 0)
                return Constants.S_OK;

            if (pscp2Project == null)
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.CurrentUICulture,
                    "Solution {0} is registering with source control - {1}, {2}, {3}, {4}",
                    mSccProvider.GetSolutionFileName(),
                    pszSccProjectName, pszSccAuxPath, pszSccLocalPath, pszProvider));

                // the solution itself is actually a stub hierarchy, we pass the
                // real solution ifg to our tracking dictionary
                IVsHierarchy solutionHierarchy = (IVsHierarchy)mSccProvider.GetService(
                    typeof(SVsSolution));

                // The key is the hierarchy from the solution service, the same object that
                // IsProjectControlled(null) and HasProjectSccBindings(null) look up. Once
                // registered, the solution is always treated as bound.
                mControlledProjects[solutionHierarchy] = null;
                mControlledProjectsWithSccBindings[solutionHierarchy] = null;
            }
            else
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.CurrentUICulture,
                    "Project {0} is registering with source control - {1}, {2}, {3}, {4}",
                    mSccProvider.GetProjectFileName(pscp2Project),
                    pszSccProjectName, pszSccAuxPath, pszSccLocalPath, pszProvider));

                IVsHierarchy projectHier = (IVsHierarchy)pscp2Project;

                mControlledProjects[projectHier] = null;

                // A project counts as bound only when its name, aux path and local path are all
                // non-empty; solution folders count as bound regardless. OnAfterOpenProject passes
                // empty aux and local paths, so its registrations reach the bindings set only
                // through the solution folder test.
                if (HasSccBindings(pszSccProjectName, pszSccAuxPath, pszSccLocalPath) ||
                    mSccProvider.IsSolutionFolderProject(projectHier))
                    mControlledProjectsWithSccBindings[projectHier] = null;
            }

            return Constants.S_OK;
        }

        /// <summary>
        /// Example: ("name", "", "path") returns false because the aux path is empty. A null value
        /// counts the same as an empty one.
        /// </summary>
        static bool HasSccBindings(string pszSccProjectName, string pszSccAuxPath, string pszSccLocalPath)
        {
            return !String.IsNullOrEmpty(pszSccProjectName) &&
                !String.IsNullOrEmpty(pszSccAuxPath) &&
                !String.IsNullOrEmpty(pszSccLocalPath);
        }

        /// <summary>
        /// Resolves the hierarchy the same way RegisterSccProject does, with null meaning the
        /// solution from the solution service, and then drops only its bindings entry. The
        /// hierarchy stays in mControlledProjects until OnAfterCloseSolution clears that set.
        /// Returns S_FALSE when the hierarchy was never registered, leaving both sets untouched.
        /// </summary>
        public int UnregisterSccProject(
            [In] IVsSccProject2 pscp2Project)
        {
            // We may get this event without a previous RegisterSccProject event
            // to the solution object if there are no controlled projects in the
            // solution and a project is loaded that is marked as source controllable.

            // in this call solution is not a stub object

            IVsHierarchy solutionHierarchy = null;

            if (pscp2Project == null)
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.CurrentUICulture,
                    "Solution {0} is unregistering with source control.",
                    mSccProvider.GetSolutionFileName()));

                solutionHierarchy = (IVsHierarchy)mSccProvider.GetService(
                    typeof(SVsSolution));
            }
            else
            {
                Trace.WriteLine(string.Format(
                    CultureInfo.CurrentUICulture,
                    "Project {0} is unregistering with source control.",
                    mSccProvider.GetProjectFileName(pscp2Project)));

                solutionHierarchy = (IVsHierarchy)pscp2Project;
            }

            if (mControlledProjects.ContainsKey(solutionHierarchy))
            {
                mControlledProjectsWithSccBindings.Remove(solutionHierarchy);
                return Constants.S_OK;
            }

            return Constants.S_FALSE;
        }

        /* IVsSccManagerTooltip */
        public int GetGlyphTipText(
            [In] IVsHierarchy phierHierarchy,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSITEMID")] uint itemidNode,
            [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrTooltipText)
        {
            // Only the first source control file of the node is described. Checked-in and
            // checked-out files show their state with the repository name and server, in the form
            // "text at name@server", and only when a workspace node was found. Any other status
            // reads as pending for add if a controlled project holds the file. Any exception
            // yields an empty tooltip, and every path returns S_OK.
            try
            {
                pbstrTooltipText = "";

                IList<string> files = mSccProvider.GetSccFiles(phierHierarchy, itemidNode);

                if (files.Count == 0)
                    return Constants.S_OK;

                string file = files[0];

                // The node is fetched once and passed to the status call, so the status and the
                // repository text come from the same lookup.
                WorkspaceTreeNode wsInfo = mStorage.GetWorkspaceTreeNode(file);
                SourceControlStatus status = mStorage.GetStatusFromWorkspaceTreeNode(file, wsInfo);

                switch (status)
                {

                    case SourceControlStatus.scsCheckedIn:
                        if (wsInfo != null)
                            pbstrTooltipText =
                                String.Format("{0} at {1}@{2}",
                                    Resources.CheckedIn,
                                    wsInfo.RepSpec.Name, wsInfo.RepSpec.Server);
                        break;

                    case SourceControlStatus.scsCheckedOut:
                        if (wsInfo != null)
                            pbstrTooltipText =
                                String.Format("{0} at {1}@{2}",
                                    Resources.CheckedOut,
                                    wsInfo.RepSpec.Name, wsInfo.RepSpec.Server);
                        break;

                    default:
                        IList<VSITEMSELECTION> allProjs =
                            GetControlledProjectsContainingFile(file);

                        if (allProjs.Count > 0)
                            pbstrTooltipText = Resources.PendingForAdd;
                        break;
                }
            }
            catch (Exception)
            {
                pbstrTooltipText = "";
            }

            return Constants.S_OK;
        }
        #endregion

        #region IVsSolutionEvents2

        /// <summary>
        /// Resets the per-solution state: the controlled set, the solution dirty flag, both stored
        /// locations and the provider's binding flag. mControlledProjectsWithSccBindings is not
        /// cleared here; its entries leave through UnregisterSccProject, which
        /// OnBeforeCloseSolution calls, or through SccUnbindSolution.
        /// </summary>
        public int OnAfterCloseSolution(object pUnkReserved)
        {
            mControlledProjects.Clear();

            mSccProvider.SetSolutionDirtyProps(false);

            mLoadingControlledSolutionLocation = "";
            mSolutionLocation = "";
            mSccProvider.HasSccBindings = false;

            // always succeed
            return Constants.S_OK;
        }

        public int OnAfterLoadProject(
            IVsHierarchy pStubHierarchy,
            IVsHierarchy pRealHierarchy)
        {
            // always succeed
            return Constants.S_OK;
        }

        /// <summary>
        /// Acts only on a solution folder that was just added (fAdded == 1) to a solution that is
        /// already controlled. Such a folder is registered with the solution location as its
        /// project name, and its root glyph is refreshed. Other projects, and folders that were
        /// loaded rather than added, are ignored here.
        /// </summary>
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            if (mSccProvider.IsSolutionFolderProject(pHierarchy))
                if (fAdded == 1)
                {
                    IVsHierarchy solutionHierarchy = (IVsHierarchy)mSccProvider.GetService(typeof(SVsSolution));

                    if (IsProjectControlled(solutionHierarchy))
                    {
                        IVsSccProject2 sccProj2 = (IVsSccProject2)pHierarchy;
                        // mSolutionLocation was copied in OnAfterOpenSolution and may be empty.
                        // The folder is still registered as bound, because solution folders always
                        // pass the bindings test.
                        RegisterSccProject(sccProj2, mSolutionLocation, "", "", mSccProvider.ProviderName);

                        IList<VSITEMSELECTION> allProjs = new List<VSITEMSELECTION>();

                        VSITEMSELECTION itemSel = new VSITEMSELECTION();

                        itemSel.itemid = VSConstants.VSITEMID_ROOT;
                        itemSel.pHier = pHierarchy;
                        allProjs.Add(itemSel);

                        mSccProvider.RefreshNodesGlyphs(allProjs);
                    }
                }

            // always succeed
            return Constants.S_OK;
        }

        /// <summary>
        /// When a controlled location was stored before opening, registers the solution and every
        /// solution folder under it and refreshes their root glyphs in one batch. The current
        /// workspace is set to the solution folder on every open, whether the solution is
        /// controlled or not. The pending location then moves to mSolutionLocation, which
        /// OnAfterOpenProject uses later, and is cleared so the next open starts empty.
        /// </summary>
        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            if (mLoadingControlledSolutionLocation.Length > 0)
            {
                IList<VSITEMSELECTION> allProjs = new List<VSITEMSELECTION>();

                RegisterSccProject(null,
                mLoadingControlledSolutionLocation,
                "", "", mSccProvider.ProviderName);

                // solution hierarchy is always ROOT
                VSITEMSELECTION itemSel = new VSITEMSELECTION();

                itemSel.itemid = VSConstants.VSITEMID_ROOT;
                // A null pHier stands for the solution node, the same convention
                // GetProjectsContainingFile uses.
                itemSel.pHier = null;
                allProjs.Add(itemSel);

                Hashtable solutionFolders = mSccProvider.GetSolutionFoldersEnum();

                // we need to have solution folders controlled as well
                foreach (IVsHierarchy hier in solutionFolders.Keys)
                {
                    IVsSccProject2 sccProj2 = (IVsSccProject2)hier;
                    RegisterSccProject(sccProj2, mLoadingControlledSolutionLocation,
                        "", "", mSccProvider.ProviderName);

                    // VSITEMSELECTION is a struct, so reusing itemSel is fine: each Add stores a
                    // copy, and changing the fields afterwards does not alter entries already in
                    // the list.
                    itemSel.itemid = VSConstants.VSITEMID_ROOT;
                    itemSel.pHier = hier;
                    allProjs.Add(itemSel);
                }

                mSccProvider.RefreshNodesGlyphs(allProjs);
            }

            // This runs even when no location was pending, so an uncontrolled solution still
            // points the library at its folder.
            ClassLoader.GetLibPlasticAccess().SetCurrentWorkspace(mSccProvider.GetSolutionFolder());

            // The order matters: the location is copied before it is cleared.
            mSolutionLocation = mLoadingControlledSolutionLocation;
            mLoadingControlledSolutionLocation = "";


            // always succeed
            return Constants.S_OK;
        }

        public int OnBeforeCloseProject(
            IVsHierarchy pHierarchy,
            int fRemoved)
        {
            // always succeed
            return Constants.S_OK;
        }

        /// <summary>
        /// Unregisters every solution folder and then the solution, which removes their bindings
        /// entries, and finally disposes the library access object from ClassLoader. The controlled
        /// set itself is cleared later, in OnAfterCloseSolution.
        /// </summary>
        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            Hashtable solutionFolders = mSccProvider.GetSolutionFoldersEnum();

            foreach (IVsHierarchy hier in solutionFolders.Keys)
            {
                IVsSccProject2 sccProj2 = (IVsSccProject2)hier;
                UnregisterSccProject(sccProj2);
            }

            UnregisterSccProject(null);

            ClassLoader.GetLibPlasticAccess().Dispose();

            // always succeed
            return Constants.S_OK;
        }

        public int OnBeforeUnloadProject(
            IVsHierarchy pRealHierarchy,
            IVsHierarchy pStubHierarchy)
        {
            // always succeed
            return Constants.S_OK;
        }

        public int OnQueryCloseProject(
            IVsHierarchy pHierarchy,
            int fRemoving,
            ref int pfCancel)
        {
            // always succeed
            return Constants.S_OK;
        }

        public int OnQueryCloseSolution(
            object pUnkReserved,
            ref int pfCancel)
        {
            // always succeed
            return Constants.S_OK;
        }

        public int OnQueryUnloadProject(
            IVsHierarchy pRealHierarchy,
            ref int pfCancel)
        {
            // always succeed
            return Constants.S_OK;
        }

        /// <summary>
        /// Drops any pending controlled location, so a location stored before a merge is not
        /// applied by a later OnAfterOpenSolution.
        /// </summary>
        public int OnAfterMergeSolution(object pUnkReserved)
        {
            mLoadingControlledSolutionLocation = "";
            return Constants.S_OK;
        }

        #endregion

        #region IVsQueryEditQuerySave2 Members
        /// <summary>
        /// Query-save batches need no state in this class; each QuerySaveFiles call handles its own
        /// files.
        /// </summary>
        public int BeginQuerySaveBatch()
        {
            return Constants.S_OK;
        }

        public int EndQuerySaveBatch()
        {
            return Constants.S_OK;
        }

        /// <summary>
        /// Undoes one DeclareUnreloadableFile for the path. Counts are kept per path without regard
        /// to case, and an entry is removed when its count reaches zero. A call with no earlier
        /// unreloadable declaration stores -1, which IsReloadable treats as reloadable; a later
        /// unreloadable declaration then brings the count back to zero and removes the entry. Null
        /// or empty paths are ignored.
        /// </summary>
        public int DeclareReloadableFile(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR")] string pszMkDocument,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQEQS_FILE_ATTRIBUTE_FLAGS")] uint rgf,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA[]")] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
        {
            if (!String.IsNullOrEmpty(pszMkDocument))
                lock (mUnreloadableFiles)
                {
                    int refCount;
                    if (!mUnreloadableFiles.TryGetValue(pszMkDocument, out refCount))
                        refCount = 0;
                    refCount--;

                    if (refCount != 0)
                        mUnreloadableFiles[pszMkDocument] = refCount;
                    else
                        mUnreloadableFiles.Remove(pszMkDocument);
                }

            return Constants.S_OK;
        }

        /// <summary>
        /// Adds one to the path's count while holding a lock on the list. Example: two declarations
        /// give 2; one DeclareReloadableFile brings it to 1, and the file is still not reloadable;
        /// a second brings it to 0, and the entry is removed.
        /// </summary>
        public int DeclareUnreloadableFile(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR")] string pszMkDocument,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQEQS_FILE_ATTRIBUTE_FLAGS")] uint rgf,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA[]")] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
        {
            if (!String.IsNullOrEmpty(pszMkDocument))
                lock (mUnreloadableFiles)
                {
                    int refCount;
                    if (!mUnreloadableFiles.TryGetValue(pszMkDocument, out refCount))
                        refCount = 0;
                    refCount++;

                    if (refCount != 0)
                        mUnreloadableFiles[pszMkDocument] = refCount;
                    else
                        mUnreloadableFiles.Remove(pszMkDocument);
                }

            return Constants.S_OK;
        }

        /// <summary>
        /// Answers 0 only when the path's count is positive. Paths never declared, or with a
        /// negative count, are reported as reloadable. The lookup ignores case because of the
        /// list's comparer.
        /// </summary>
        public int IsReloadable(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR")] string pszMkDocument,
            [ComAliasName("Microsoft.VisualStudio.OLE.Interop.BOOL")] out int pbResult)
        {
            lock (mUnreloadableFiles)
            {
                int refCount;
                if (mUnreloadableFiles.TryGetValue(pszMkDocument, out refCount))
                    pbResult = (refCount > 0) ? 0 : 1; // 0 = not reloadable, 1 = reloadable
                else
                    pbResult = 1; // reloadable
            }

            return Constants.S_OK;
        }

        public int OnAfterSaveUnreloadableFile(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR")] string pszMkDocument,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQEQS_FILE_ATTRIBUTE_FLAGS")] uint rgf,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA[]")] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo)
        {
            return Constants.S_OK;
        }

        /// <summary>
        /// Decides for each file whether an edit may proceed, and combines the answers by OR-ing
        /// them into the out values, which start at QER_EditOK (zero) with no flags. One file
        /// answering QER_EditNotOK therefore makes the overall verdict not OK. Checked-in files are
        /// checked out at once unless the caller asked only for a report; uncontrolled or
        /// checked-out read-only files have their read-only attribute cleared instead. Unsafe paths
        /// are skipped and leave the verdict unchanged.
        /// </summary>
        public int QueryEditFiles(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQueryEditFlags")] uint rgfQueryEdit,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQEQS_FILE_ATTRIBUTE_FLAGS[]")] uint[] rgrgf,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA[]")] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
            [Out, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQueryEditResults*")] out uint pfEditVerdict,
            [Out, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQueryEditResultFlags*")] out uint prgfMoreInfo)
        {
            pfEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
            prgfMoreInfo = 0;

            try
            {
                for (int f = 0; f < cFiles; ++f)
                {
                    string file = rgpszMkDocuments[f];

                    // We will avoid options dialogs of our plugin to be managed by us or annoying temporary file creations opening
                    // the builtin texteditor

                    if (!IsSafeSccPath(file))
                        continue;

                    // Each file starts as not OK, so a status that none of the cases below matches
                    // keeps the file from being edited.
                    uint fileEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                    uint fileMoreInfo = 0;

                    SourceControlStatus scsStatus =
                        GetFileStatus(file);

                    // A fresh list is made for each file, so checkout runs once for every
                    // checked-in file inside the loop. QuerySaveFiles instead checks out all its
                    // files after its loop.
                    IList<string> filesToCheckout =
                        new List<string>();

                    switch (scsStatus)
                    {
                        // With QEF_ReportOnly set, the file is not checked out and the caller is
                        // told a checkout is required; .vdproj files are the exception and are
                        // checked out even then. Example: a report-only query on a checked-in a.cs
                        // gives NotOK with NoisyCheckoutRequired, while the same query on
                        // setup.vdproj checks it out and gives OK.
                        case SourceControlStatus.scsCheckedIn:
                            // if query edit && not a special "forced/undo checkout" case -> qedit = false, not allowed
                            if ((rgfQueryEdit & (int)tagVSQueryEditFlags.QEF_ReportOnly) != 0 &&
                                !ForcedQueryEditCase(file))
                            {
                                fileMoreInfo =
                                    (uint)(tagVSQueryEditResultFlags.QER_NoisyCheckoutRequired |
                                        tagVSQueryEditResultFlags.QER_ReadOnlyUnderScc);
                            }
                            else
                            {
                                // if not query, we add automatically the file to the list to be checked out
                                filesToCheckout.Add(file);
                                fileEditVerdict = (uint)tagVSQueryEditResult.QER_EditOK;
                            }
                            break;

                        case SourceControlStatus.scsUncontrolled:
                        case SourceControlStatus.scsCheckedOut:

                            // File could be checked out or private.
                            // If read only, we will check it out. Otherwise it simply is allowed to be edited.

                            bool isReadOnly = false;

                            // A path with no file on disk counts as editable and goes to the final
                            // else branch.
                            bool fileExists = File.Exists(file);

                            if (fileExists)
                                isReadOnly =
                                    (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

                            if ((fileExists) &&
                                isReadOnly)
                            {
                                // queryedit = don't check out & tell user -> qedit = false, reload not allowed

                                if ((rgfQueryEdit & (int)tagVSQueryEditFlags.QEF_ReportOnly) != 0)
                                {
                                    // Report-only on a read-only file answers EditNotPossible, and
                                    // nothing on disk changes.
                                    fileMoreInfo =
                                        (uint)(tagVSQueryEditResultFlags.QER_EditNotPossible |
                                        tagVSQueryEditResultFlags.QER_ReadOnlyNotUnderScc);
                                }
                                else
                                {
                                    // Change read only flag to enable file save in second save file attempt
                                    FileAttributes att = File.GetAttributes(file);
                                    // Without report-only, the read-only attribute is removed on
                                    // disk and the edit is allowed; no storage call is made, so
                                    // the file's source control state stays as it was.
                                    File.SetAttributes(file, att & ~FileAttributes.ReadOnly);

                                    // Normal save allowed (RO flag desactivated)
                                    fileEditVerdict =
                                        (uint)tagVSQueryEditResult.QER_EditOK;
                                }
                            }
                            else
                            {
                                fileEditVerdict =
                                    (uint)tagVSQueryEditResult.QER_EditOK;
                            }
                            break;
                    }

                    if (filesToCheckout.Count > 0)
                    {
                        bool userCanceled = false;
                        // The storage call reports whether the user cancelled, and that is the
                        // only feedback used here.
                        mStorage.CheckoutFiles(filesToCheckout, out userCanceled);
                        if (userCanceled)
                        {
                            // A cancel ends the whole query at once: files after this one are not
                            // examined, and flags gathered from earlier files are replaced.
                            pfEditVerdict =
                              (uint)tagVSQueryEditResult.QER_EditNotOK;
                            prgfMoreInfo =
                                (uint)tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed;
                            return Constants.S_OK;
                        }
                        else
                            RefreshProjectGlyphs(filesToCheckout);
                    }

                    // Flags from earlier files are kept. Because QER_EditOK is zero, the verdict
                    // changes only once some file answers not OK.
                    prgfMoreInfo |= fileMoreInfo;
                    pfEditVerdict |= fileEditVerdict;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a storage or file-attribute error, is shown through
                // ExceptionHandler, and the whole edit is refused with the checkout-failed flag.
                ExceptionHandler handler = new ExceptionHandler(this);
                handler.HandleException(ex);
                pfEditVerdict = (uint)tagVSQueryEditResult.QER_EditNotOK;
                prgfMoreInfo = (uint)tagVSQueryEditResultFlags.QER_CheckoutCanceledOrFailed;
            }

            return Constants.S_OK;
        }

        /// <summary>
        /// The extension test is exact and case-sensitive: "setup.vdproj" is forced, but
        /// "SETUP.VDPROJ" is not. Null or empty names return false before Path.GetExtension is
        /// reached.
        /// </summary>
        bool ForcedQueryEditCase(
            string file)
        {
            if (file == null || file == String.Empty)
                return false;

            string ext = Path.GetExtension(file);
            if (ext == ".vdproj")
                return true;

            return false;
        }

        /// <summary>
        /// Computed on first use and cached in mTempPath. The trailing separator makes the prefix
        /// test in IsSafeSccPath match whole folder names. With a temp folder C:\Temp, the prefix
        /// C:\Temp\ does not match C:\Temporary\a.cs, while the bare C:\Temp would.
        /// </summary>
        string TempPathWithSeparator
        {
            get
            {
                if (mTempPath == null)
                {
                    string path = System.IO.Path.GetTempPath();
                    if (path.Length > 0 && path[path.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                    {
                        path = path + System.IO.Path.DirectorySeparatorChar;
                    }
                    mTempPath = path;
                }
                return mTempPath;
            }
        }

        /// <summary>
        /// Filters out paths the query methods must not act on: null or empty paths, paths failing
        /// IsValidPath, and paths inside the temp folder, compared without regard to case. Because
        /// emptiness is rejected first, the exception IsValidPath throws for an empty path cannot
        /// arise from here.
        /// </summary>
        internal bool IsSafeSccPath(
            string file)
        {
            if (String.IsNullOrEmpty(file))
                return false;

            if (!IsValidPath(file))
                return false;

            // Files in the TEMP directory should be editted without invoking
            // Plastic SCC.  File-based dialogs will typically place the editted
            // version of the file in the temporary directory, opening those files
            // causes problems when using the Plastic SCC.
            if (file.StartsWith(TempPathWithSeparator, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        public static bool IsValidPath(string path)
        {
            // Unlike IsSafeSccPath, this method treats empty input as an error rather than
            // returning false.
            if (String.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            // A Windows absolute path needs a drive colon at index 1 followed by a backslash, or
            // no colon at all and a leading double backslash. For example, "C:\a\b.cs" passes,
            // "\\srv\share\x.cs" passes, "C:\a:b" fails because its last colon is at index 4, and
            // "a\b.cs" fails.
            int idxDriveSep = path.LastIndexOf(':');
            // Any colon after index 1 rejects the path outright, whatever else it contains.
            if (idxDriveSep > 1)
                return false;

            // Example: "C:a\b" is rejected because its first backslash is at index 3, and "C:/a"
            // is rejected because it has no backslash at all.
            if ((idxDriveSep == 1) && (path.IndexOf('\\') == 2))
                return true;

            if ((idxDriveSep < 0) && path.StartsWith("\\\\", StringComparison.Ordinal))
                return true;

            // Where the platform's paths start at "/" (Linux), such a path is absolute too.
            if ((Path.DirectorySeparatorChar == '/') && (path[0] == '/'))
                return true;

            return false;
        }

        /// <summary>
        /// Wraps the single document in one-element arrays and reuses QuerySaveFiles. The one flags
        /// value is passed both as the batch flags and as the file's attribute flags.
        /// </summary>
        public int QuerySaveFile(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR")] string pszMkDocument,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.DWORD")] uint rgf,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA[]")] VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo,
            [Out, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQuerySaveResults*")] out uint pdwQSResult)
        {
            string[] pszMkDocuments = new string[1];
            uint[] rgf2 = new uint[1];

            pszMkDocuments[0] = pszMkDocument;
            rgf2[0] = rgf;

            return QuerySaveFiles(rgf, 1, pszMkDocuments, rgf2, pFileInfo, out pdwQSResult);
        }

        /// <summary>
        /// Answers QSR_SaveOK unless a checkout is cancelled or something throws; in either case
        /// the answer is QSR_NoSave_Continue. Checked-in files are gathered and checked out
        /// together after the loop. Uncontrolled or checked-out files that are read-only have that
        /// attribute cleared so the save can write them. Unsafe paths are skipped.
        /// </summary>
        public int QuerySaveFiles(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQuerySaveFlags")] uint rgfQuerySave,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQEQS_FILE_ATTRIBUTE_FLAGS[]")] uint[] rgrgf,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA[]")] VSQEQS_FILE_ATTRIBUTE_DATA[] rgFileInfo,
            [Out, ComAliasName("Microsoft.VisualStudio.OLE.Interop.VSQuerySaveResults*")] out uint pdwQSResult)
        {
            pdwQSResult = (uint)tagVSQuerySaveResult.QSR_SaveOK;

            IList<string> filesToCheckout = new List<string>();

            try
            {
                for (int f = 0; f < cFiles; ++f)
                {
                    string file = rgpszMkDocuments[f];

                    // We will avoid options dialogs of our plugin to be managed by us or annoying temporary file creations opening
                    // the builtin texteditor

                    if (!IsSafeSccPath(file))
                        continue;

                    // Reads the storage directly rather than through GetFileStatus, which differs
                    // only when there is no storage.
                    SourceControlStatus scsStatus =
                        mStorage.GetFileStatus(file);

                    bool fileExists =
                        File.Exists(rgpszMkDocuments[f]);

                    switch (scsStatus)
                    {
                        case SourceControlStatus.scsCheckedIn:
                            {
                                filesToCheckout.Add(file);
                                // continue skips the rest of the loop body for this file; the
                                // checkout happens once, after every file has been examined.
                                continue;
                            }
                        case SourceControlStatus.scsUncontrolled:
                        case SourceControlStatus.scsCheckedOut:
                            bool isReadOnly = false;
                            if (fileExists)
                                isReadOnly =
                                    (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

                            if (fileExists)
                            {
                                if (isReadOnly)
                                {
                                    FileAttributes att = File.GetAttributes(file);
                                    File.SetAttributes(file, att & ~FileAttributes.ReadOnly);
                                }
                            }
                            pdwQSResult =
                                (uint)tagVSQuerySaveResult.QSR_SaveOK;
                            break;
                    }
                }

                // There is one checkout call for the whole batch. Cancelling it refuses the save
                // for every file in the call, including files that needed no checkout.
                if (filesToCheckout.Count > 0)
                {
                    bool userCanceled = false;
                    mStorage.CheckoutFiles(filesToCheckout, out userCanceled);
                    if (userCanceled)
                    {
                        pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
                        return Constants.S_OK;
                    }
                    else
                        RefreshProjectGlyphs(filesToCheckout);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(this);
                handler.HandleException(ex);
                pdwQSResult = (uint)tagVSQuerySaveResult.QSR_NoSave_Continue;
            }

            return Constants.S_OK;
        }
        #endregion

        #region IVsTrackProjectDocumentsEvents2 Members
        /// <summary>
        /// Returns E_NOTIMPL without writing either result array.
        /// </summary>
        public int OnQueryAddFiles(
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject")] IVsProject pProject,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYADDFILEFLAGS[]")] VSQUERYADDFILEFLAGS[] rgFlags,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYADDFILERESULTS[]")] VSQUERYADDFILERESULTS[] pSummaryResult,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYADDFILERESULTS[]")] VSQUERYADDFILERESULTS[] rgResults)
        {
            return Constants.E_NOTIMPL;
        }

        /// <summary>
        /// For each project that implements IVsSccProject2 and is controlled, refreshes the glyphs
        /// of its newly added files. The storage's items view is then refreshed once for the whole
        /// batch. Files of other projects get no glyph refresh.
        /// </summary>
        public int OnAfterAddFilesEx(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSADDFILEFLAGS[]")] VSADDFILEFLAGS[] rgFlags)
        {
            for (int projectIdx = 0; projectIdx < cProjects; ++projectIdx)
            {
                IVsSccProject2 sccProject2 = rgpProjects[projectIdx] as IVsSccProject2;
                IVsHierarchy Hier = rgpProjects[projectIdx] as IVsHierarchy;

                if ((sccProject2 != null) && (IsProjectControlled(Hier)))
                {
                    // rgFirstIndices gives where each project's files start in the flat document
                    // array; the next project's start, or cFiles for the last project, is where
                    // they end. Example: with cProjects 2, cFiles 5 and rgFirstIndices {0, 3},
                    // project 0 covers files 0 to 2 and project 1 covers files 3 and 4.
                    int From = rgFirstIndices[projectIdx];
                    int Until = cFiles;
                    if (projectIdx < cProjects - 1)
                        Until = rgFirstIndices[projectIdx + 1];

                    for (int f = From; f < Until; ++f)
                    {
                        IList<VSITEMSELECTION> allProjs =
                            GetControlledProjectsContainingFile(rgpszMkDocuments[f]);

                        mSccProvider.RefreshNodesGlyphs(allProjs);
                    }
                }
            }

            mStorage.RefreshItemsView();

            return Constants.E_NOTIMPL;
        }

        public int OnQueryAddDirectories(
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject")] IVsProject pProject,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cDirectories,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYADDDIRECTORYFLAGS[]")] VSQUERYADDDIRECTORYFLAGS[] rgFlags,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYADDDIRECTORYRESULTS[]")] VSQUERYADDDIRECTORYRESULTS[] pSummaryResult,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYADDDIRECTORYRESULTS[]")] VSQUERYADDDIRECTORYRESULTS[] rgResults)
        {
            return Constants.E_NOTIMPL;
        }

        public int OnAfterAddDirectoriesEx(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cDirectories,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSADDDIRECTORYFLAGS[]")] VSADDDIRECTORYFLAGS[] rgFlags)
        {
            return Constants.E_NOTIMPL;
        }

        /// <summary>
        /// Lets removals of purely private files through without touching the result arrays. For
        /// anything controlled, one answer is applied to every file, and removal is refused when
        /// the user answers Yes to either warning. At most one warning appears: the connection
        /// check and its warning run only while online, the offline warning only while offline, and
        /// a failed check does not change the online flag.
        /// </summary>
        public int OnQueryRemoveFiles(
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject")] IVsProject pProject,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYREMOVEFILEFLAGS[]")] VSQUERYREMOVEFILEFLAGS[] rgFlags,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYREMOVEFILERESULTS[]")] VSQUERYREMOVEFILERESULTS[] pSummaryResult,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYREMOVEFILERESULTS[]")] VSQUERYREMOVEFILERESULTS[] rgResults)
        {
            // If user attempts to remove a private file (not scc controlled) we just let it happen and don't mind
            if (ArePrivateFiles(rgpszMkDocuments))
                return Constants.S_OK;

            pSummaryResult[0] = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
            VSQUERYREMOVEFILERESULTS result = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;

            // Supose you are not connected to the server and have nothing pending... how do you know if the file
            // is checked in or not?
            try
            {
                // CheckConnection signals failure by throwing. The exception itself is discarded,
                // and only the user's answer matters.
                if (IsOnlineStatus)
                {
                    ClassLoader.GetSccCommands().CheckConnection();
                }
            }
            catch (Exception)
            {
                DialogResult dialogResult =
                    MessageBox.Show(
                        UIServiceProvider.Get().GetDialogOwner(),
                        Resources.CannotConnectWhenRemovingItems,
                        "Plastic SCM",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                if (dialogResult == DialogResult.Yes)
                    result = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
            }

            // One we can be connected (repository or not), we can't attempt to remove the file if this is not online
            if (!IsOnlineStatus)
            {
                DialogResult dialogResult =
                    MessageBox.Show(
                        UIServiceProvider.Get().GetDialogOwner(),
                        Resources.CannotRemoveOffline,
                        "Plastic SCM",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                if (dialogResult == DialogResult.Yes)
                    result = VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveNotOK;
            }

            pSummaryResult[0] = result;

            // rgResults may be null, in which case only the summary is written.
            if (rgResults != null)
                for (int i = 0; i < cFiles; i++)
                    rgResults[i] = result;

            return Constants.S_OK;
        }

        /// <summary>
        /// Returns true only when every path is uncontrolled in the storage; the first controlled
        /// path ends the scan. An empty array gives true, so a query with no paths is let through.
        /// The array's own Length is used, not the caller's count.
        /// </summary>
        bool ArePrivateFiles(string[] rgpszMkDocuments)
        {
            for (int i = 0; i < rgpszMkDocuments.Length; i++)
            {
                SourceControlStatus status = mStorage.GetFileStatus(rgpszMkDocuments[i]);
                if (status != SourceControlStatus.scsUncontrolled)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Collects every controlled path that is no longer on disk, across all projects whether or
        /// not they implement IVsSccProject2. The storage then removes them in one call and
        /// refreshes its items view. Paths still on disk, such as files dropped from a project
        /// only, stay in the storage. Errors are shown by ExceptionHandler, and S_OK is still
        /// returned.
        /// </summary>
        public int OnAfterRemoveFiles(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSREMOVEFILEFLAGS[]")] VSREMOVEFILEFLAGS[] rgFlags)
        {
            try
            {
                IList<string> removedFiles = new List<string>();

                for (int projectIdx = 0; projectIdx < cProjects; ++projectIdx)
                {
                    IVsSccProject2 sccProject2 = rgpProjects[projectIdx] as IVsSccProject2;
                    IVsProject projAsIVsProject = rgpProjects[projectIdx];

                    if (sccProject2 == null)
                    {
                        IVsHierarchy solutionHierarchy = (IVsHierarchy)mSccProvider.GetService(typeof(SVsSolution));
                    }

                    // Uses the same slicing as OnAfterAddFilesEx: each project's files run from
                    // its first index up to the next project's first index, or to cFiles for the
                    // last project.
                    int From = rgFirstIndices[projectIdx];
                    int Until = cFiles;
                    if (projectIdx < cProjects - 1)
                        Until = rgFirstIndices[projectIdx + 1];

                    for (int f = From; f < Until; ++f)
                    {
                        // Controlled files that no longer exist on disk
                        // are removed from the storage

                        SourceControlStatus status = GetFileStatus(rgpszMkDocuments[f]);

                        if (status != SourceControlStatus.scsUncontrolled)
                            if (!File.Exists(rgpszMkDocuments[f]))
                                removedFiles.Add(rgpszMkDocuments[f]);
                    }
                }

                mStorage.RemoveFileInStorage(removedFiles);
                mStorage.RefreshItemsView();
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(this);
                handler.HandleException(ex);
            }
            return Constants.S_OK;
        }

        public int OnQueryRemoveDirectories(
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject")] IVsProject pProject,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cDirectories,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYREMOVEDIRECTORYFLAGS[]")] VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYREMOVEDIRECTORYRESULTS[]")] VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYREMOVEDIRECTORYRESULTS[]")] VSQUERYREMOVEDIRECTORYRESULTS[] rgResults)
        {
            return Constants.E_NOTIMPL;
        }

        public int OnAfterRemoveDirectories(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cDirectories,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSREMOVEDIRECTORYFLAGS[]")] VSREMOVEDIRECTORYFLAGS[] rgFlags)
        {
            return Constants.E_NOTIMPL;
        }

        /// <summary>
        /// Follows the same protocol as OnQueryRemoveFiles, keyed on the old names. Private files
        /// pass untouched; otherwise one answer applies to all files, and it is RenameNotOK only
        /// when the user answers Yes to the connection warning or the offline warning.
        /// </summary>
        public int OnQueryRenameFiles(
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject")] IVsProject pProject,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkOldNames,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkNewNames,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYRENAMEFILEFLAGS[]")] VSQUERYRENAMEFILEFLAGS[] rgFlags,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYRENAMEFILERESULTS[]")] VSQUERYRENAMEFILERESULTS[] pSummaryResult,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYRENAMEFILERESULTS[]")] VSQUERYRENAMEFILERESULTS[] rgResults)
        {
            // If user attempts to rename a private file (not scc controlled) we just let it happen and don't mind
            if (ArePrivateFiles(rgszMkOldNames))
                return Constants.S_OK;

            pSummaryResult[0] = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;
            VSQUERYRENAMEFILERESULTS result = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameOK;

            // Supose you are not connected to the server and have nothing pending... how do you know if the file
            // is checked in or not?
            try
            {
                if (IsOnlineStatus)
                {
                    ClassLoader.GetSccCommands().CheckConnection();
                }
            }
            catch (Exception)
            {
                DialogResult dialogResult =
                    MessageBox.Show(
                        UIServiceProvider.Get().GetDialogOwner(),
                        Resources.CannotConnectWhenMovingItems,
                        "Plastic SCM",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                if (dialogResult == DialogResult.Yes)
                    result = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
            }

            // One we can be connected (repository or not), we can't attempt to rename the file if this is not online
            if (!IsOnlineStatus)
            {
                DialogResult dialogResult =
                    MessageBox.Show(
                        UIServiceProvider.Get().GetDialogOwner(),
                        Resources.CannotMoveOffline,
                        "Plastic SCM",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                if (dialogResult == DialogResult.Yes)
                    result = VSQUERYRENAMEFILERESULTS.VSQUERYRENAMEFILERESULTS_RenameNotOK;
            }

            pSummaryResult[0] = result;

            if (rgResults != null)
                for (int i = 0; i < cFiles; i++)
                    rgResults[i] = result;

            return Constants.S_OK;
        }

        /// <summary>
        /// Moves the storage's record from the old path to the new one when the old path is
        /// controlled and the new path is still unknown to the storage, then refreshes the glyphs
        /// of the controlled projects holding the new path. Renames where the new path already has
        /// a status are left alone. The items view is refreshed after the try block, so the refresh
        /// also runs when an error was handled.
        /// </summary>
        public int OnAfterRenameFiles(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkOldNames,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkNewNames,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSRENAMEFILEFLAGS[]")] VSRENAMEFILEFLAGS[] rgFlags)
        {
            try
            {
                for (int projectIdx = 0; projectIdx < cProjects; ++projectIdx)
                {
                    IVsSccProject2 sccProject2 = rgpProjects[projectIdx] as IVsSccProject2;
                    IVsProject projAsIVsProject = rgpProjects[projectIdx];

                    if (sccProject2 == null)
                    {
                        IVsHierarchy solutionHierarchy = (IVsHierarchy)mSccProvider.GetService(typeof(SVsSolution));
                        string solutionFolder = mSccProvider.GetSolutionFileName();
                    }
                    else
                    {
                        string projectFile = mSccProvider.GetProjectFileName(sccProject2);
                    }

                    int From = rgFirstIndices[projectIdx];
                    int Until = cFiles;
                    if (projectIdx < cProjects - 1)
                        Until = rgFirstIndices[projectIdx + 1];

                    for (int f = From; f < Until; ++f)
                    {
                        SourceControlStatus oldStatus = GetFileStatus(rgszMkOldNames[f]);
                        SourceControlStatus newStatus = GetFileStatus(rgszMkNewNames[f]);

                        // Example: renaming a controlled a.cs to b.cs gives an old status of
                        // checked in and a new status of uncontrolled, so the storage entry is
                        // renamed. Renaming a private file gives an old status of uncontrolled,
                        // and nothing happens.
                        if ((oldStatus != SourceControlStatus.scsUncontrolled)
                         && (newStatus == SourceControlStatus.scsUncontrolled))
                        {
                            if (mStorage != null)
                            {
                                mStorage.RenameFileInStorage(
                                    rgszMkOldNames[f], rgszMkNewNames[f]);

                                IList<VSITEMSELECTION> allProjs =
                                GetControlledProjectsContainingFile(rgszMkNewNames[f]);

                                mSccProvider.RefreshNodesGlyphs(allProjs);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler handler = new ExceptionHandler(this);
                handler.HandleException(ex);
            }
            mStorage.RefreshItemsView();
            return Constants.S_OK;
        }

        /// <summary>
        /// Directory renames are always allowed, and no result array is written.
        /// </summary>
        public int OnQueryRenameDirectories(
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject")] IVsProject pProject,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cDirs,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkOldNames,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkNewNames,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYRENAMEDIRECTORYFLAGS[]")] VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYRENAMEDIRECTORYRESULTS[]")] VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult,
            [Out, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSQUERYRENAMEDIRECTORYRESULTS[]")] VSQUERYRENAMEDIRECTORYRESULTS[] rgResults)
        {
            return Constants.S_OK;
        }

        public int OnAfterRenameDirectories(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cDirs,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkOldNames,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgszMkNewNames,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.VSRENAMEDIRECTORYFLAGS[]")] VSRENAMEDIRECTORYFLAGS[] rgFlags)
        {
            return Constants.E_NOTIMPL;
        }

        public int OnAfterSccStatusChanged(
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int")] int cFiles,
            [In, ComAliasName("Microsoft.VisualStudio.Shell.Interop.IVsProject[]")] IVsProject[] rgpProjects,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.int[]")] int[] rgFirstIndices,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.LPCOLESTR[]")] string[] rgpszMkDocuments,
            [In, ComAliasName("Microsoft.VisualStudio.OLE.Interop.DWORD[]")] uint[] rgdwSccStatus)
        {
            return Constants.E_NOTIMPL;
        }
        #endregion

        #region Properties
        public bool Active
        {
            get { return mActive; }
        }

        /// <summary>
        /// Write-only. A non-empty value makes the next OnAfterOpenSolution register the solution
        /// and its folders; OnAfterOpenSolution and OnAfterMergeSolution both clear it.
        /// </summary>
        public string LoadingControlledSolutionLocation
        {
            set { mLoadingControlledSolutionLocation = value; }
        }

        /// <summary>
        /// Null stands for the solution and is replaced by the solution service's hierarchy, the
        /// key RegisterSccProject uses for the solution. This tests membership only: a controlled
        /// hierarchy may still lack bindings.
        /// </summary>
        public bool IsProjectControlled(IVsHierarchy pHier)
        {
            // solution should be the only stub project
            if (pHier == null)
                pHier =
                    (IVsHierarchy)mSccProvider.GetService(typeof(SVsSolution));

            return mControlledProjects.ContainsKey(pHier);
        }

        /// <summary>
        /// Uses the same null-to-solution rule. Returns true only for hierarchies in the bindings
        /// set, which RegisterSccProject, AddProjectsToSourceControl and SccBindSolution fill.
        /// </summary>
        public bool HasProjectSccBindings(IVsHierarchy pHier)
        {
            // solution should be the only stub project
            if (pHier == null)
                pHier =
                    (IVsHierarchy)mSccProvider.GetService(typeof(SVsSolution));

            return mControlledProjectsWithSccBindings.ContainsKey(pHier);
        }

        /// <summary>
        /// Starts true. The remove and rename queries read it to decide which warning to show, and
        /// it is saved and restored through the solution user options.
        /// </summary>
        public bool IsOnlineStatus
        {
            get { return mSolutionOnline; }
            set { mSolutionOnline = value; }
        }

        public void ToggleOfflineStatus()
        {
            mSolutionOnline = !mSolutionOnline;
        }
        #endregion

        #region SCC manager interface

        /// <summary>
        /// Puts the given projects, and optionally the solution, under control. CheckWorkspace runs
        /// first and throws before anything changes if the solution or any project lies outside a
        /// workspace. Every hierarchy passed in must implement IVsSccProject2 because of the casts.
        /// The projects are registered even when addProjectFilesToSourceControl is false; only the
        /// storage add and the glyph refresh depend on that flag.
        /// </summary>
        public void AddProjectsToSourceControl(
            IList<IVsHierarchy> uncontrolledProjects,
            bool addSolutionToSourceControl,
            bool addProjectFilesToSourceControl)
        {
            /* check environment: verify that solution and all projects are within the same workspace */
            CheckWorkspace(
                uncontrolledProjects,
                addSolutionToSourceControl);

            /* order is important: first make sure that all these nodes report GetSccFiles (and others) */
            foreach (IVsHierarchy hier in uncontrolledProjects)
            {
                IVsSccProject2 sccProj2 = (IVsSccProject2)hier;
                sccProj2.SetSccLocation(
                    "Plastic SCM",
                    "Plastic SCM",
                    "Plastic SCM",
                    mSccProvider.ProviderName);
            }

            /* second: solution and projects should be registered in mControlledProjects (and mControlledProjectsWithSccBindings)
                       this triggers setting the icons */
            if (addSolutionToSourceControl)
            {
                IVsHierarchy hier = (IVsHierarchy)mSccProvider.GetService(
                    typeof(SVsSolution));

                mControlledProjects[hier] = null;
                mSccProvider.HasSccBindings = true; // only if set AFTER adding hier to mControlledProjects
                mControlledProjectsWithSccBindings[hier] = null;

                mSccProvider.SetSolutionDirtyProps(true);
            }

            IVsSolution solution =
                    (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

            // Saves the solution if it is dirty, after the optional solution registration and
            // before the project files are collected.
            solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

            List<string> projectFilesToAdd = new List<string>();

            /* third: collect the project files and register the projects as controlled */
            foreach (IVsHierarchy hier in uncontrolledProjects)
            {
                IVsSccProject2 sccProj2 = (IVsSccProject2)hier;
                // The files each project reports are gathered into one list. The solution file is
                // appended below only when the solution is being added.
                projectFilesToAdd.AddRange(mSccProvider.GetProjectFiles(sccProj2));

                mControlledProjects[hier] = null;
                mControlledProjectsWithSccBindings[hier] = null;
            }

            {
                IList<VSITEMSELECTION> allProjs = new List<VSITEMSELECTION>();
                foreach (IVsHierarchy hier in uncontrolledProjects)
                {
                    VSITEMSELECTION itemSel = new VSITEMSELECTION();

                    itemSel.itemid = VSConstants.VSITEMID_ROOT;
                    itemSel.pHier = hier;
                    allProjs.Add(itemSel);
                }

                {
                    if (addSolutionToSourceControl)
                    {
                        string solutionFile = mSccProvider.GetSolutionFileName();
                        projectFilesToAdd.Add(solutionFile);

                        VSITEMSELECTION itemSel = new VSITEMSELECTION();

                        itemSel.itemid = VSConstants.VSITEMID_ROOT;
                        itemSel.pHier = null;
                        // A null pHier marks the solution node for RefreshNodesGlyphs, the
                        // convention used throughout this class.
                        allProjs.Add(itemSel);
                    }
                }

                // Adding projects always switches the provider online, overriding an offline
                // state.
                mSolutionOnline = true;

                /* Fourth: invoke the add all files to scc */
                if (addProjectFilesToSourceControl)
                {
                    mStorage.AddFilesToStorage(projectFilesToAdd);
                    mSccProvider.RefreshNodesGlyphs(allProjs);
                }
            }
        }

        /// <summary>
        /// Resolves each path to a full path and asks the library for its workspace; the first path
        /// without one throws with a message naming that path. The solution is checked only when it
        /// is being added.
        /// </summary>
        void CheckWorkspace(
            IList<IVsHierarchy> uncontrolledProjects,
            bool addSolutionToSourceControl)
        {

            if (addSolutionToSourceControl)
            {
                string solutionFile = Path.GetFullPath(mSccProvider.GetSolutionFileName());
                WorkspaceInfo solutionWk =
                    ClassLoader.GetSccCommands().GetWorkspaceFromPath(solutionFile);
                if (solutionWk == null)
                {
                    throw new Exception(
                        string.Format(Resources.SolutionFileOutWorkspace, solutionFile));
                }
            }

            foreach (IVsHierarchy hier in uncontrolledProjects)
            {
                string projectFile = Path.GetFullPath(mSccProvider.GetProjectFileName(hier));
                WorkspaceInfo projectWk =
                    ClassLoader.GetSccCommands().GetWorkspaceFromPath(projectFile);
                if (projectWk == null)
                {
                    throw new Exception(
                        string.Format(Resources.ProjectFileOutWorkspace, projectFile));
                }
            }
        }

        /// <summary>
        /// Returns null when there is no storage; GetFileStatus below falls back to uncontrolled in
        /// the same case.
        /// </summary>
        public WorkspaceTreeNode GetWorkspaceTreeNode(string filename)
        {
            if (mStorage != null)
                return mStorage.GetWorkspaceTreeNode(filename);

            return null;
        }

        public SourceControlStatus GetFileStatus(string filename)
        {
            if (mStorage != null)
            {
                return mStorage.GetFileStatus(filename);
            }

            return SourceControlStatus.scsUncontrolled;
        }

        /// <summary>
        /// Saves the solution first if it is dirty, and gives up silently when that save does not
        /// return S_OK. Files are therefore added to the storage only after a successful save.
        /// </summary>
        public void AddFilesToSourceControl(IList<string> filesToAdd)
        {
            IVsSolution sol = (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

            int hr = sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

            if (hr != Constants.S_OK)
                return;

            mStorage.AddFilesToStorage(filesToAdd);
        }

        /// <summary>
        /// Uses the running document table only to get the document's cookie, then asks the
        /// solution to save that document if it is dirty. Returns true only when the save call
        /// returns S_OK.
        /// </summary>
        public bool SaveFile(string fileName)
        {
            IVsRunningDocumentTable rdt = (IVsRunningDocumentTable)Package.GetGlobalService(typeof(SVsRunningDocumentTable));

            IVsSolution sol = Package.GetGlobalService(typeof(IVsSolution)) as IVsSolution;

            IVsHierarchy hier;
            uint ID;
            IntPtr punkDocData = IntPtr.Zero;
            uint docCookie;
            // RDT_NoLock looks the document up without keeping it open; the document data comes
            // back as a counted reference.
            int hr = rdt.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, fileName, out hier, out ID, out punkDocData, out docCookie);
            // Released right away because only the cookie is needed.
            if (punkDocData != IntPtr.Zero)
                Marshal.Release(punkDocData);

            hr = sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, docCookie);

            if (hr != Constants.S_OK)
                return false;

            return true;
        }

        /// <summary>
        /// Saves the whole solution if it is dirty; any result other than S_OK gives false.
        /// </summary>
        public bool SaveSolution()
        {
            IVsSolution sol = (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

            int hr = sol.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);

            if (hr != Constants.S_OK)
                return false;

            return true;
        }

        /// <summary>
        /// Stops when the solution cannot be saved. Otherwise the storage check-in runs inside two
        /// reloader scopes over the controlled projects. Using blocks dispose in reverse order, so
        /// the document reloader finishes before the project reloader, and both are disposed even
        /// when the check-in throws.
        /// </summary>
        public void CheckinFiles(ICommitOptionsProvider commitOptionsProvider)
        {
            if (!SaveSolution())
                return;

            using (ProjectFilesReloader relProj =
                   new ProjectFilesReloader(mSccProvider, ControlledProjects))
            {
                using (RdtFilesReloader relRDT =
                    new RdtFilesReloader(mSccProvider, ControlledProjects))
                {
                    mStorage.CheckinFiles(
                        commitOptionsProvider,
                        UIServiceProvider.Get().GetDialogOwner());
                }
            }
        }

        /// <summary>
        /// Uses the same reloader wrapping and disposal order as CheckinFiles, but does not save
        /// the solution first.
        /// </summary>
        public void ChangeToTextType(IList<string> files)
        {
            using (ProjectFilesReloader relProj =
                   new ProjectFilesReloader(mSccProvider, ControlledProjects))
            {
                using (RdtFilesReloader relRDT =
                    new RdtFilesReloader(mSccProvider, ControlledProjects))
                {
                    mStorage.ChangeToTextType(files);
                }
            }
        }

        /// <summary>
        /// Uses the same reloader wrapping as ChangeToTextType, with the storage switching the
        /// files to binary.
        /// </summary>
        public void ChangeToBinaryType(IList<string> files)
        {
            using (ProjectFilesReloader relProj =
                   new ProjectFilesReloader(mSccProvider, ControlledProjects))
            {
                using (RdtFilesReloader relRDT =
                    new RdtFilesReloader(mSccProvider, ControlledProjects))
                {
                    mStorage.ChangeToBinaryType(files);
                }
            }
        }

        /// <summary>
        /// Wrapped in both reloader scopes, like the other operations that rewrite files in the
        /// workspace.
        /// </summary>
        public void UndoCheckoutFiles(IList<string> files)
        {
            using (ProjectFilesReloader relProj =
                   new ProjectFilesReloader(mSccProvider, ControlledProjects))
            {
                using (RdtFilesReloader relRDT =
                    new RdtFilesReloader(mSccProvider, ControlledProjects))
                {
                    mStorage.UndoCheckoutFiles(files);
                }
            }
        }

        /// <summary>
        /// Uses the same reloader wrapping, with no solution save beforehand.
        /// </summary>
        public void UpdateFiles(IList<string> files)
        {
            using (ProjectFilesReloader relProj =
                   new ProjectFilesReloader(mSccProvider, ControlledProjects))
            {
                using (RdtFilesReloader relRDT =
                    new RdtFilesReloader(mSccProvider, ControlledProjects))
                {
                    mStorage.UpdateFiles(files);
                }
            }
        }

        /// <summary>
        /// Unlike the operations above, checkout is not wrapped in reloader scopes and does not
        /// save the solution first.
        /// </summary>
        public void CheckoutFiles(IList<string> files)
        {
            mStorage.CheckoutFiles(files);
        }

        /// <summary>
        /// Searches only the hierarchies in mControlledProjects, whether bound or not.
        /// </summary>
        public IList<VSITEMSELECTION> GetControlledProjectsContainingFile(string filepath)
        {
            return
                GetProjectsContainingFile(filepath, mControlledProjects);
        }

        /// <summary>
        /// Builds one selection for each hierarchy that holds the path. The solution matches only
        /// its own file name, compared after lowercasing, and yields a selection with a null pHier
        /// and the root item id. A project matches when it implements IVsProject2 and
        /// IsDocumentInProject reports the file, and the item id that call returns is used. The
        /// result is empty when nothing matches.
        /// </summary>
        private IList<VSITEMSELECTION> GetProjectsContainingFile(
            string filepath, Hashtable projectList)
        {
            IList<VSITEMSELECTION> hierarchiesContainingfile =
                new List<VSITEMSELECTION>();

            foreach (IVsHierarchy hier in projectList.Keys)
            {
                IVsHierarchy solutionHierarchy = (IVsHierarchy)mSccProvider.GetService(
                    typeof(SVsSolution));

                if (solutionHierarchy == hier)
                {
                    // solution
                    if (filepath.ToLower().CompareTo(
                        mSccProvider.GetSolutionFileName().ToLower()) == 0)
                    {
                        VSITEMSELECTION itemSel = new VSITEMSELECTION();
                        itemSel.itemid = VSConstants.VSITEMID_ROOT;
                        itemSel.pHier = null;
                        hierarchiesContainingfile.Add(itemSel);
                    }
                }
                else
                {
                    IVsProject2 vsProject2 = hier as IVsProject2;

                    int inProject = 0;
                    VSDOCUMENTPRIORITY[] pdwPriority = new VSDOCUMENTPRIORITY[1];
                    uint fileIndex;

                    if ((vsProject2 != null) &&
                        (vsProject2.IsDocumentInProject(filepath, out inProject,
                        pdwPriority, out fileIndex) == VSConstants.S_OK) &&
                        (inProject != 0))
                    {
                        VSITEMSELECTION itemSel = new VSITEMSELECTION();
                        itemSel.itemid = fileIndex;
                        itemSel.pHier = hier;
                        hierarchiesContainingfile.Add(itemSel);
                    }
                }
            }

            return hierarchiesContainingfile;
        }

        /// <summary>
        /// Lazily yields the keys of mControlledProjects. Adding or removing entries while a caller
        /// is still enumerating makes the Hashtable enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<IVsHierarchy> ControlledProjects
        {
            get
            {
                foreach (IVsHierarchy hier in mControlledProjects.Keys)
                    yield return hier;
            }
        }
        #endregion

        #region Public helpers
        /// <summary>
        /// Refreshes file by file, so a project holding several of the files is refreshed once for
        /// each of them.
        /// </summary>
        public void RefreshProjectGlyphs(IList<string> files)
        {
            foreach (string file in files)
            {
                IList<VSITEMSELECTION> allProjs =
                    GetControlledProjectsContainingFile(file);
                mSccProvider.RefreshNodesGlyphs(allProjs);
            }
        }

        /// <summary>
        /// Does nothing and returns false when the provider already has bindings. Otherwise it sets
        /// the flag, marks the solution properties dirty, saves the given hierarchy if dirty,
        /// records the hierarchy in the bindings set and returns true.
        /// </summary>
        public bool SccBindSolution(IVsHierarchy hier)
        {
            if (!mSccProvider.HasSccBindings)
            {
                mSccProvider.HasSccBindings = true;

                mSccProvider.SetSolutionDirtyProps(true);

                IVsSolution solution =
                    (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

                solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, hier, 0);

                mControlledProjectsWithSccBindings[hier] = null;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors SccBindSolution: it acts only when bindings are set, then clears the flag, saves
        /// the hierarchy and drops it from the bindings set. The hierarchy's mControlledProjects
        /// entry stays.
        /// </summary>
        public bool SccUnbindSolution(IVsHierarchy hier)
        {
            if (mSccProvider.HasSccBindings)
            {
                mSccProvider.HasSccBindings = false;

                mSccProvider.SetSolutionDirtyProps(true);

                IVsSolution solution =
                    (IVsSolution)mSccProvider.GetService(typeof(SVsSolution));

                solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, hier, 0);

                mControlledProjectsWithSccBindings.Remove(hier);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the root node's name property; a failed call or a non-string value gives an empty
        /// string.
        /// </summary>
        public string GetHierarchyName(IVsHierarchy hier)
        {
            object obj;
            if (hier.GetProperty(VSConstants.VSITEMID_ROOT,
                (int)__VSHPROPID.VSHPROPID_Name, out obj) == VSConstants.S_OK)
            {
                string strObj = obj as string;
                if (strObj != null)
                    return strObj;
            }

            return "";
        }

        /// <summary>
        /// Clears the storage's stored statuses before requesting the refresh, so the refreshed
        /// glyphs are not based on the earlier stored values. Every controlled hierarchy is
        /// refreshed at its root, the solution included, under its service hierarchy rather than a
        /// null pHier.
        /// </summary>
        public void RefreshGlyphsForControlledProjects()
        {
            ClearStoredStatuses();

            List<VSITEMSELECTION> allProjs = new List<VSITEMSELECTION>();

            foreach (IVsHierarchy hier in ControlledProjects)
            {
                VSITEMSELECTION itemSel = new VSITEMSELECTION();

                itemSel.itemid = VSConstants.VSITEMID_ROOT;
                itemSel.pHier = hier;
                allProjs.Add(itemSel);
            }

            mSccProvider.RefreshNodesGlyphs(allProjs);
        }

        public SccProviderStorage Storage
        {
            get { return mStorage; }
        }

        /// <summary>
        /// Stops quietly when the file has no workspace node or the library returns no annotations.
        /// When the revision is binary, a message is shown instead of annotating.
        /// </summary>
        public void Annotate(string file)
        {
            WorkspaceTreeNode node = GetWorkspaceTreeNode(file);
            if (node == null)
                return;
            if (node.RevInfo.Type == EnumRevisionType.Binary)
            {
                MessageBox.Show(
                    UIServiceProvider.Get().GetDialogOwner(),
                    Resources.AnnotateBinaryFileMessage,
                    "Plastic SCM", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            IList<AnnotatedLine> annotations =
                ClassLoader.GetSccCommands().Annotate(file, String.Empty, string.Empty);
            if (annotations == null)
                return;
            DoAnnotateFile(file, annotations);
        }

        /// <summary>
        /// The editor is created and loaded with the file's text before the annotated lines are
        /// attached.
        /// </summary>
        void DoAnnotateFile(string file, IList<AnnotatedLine> annotations)
        {
            AnnotateEditorControl ctrl = new AnnotateEditorControl(mSccProvider.Package);
            ctrl.Create(file);
            ctrl.LoadFile(file);
            ctrl.AddLines(annotations);
        }

        /// <summary>
        /// Creates and sites an EditorFactory on first use and reuses it afterwards. Returns true
        /// with the language service GUID registered for the extension; an empty extension, or one
        /// with no registered service, gives false and Guid.Empty.
        /// </summary>
        public bool TryGetLanguageService(string extension, out Guid languageService)
        {
            if (mEditorFactory == null)
            {
                mEditorFactory = new Microsoft.VisualStudio.Package.EditorFactory();
                IOleServiceProvider sp = (IOleServiceProvider)mSccProvider.Package.GetService(typeof(IOleServiceProvider));
                mEditorFactory.SetSite(sp);
            }

            if (!String.IsNullOrEmpty(extension))
            {
                string serviceGUID = mEditorFactory.GetLanguageService(extension);
                if (!String.IsNullOrEmpty(serviceGUID))
                {
                    languageService = new Guid(serviceGUID);
                    return true;
                }
            }

            languageService = Guid.Empty;
            return false;
        }

        public void SaveSolutionUserOptions()
        {
            // Periodically save any change to our plugin settings
            IVsSolutionPersistence sp = mSccProvider.Package.GetService(typeof(SVsSolutionPersistence)) as IVsSolutionPersistence;
            // When the persistence service cannot be obtained, nothing is saved and no error is
            // raised.
            if (sp != null)
            {
                mSccProvider.Package.SaveUserOptions(sp);
            }
        }

        /// <summary>
        /// Returns null when the file is absent, and otherwise the first line read by a
        /// StreamReader with its default encoding detection; an empty file also gives null.
        /// </summary>
        string GetFirstLine(string file)
        {
            if (!System.IO.File.Exists(file))
                return null;
            using (System.IO.TextReader reader = new System.IO.StreamReader(file))
            {
                return reader.ReadLine();
            }
        }

        /// <summary>
        /// Takes a snapshot of the two values kept per solution: the online flag and the storage's
        /// offline checkouts. SetSolutionUserOptions below restores both.
        /// </summary>
        public SolutionUserOptions GetSolutionUserOptions()
        {
            SolutionUserOptions userOptions = new SolutionUserOptions();
            userOptions.isConnected = IsOnlineStatus;
            userOptions.offlineCheckouts = mStorage.GetOffLineCheckouts();
            return userOptions;
        }

        public void SetSolutionUserOptions(SolutionUserOptions options)
        {
            IsOnlineStatus = options.isConnected;
            mStorage.SetOffLineCheckouts(options.offlineCheckouts);
        }

        public void ClearOfflineCheckouts()
        {
            mStorage.ClearOfflineCheckouts();
        }

        /// <summary>
        /// True when the bindings set has at least one entry, the solution included.
        /// </summary>
        public bool HasBindedProjects
        {
            get { return mControlledProjectsWithSccBindings != null && mControlledProjectsWithSccBindings.Keys.Count > 0; }
        }

        public void ClearStoredStatuses()
        {
            mStorage.ClearStoredStatuses();
        }
        #endregion

        #region private data
        /// <summary>
        /// Set by SetActive and SetInactive; starts false.
        /// </summary>
        bool mActive = false;
        SccProvider mSccProvider;
        /// <summary>
        /// Hashtables used as sets: the keys are hierarchies and the values are always null. The
        /// first holds every registered hierarchy; the second holds those with bindings, plus any
        /// hierarchy added by SccBindSolution.
        /// </summary>
        Hashtable mControlledProjects = new Hashtable();
        Hashtable mControlledProjectsWithSccBindings = new Hashtable();

        /// <summary>
        /// Zero means not advised; Dispose relies on that.
        /// </summary>
        uint mVsSolutionEventsCookie = 0;
        uint mTpdTrackProjectDocumentsCookie = 0;

        /// <summary>
        /// Starts online; changed by ToggleOfflineStatus and the IsOnlineStatus setter, and forced
        /// true when projects are added.
        /// </summary>
        bool mSolutionOnline = true;
        /// <summary>
        /// Pending location given before a solution opens and consumed by OnAfterOpenSolution;
        /// mSolutionLocation keeps it for OnAfterOpenProject until the solution closes.
        /// </summary>
        string mLoadingControlledSolutionLocation = "";
        string mSolutionLocation = "";

        SccProviderStorage mStorage;

        /// <summary>
        /// First image index of the custom glyph list, captured by the first GetCustomGlyphList
        /// call.
        /// </summary>
        uint mCustomSccGlyphBaseIndex = 0;
        ImageList mCustomSccGlyphsImageList = null;

        /// <summary>
        /// Names for image positions in the custom glyph strip, counted from zero; GetSccGlyph uses
        /// only the base index.
        /// </summary>
        enum CustomSccGlyphs
        {
            Added = 0,
            Deleted,
            Copied,
            Reserved
        }

        /// <summary>
        /// Per-path counts of unreloadable declarations, with case-insensitive keys; the three
        /// reload methods share it and each locks it.
        /// </summary>
        readonly SortedList<string, int> mUnreloadableFiles = new SortedList<string, int>(StringComparer.OrdinalIgnoreCase);

        string mTempPath = null;
        /// <summary>
        /// Created and sited lazily by TryGetLanguageService, then reused.
        /// </summary>
        Microsoft.VisualStudio.Package.EditorFactory mEditorFactory = null;
        #endregion
    }
}
