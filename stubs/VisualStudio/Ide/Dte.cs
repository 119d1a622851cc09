// Stand-in for the IDE (Visual Studio): its automation object (SDTE / EnvDTE.DTE), of which the
// package uses ItemOperations.OpenFile and the OLE IServiceProvider the object also is.
using System;
using System.IO;

using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudio.Ide
{
    class Dte
    {
        internal Dte(IdeHost host)
        {
            mHost = host;
            Com = ComObject.Create(this, typeof(DTE), typeof(SDTE), typeof(IOleServiceProvider));
            mItemOperations = ComObject.Create(this, typeof(ItemOperations));
        }

        internal readonly object Com;

        public ItemOperations get_ItemOperations()
        {
            return (ItemOperations)mItemOperations;
        }

        // Opens the file in the text editor: it is then in the running document table. No
        // automation window object is made for it.
        public Window OpenFile(string FileName, string ViewKind)
        {
            if (!File.Exists(FileName))
                throw new FileNotFoundException("No file " + FileName, FileName);

            mHost.Documents.OpenText(FileName);
            return null;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            return ((IOleServiceProvider)mHost).QueryService(ref guidService, ref riid, out ppvObject);
        }

        IdeHost mHost;
        object mItemOperations;
    }
}
