using Microsoft.VisualStudio.Shell.Interop;

namespace SysaVia.PlasticVSPackage.SccPackage.Editors
{
    /// <summary>
    /// The service type under which the package offers its editor factory, so other code can
    /// reach the registered instance through GetService.
    /// </summary>
    public interface IPlasticEditorFactory : IVsEditorFactory
    {
    }
}
