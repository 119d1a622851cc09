using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// Wraps an operation that may rewrite files on disk: notes the files of the controlled
    /// projects that are open in the running document table, with their last write times, on
    /// creation, and on Dispose reloads the open documents whose file changed meanwhile, so the
    /// editors show what is on disk.
    /// </summary>
    public class RdtFilesReloader : IDisposable
    {
        public RdtFilesReloader(SccProvider sccProvider, IEnumerable<IVsHierarchy> controlledProjects)
        {
            mRdt = (IVsRunningDocumentTable)sccProvider.GetService(typeof(SVsRunningDocumentTable));

            foreach (IVsHierarchy hier in controlledProjects)
            {
                IVsSccProject2 project = hier as IVsSccProject2;
                if (project == null)
                    continue;

                foreach (string file in sccProvider.GetProjectFiles(project))
                {
                    if (mOpenFiles.ContainsKey(file) || !File.Exists(file))
                        continue;

                    // Only the open documents are noted; closed files are read from disk anyway.
                    if (GetDocData(file) != null)
                        mOpenFiles[file] = File.GetLastWriteTimeUtc(file);
                }
            }
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, DateTime> openFile in mOpenFiles)
            {
                if (!File.Exists(openFile.Key)
                    || File.GetLastWriteTimeUtc(openFile.Key) == openFile.Value)
                    continue;

                // The document is looked up again because it may have been closed meanwhile.
                IVsPersistDocData docData = GetDocData(openFile.Key) as IVsPersistDocData;
                if (docData != null)
                    docData.ReloadDocData(0);
            }
            mOpenFiles.Clear();
        }

        // The document data of an open file, or null when the file is not open.
        object GetDocData(string file)
        {
            IVsHierarchy hier;
            uint itemid;
            IntPtr punkDocData;
            uint cookie;

            // RDT_NoLock looks the document up without keeping it open.
            int hr = mRdt.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, file,
                out hier, out itemid, out punkDocData, out cookie);
            if (hr != VSConstants.S_OK || punkDocData == IntPtr.Zero)
                return null;

            try
            {
                return Marshal.GetObjectForIUnknown(punkDocData);
            }
            finally
            {
                // The table hands out a counted reference.
                Marshal.Release(punkDocData);
            }
        }

        IVsRunningDocumentTable mRdt;
        Dictionary<string, DateTime> mOpenFiles = new Dictionary<string, DateTime>();
    }
}
