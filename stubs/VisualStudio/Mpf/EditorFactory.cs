// Stand-in for the IDE's managed package framework (MPF): EditorFactory of the language service
// framework, kept to what the package asks of it.
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Package
{
    /// <summary>
    /// The package only sites it and asks it for the language service of a file extension.
    /// </summary>
    public class EditorFactory
    {
        /// <summary>
        /// The GUID, as a string, of the language service for the file extension, or null when
        /// there is none. The stand-in IDE offers no language services, so no extension maps to
        /// one: null tells a caller (SccProviderService.TryGetLanguageService) to go on without
        /// colouring rather than ask for a service nobody provides.
        /// </summary>
        public string GetLanguageService(string fileExtension)
        {
            return null;
        }

        // The answers above need nothing from the site.
        public int SetSite(IOleServiceProvider psp)
        {
            return VSConstants.S_OK;
        }
    }
}
