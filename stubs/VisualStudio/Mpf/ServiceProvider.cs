// Stand-in for the IDE's managed package framework (MPF): ServiceProvider, the managed view of
// the IDE's OLE IServiceProvider.
using System;
using System.Runtime.InteropServices;

using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Asks the OLE provider for a service by the GUID of the type given. Interop service types
    /// such as SVsSolution carry the service GUID, interface types the interface GUID, so the
    /// provider answers both kinds the way the IDE does.
    /// </summary>
    public class ServiceProvider : IServiceProvider, IDisposable
    {
        public ServiceProvider(IOleServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");

            mServiceProvider = serviceProvider;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // After Dispose no service is handed out.
            if (mServiceProvider == null)
                return null;

            // The OLE provider itself is no service of its own: it is what answers them.
            if (serviceType == typeof(IOleServiceProvider))
                return mServiceProvider;

            // Types without a Guid attribute (designer services the menu command service looks
            // for, say) come with Guid.Empty under Mono, which names no service of the IDE.
            Guid service = serviceType.GUID;
            if (service == Guid.Empty)
                return null;

            Guid iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            int hr = mServiceProvider.QueryService(ref service, ref iid, out unknown);

            // A failed query means the host does not offer the service, which callers read as
            // null just like the IDE's answer.
            if (ErrorHandler.Failed(hr) || unknown == IntPtr.Zero)
                return null;

            try
            {
                return Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                // The object keeps its own reference, the pointer's one is given back.
                Marshal.Release(unknown);
            }
        }

        public void Dispose()
        {
            mServiceProvider = null;
        }

        IOleServiceProvider mServiceProvider;
    }
}
