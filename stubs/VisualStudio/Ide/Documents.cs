// Stand-in for the IDE (Visual Studio): the open documents, as the running document table
// (IVsRunningDocumentTable) and IVsUIShellOpenDocument show them, with their window frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudio.Ide
{
    class Documents
    {
        internal Documents(IdeHost host)
        {
            mHost = host;
            Com = ComObject.Create(this, typeof(IVsRunningDocumentTable), typeof(IVsUIShellOpenDocument));
        }

        internal readonly object Com;

        internal Document Find(string path)
        {
            return mDocuments.FirstOrDefault(d => d.Path == path);
        }

        /// <summary>
        /// A file opened in the text editor: the document is its own text view and data.
        /// </summary>
        internal Document OpenText(string path)
        {
            Document document = Find(path);
            if (document == null)
            {
                document = new Document(mHost, ++mLastCookie, path, Path.GetFileName(path), null, null);
                mDocuments.Add(document);
            }
            return document;
        }

        /// <summary>
        /// A document window an editor made (IVsUIShell.CreateDocumentWindow) with its own view.
        /// </summary>
        internal Document OpenWindow(string path, string caption, object docView, object docData)
        {
            Document document = new Document(mHost, ++mLastCookie, path, caption, docView, docData);
            mDocuments.Add(document);
            return document;
        }

        internal void Close(Document document)
        {
            document.CloseWindow();
            mDocuments.Remove(document);
        }

        internal void CloseAll()
        {
            foreach (Document document in mDocuments.ToList())
                Close(document);
        }

        // The project item of the file, as the IDE records it in the table.
        void FindItem(string path, out IVsHierarchy hierarchy, out uint itemid)
        {
            hierarchy = null;
            itemid = VSConstants.VSITEMID_NIL;
            foreach (Project project in mHost.Solution.Projects)
            {
                uint id = project.FindItem(path);
                if (id != VSConstants.VSITEMID_NIL)
                {
                    hierarchy = (IVsHierarchy)project.Com;
                    itemid = id;
                    return;
                }
            }
        }

        #region IVsRunningDocumentTable

        // The document data comes as a counted reference the caller releases.
        public int FindAndLockDocument(uint dwRDTLockType, string pszMkDocument, out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData, out uint pdwCookie)
        {
            ppHier = null;
            pitemid = VSConstants.VSITEMID_NIL;
            ppunkDocData = IntPtr.Zero;
            pdwCookie = 0;

            Document document = Find(pszMkDocument);
            if (document == null)
                return VSConstants.S_FALSE;

            FindItem(pszMkDocument, out ppHier, out pitemid);
            ppunkDocData = Marshal.GetIUnknownForObject(document.DocData);
            pdwCookie = document.Cookie;
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsUIShellOpenDocument

        public int IsDocumentOpen(IVsUIHierarchy pHierCaller, uint itemidCaller, string pszMkDocument, ref Guid rguidLogicalView, uint grfIDO, out IVsUIHierarchy ppHierOpen, uint[] pitemidOpen, out IVsWindowFrame ppWindowFrame, out int pfOpen)
        {
            ppHierOpen = null;
            ppWindowFrame = null;
            pfOpen = 0;

            IVsHierarchy hierarchy;
            uint itemid;
            FindItem(pszMkDocument, out hierarchy, out itemid);
            if (pitemidOpen != null && pitemidOpen.Length > 0)
                pitemidOpen[0] = itemid;

            Document document = Find(pszMkDocument);
            if (document == null)
                return VSConstants.S_OK;

            ppHierOpen = hierarchy as IVsUIHierarchy;
            ppWindowFrame = (IVsWindowFrame)document.Frame;
            pfOpen = 1;
            return VSConstants.S_OK;
        }

        #endregion

        IdeHost mHost;
        List<Document> mDocuments = new List<Document>();
        uint mLastCookie;
    }

    /// <summary>
    /// One open document and its window frame. A text document plays its own text view (with
    /// the caret) and document data (which reloads from disk); an editor's document window holds
    /// the editor's view and shows it in a form of its own.
    /// </summary>
    class Document
    {
        internal Document(IdeHost host, uint cookie, string path, string caption, object docView, object docData)
        {
            mHost = host;
            Cookie = cookie;
            Path = path;
            Caption = caption;
            Frame = ComObject.Create(this, typeof(IVsWindowFrame));
            View = docView ?? ComObject.Create(this, typeof(IVsTextView));
            DocData = docData ?? ComObject.Create(this, typeof(IVsPersistDocData));
        }

        internal readonly uint Cookie;
        internal readonly string Path;
        internal readonly string Caption;
        internal readonly object Frame;
        internal readonly object View;
        internal readonly object DocData;

        internal void CloseWindow()
        {
            if (mForm != null)
            {
                mForm.Close();
                mForm = null;
            }
        }

        #region IVsTextView

        public int GetCaretPos(out int piLine, out int piColumn)
        {
            piLine = mLine;
            piColumn = mColumn;
            return VSConstants.S_OK;
        }

        public int SetCaretPos(int iLine, int iColumn)
        {
            mLine = iLine;
            mColumn = iColumn;
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsPersistDocData

        // The stand-in keeps no text of its own, so a reload only says it happened.
        public int ReloadDocData(uint grfFlags)
        {
            mHost.Output.WriteLine("reload: " + Path);
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsWindowFrame

        /// <summary>
        /// An editor's view that is a control is shown in a form that does not block, as the
        /// IDE shows a document window beside the others.
        /// </summary>
        public int Show()
        {
            Control control = View as Control;
            if (control == null || mForm != null)
                return VSConstants.S_OK;

            mForm = new Form();
            mForm.Text = Caption;
            mForm.Size = new System.Drawing.Size(800, 500);
            control.Dock = DockStyle.Fill;
            mForm.Controls.Add(control);
            mForm.Show();
            mHost.WindowShown(mForm);
            return VSConstants.S_OK;
        }

        public int GetProperty(int propid, out object pvar)
        {
            switch (propid)
            {
                case (int)__VSFPROPID.VSFPROPID_DocView:
                    pvar = View;
                    return VSConstants.S_OK;
            }
            pvar = null;
            return HResult.DISP_E_MEMBERNOTFOUND;
        }

        #endregion

        IdeHost mHost;
        int mLine;
        int mColumn;
        Form mForm;
    }
}
