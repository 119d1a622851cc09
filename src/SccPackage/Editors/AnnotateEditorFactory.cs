using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Codice.Client.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using SysaVia.PlasticVSPackage.SccPackage.UI.Annotate;

namespace SysaVia.PlasticVSPackage.SccPackage.Editors
{
    /// <summary>
    /// Creates the annotate view for a "&lt;file&gt;.annotate" document: the file's lines beside
    /// the revision, author and date that last changed each one. The Guid names the editor in
    /// the IDE's registration and in the document windows the view opens in.
    /// </summary>
    [Guid("B5A171EC-53E1-440C-A90F-780D55BF0FDC")]
    public class AnnotateEditorFactory : PlasticEditorFactory
    {
        public const string Extension = ".annotate";

        public AnnotateEditorFactory(PlasticVSPackage package)
        {
            mPackage = package;
        }

        public override int CreateEditorInstance(
            uint grfCreateDoc, string pszMkDocument, string pszPhysicalView,
            IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting,
            out IntPtr ppunkDocView, out IntPtr ppunkDocData, out string pbstrEditorCaption,
            out Guid pguidCmdUI, out int pgrfCDW)
        {
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pbstrEditorCaption = null;
            pguidCmdUI = Guid.Empty;
            pgrfCDW = 0;

            if (!pszMkDocument.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
                return VSConstants.E_INVALIDARG;

            // The annotate document has no content of its own: it names the file it annotates.
            string file = pszMkDocument.Substring(0, pszMkDocument.Length - Extension.Length);

            AnnotateEditorControl control = new AnnotateEditorControl(mPackage);
            control.LoadFile(file);
            IList<AnnotatedLine> annotations =
                ClassLoader.GetSccCommands().Annotate(file, string.Empty, string.Empty);
            if (annotations != null)
            {
                control.AddLines(annotations);
            }

            // The control is both view and data, as in the windows AnnotateEditorControl.Create
            // opens.
            ppunkDocView = Marshal.GetIUnknownForObject(control);
            ppunkDocData = Marshal.GetIUnknownForObject(control);
            pbstrEditorCaption = AnnotateEditorControl.Caption;
            return VSConstants.S_OK;
        }

        private PlasticVSPackage mPackage;
    }
}
