using System;

namespace SysaVia.PlasticVSPackage.SccPackage.VisualStudio
{
    /// <summary>
    /// Runs work later, on the IDE's thread, when the IDE gives idle time. Code that must not run
    /// inside the call that asks for it posts it here.
    /// </summary>
    public interface ICommandService
    {
        void Post(Action action);
    }
}
