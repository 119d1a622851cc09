// Stand-in for the IDE's managed package framework (MPF): EditorFactory of the language service
// framework, kept to what the package asks of it.
using System;

using Microsoft.VisualStudio.Shell.Interop;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Package
{
    /// <summary>
    /// An editor factory the IDE can site. It creates no editors of its own: a subclass that
    /// does overrides CreateEditorInstance.
    /// </summary>
    public class EditorFactory : IVsEditorFactory
    {
        public EditorFactory()
        {
        }

        /// <summary>
        /// The GUID, as a string, of the language service for the file extension, or null when
        /// there is none. The stand-in IDE offers no language services, so no extension maps to
        /// one: null tells a caller (SccProviderService.TryGetLanguageService) to go on without
        /// colouring rather than ask for a service nobody provides.
        /// </summary>
        public virtual string GetLanguageService(string fileExtension)
        {
            return null;
        }

        public virtual int SetSite(IOleServiceProvider psp)
        {
            mSite = psp;
            return VSConstants.S_OK;
        }

        public virtual int Close()
        {
            mSite = null;
            return VSConstants.S_OK;
        }

        // Only the primary view (Guid.Empty) is offered, and it needs no physical view name.
        public virtual int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;

            if (rguidLogicalView != Guid.Empty)
                return VSConstants.E_NOTIMPL;

            return VSConstants.S_OK;
        }

        public virtual int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView,
            IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting, out IntPtr ppunkDocView,
            out IntPtr ppunkDocData, out string pbstrEditorCaption, out Guid pguidCmdUI, out int pgrfCDW)
        {
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pbstrEditorCaption = null;
            pguidCmdUI = Guid.Empty;
            pgrfCDW = 0;
            return VSConstants.E_NOTIMPL;
        }

        IOleServiceProvider mSite;
    }
}
