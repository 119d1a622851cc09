using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace SysaVia.PlasticVSPackage.SccPackage.Editors
{
    /// <summary>
    /// Base of the package's editor factories. The views need nothing from the factory's site,
    /// and each has only the primary view, so a subclass only creates the editor.
    /// </summary>
    public abstract class PlasticEditorFactory : IPlasticEditorFactory
    {
        public abstract int CreateEditorInstance(
            uint grfCreateDoc, string pszMkDocument, string pszPhysicalView,
            IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting,
            out IntPtr ppunkDocView, out IntPtr ppunkDocData, out string pbstrEditorCaption,
            out Guid pguidCmdUI, out int pgrfCDW);

        public int SetSite(IOleServiceProvider psp)
        {
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;
            // The primary logical view is Guid.Empty; refusing the others keeps the IDE from
            // opening a code or designer view over an annotate document.
            if (rguidLogicalView == Guid.Empty)
                return VSConstants.S_OK;
            return VSConstants.E_NOTIMPL;
        }
    }
}
