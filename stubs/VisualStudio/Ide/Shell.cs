// Stand-in for the IDE (Visual Studio): the shell's own services the package calls (IVsShell,
// IVsUIShell, IVsRegisterEditors, IVsRegisterScciProvider, IProfferService, IOleComponentManager).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudio.Ide
{
    class Shell
    {
        internal Shell(IdeHost host)
        {
            mHost = host;
            Com = ComObject.Create(this, typeof(IVsShell), typeof(IVsUIShell), typeof(IVsRegisterEditors),
                typeof(IVsRegisterScciProvider), typeof(IProfferService), typeof(IOleComponentManager));
        }

        internal readonly object Com;

        // The GUID of the provider service last registered, Guid.Empty before.
        internal Guid ProviderGuid
        {
            get { return mProviderGuid; }
        }

        internal IEnumerable<IOleComponent> Components
        {
            get { return mComponents.Values; }
        }

        // What a package proffered for the service, or null.
        internal IOleServiceProvider FindProffered(Guid service)
        {
            foreach (KeyValuePair<Guid, IOleServiceProvider> proffered in mProffered.Values)
            {
                if (proffered.Key == service)
                    return proffered.Value;
            }
            return null;
        }

        #region IVsShell

        public int GetProperty(int propid, out object pvar)
        {
            switch (propid)
            {
                case (int)__VSSPROPID.VSSPROPID_IsInCommandLineMode:
                    pvar = false;
                    return VSConstants.S_OK;
            }
            pvar = null;
            return VSConstants.E_INVALIDARG;
        }

        #endregion

        #region IVsUIShell

        // The stand-in has no main window, so dialogs get no owner.
        public int GetDialogOwnerHwnd(out IntPtr phwnd)
        {
            phwnd = IntPtr.Zero;
            return VSConstants.S_OK;
        }

        public int CreateDocumentWindow(uint grfCDW, string pszMkDocument, IVsUIHierarchy pUIH, uint itemid,
            IntPtr punkDocView, IntPtr punkDocData, ref Guid rguidEditorType, string pszPhysicalView,
            ref Guid rguidCmdUI, IOleServiceProvider psp, string pszOwnerCaption, string pszEditorCaption,
            int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame)
        {
            object view = Marshal.GetObjectForIUnknown(punkDocView);
            object data = punkDocData == IntPtr.Zero ? view : Marshal.GetObjectForIUnknown(punkDocData);
            string caption = string.IsNullOrEmpty(pszEditorCaption) ? pszOwnerCaption : pszOwnerCaption + " " + pszEditorCaption;
            ppWindowFrame = (IVsWindowFrame)mHost.Documents.OpenWindow(pszMkDocument, caption, view, data).Frame;
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsRegisterEditors

        public int RegisterEditor(ref Guid rguidEditor, IVsEditorFactory pVsPF, out uint pdwCookie)
        {
            pdwCookie = ++mLastCookie;
            return VSConstants.S_OK;
        }

        public int UnregisterEditor(uint dwCookie)
        {
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsRegisterScciProvider

        /// <summary>
        /// Registering names the provider; it becomes active on "activate", or at once when a
        /// solution bound to it is being opened, as the IDE switches to a solution's provider.
        /// </summary>
        public int RegisterSourceControlProvider(Guid guidProviderService)
        {
            mProviderGuid = guidProviderService;
            if (mHost.Solution.Opening)
                mHost.Activate();
            return VSConstants.S_OK;
        }

        #endregion

        #region IProfferService

        public int ProfferService(ref Guid rguidService, IOleServiceProvider psp, out uint pdwCookie)
        {
            pdwCookie = ++mLastCookie;
            mProffered[pdwCookie] = new KeyValuePair<Guid, IOleServiceProvider>(rguidService, psp);
            return VSConstants.S_OK;
        }

        public int RevokeService(uint dwCookie)
        {
            mProffered.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        #endregion

        #region IOleComponentManager

        // Returns TRUE (1) on success, as the IDE's component manager does.
        public int FRegisterComponent(IOleComponent piComponent, OLECRINFO[] pcrinfo, out uint pdwComponentID)
        {
            pdwComponentID = ++mLastCookie;
            mComponents[pdwComponentID] = piComponent;
            return 1;
        }

        public int FRevokeComponent(uint dwComponentID)
        {
            return mComponents.Remove(dwComponentID) ? 1 : 0;
        }

        #endregion

        IdeHost mHost;
        Guid mProviderGuid;
        uint mLastCookie;
        Dictionary<uint, KeyValuePair<Guid, IOleServiceProvider>> mProffered = new Dictionary<uint, KeyValuePair<Guid, IOleServiceProvider>>();
        Dictionary<uint, IOleComponent> mComponents = new Dictionary<uint, IOleComponent>();
    }
}
